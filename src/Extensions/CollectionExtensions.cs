/*
 * Count checks for collections that accept null.
 */
using System.Collections.Generic;

namespace ZENRIVAN.Common.Extensions
{
	public static class CollectionExtensions
	{
		public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count == 0;
		}

		/// <summary>
		/// A null collection gives false here even for a target of zero, while IsNullOrEmpty treats
		/// null as empty.
		/// </summary>
		public static bool EqualsCount<T>(this ICollection <T> list, int target)
		{
			return list != null && list.Count == target;
		}
	}
}
