namespace RALROVO.Core.Rest.RemoteData
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Credentials object which will be take as a optional input for Diag Ping service.
    /// Credentials gonna be shaped by special secure tool and be hard-coded in the source code of a caller.
    /// </summary>
    /// <remarks>
    /// This is just API, while Servers DiagnosticsPinger (within the Service Host AKA Container) must implement functionality.
    /// </remarks>
    [Obsolete("Temporary class. Probably ServerCredentials class will be used.")]
    public class DiagPingInputCred
    {
        /// <summary>
        /// Name of the caller.
        /// </summary>
        [DataMember(Name = "n", EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// Password based on Name and special formula.
        /// </summary>
        [DataMember(Name = "p", EmitDefaultValue = false)]
        public string Password { get; set; }
        /// <summary>
        /// Alternative to the Name and Password.
        /// Token compares to `[ Name with dots as ": " ] + [ Password with dots as ": " ]`
        /// </summary>
        [DataMember(Name = "t", EmitDefaultValue = false)]
        public string Token { get; set; }
    }

    /// <summary>
    /// Input for the diagnostic ping service.
    /// </summary>
    public class DiagPingInput
    {
        /// <summary>
        /// Credentials object, which might be optional (in case when it is not present, basic results will be returned).
        /// </summary>
        public DiagPingInputCred Cred { get; set; }

        /// <summary>
        /// Option how many levels of DiagnosticPing should be performed.
        /// Value {all} means maximal possible depth (ping of the full architecture).
        /// Value {0} means do not perform any 2nd level ping. 
        /// </summary>
        public int MaxDepth { get; set; }

        /// <summary>
        /// Option 1: timout not supported by a service (all data should be collected as soon as possible).
        /// Option 2: each 2nd level pings canceled after that time, showing availability data based on that.
        /// </summary>
        public DateTime TimeoutAfterUTC { get; set; }

        /// <summary>
        /// Special data which must not been provided by a caller - just Endpoints are trusted.
        /// This data structure works to secure that.
        /// </summary>
        public DiagPingInputInternal InternalInfo { get; set; }
    }


    /// <summary>
    /// Output of a diagnostic ping for one node, with its child nodes in SubServices.
    /// </summary>
    public class DiagPingOutput
    {
        public string Type { get; set; }
        public string Id { get; set; }
        public DateTime CurrentTimeUTC { get; set; }
        public bool IsReady { get; set; }
        public string Message { get; set; }
        public DiagPingOutputForAdmin AdminInfo { get; set; }
        /// <summary>
        /// Each child DiagPingOutput should contain Id with tho following content: Id must be empty, whole architecture should be a list of nodes (with 1 depth level).
        /// It also makes it possible to detect double or recursive calls.
        /// </summary>
        public List<DiagPingOutputInfo> SubServices { get; set; }
    }

    /// <summary>
    /// A child ping entry that adds whether the target replied in time and how long the ping took.
    /// </summary>
    public class DiagPingOutputInfo : DiagPingOutput
    {
        /// <summary>
        /// If a Target doesn't reply in the specified (during the ping) time period, then PingOk is false.
        /// </summary>
        public bool PingOk { get; set; }

        /// <summary>
        /// If a Target doesn't reply in the specified (during the ping) time period, then specified time is written down in that field.
        /// </summary>
        public TimeSpan DiagPingDuration { get; set; }
    }

    /// <summary>
    /// Data that only endpoints fill in, not callers; CalledPings records source-to-target calls.
    /// </summary>
    public class DiagPingInputInternal
    {
        /// <summary>
        /// List of details about DiagPing calls might be handled after the data has been read and sent to the source.
        /// There could be background threads (what is prepared now in a ready to use Diagnostics library!), which wont be reflected in that DiagPing operation,
        /// which may resulted incorrect answer as a result (eg. a service will just return and wait for the background iteration to be finished).
        /// </summary>
        public List<DiagPingInputSourceToTarget> CalledPings { get; set; }
    }

    /// <summary>
    /// One recorded ping call from a source to a target.
    /// </summary>
    public class DiagPingInputSourceToTarget
    {
        public string SourceType { get; set; }
        public string SourceId { get; set; }
        public string TargetType { get; set; }
        public string TargetId { get; set; }
    }


    /// <summary>
    /// Build and runtime details of a node, meant for administrators; every field is optional.
    /// </summary>
    public class DiagPingOutputForAdmin
    {
        public string Version { get; set; }
        public DateTime? BuildTime { get; set; }
        public DateTime? StartTime { get; set; }
        public Guid? RuntimeId { get; set; }
    }
}
