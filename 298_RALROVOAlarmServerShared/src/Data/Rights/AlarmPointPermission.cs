using System;

namespace RALROVO.AlarmServer.Shared.Data.Rights
{
    /// <summary>
    /// Specifies alarm additional alarm point permissions.
    /// </summary>
    public enum AlarmPointPermission
    {
        /// <summary>
        /// None.
        /// </summary>
        Nothing,

        /// <summary>
        /// View.
        /// </summary>
        View,

        /// <summary>
        /// Change Global Server Alarm Actions.
        /// </summary>
        ChangeGenericState,

        /// <summary>
        /// Acknowledge.
        /// </summary>
        Acknowledge,

        /// <summary>
        /// Delete from Alarm Memory.
        /// </summary>
        ResetMemory,

        /// <summary>
        /// Change Local Alarm Actions.
        /// </summary>
        ChangeApplicationDependentData
    }
}
