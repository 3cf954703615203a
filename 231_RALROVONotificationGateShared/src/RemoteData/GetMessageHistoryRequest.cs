/*
 * Adds optional page size and offset to the history filter fields.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class GetMessageHistoryRequest : Model.HistoryDataFilter
    {
        public int? Count { get; set; }
        public int? Offset { get; set; }
    }
}
