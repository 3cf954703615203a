/*
 * Alarm query paged through OffsetAndCountRequest, with an optional start time and a PendingOnly
 * flag.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Time;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getAlarmsRequest" )]
    public class GetAlarmsRequest : OffsetAndCountRequest
    {
        /// <summary>
        /// EmitDefaultValue = false leaves "from" out of the serialized form while From is null.
        /// </summary>
        [DataMember( Name = "from", EmitDefaultValue = false )]
        public DateTime? From;

        [DataMember( Name = "pendingOnly" )]
        public Boolean PendingOnly;
    }
}
