/*
 * Message text to preview, optionally tied to a group and a graph.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessagePreviewRequest
    {
        public string Message { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? GraphId { get; set; }
    }
}
