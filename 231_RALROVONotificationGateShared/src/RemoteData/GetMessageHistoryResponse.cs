/*
 * Returns one page of history records and the next offset.
 */
using RALROVO.NotificationGate.Shared.Model;

namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class GetMessageHistoryResponse
    {
        public HistoryData[] Items { get; set; }
        public int NextOffset { get; set; }
    }
}
