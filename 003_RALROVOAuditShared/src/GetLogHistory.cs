/*
 * A paged log history query by filter, offset and count, and the matching page of log records with
 * the offset for the next page.
 */
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class GetLogHistoryInput
    {
        public LogRecordsFilter Filter { get; set; }
        public int Offset { get; set; }
        public int Count { get; set; }
    }

    public class GetLogHistoryOutput
    {
        public int NextOffset;

        public List<LogRecord> History;
    }
}
