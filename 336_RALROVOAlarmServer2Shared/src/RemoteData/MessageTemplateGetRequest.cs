/*
 * Template query by optional id and earliest last-change time.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessageTemplateGetRequest
    {
        public Nullable<Guid> MessageTemplateId { get; set; }
        public Nullable<DateTime> LastChangeFrom { get; set; }
    }
}
