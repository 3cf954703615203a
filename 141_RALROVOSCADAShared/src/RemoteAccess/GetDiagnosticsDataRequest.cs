using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a GetDiagnosticsData request of client.
    /// </summary>
    [DataContract(Name = "getDiagnosticsDataRequest")]
    public class GetDiagnosticsDataRequest : RequestWithProjectId
    {
        /// <summary>
        /// =true, chci data jen pro stavy s chybami
        /// </summary>
        [DataMember(Name = "problemsOnly")]
        public bool ProblemsOnly;

        /// <summary>
        /// Left null, these limits are sent as null rather than a number.
        /// </summary>
        [DataMember(Name = "maxLevel")]
        public int? MaxLevel;

        [DataMember(Name = "maxLevelFromDatapoints")]
        public int? MaxLevelFromDatapoints;
    }
}
