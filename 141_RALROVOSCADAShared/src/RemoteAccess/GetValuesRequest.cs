using System;
using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Time;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a request for client to get actual values of variable properties.
    /// </summary>
    [DataContract( Name = "getValuesRequest" )]
    public class GetValuesRequest : RequestWithProjectId
    {
        /// <summary>
        /// Represents an array of property names to serialize.
        /// </summary>
        [DataMember( Name = "propNamesToSerialize" )]
        public string[] PropNamesToSerialize;

        /// <summary>
        /// Represents an array of DataPointsOfProject
        /// </summary>
        [DataMember( Name = "dps" )]
        public DataPointsOfProject[] DataPoints;

        /// <summary>
        /// Represents a offset (skip).
        /// </summary>
        [DataMember( Name = "offset" )]
        public int Offset;

        /// <summary>
        /// Represents a count (take).
        /// </summary>
        [DataMember( Name = "count" )]
        public int Count;

        /// <summary>
        /// Represents a state of server
        /// </summary>
        [DataMember( Name = "serverState" )]
        public string ServerState;

        /// <summary>
        /// Represents a time limit of change of val. properties to be resend.
        /// </summary>
        [DataMember( Name = "changeTimeLimit" )]
        public DateTime ChangeTimeLimit = DateTimeHelper.UtcMin;
    }
}
