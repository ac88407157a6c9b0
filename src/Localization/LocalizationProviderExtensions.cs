/*
 * Adds overloads that can upper-case localized text with invariant culture rules, after
 * LocalizationProvider has done the lookup and formatting.
 */
using System;

namespace ZENRIVAN.Common.Localization
{
	public static class LocalizationProviderExtensions
	{
		public static string GetFormattedLocalization(this LocalizationProvider localizationProvider, string key, params object[] formatValues)
		{
			return GetFormattedLocalization(localizationProvider, key, false, formatValues);
		}

		public static string GetFormattedLocalization(this LocalizationProvider localizationProvider, string key, bool upperCase, params object[] args)
		{
			// The instance method applies the key fallback and the wrong-format handler before the
			// case is changed.
			var localization = localizationProvider.GetFormattedLocalization(key, args);

			return ToUpperCase(localization, upperCase);
		}

		public static string GetLocalization(this LocalizationProvider localizationProvider, string key, bool upperCase)
		{
			var localization = localizationProvider.GetLocalization(key);

			return ToUpperCase(localization, upperCase);
		}

		/// <summary>
		/// Invariant rules keep the upper-casing independent of the device locale.
		/// </summary>
		private static string ToUpperCase(string text, bool upperCase)
		{
			if (upperCase)
			{
				text = text.ToUpperInvariant();
			}

			return text;
		}
	}
}
