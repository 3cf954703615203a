using System;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Specifies alarm states.
    /// </summary>
    [Flags]
    public enum State
    {
        /// <summary>
        /// The state is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// No alarm active.
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Alarm is active.
        /// </summary>
        Active = 2,

        /// <summary>
        /// Alarm is acknowledged.
        /// </summary>
        Acknowledged = 4,

        /// <summary>
        /// Alarm is in alarm memory. Memory does not mean that the alarm has recently returned from ok
        /// to active or
        /// active to ok.
        /// </summary>
        Memory = 8,

        // States of the alarm points the server drives itself from client activity (253's
        // ControllingClients: reconfigured, client reporting, client silent).
        Warning = 16,
        Error = 32,
        UsedByServer = 64,
        Free = 128
    }
}
