/*
 * Request for server statistics whose only field of its own is a monitoring flag.
 */
using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu getServerStat
    /// </summary>
    [DataContract(Name = "getServerStatsRequest")]
    public class GetServerStatsRequest : RequestBase
    {
        /// <summary>
        /// When this member is missing from the input, the bool keeps its default of false.
        /// </summary>
        [DataMember(Name = "includeServerMonitoring")]
        public bool IncludeServerMonitoring;
    }
}
