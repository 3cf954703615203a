/*
 * Returns the template id, nullable like MessageTemplate's own id.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessageTemplateSetResponse
    {
        public Nullable<Guid> MessageTemplateId { get; set; }
    }
}
