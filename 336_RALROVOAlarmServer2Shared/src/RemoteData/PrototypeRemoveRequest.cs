/*
 * Names the prototype to remove by id and type string.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PrototypeRemoveRequest
    {
        public Guid PrototypeId { get; set; }
        public string PrototypeType { get; set; }
    }
}
