/*
 * Tracks one data point's alarm status through raise, acknowledge, memory reset and cancel
 * transitions, driven by its AlarmDefinition. Each transition first checks whether the definition
 * is disabled and, if so, wipes the status instead of applying the transition. A transition that
 * changes state records an event through the event register, then goes through the notification
 * method, which marks the parent data point changed and invokes subscribers. Methods with the
 * ReqSyncLock suffix expect the caller to hold the parent data point's alarm-and-block lock;
 * subscribing takes that lock itself. Generic alarms are evaluated separately into one combined
 * result and log text.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Db.Serialization;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data.GenericAlarms;
using RALROVO.SCADA.Shared.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("9F943320-8A6E-4323-B360-F76F29029E7E")]
	public class Alarm : IRalrovoSerializable
	{
		/// <summary>
		/// Owning data point: it supplies the lock, the Output value property, the project id and
		/// the path text used in event records.
		/// </summary>
		private DataPoint m_ParentDataPoint;
		private AlarmDefinition m_AlarmDefintion;
		private AlarmStatus m_AlarmStatus;
		/// <summary>
		/// DateTime.MinValue means no raise is pending; otherwise it is when the current raise
		/// began counting the definition's Delay.
		/// </summary>
		private DateTime m_DelayedAlarmStart;
		private List<IGenericAlarm> m_GenericAlarms;
		private DateTime m_LastChange;

		/// <summary>
		/// Backing delegate for the public event; it is invoked only from the notification method.
		/// </summary>
		private event AlarmStatusChangedDelegate AlarmStatusChangedWorker;

		/// <summary>
		/// When the callback is called, it is always back under the lock over the DataPoint collection (madatory for UI thread calls and quietly suggested for all other threads)..
		/// For UI threads, this means blocking the STA thread which can have some impact on performance. For this reason, event handlers should be as simple as possible
		/// because they block overall processing of data points.
		/// </summary>
		public event AlarmStatusChangedDelegate AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock
		{
			add
			{
				// Taking the same lock that notifications run under keeps subscription changes
				// from racing with a notification in progress.
				lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					AlarmStatusChangedWorker += value;
				}
			}

			remove
			{
				lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
				{
					AlarmStatusChangedWorker -= value;
				}
			}
		}

		public DateTime LastChange
		{
			get { return m_LastChange; }
		}

		public AlarmDefinition AlarmDefinition
		{
			get { return m_AlarmDefintion; }
			set { m_AlarmDefintion = value; }
		}

		/// <summary>- mandatory for all reads that need atomic read of Active and/or memory and/or Ack when determining effect of block; - suggested for all writes: lock only after ParentDataPoint lock</summary>
		public AlarmStatus AlarmStatus_ReqSyncLockForAlarmAndBlockLock
		{
			get { return m_AlarmStatus; }
			set
			{
				// Assigning an equal status raises no notification and does not mark the data
				// point changed.
				if (m_AlarmStatus != value)
				{
					m_AlarmStatus = value;
					LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				}
			}
		}

		public List<IGenericAlarm> GenericAlarms
		{
			get { return m_GenericAlarms; }
			set { m_GenericAlarms = value; }
		}

		public void InitStatus_UseJustOnStartup(AlarmStatus status)
		{
			// Unlike the property setter, this neither notifies subscribers nor marks the parent
			// data point changed.
			m_AlarmStatus = status;
		}

		public Alarm(DataPoint parentDataPoint)
		{
			m_ParentDataPoint = parentDataPoint;
			m_AlarmDefintion = AlarmDefinition.Default;
			m_AlarmStatus = AlarmStatus.NoAlarm;
			m_DelayedAlarmStart = DateTime.MinValue;
			m_LastChange = DateTime.UtcNow;
		}

		public void SetupOnStart()
		{
			m_LastChange = DateTime.UtcNow;
		}

		private void LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
		{
			if (m_ParentDataPoint != null)
			{
				m_ParentDataPoint.SetChange();
			}

			if (AlarmStatusChangedWorker != null)
			{
				AlarmStatusChangedWorker(m_ParentDataPoint, m_AlarmStatus);
			}
		}

		/// <summary>
		/// Returns true when the definition is disabled, after resetting status, pending delay and
		/// LastChange; every public transition then returns without doing anything else.
		/// </summary>
		private bool ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()
		{
			if (!m_AlarmDefintion.Enabled)
			{
				//normally not required, but as an optimization, there's no need to store the state if it was not active
				bool neededToForceNotification = m_AlarmStatus.State != AlarmState.Ok;

				m_AlarmStatus = AlarmStatus.NoAlarm;
				m_DelayedAlarmStart = DateTime.MinValue;
				// LastChange is set to DateTime.MinValue here, not to the current time.
				m_LastChange = DateTime.MinValue;

				if (neededToForceNotification)
					LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();

				return true;
			}

			return false;
		}

		public void RaiseAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, IEventSystemRegister eventSystems)
		{
			if (ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()) return;

			// Only a non-active alarm is raised; calling again while active changes nothing, so
			// OccurredTime and IncidentId keep their values from the first occurrence.
			if ((m_AlarmStatus.State & AlarmState.Active) != AlarmState.Active)
			{
				DateTime now = DateTime.UtcNow;

				// Example: Delay of 5 s and first call at t=0 records the start; a call at t=3
				// does nothing; a call at t=5 activates. With a zero Delay the first call
				// activates.
				if (m_DelayedAlarmStart == DateTime.MinValue)
					m_DelayedAlarmStart = now;

				if (m_DelayedAlarmStart + m_AlarmDefintion.Delay <= now)
				{
					//When delay expires, lets add the memory
					if (m_AlarmDefintion.MemoryEnabled)
					{
						m_AlarmStatus.State |= AlarmState.Memory;

						// MemoryAppearedTime keeps the first appearance across repeated
						// activations until a memory reset clears it.
						if (m_AlarmStatus.MemoryAppearedTime == DateTime.MinValue)
							m_AlarmStatus.MemoryAppearedTime = now;
					}

					m_AlarmStatus.State |= AlarmState.Active;
					m_AlarmStatus.User = "SYSTEM";
					m_AlarmStatus.Importance = m_AlarmDefintion.Importance;
					m_AlarmStatus.OccurredTime = now;
					m_AlarmStatus.LogLine = logLine;
					// Every activation gets a fresh incident id.
					m_AlarmStatus.IncidentId = Guid.NewGuid();
					m_LastChange = now;

					// "N/A" and no unit are reported when the data point has no Output property.
					object val = "N/A";
					string valUnit = string.Empty;

					DPValueProperty output = m_ParentDataPoint.GetValueProperty("Output");
					if (output != null)
					{
						val = output.GetValue();
						valUnit = output.Unit;
					}

					// The record is built lazily by the lambda; a non-blank unit gets a leading
					// space, so a value of 42 with unit bar reads "42 bar".
					eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
						() => EventRecord.NewSystem("ALR_STATE", "Alarm occurred on \"{0}\". Value: \"{1}{2}\"",
							m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint),
							val, string.IsNullOrWhiteSpace(valUnit) ? string.Empty : $" {valUnit}"));

					LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				}
			}
		}

		public void AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, IRalrovoIdentity identity, IEventSystemRegister eventSystems)
		{
			if (ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()) return;

			// Acknowledging works on an active alarm, or on a memorized inactive one when the
			// definition keeps acknowledgement for memory.
			if ((m_AlarmStatus.State & AlarmState.Active) == AlarmState.Active ||
				(m_AlarmDefintion.KeepAcknowledgeWhenNonActiveMemory && (m_AlarmStatus.State & AlarmState.Memory) == AlarmState.Memory))
			{
				// A DateTime.MinValue acknowledge time means not yet acknowledged; repeat
				// acknowledgements leave the first user and time in place.
				if (m_AlarmStatus.AcknowledgedTime == DateTime.MinValue)
				{
					m_AlarmStatus.State |= AlarmState.Acknowledged;
					m_AlarmStatus.User = identity.Name;
					m_AlarmStatus.AcknowledgedTime = DateTime.UtcNow;
					m_AlarmStatus.LogLine = logLine;
					m_LastChange = m_AlarmStatus.AcknowledgedTime;

					eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
						() => EventRecord.New(identity, "ALR_OP", "Alarm acknowledged on \"{0}\".",
							m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));

					// The data point is told of the acknowledgement before subscribers are
					// notified.
					m_ParentDataPoint.OnAlarmAcknowledged_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
					LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				}
			}
		}

		public void ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock(string logLine, IRalrovoIdentity identity, IEventSystemRegister eventSystems)
		{
			if (ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()) return;

			// Memory can be reset only after the alarm stopped being active; an active alarm keeps
			// its memory.
			if ((m_AlarmStatus.State & AlarmState.Active) != AlarmState.Active && (m_AlarmStatus.State & AlarmState.Memory) == AlarmState.Memory)
			{
				//Do not reset Acknowledge, it will disappear just after the state is set to Normal...

				m_AlarmStatus.State = AlarmState.Ok;
				m_AlarmStatus.User = identity.Name;
				// Clearing this lets the next activation record a new memory appearance time.
				m_AlarmStatus.MemoryAppearedTime = DateTime.MinValue;
				m_AlarmStatus.LogLine = logLine;
				m_LastChange = DateTime.UtcNow;

				eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
						() => EventRecord.New(identity, "ALR_OP", "Alarm reset on \"{0}\"",
							m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));

				m_ParentDataPoint.OnAlarmReset_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
			}
		}

		public void CancelAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, IEventSystemRegister eventSystems)
		{
			if (ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()) return;

			// Resetting the pending start even when the alarm is not active makes a delayed raise
			// start counting again from the next RaiseAlarm call.
			m_DelayedAlarmStart = DateTime.MinValue;

			if ((m_AlarmStatus.State & AlarmState.Active) == AlarmState.Active)
			{
				// With KeepAcknowledgeWhenNonActiveMemory and memory set, the Acknowledged flag
				// survives; otherwise it is removed together with Active.
				if (m_AlarmDefintion.KeepAcknowledgeWhenNonActiveMemory &&
					(m_AlarmStatus.State & AlarmState.Memory) == AlarmState.Memory)
				{
					//if in memory, only remove the Active state
					m_AlarmStatus.State &= ~AlarmState.Active;
				}
				else
				{
					m_AlarmStatus.State &= ~(AlarmState.Active | AlarmState.Acknowledged);
				}

				m_AlarmStatus.Importance = 0;
				m_AlarmStatus.User = "SYSTEM";
				m_AlarmStatus.OccurredTime = DateTime.MinValue;
				// AcknowledgedTime is cleared in both branches, so where the Acknowledged flag is
				// kept its time reads DateTime.MinValue.
				m_AlarmStatus.AcknowledgedTime = DateTime.MinValue;
				m_AlarmStatus.LogLine = logLine;
				m_LastChange = DateTime.UtcNow;

				eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
					() => EventRecord.NewSystem("ALR_STATE", "Alarm disappeared on \"{0}\"",
						m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));

				LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
			}
		}

		/// <summary>
		/// Returns null when no generic alarms are configured, otherwise true if any one reports
		/// active.
		/// </summary>
		public bool? CheckGenericAlarmsActive(DataPoint dataPoint, out string logText)
		{
			if (m_GenericAlarms != null && m_GenericAlarms.Count > 0)
			{
				bool result = false;
				StringBuilder log = new StringBuilder();

				foreach (IGenericAlarm ga in m_GenericAlarms)
				{
					string gaLog;
					// The non-short-circuit |= calls IsActive on every generic alarm, so all of
					// them contribute log text.
					result |= ga.IsActive(dataPoint, out gaLog);

					//LOG MESSAGES FROM ALARMS
					if (!string.IsNullOrEmpty(gaLog))
					{
						// Non-empty logs are joined with "; "; logs "a", "" and "b" give "a; b".
						if (log.Length > 0) log.Append("; ");
						log.Append(gaLog);
					}
				}

				logText = log.ToString();
				return result;
			}
			else
			{
				logText = string.Empty;
				return null;
			}
		}

		public bool IsAnyGenericAlarmActive(DataPoint dataPoint, out string logText)
		{
			bool? tmp = CheckGenericAlarmsActive(dataPoint, out logText);
			// No configured generic alarms counts as inactive.
			return tmp == null ? false : tmp.Value;
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}]", m_AlarmStatus, m_AlarmDefintion);
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
		}

		public string DefaultName
		{
			get { return "alarm"; }
		}

		public void ReadFrom(IReader reader)
		{
			m_AlarmDefintion = reader.ReadObject<AlarmDefinition>("http://dev.vendor.example/scada/datapoints", "def");
			m_AlarmStatus = reader.ReadObject<AlarmStatus>("http://dev.vendor.example/scada/datapoints", "status");

			IList<IRalrovoSerializable> deserializedAlarms = reader.ReadListOfAbstractObjects("http://dev.vendor.example/scada/datapoints", "galrs", "ga", null);
			// When no list is stored, the existing generic alarms are kept; entries that are not
			// IGenericAlarm are added as null.
			if (deserializedAlarms != null)
			{
				m_GenericAlarms = new List<IGenericAlarm>();
				foreach (IRalrovoSerializable a in deserializedAlarms)
				{
					m_GenericAlarms.Add(a as IGenericAlarm);
				}
			}
		}

		public void WriteTo(IWriter writer)
		{
			bool omitDefinition = false;

			// OmitDefinitionProps set in the serialization parameters skips the definition and
			// generic alarms; the status is always written.
			SerializationParameters p = writer.SerializationParameters;
			if (p != null)
				omitDefinition = p.GetData("OmitDefinitionProps", omitDefinition);

			if (!omitDefinition)
			{
				writer.WriteObject("http://dev.vendor.example/scada/datapoints", "def", m_AlarmDefintion);

				if (m_GenericAlarms != null)
				{
					writer.WriteListOfAbstractObjects<IGenericAlarm>("http://dev.vendor.example/scada/datapoints", "galrs", "ga", m_GenericAlarms);
				}
			}

			writer.WriteObject("http://dev.vendor.example/scada/datapoints", "status", m_AlarmStatus);
		}
	}
}
