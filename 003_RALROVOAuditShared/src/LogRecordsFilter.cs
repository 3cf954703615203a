/*
 * Selects log records by level and by a time range whose bounds are non-nullable, so both are
 * always present.
 */
using System;

namespace RALROVO.Audit.Shared
{
    public class LogRecordsFilter
    {
        public LogRecordLevel Level { get; set; }
        public DateTime UtcFrom { get; set; }
        public DateTime UtcTo { get; set; }
    }
}
