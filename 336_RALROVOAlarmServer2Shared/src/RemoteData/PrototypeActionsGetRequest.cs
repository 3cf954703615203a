/*
 * Prototype actions query by optional id and earliest change time.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PrototypeActionsGetRequest
    {
        public Nullable<Guid> PrototypeId { get; set; }
        public Nullable<DateTime> LastChangeFrom { get; set; }
    }
}
