/*
 * Declares local run services. Raising, cancelling, acknowledging and resetting an alarm each take
 * a log line, and acknowledging and resetting also take the acting identity. Alarm state changes
 * reach subscribers as the changed data point. A register of the locally running tasks is also
 * exposed.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Multithreading;
using RALROVO.SCADA.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Shared.Runtime
{
	public delegate void AlarmStateChangedDelegate(DataPoint dataPoint);
	public interface ILocalRunServices
	{
		event AlarmStateChangedDelegate OnAlarmStateChanged_LaunchedUnderSyncLockForAlarmAndBlockLock;
		void RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine);
		void CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine);
		void AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity);
		void ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(string logLine, IRalrovoIdentity identity);
		TaskRegister RunningLocalTasks { get; }
	}
}
