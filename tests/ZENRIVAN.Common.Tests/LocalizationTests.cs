/*
 * Tests LocalizationProvider against an in-memory ILanguageProvider. The tests cover how it loads
 * a main and a default table, how it resolves and formats keys, how it reports failed loads and
 * how it orders answers that arrive late. Each test gets a fresh provider and fake, because xUnit
 * creates a new instance of the class for every test.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZENRIVAN.Common.Localization;
using ZENRIVAN.Common.Responses;
using ZENRIVAN.Common.Responses.Extensions;

namespace ZENRIVAN.Common.Tests
{
    public class LocalizationTests
    {
        // The caller's provider: tables from a dictionary, an error for an unknown language, and
        // while Hold is set, loads that answer only when Release is called.
        class Languages : ILanguageProvider
        {
            /// <summary>
            /// "count" exists only in "ru" and "bye" only in "en", so a lookup of "bye" after
            /// Initialize("ru", "en") can only succeed through the default table.
            /// </summary>
            public readonly Dictionary<string, LocalizationTable> Tables = new Dictionary<string, LocalizationTable>
            {
                { "ru", new LocalizationTable { { "hello", "привет" }, { "count", "{0} шт." } } },
                { "en", new LocalizationTable { { "hello", "hello" }, { "bye", "bye" } } },
            };
            /// <summary>
            /// While true, each load is queued in _held instead of answered, so a test can make
            /// answers arrive after later calls.
            /// </summary>
            public bool Hold;
            private readonly List<Action> _held = new List<Action>();

            public void LoadLocalization(string languageKey, Action<ObjectResponse<LocalizationTable>> onResponse)
            {
                // The closure keeps languageKey and onResponse, so a held answer can still reach
                // the right callback when Release runs it.
                Action answer = () =>
                {
                    LocalizationTable table;
                    if (Tables.TryGetValue(languageKey, out table))
                    {
                        onResponse.Call(table);
                    }
                    else
                    {
                        // FailedLoadsReachTheCallback matches this exact message, for example
                        // "unknown de".
                        onResponse.Call(new Exception("unknown " + languageKey));
                    }
                };
                if (Hold)
                {
                    _held.Add(answer);
                }
                else
                {
                    answer();
                }
            }

            public void Release()
            {
                // Queued answers run in the order their loads were requested.
                _held.ForEach(answer => answer());
            }

            public HashSet<string> GetSupportedLanguages()
            {
                // Returns a new set built from the keys, so callers cannot change Tables through
                // it.
                return new HashSet<string>(Tables.Keys);
            }

            public bool IsSupportedLanguage(string languageKey)
            {
                return Tables.ContainsKey(languageKey);
            }
        }

        private readonly Languages _languages = new Languages();
        private readonly LocalizationProvider _provider;

        public LocalizationTests()
        {
            _provider = new LocalizationProvider(_languages);
        }

        [Fact]
        public void InitializeLoadsMainAndDefaultTables()
        {
            var changed = new List<string>();
            _provider.LanguageChanged += changed.Add;
            SimpleResponse response = null;
            // Hold is false here, so both loads answer at once and response is already set on the
            // next line.
            _provider.Initialize("ru", "en", r => response = r);
            Assert.True(response.Success);
            // LanguageChanged fires once, with the main language only, not for the default table.
            Assert.Equal(new[] { "ru" }, changed);
            Assert.Equal("привет", _provider.GetLocalization("hello"));
            Assert.Equal("bye", _provider.GetLocalization("bye"));
            // With no handler set, a missing key comes back as itself.
            Assert.Equal("none", _provider.GetLocalization("none"));
            _provider.MissedLocalizationKeyHandler = key => "?" + key;
            Assert.Equal("?none", _provider.GetLocalization("none"));
            // An empty key gives an empty string even while a handler is set.
            Assert.Equal(string.Empty, _provider.GetLocalization(""));
            Assert.Throws<ArgumentNullException>(() => _provider.GetLocalization("", true));
            // Assert.Throws needs the exact type, so the strict lookup of a missing key must throw
            // a plain Exception rather than a subclass.
            Assert.Throws<Exception>(() => _provider.GetLocalization("none", true));
        }

        [Fact]
        public void FailedLoadsReachTheCallback()
        {
            SimpleResponse response = null;
            _provider.SetLanguage("de", r => response = r);
            Assert.Equal("unknown de", response.Error.Message);
            // The main table loads, but the failed default load still reaches the callback with
            // its own error.
            _provider.Initialize("ru", "fr", r => response = r);
            Assert.Equal("unknown fr", response.Error.Message);
            // When both loads fail, the provider reports its own error instead of passing on the
            // load error.
            _provider.Initialize("de", "fr", r => response = r);
            Assert.StartsWith("Initialization error", response.Error.Message);
        }

        [Fact]
        public void AnswersKeepCallOrder()
        {
            var order = new List<string>();
            _languages.Hold = true;
            _provider.SetLanguage("ru", r => order.Add("ru"));
            _languages.Hold = false;
            // Languages answers "en" at once, yet the provider must hold that answer back until
            // the earlier "ru" answer arrives.
            _provider.SetLanguage("en", r => order.Add("en"));
            Assert.Empty(order);
            _languages.Release();
            Assert.Equal(new[] { "ru", "en" }, order);
            // After "ru" then "en" are answered, the last requested language is the current one.
            Assert.Equal("en", _provider.Language);
        }

        [Fact]
        public void FormattingLookupsAndLanguages()
        {
            _provider.Initialize("ru", "en", r => { });
            Assert.Equal("3 шт.", _provider.GetFormattedLocalization("count", 3));
            // Formatting "{0} шт." with no arguments is a wrong format, so with no handler the raw
            // text comes back.
            Assert.Equal("{0} шт.", _provider.GetFormattedLocalization("count"));
            _provider.WrongFormatLocalizationArgsHandler = (key, args) => "bad " + key;
            Assert.Equal("bad count", _provider.GetFormattedLocalization("count"));
            Assert.True(_provider.HasLocalization("bye"));
            Assert.False(_provider.HasLocalization("none"));
            Assert.Equal(new HashSet<string> { "ru", "en" }, _provider.GetSupportedLanguages());
            // A provider built without a language provider reports no languages.
            Assert.Empty(new LocalizationProvider().GetSupportedLanguages());
            Assert.Equal("ПРИВЕТ", LocalizationProviderExtensions.GetLocalization(_provider, "hello", true));
            Assert.Equal("5 ШТ.", LocalizationProviderExtensions.GetFormattedLocalization(_provider, "count", true, 5));
            Assert.Equal("5 шт.", LocalizationProviderExtensions.GetFormattedLocalization(_provider, "count", 5));
        }
    }
}
