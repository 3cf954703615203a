/*
 * Request with a log record filter, and a response reporting how many records were deleted.
 */
namespace RALROVO.Audit.Shared
{
    public class DeleteLogRecordsInput
    {
        public LogRecordsFilter Filter { get; set; }
    }

    public class DeleteLogRecordsOutput
    {
        public long DeletedCount { get; set; }
    }
}
