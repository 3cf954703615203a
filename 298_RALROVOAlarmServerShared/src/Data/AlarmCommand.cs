using System;

namespace RALROVO.AlarmServer.Shared.Data
{
    /// <summary>
    /// Specifies alarm commands.
    /// </summary>
    [Flags]
    public enum AlarmCommand
    {
        /// <summary>
        /// No command.
        /// </summary>
        NoCommand = 0,

        /// <summary>
        /// Acknowledge command.
        /// </summary>
        Acknowledge = 1,

        /// <summary>
        /// Reset command.
        /// </summary>
        Reset = 2,

        // Commands on the alarm points the server drives from client activity (253's ControllingClients).
        SetStateChange = 4,
        SetAckInform = 8,
        DeleteAckInform = 16
    }
}
