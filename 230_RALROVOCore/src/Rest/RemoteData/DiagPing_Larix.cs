/*
 * Data shapes for a diagnostic ping that can fan out to other services. The input carries
 * credentials, a depth limit, a UTC deadline and a list of source-to-target pings already made.
 * The output describes one service and its readiness, optional admin details, and a list of
 * sub-service results. Each sub-service entry is itself a DiagPingOutput with SubServices, so
 * results form a tree.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Core.Rest.RemoteData
{
    #region DTOs
    /// <summary>
    /// The DataMember attributes declare the short names n, p and t. EmitDefaultValue=false asks
    /// serializers that honor it to omit null values.
    /// </summary>
    [Obsolete("Temporary class. Probably ServerCredentials class will be used.")]
    public class DiagPingInputCred
    {
        //Login
        [System.Runtime.Serialization.DataMember(Name = "n", EmitDefaultValue = false)]
        public string Name { get; set; }

        //Password
        [System.Runtime.Serialization.DataMember(Name = "p", EmitDefaultValue = false)]
        public string Password { get; set; }

        //Token
        [System.Runtime.Serialization.DataMember(Name = "t", EmitDefaultValue = false)]
        public string Token { get; set; }
    }

    public class DiagPingInput 
    {
        public DiagPingInputCred Cred { get; set; }

        public int MaxDepth { get; set; }

        public DateTime TimeoutAfterUTC { get; set; }

        public DiagPingInputInternal InternalInfo { get; set; }
    }

    public class DiagPingOutput
    {
        public string Type { get; set; }

        public string Id { get; set; }

        public DateTime CurrentTimeUTC { get; set; }

        public bool IsReady { get; set; }

        public string Message { get; set; }

        public DiagPingOutputForAdmin AdminInfo { get; set; }

        public List<DiagPingOutputInfo> SubServices { get; set; }
    }

    /// <summary>
    /// Adds whether pinging that sub-service succeeded and how long the ping took.
    /// </summary>
    public class DiagPingOutputInfo : DiagPingOutput
    {       
        public bool PingOk { get; set; }

        public TimeSpan DiagPingDuration { get; set; }
    }

    public class DiagPingInputInternal
    {
        /// <summary>
        /// Each entry records one ping by the type and id of its caller and its target.
        /// </summary>
        public List<DiagPingInputSourceToTarget> CalledPings { get; set; }
    }

    public class DiagPingInputSourceToTarget
    {
        public string SourceType { get; set; }

        public string SourceId { get; set; }

        public string TargetType { get; set; }

        public string TargetId { get; set; }

    }

    public class DiagPingOutputForAdmin
    {
        public string Version { get; set; }

        public DateTime? BuildTime { get; set; }

        public DateTime? StartTime { get; set; }

        public Guid? RuntimeId { get; set; }
    }
    #endregion
}
