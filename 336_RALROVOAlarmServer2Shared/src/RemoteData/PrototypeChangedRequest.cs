using System;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    /// <summary>
    /// Tells the server that a prototype changed elsewhere; the type is needed together with the
    /// id.
    /// </summary>
    public class PrototypeChangedRequest
    {
        public Guid PrototypeId { get; set; }
        public string PrototypeType { get; set; }
        /// <summary>
        /// If true, then server will run the SET immediately, despite an interval for checking changes. This property is recommended for UI clients.
        /// </summary>
        public bool DoItImmediately { get; set; }

        /// <summary>
        /// This value defines an interval in which HSAS will not generate actions and won't store history changes, which will avoid to process Flapping.
        /// </summary>
        public TimeSpan? TimeSpanForSkippingActions { get; set; }
    }
}
