/*
 * Filters data points down to those whose alarm changed at or after a given time, optionally
 * keeping only alarms whose state is not Ok. A match is reported as a one-element array that
 * carries the alarm status. GetAlarmStatus later pulls that status back out of the result array.
 */
using System;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Server.Alarms
{
	internal struct AlarmsDataFilterSuitabilityResult : ISuitabilityResult
	{
        public AlarmStatus AlarmStatus;

        public AlarmsDataFilterSuitabilityResult(AlarmStatus alarmStatus)
		{
            AlarmStatus = alarmStatus;				
		}

		#region ISuitabilityResult Members

		public int? ReferenceId
		{
			get { return null; }
		}

		#endregion
	}

	internal class AlarmsDataFilter : IDataFilter
	{
		private DateTime m_ChangesFrom;
		private bool m_PendingOnly;

		public AlarmsDataFilter(DateTime changesFrom, bool pendingOnly)
		{
			m_ChangesFrom = changesFrom;
			m_PendingOnly = pendingOnly;
		}

		#region IDataFilter Members

		public ISuitabilityResult[] IsSuitable(DataPoint dp)
		{
			var alarm = dp.Alarm;
			// A point with no alarm, or whose last change is earlier than the cutoff, is rejected
			// before the lock is taken; a change exactly at the cutoff passes.
			if (alarm == null || alarm.LastChange < m_ChangesFrom)
			{
				return null;
			}
            
			// The status is read inside the data point's lock, as the property's name requires.
			lock (dp.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
			{
				if (!m_PendingOnly || (m_PendingOnly && alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock.State != AlarmState.Ok))
				{
					return new ISuitabilityResult[] { new AlarmsDataFilterSuitabilityResult(alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock) };
				}
			}

			return null;
		}

        internal static AlarmStatus GetAlarmStatus(ISuitabilityResult[] suitabilityResult)
        {
            if (suitabilityResult != null)
                for (int i = 0; i < suitabilityResult.Length; i++)
                {
                    if (suitabilityResult[i] is AlarmsDataFilterSuitabilityResult)
                    {
                        return ((AlarmsDataFilterSuitabilityResult)suitabilityResult[i]).AlarmStatus;
                    }
                }
            // With a null array or no matching entry, NoAlarm is returned.
            return RALROVO.SCADA.Shared.Data.AlarmStatus.NoAlarm;
        }

		#endregion
	}
}
