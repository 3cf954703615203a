using System;
using RALROVO.NotificationLibrary.Shared.Prototype;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    /// <summary>
    /// Insert or update of one actions prototype, with the same timing options as the group set
    /// request.
    /// </summary>
    public class PrototypeActionsSetRequest
    {
        public PrototypeActions Prototype { get; set; }

        /// <summary>
        /// If true, then server will run the SET immediately, despite an interval for checking changes. This property is recommended for UI clients
        /// </summary>
        public bool DoItImmediately { get; set; }

        /// <summary>
        /// This value defines an interval in which HSAS will not generate actions and won't store history changes, which will avoid to process Flapping
        /// </summary>
        public TimeSpan? TimeSpanForSkippingActions { get; set; }
    }
}
