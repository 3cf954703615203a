using System;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Specifies additional alarm record data.
    /// </summary>
    [Flags]
    public enum RecordFlags
    {
        /// <summary>
        /// No known flag is set.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The record was updated afterwards.
        /// </summary>
        Updated = 1,

        /// <summary>
        /// The AlarmServer was stopped without any notification.
        /// </summary>
        AlarmServerRestarted = 2,

        /// <summary>
        /// The associated client was closed without disposing the AlarmPoint object.
        /// </summary>
        ClientReconnected = 4,

        // Set by the server: a record it makes itself, and a state forced at load (253).
        EventIsFullPayload = 8,
        PresentChangeForced = 16
    }
}
