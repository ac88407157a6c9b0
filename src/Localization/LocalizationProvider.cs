/*
 * Keeps a table for the current language and one for a default language, and resolves keys against
 * them in that order, then against handlers, and finally falls back to the key itself. Tables come
 * from an ILanguageProvider. Each SetLanguage or SetDefaultLanguage call becomes a request in a
 * queue for its kind, and completed requests are applied strictly in call order, so a slow earlier
 * load cannot overwrite a later one.
 */
using System;
using System.Collections.Generic;
using ZENRIVAN.Common.Responses;
using ZENRIVAN.Common.Responses.Extensions;
using UnityEngine;

namespace ZENRIVAN.Common.Localization
{
	public class LocalizationProvider
	{
		public delegate string MissedLocalizationHandler(string localizationKey);
		public delegate string WrongFormatLocalizationHandler(string localizationKey, params object[] args);

		/// <summary>
		/// One pending language change. It is completed once, with either an error or a table, and
		/// is applied later by Process in queue order.
		/// </summary>
		private class LanguageRequest
		{
			private readonly Action<string, LocalizationTable> _changeLanguage;

			public event Action RequestCompleted;

			public Action<SimpleResponse> OnResponse { get; private set; }
			public SimpleResponse Response { get; private set; }
			public bool Completed { get { return Response != null;} }
			public bool Processed { get; private set; }
			public string Language { get; private set; }
			public LocalizationTable LocalizationTable { get; private set; }

			public LanguageRequest(Action<SimpleResponse> onResponse, Action<string, LocalizationTable> changeLanguage)
			{
				_changeLanguage = changeLanguage;
				OnResponse = onResponse;
			}

			public void Complete(Exception error)
			{
				Response = new SimpleResponse(error);
				OnRequestCompleted();
			}

			public void Complete(string language, LocalizationTable localizations)
			{
				Response = new SimpleResponse();
				Language = language;
				LocalizationTable = localizations;
				OnRequestCompleted();
			}

			/// <summary>
			/// The table is installed only on success, and before the caller's callback runs, so
			/// the callback already sees the new language. An error leaves both tables unchanged.
			/// </summary>
			public void Process()
			{
				Processed = true;
				if (Response.Success)
				{
					_changeLanguage(Language, LocalizationTable);
				}
				OnResponse(Response);
			}

			protected virtual void OnRequestCompleted()
			{
				var handler = RequestCompleted;
				if (handler != null)
				{
					handler();
				}
			}
		}

		private const string DefaultLanguageCode = "en";

		private string _language;
		private string _defaultLanguage;
		private readonly List<LanguageRequest> _mainLanguageRequestQueue;
		private readonly List<LanguageRequest> _defaultLanguageRequestQueue;

		public event Action<string> LanguageChanged;

		public ILanguageProvider LanguageProvider { get; set; }
		public MissedLocalizationHandler MissedLocalizationKeyHandler { get; set; }
		public WrongFormatLocalizationHandler WrongFormatLocalizationArgsHandler { get; set; }
		public LocalizationTable DefaultLocalizations { get; private set; }
		public LocalizationTable LanguageLocalizations { get; private set; }

		public string Language
		{
			// This is never null: it falls back to the default language, and that in turn falls
			// back to DefaultLanguageCode.
			get { return _language ?? DefaultLanguage; }
			private set
			{
				if (_language != value)
				{
					_language = value;
					OnLanguageChanged(_language);
				}
			}
		}

		public string DefaultLanguage
		{
			get { return _defaultLanguage ?? DefaultLanguageCode; }
			private set { _defaultLanguage = value; }
		}

		public LocalizationProvider()
		{
			DefaultLocalizations = new LocalizationTable();
			LanguageLocalizations = new LocalizationTable();

			_mainLanguageRequestQueue = new List<LanguageRequest>();
			_defaultLanguageRequestQueue = new List<LanguageRequest>();
		}

		public LocalizationProvider(ILanguageProvider languageProvider)
			:this()
		{
			LanguageProvider = languageProvider;
		}

