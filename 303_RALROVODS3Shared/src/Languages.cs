/*
 * Holds the default language code, the local time zone id and a table of localized message
 * templates keyed by sentence id and then by language code. GetSentence looks up a template with a
 * fallback to the default language. GetSentenceWithFormat fills that template through
 * string.Format. FormatDateTime renders a time in the local zone for the default language and
 * otherwise as UTC.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.DS3.Shared
{
	public static class Languages
	{
		public static string DefaultLanguageCode = "cs";

		public static string LocalTimeZone = "Central Europe Standard Time";

		public static IReadOnlyCollection<string> Codes = new List<string> {"cs", "en"}.AsReadOnly();

		private static Dictionary<string, Dictionary<string,string>> m_Sentences = new Dictionary<string, Dictionary<string, string>>
		{
			{ "AuthSMS", new Dictionary<string, string>
			{
				{ "cs", "Overovaci kod pro prihlaseni do {0} je {1}. Platnost kodu je do {2:yyyy.MM.dd HH:mm}." },
				{ "en", "The authentication code for logging to {0} is {1}. The code is valid until {2:yyyy.MM.dd HH:mm}." },
			} },
		};

		public static string GetSentence(string sentenceIdentificator, string language, bool throwInNotExists)
		{
			string result = null;

			if (sentenceIdentificator != null)
			{
				m_Sentences.TryGetValue(sentenceIdentificator, out Dictionary<string, string> sentences);

				if (sentences != null)
				{
					language = language ?? DefaultLanguageCode;

					// If the language has no entry, the default language is tried. For example,
					// "AuthSMS" requested with "de" falls back to the "cs" template. An unknown
					// sentence id leaves the result null.
					if (!sentences.TryGetValue(language, out result))
					{
						if (language != DefaultLanguageCode)
						{
							sentences.TryGetValue(DefaultLanguageCode, out result);
						}
					}
				}
			}

			if (throwInNotExists && result == null)
			{
				// The message shows the language after a null value has been replaced with the
				// default code.
				throw new Exception($"Sentence identified by '{sentenceIdentificator}' for language '{language}' is not defined!");
			}

			return result;
		}

		public static string GetSentenceWithFormat(string sentenceIdentificator, string language, bool throwInNotExists, params string[] args)
		{
			string template = GetSentence(sentenceIdentificator, language, throwInNotExists);

			string result;

			try
			{
				// If the template is null, string.Format throws, and that failure is wrapped here
				// together with the argument count.
				result = string.Format(template, args);
			}
			catch(Exception ex)
			{
				throw new Exception($"Failed to format sentence identifiend by '{sentenceIdentificator}' for language '{language}' with {args?.Length ?? 0} argument(s) on input. " + ex.Message);
			}

			return result;
		}

		public static string FormatDateTime(DateTime dateTime, string language)
		{
			// Only a null language or the default language gets local-time conversion. "en" goes
			// straight to the UTC form.
			bool useLocalTimeZone = language == null || language == DefaultLanguageCode;

			if (useLocalTimeZone)
			{
				try
				{
					DateTime localDT = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(LocalTimeZone));
					return localDT.ToString("yyyy-MM-dd HH:mm");
				}
				catch
				{
				}
			}

			// Also reached when the zone lookup or conversion throws, because the empty catch
			// swallows that failure.
			return dateTime.ToString("yyyy-MM-dd HH:mm") + " UTC";
		}
	}
}
