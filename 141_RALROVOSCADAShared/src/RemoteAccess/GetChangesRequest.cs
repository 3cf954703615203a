/*
 * Request message naming the time from which changes are wanted, on top of the inherited
 * OffsetAndCountRequest members.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "getChangesRequest")]
    public class GetChangesRequest : OffsetAndCountRequest
    {
        [DataMember(Name = "changesSince")]
        public DateTime ChangesSince;
    }
}