		/// <summary>
		/// Loads the default language first, and the main one only after the default request has
		/// been applied; both are forced to reload. The main load runs even if the default failed.
		/// When only one fails, its error is reported, and the default language's error wins if
		/// both are set. A combined message is built only when both fail.
		/// </summary>
		public void Initialize(string language, string defaultLanguage, Action<SimpleResponse> onResponse)
		{
			Exception error;
			SetDefaultLanguage(defaultLanguage, setDefaultLanguageResponse =>
			{
				SetLanguage(language, setLanguageResponse =>
				{
					error = setDefaultLanguageResponse.Error ?? setLanguageResponse.Error;
					if (setDefaultLanguageResponse.HasErrors && setLanguageResponse.HasErrors)
					{
						error = new Exception(string.Format(
							"Initialization error: Can't load default language '{0}': {1}\n" +
							"Can't load language '{2}: {3}'", 
							defaultLanguage, setDefaultLanguageResponse.Error.Message,
							language, setLanguageResponse.Error.Message));
					}

					if (error != null)
					{
						onResponse.Call(error);
					}
					else
					{
						onResponse.Call();
					}
				}, true);
			}, true);
		}

		/// <summary>
		/// Checks the current-language table, then the default table. On a miss it throws if asked
		/// to, otherwise it asks MissedLocalizationKeyHandler, and a null result falls back to the
		/// key, so a missing 'menu.play' with no handler returns 'menu.play'.
		/// </summary>
		public string GetLocalization(string localizationKey, bool throwException = false)
		{
			string localization = null;

			if (string.IsNullOrEmpty(localizationKey))
			{
				if (throwException)
				{
					throw new ArgumentNullException("localizationKey");
				}

				return string.Empty;
			}

			if (!LanguageLocalizations.TryGetValue(localizationKey, out localization) &&
				!DefaultLocalizations.TryGetValue(localizationKey, out localization))
			{

				if (throwException)
				{
					throw new Exception(string.Format(
						"Localization for key '{0}' not found in localization database", localizationKey));
				}

				if (MissedLocalizationKeyHandler != null)
				{
					localization = MissedLocalizationKeyHandler(localizationKey);
				}
			}

			return localization ?? localizationKey;
		}

		public string GetFormattedLocalization(string localizationKey, params object[] args)
		{
			var localization = GetLocalization(localizationKey);
			// Format failures of any kind are caught. Without WrongFormatLocalizationArgsHandler
			// the unformatted text is kept, so 'Score {1}' with one argument comes back unchanged.
			// When no values are passed, args is an empty array rather than null, so braces are
			// still parsed.
			if (args != null)
			{
				try
				{
					localization = string.Format(localization, args);
				}
				catch
				{
					if (WrongFormatLocalizationArgsHandler != null)
					{
						localization = WrongFormatLocalizationArgsHandler(localizationKey, args);
					}
				}
			}

			return localization ?? localizationKey;
		}

		public bool HasLocalization(string localizationKey)
		{
			return LanguageLocalizations.ContainsKey(localizationKey) ||
				DefaultLocalizations.ContainsKey(localizationKey);
		}

		/// <summary>
		/// Queues a request and then resolves it. It reuses the current table when the language is
		/// unchanged, reuses the default table when the name matches the default language, installs
		/// an empty table for a null or empty name, and otherwise loads the language. forceReload
		/// skips both reuse shortcuts. The checks compare backing fields, so the
		/// DefaultLanguageCode fallback never counts as a match.
		/// </summary>
		public void SetLanguage(string mainLanguage, Action<SimpleResponse> onResponse, bool forceReload = false)
		{
			var request = new LanguageRequest(onResponse, (language, localizationTable) =>
			{
				LanguageLocalizations = localizationTable;
				Language = language;
			});

			// Queuing must come before any Complete call, because completion triggers processing
			// only through the handler attached in AddToQueue.
			AddToQueue(_mainLanguageRequestQueue, request);

			if (mainLanguage == _language && !forceReload)
			{
				request.Complete(mainLanguage, LanguageLocalizations);
				return;
			}

			if (mainLanguage == _defaultLanguage && !forceReload)
			{
				request.Complete(_defaultLanguage, DefaultLocalizations);
				return;
			}

			if (string.IsNullOrEmpty(mainLanguage))
			{
				request.Complete(mainLanguage, new LocalizationTable());
				return;
			}

			LoadLanguage(mainLanguage, response =>
			{
				if (response.HasErrors)
				{
					request.Complete(response.Error);
					return;
				}

				// Clearing the field without going through the setter makes the later assignment
				// in Process count as a change, so LanguageChanged fires even when the same
				// language is force-reloaded.
				_language = null;
				request.Complete(mainLanguage, response.Object);
			});
		}

