/*
 * Plain request and response pair for adding log records, with no JSON key mapping.
 */
using System.Collections.Generic;

namespace RALROVO.Audit.Shared
{
    public class AddLogRecordsInput
    {
        public List<LogRecord> Records { get; set; }
    }

    public class AddLogRecordsOutput
    {
        public bool Result { get; set; }
    }
}
