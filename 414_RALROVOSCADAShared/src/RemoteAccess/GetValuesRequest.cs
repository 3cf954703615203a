using RALROVO.Core.Time;
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu getValues
    /// </summary>
    [DataContract(Name = "getValuesRequest")]
    public class GetValuesRequest : RequestWithProjectId
    {
        /// <summary>
        /// Jména serializovaných proměnných
        /// </summary>
        [DataMember(Name = "propNamesToSerialize")]
        public string[] PropNamesToSerialize;

        /// <summary>
        /// Datové body jednotlivých projektů
        /// </summary>
        [DataMember(Name = "dps")]
        public DataPointsOfProject[] DataPoints;

        /// <summary>
        /// Odsazení
        /// </summary>
        [DataMember(Name = "offset")]
        public int Offset;

        /// <summary>
        /// Maximální počet naplněných hodnot
        /// </summary>
        [DataMember(Name = "count")]
        public int Count;

        /// <summary>
        /// Vlastní stav při požadavku, se kterým se srovnává vlastnost changed
        /// </summary>
        [DataMember(Name = "serverState")]
        public string ServerState;

        /// <summary>
        /// Časové omezení minimální změněného času
        /// </summary>
        [DataMember(Name = "changeTimeLimit")]
        public DateTime ChangeTimeLimit = DateTimeHelper.UtcMin;
    }
}
