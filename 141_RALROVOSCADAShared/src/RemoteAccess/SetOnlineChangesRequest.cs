using System;
using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a request of client to set online change for every downloaded project.
    /// </summary>
    [DataContract( Name = "onlineChangeRequest" )]
    public class OnlineChangeRequest
    {
        /// <summary>
        /// Represents a identifier of variable data point.
        /// </summary>
        [DataMember( Name = "dpId" )]
        public Guid DpId;

        /// <summary>
        /// Represents a configuration of blocks.
        /// </summary>
        [DataMember( Name = "blockSettings" )]
        public BlockSettings BlockSettings;
    }
	
	/// <summary>
    /// Represents a set of a setting of blocks.
    /// </summary>
    [DataContract(Name="blockSettings")]
    public class BlockSettings
    {
       /// <summary>
        /// Represents a configutation of blocks.
        /// </summary>
        [DataMember(Name="blocks")]
        public BlockConfiguration Blocks;
    }

    /// <summary>
    /// Represents a request of client to set online changes for variable data points.
    /// </summary>
    [DataContract( Name = "setOnlineChangesRequest" )]
    public class SetOnlineChangesRequest : RequestWithProjectId
    {
        /// <summary>
        /// Represents a requests for online changes.
        /// </summary>
        [DataMember( Name = "requests" )]
        public OnlineChangeRequest[] Requests;
    }
}
