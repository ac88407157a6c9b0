/*
 * A source of localization tables for LocalizationProvider; results arrive through a callback, so
 * loading may be asynchronous.
 */
using System;
using System.Collections.Generic;
using ZENRIVAN.Common.Responses;

namespace ZENRIVAN.Common.Localization
{
	public interface ILanguageProvider
	{
		void LoadLocalization(string languageKey, Action<ObjectResponse<LocalizationTable>> onResponse);
		HashSet<string> GetSupportedLanguages();
		bool IsSupportedLanguage(string languageKey);
	}
}
