using System.Runtime.Serialization;
using RALROVO.Core.Access;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a request for project statistics modul.
    /// </summary>
    [SerializationGuid( "84DD3B58-65A1-4654-BB75-7F639B5B7C37" )]
    [DataContract( Name = "getProjectStats" )]
    public class GetProjectStatsRequest : OffsetAndCountRequest
    {
        /// <summary>
        /// Default name
        /// </summary>
        public override string DefaultName
        {
            // Name used by the custom XML serializer, distinct from the data contract name
            // "getProjectStats".
            get { return "getProjectStatsReq"; }
        }
    }
}
