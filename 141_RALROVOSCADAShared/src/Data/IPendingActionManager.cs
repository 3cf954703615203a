using System;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// An object to control whether an action can be executed according to <em>Minimum Time Between Executions</em>.
    /// </summary>
    public interface IPendingActionManager
    {
        /// <summary>
        /// Returns <c>True</c> if this <c>action</c> is still active (and shall wait before another action is carried out).
        /// </summary>
        /// <param name="utcNow">The current date and time, preferably in UTC format.</param>
        /// <param name="actionName">The action to check.</param>
        /// <returns>True if the pending manager still requests to wait before the specific action can be executed; false otherwise.</returns>
        bool StillActive(DateTime utcNow, string actionName);
    }
}
