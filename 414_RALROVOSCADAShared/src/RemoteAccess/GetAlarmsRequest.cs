using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract(Name = "getAlarmsRequest")]
    public class GetAlarmsRequest : OffsetAndCountRequest
    {
        /// <summary>
        /// Left out when null, so a missing value means no lower time bound.
        /// </summary>
        [DataMember(Name = "from", EmitDefaultValue = false)]
        public DateTime? From;

        /// <summary>
        /// Gets or sets a value indicating whether only alert in pending fault should be returned.
        /// </summary>
        [DataMember(Name = "pendingOnly")]
        public bool PendingOnly;
    }
}
