using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu getHistory
    /// </summary>
    [DataContract(Name = "getHistoryRequest")]
    public class GetHistoryRequest : RequestWithDataPointId
    {
        /// <summary>
        /// Id poskytovatele předávajícího čas
        /// </summary>
        [DataMember(Name = "providerId")]
        public Guid ProviderId;

        /// <summary>
        /// HTTP(S) URL služby pro operaci s historiemi, uplatní se jen je-li je providerId prázdné
        /// </summary>
        [DataMember(Name = "forceUrl")]
        public string ForceUrl;

        /// <summary>
        /// Operační stav history serveru.
        /// </summary>
        [DataMember(Name = "historyState")]
        public string HistoryState;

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

        /// <summary>
        /// Odsazení v pořadí
        /// </summary>
        [DataMember(Name = "offset")]
        public int Offset;

        /// <summary>
        /// Maximální počet položek
        /// </summary>
        [DataMember(Name = "count")]
        public int Count;
    }
}
