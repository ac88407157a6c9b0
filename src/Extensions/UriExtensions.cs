/*
 * Reads a query-string parameter from a Uri by splitting on '&' and then on '='.
 */
using System;

namespace ZENRIVAN.Common.Extensions
{
	public static class UriExtensions
	{
		public static string GetUrlParam(this Uri uri, string paramKey)
		{
			var query = uri.Query;

			if (!string.IsNullOrEmpty(query))
			{
				if (query.StartsWith("?"))
				{
					query = query.Substring(1);
				}

				var pairs = query.Split('&');

				foreach (var pair in pairs)
				{
					var param = pair.Split('=');

					// Pieces without '=' are skipped and the first matching key wins. Its value
					// comes back still escaped, so a=b=c gives b.
					if (param.Length >= 2)
					{
						var key = param[0];
						var value = param[1];

						if (key == paramKey)
						{
							return value;
						}
					}
				}
			}

			return null;
		}

		public static bool ContainsUrlParam(this Uri uri, string paramKey)
		{
			return !String.IsNullOrEmpty(GetUrlParam(uri, paramKey));
		}
	}
}
