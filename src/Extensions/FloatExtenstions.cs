/*
 * Maps progress within one step onto overall progress.
 */
using UnityEngine;

namespace ZENRIVAN.Common.Extensions
{
	public static class FloatExtenstions
	{
		public static float LerpProgress(this float progress, int currentIndex, int maxIndex, int length = 1)
		{
			var dX = 1f / maxIndex;
			// Index 1 of 4 at progress 0.5 gives Lerp(0.25, 0.5) = 0.375, and the upper bound is
			// capped at 1.
			return Mathf.Lerp(currentIndex * dX, Mathf.Min(currentIndex + length, maxIndex) * dX, progress);
		}
	}
}
