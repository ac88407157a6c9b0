/*
 * Splits a PascalCase identifier into words separated by spaces.
 */
using System;
using System.Linq;
using System.Text;

namespace ZENRIVAN.Common.Extensions
{
	public static class EnumExtensions
	{
		public static string ToHumanReadableFormat(this string source)
		{
			if (string.IsNullOrEmpty(source))
			{
				return string.Empty;
			}

			var builder = new StringBuilder(source.Length * 2);
			builder.Append(source[0]);

			var sourceLength = source.Length;

			for (var i = 1; i < sourceLength; i++)
			{
				if (Char.IsUpper(source[i]))
				{
					// A space goes before an uppercase letter that follows a lowercase or other
					// non-space character, or before one that ends an uppercase run ahead of a
					// lowercase letter, so HTTPServerError becomes HTTP Server Error.
					if ((source[i - 1] != ' ' && !Char.IsUpper(source[i - 1])) ||
					    (Char.IsUpper(source[i - 1]) && i < source.Length - 1 && !Char.IsUpper(source[i + 1])))
					{
						builder.Append(' ');
					}
				}
				builder.Append(source[i]);
			}
			return builder.ToString();
		}
	}
}