		/// <summary>
		/// Mirrors SetLanguage for the default table, but checks the default language before the
		/// current one. Installing a default language raises no event.
		/// </summary>
		public void SetDefaultLanguage(string defaultLanguage, Action<SimpleResponse> onResponse, bool forceReload = false)
		{
			var request = new LanguageRequest(onResponse, (language, localizationTable) =>
			{
				DefaultLocalizations = localizationTable;
				DefaultLanguage = defaultLanguage;
			});

			AddToQueue(_defaultLanguageRequestQueue, request);

			if (defaultLanguage == _defaultLanguage && !forceReload)
			{
				request.Complete(_defaultLanguage, DefaultLocalizations);
				return;
			}

			if (defaultLanguage == _language && !forceReload)
			{
				request.Complete(_language, LanguageLocalizations);
				return;
			}

			if (string.IsNullOrEmpty(defaultLanguage))
			{
				request.Complete(defaultLanguage, new LocalizationTable());
				return;
			}

			LoadLanguage(defaultLanguage, response =>
			{
				if (response.HasErrors)
				{
					request.Complete(response.Error);
					return;
				}

				request.Complete(defaultLanguage, response.Object);
			});
		}

		public HashSet<string> GetSupportedLanguages()
		{
			if (LanguageProvider == null)
			{
				return new HashSet<string>();
			}

			return LanguageProvider.GetSupportedLanguages();
		}

		protected void OnLanguageChanged(string language)
		{
			var handler = LanguageChanged;
			if (handler != null)
			{
				handler(language);
			}
		}

		private void LoadLanguage(string language, Action<ObjectResponse<LocalizationTable>> onResponse)
		{
			if (LanguageProvider == null)
			{
				onResponse.Call(new Exception("LanguageProvider is null"));
				return;
			}

			LanguageProvider.LoadLocalization(language, onResponse);
		}

		private void AddToQueue(List<LanguageRequest> queue, LanguageRequest request)
		{
			lock (queue)
			{
				request.RequestCompleted += () => { 
					ProcessResponses (queue); 
				};
				queue.Add(request);
			}
		}

		/// <summary>
		/// Takes completed requests from the head of the queue, stops at the first unfinished one,
		/// and applies them in order. For example, after SetLanguage('de') then SetLanguage('fr'),
		/// if 'fr' loads first it waits, and once 'de' completes both are applied and 'fr' ends up
		/// active.
		/// </summary>
		private void ProcessResponses(List<LanguageRequest> queue)
		{
			List<LanguageRequest> requestsToProcess = new List<LanguageRequest>();

			lock (this)
			{
				lock (queue)
				{
					var count = queue.Count;
					var processedItems = 0;
					for (var i = 0; i < count; i++)
					{
						var item = queue[i];
						if (!item.Completed)
						{
							break;
						}

						processedItems++;
						requestsToProcess.Add(item);
					}

					if (processedItems > 0)
					{
						// Requests leave the queue before any is processed, so a callback that
						// re-enters here on the same thread, as Initialize's nested SetLanguage
						// does, cannot apply them twice.
						queue.RemoveRange(0, processedItems);
					}
				}

				var requestsCount = requestsToProcess.Count;
				for (var index = 0; index < requestsCount; index++)
				{
					var request = requestsToProcess[index];
					// A throwing callback is logged, and the later requests in the batch still
					// run.
					try
					{
						request.Process();
					} 
					catch (Exception e) 
					{
						Debug.LogException(e);
					}
				}
			}
		}
	}
}
