/*
 * Identifies a prototype by id and type for removed.
 */
using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class PrototypeRemovedRequest
    {
        public Guid PrototypeId { get; set; }
        public string PrototypeType { get; set; }
    }
}
