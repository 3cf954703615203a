/*
 * Translates event records into a requested culture by swapping their formatting string for a
 * translated one, using a fixed table built once in the static constructor. Only Czech ("cs-CZ")
 * is registered. Records whose culture or text is not found are returned unchanged.
 */
using RALROVO.SCADA.Shared.Events;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public static class Localization
    {
        static Dictionary<string, Dictionary<string, string>> m_CultureTranslations;

        static Localization()
        {
            // Culture names match regardless of case, so "cs-cz" finds the Czech table. Lookups
            // within a table use the default comparer, so formatting strings must match exactly.
            m_CultureTranslations = new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
            m_CultureTranslations.Add("cs-CZ", CreateTranslations_CS_CZ());
        }

        public static EventRecord LocalizeEventRecord(string culture, EventRecord notLocalizedEventRecord)
        {
            Dictionary<string, string> cultureTrans;
            string localizedFormattingStr;
            // If the culture is empty, the culture is unknown, or the formatting string has no
            // entry, the original record is returned as is.
            if (!string.IsNullOrEmpty(culture) &&
                m_CultureTranslations.TryGetValue(culture, out cultureTrans) &&
                cultureTrans.TryGetValue(notLocalizedEventRecord.FormattingStr, out localizedFormattingStr))
            {
                var typedParameters = notLocalizedEventRecord.TypedParameters;

                // Only the formatting string changes. Timestamp, user, category and typed
                // parameters carry over, so a translation must keep the same placeholders, such as
                // {0} and {1}.
                return EventRecord.New(
                    notLocalizedEventRecord.Timestamp, notLocalizedEventRecord.User,
                    notLocalizedEventRecord.Category, localizedFormattingStr, typedParameters);
            }

            return notLocalizedEventRecord;
        }

        static Dictionary<string, string> CreateTranslations_CS_CZ()
        {
            return new Dictionary<string, string>
            {
                { "Downloading data part \"{0}\". Offset: \"{1}\"", "Stahování dat části \"{0}\". Pozice: \"{1}\"" },
                { "System started", "Systém spuštěn" }
            };
        }
    }
}
