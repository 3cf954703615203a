namespace RALROVO.Core.Rest.RemoteData
{
    using System;

    /// <summary>
    /// Specific ping request for a component.
    /// </summary>
    public class PingInput
    {
        /// <summary>
        /// Optional property (default false) which will guard that bool {IsReady} will return timely state (which will be different, because initialization of a particular service might be a heavy operation).
        /// </summary>
        public bool ReadyCheck { get; set; }
    }

    /// <summary>
    /// Specific ping result container from a component.
    /// </summary>
    public class PingOutput
    {
        /// <summary>
        /// All fields are nullable, so a component can leave out any value it does not report.
        /// </summary>
        public DateTime? CurrentTimeUTC { get; set; }
        public bool? IsReady { get; set; }
        public string Version { get; set; }
        public string Message { get; set; }
    }
}
