/*
 * Carries optional filter strings for a history query: one per HistoryData field, plus metadata
 * key and value. Each holds SQL filter text, and the date filter holds several strings.
 */
namespace RALROVO.NotificationGate.Shared.Model
{
    public class HistoryDataFilter
    {
        //  HistoryDataType filtri
        public string TypeStringSqlFilter { get; set; }

        //  DateTime filtri
        public string[] WhenDatetimeSqlFilter { get; set; }

        //email and sms data filter
        public string TargetStringSqlFilter { get; set; }
        public string FromStringSqlFilter { get; set; }
        /// <summary>
        /// Even the boolean field is filtered through a string, so all filters share one text form.
        /// </summary>
        public string UseSslBoolSqlFilter { get; set; }
        public string ToStringSqlFilter { get; set; }
        public string SubjectStringSqlFilter { get; set; }
        public string MessageStringSqlFilter { get; set; }
        public string MessageTypeStringSqlFilter { get; set; }
        public string MetadataKeyStringSqlFilter { get; set; }
        public string MetadataValueStringSqlFilter { get; set; }
        public string RelationStringSqlFilter { get; set; }
    }
}
