using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu deleteHistoryRequest
    /// </summary>
    [DataContract(Name = "deleteHistoryRequest")]
    public class DeleteHistoryRequest : RequestWithDataPointId
    {
        /// <summary>
        /// Id poskytovatele předávajícího čas
        /// Id zařízení, pro které se mají záznamy historie vyžádat
        /// </summary>
        [DataMember(Name = "providerId")]
        public Guid ProviderId;

        /// <summary>
        /// Mají se smazat jen historie vztažené k datovému bodu nebo i proměnné?
        /// </summary>
        [DataMember(Name = "deleteVariable")]
        public bool DeleteVariable;

        /// <summary>
        /// Odkdy od kdy.
        /// </summary>
        [DataMember(Name = "from")]
        public DateTime From;

        /// <summary>
        /// Doku do kdy.
        /// </summary>
        [DataMember(Name = "to")]
        public DateTime To;
    }
}
