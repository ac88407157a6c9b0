/*
 * Converts a DateTime to whole seconds since the Unix epoch.
 */
using System;

namespace ZENRIVAN.Common.Extensions
{
	public static class DateTimeExtensions
	{
		private static readonly DateTime BeginingTime = new DateTime(1970, 1, 1);

		public static int GetUnixTimeStamp(this DateTime utcDateTime)
		{
			// The value's Kind is ignored, so pass UTC. A time 90.9 seconds past the epoch gives
			// 90.
			return (int) utcDateTime.Subtract(BeginingTime).TotalSeconds;
		}

		public static int GetUnixTimeStamp()
		{
			return DateTime.UtcNow.GetUnixTimeStamp();
		}
	}
}
