/*
 * Declares the alarm operations of a local run: raise, cancel, acknowledge and reset, each taking
 * a log line. It also exposes an event that hands a DataPoint to subscribers, and a register of
 * running tasks.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Multithreading;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.Runtime
{
    public delegate void AlarmStateChangedDelegate(DataPoint dataPoint);

    public interface ILocalRunServices
    {
        event AlarmStateChangedDelegate OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock;

        void RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine);
        void CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine);
        /// <summary>
        /// Acknowledge and reset also take the acting identity, and each has an overload that adds
        /// a force flag.
        /// </summary>
        void AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity);
        void ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity);
        void AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity, bool forceAcknowledge);
        void ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity, bool forceReset);

        TaskRegister RunningLocalTasks { get; }
    }
}
