/*
 * Template id to remove, nullable, so it may arrive unset.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class MessageTemplateRemoveRequest
    {
        public Nullable<Guid> MessageTemplateId { get; set; }
    }
}
