using System;
using System.Runtime.Serialization;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Provides information about an Alarm Server.
    /// </summary>
    [DataContract]
    public struct ServerInfo
    {
        /// <summary>
        /// Gets/sets the running instance ID.
        /// </summary>
        [DataMember]
        public Guid RunningInstanceId;

        /// <summary>
        /// Gets/sets the start time.
        /// </summary>
        [DataMember]
        public DateTime StartTime;
    }
}
