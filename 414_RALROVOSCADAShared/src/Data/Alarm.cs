/*
 * Tracks the alarm state of one data point through four operations: raising after an optional
 * delay, acknowledging, resetting memory and cancelling. Each operation updates the AlarmStatus,
 * records an event through the event system, marks the parent data point changed and notifies
 * subscribers. Every state-changing operation first checks the definition and wipes the state if
 * the alarm is disabled. Members marked ReqSyncLock expect the caller to already hold the parent's
 * alarm-and-block lock, while the subscription accessors take that lock themselves. Serialization
 * writes the definition, generic alarms and status, and the definition part can be dropped through
 * a writer parameter.
 */
using RALROVO.SCADA.Shared.Data.GenericAlarms;
using RALROVO.SCADA.Shared.Events;
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using System.Text;

namespace RALROVO.SCADA.Shared.Data
{
	[SerializationGuid("9F943320-8A6E-4323-B360-F76F29029E7E")]
	public class Alarm : IRalrovoSerializable
	{
		private DataPoint m_ParentDataPoint;
		private AlarmDefinition m_AlarmDefintion;
		private AlarmStatus m_AlarmStatus;
		/// <summary>
		/// DateTime.MinValue means no raise is pending. The first raise call while inactive sets
		/// it, and cancel or disabling clears it.
		/// </summary>
		private DateTime m_DelayedAlarmStart;
		private List<IGenericAlarm> m_GenericAlarms;
		private DateTime m_LastChange;

		private event AlarmStatusChangedDelegate AlarmStatusChangedWorker;
		/// <summary>
		/// Adding or removing a handler locks on the parent's sync object, so it needs a non-null
		/// parent; lock on null throws ArgumentNullException.
		/// </summary>
		public event AlarmStatusChangedDelegate AlarmStatusChanged_LaunchedUnderSyncLockForAlarmAndBlockLock
		{
			add
			{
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

		public DateTime LastChange { get { return m_LastChange; } }

		public AlarmDefinition AlarmDefinition
		{
			get { return m_AlarmDefintion; }
			set { m_AlarmDefintion = value; }
		}

		/// <summary>
		/// Notifies only when the new status differs from the current one, and it does so
		/// synchronously inside the caller's lock.
		/// </summary>
		public AlarmStatus AlarmStatus_ReqSyncLockForAlarmAndBlockLock
		{
			get { return m_AlarmStatus; }
			set
			{
				if(m_AlarmStatus != value)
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

		/// <summary>
		/// Replaces the status with no notification and without touching LastChange.
		/// </summary>
		public void InitStatus_UseJustOnStartup(AlarmStatus status)
		{
			m_AlarmStatus = status;
		}

		/// <summary>
		/// AlarmDefinition.Default has Enabled false, so a new alarm ignores every operation until
		/// an enabled definition is assigned.
		/// </summary>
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

		/// <summary>
		/// The parent is marked changed before handlers run, and handlers still run when there is
		/// no parent. They receive the parent and the current status.
		/// </summary>
		private void LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock()
		{
			if(m_ParentDataPoint != null)
			{
				m_ParentDataPoint.SetChange();
			}
			if(AlarmStatusChangedWorker != null)
			{
				AlarmStatusChangedWorker(m_ParentDataPoint, m_AlarmStatus);
			}
		}

		/// <summary>
		/// When disabled, this resets status, pending delay and LastChange. It notifies only if the
		/// state was not Ok and returns true so the caller stops.
		/// </summary>
		private bool ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock() 
		{
			if (!m_AlarmDefintion.Enabled)
			{
				bool changed = m_AlarmStatus.State != AlarmState.Ok;
				m_AlarmStatus = AlarmStatus.NoAlarm;
				m_DelayedAlarmStart = DateTime.MinValue;
				m_LastChange = DateTime.MinValue;

				if(changed)
				{
					LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				}
				return true;
			}
			return false;
		}

		public void RaiseAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, IEventSystemRegister eventSystems)
		{
			if(ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()) 
			{
				return;
			}

			// Proceeds only while the Active flag is clear, so repeated raise calls on an active
			// alarm do nothing.
			if ((m_AlarmStatus.State & AlarmState.Active) == AlarmState.Ok)
			{
				DateTime now = DateTime.UtcNow;

				if (m_DelayedAlarmStart == DateTime.MinValue)
				{
					m_DelayedAlarmStart = now;
				}

				// Example with Delay 5 s: a first call at 10:00:00 stores the start, a call at
				// 10:00:03 does nothing, and a call at 10:00:05 activates. With a zero delay the
				// first call activates.
				if ((m_DelayedAlarmStart + m_AlarmDefintion.Delay) <= now)
				{
					if (m_AlarmDefintion.MemoryEnabled)
					{
						m_AlarmStatus.State |= AlarmState.Memory;
						// The memory appearance time is kept from the first occurrence until a
						// reset clears it.
						if(m_AlarmStatus.MemoryAppearedTime == DateTime.MinValue)
						{
							m_AlarmStatus.MemoryAppearedTime = now;
						}
					}
					m_AlarmStatus.State |= AlarmState.Active;
					m_AlarmStatus.User = "SYSTEM";
					m_AlarmStatus.Importance = m_AlarmDefintion.Importance;
					m_AlarmStatus.OccurredTime = now;
					m_AlarmStatus.LogLine = logLine;
					// Every activation gets a new IncidentId.
					m_AlarmStatus.IncidentId = Guid.NewGuid();
					m_AlarmStatus.LastChangeTime = now;
					m_LastChange = now;

					string unit;
					object value;
					SetValueAndUnit(out unit, out value);
					// The message is built later by the lambda. It uses the value and unit
					// captured now but looks up the data point path when it runs.
					eventSystems.AddNewEventOfDatapoint(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id,
						() => EventRecord.NewSystem("ALR_STATE", "Alarm occurred on \"{0}\". Value: \"{1}{2}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint), value,
						string.IsNullOrWhiteSpace(unit) ? string.Empty : string.Format(" {0}", unit)));

					LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				}
			}
		}

		/// <summary>
		/// Reads the parent's "Output" value property. A missing parent or property gives an empty
		/// unit, and a missing value gives "N/A". Both are copied into the status.
		/// </summary>
		private void SetValueAndUnit(out string unit, out object value)
		{
			var dpValue = m_ParentDataPoint?.GetValueProperty("Output");
			unit = dpValue?.Unit ?? string.Empty;
			value = dpValue?.GetValue() ?? "N/A";

			m_AlarmStatus.ValueAsString = value.ToString();
			m_AlarmStatus.Unit = unit;
		}

		public void AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, RALROVO.Core.Access.Authentication.IRalrovoIdentity identity, IEventSystemRegister eventSystems)
		{
			AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock(logLine, identity, eventSystems, false);
		}
		public void AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, RALROVO.Core.Access.Authentication.IRalrovoIdentity identity, IEventSystemRegister eventSystems, bool forceAcknowledge)
		{
			if(ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock())
			{
				return;
			}

			// Accepts when forced, when active, or when memory is set and
			// KeepAcknowledgeWhenNonActiveMemory is on, but only once (AcknowledgedTime still
			// MinValue). A memory-only alarm with keepAck off needs forcing.
			if ((forceAcknowledge || ((m_AlarmStatus.State & AlarmState.Active) == AlarmState.Active) || (m_AlarmDefintion.KeepAcknowledgeWhenNonActiveMemory && ((m_AlarmStatus.State & AlarmState.Memory) == AlarmState.Memory)))
				&& (m_AlarmStatus.AcknowledgedTime == DateTime.MinValue))
			{
				DateTime now = DateTime.UtcNow;
				m_AlarmStatus.State |= AlarmState.Acknowledged;
				m_AlarmStatus.User = identity.Name;
				m_AlarmStatus.AcknowledgedTime = now;
				m_AlarmStatus.LogLine = logLine;
				m_AlarmStatus.LastChangeTime = now;
				m_LastChange = now;

				string unit;
				object value;
				// This mainly refreshes the status value and unit; the acknowledge message does
				// not include them.
				SetValueAndUnit(out unit, out value);
				eventSystems.AddNewEventOfDatapoint(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id,
				   () => EventRecord.New(identity, "ALR_OP", "Alarm acknowledged on \"{0}\".", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));

				// The parent's acknowledge hook runs before subscribers are notified.
				m_ParentDataPoint.OnAlarmAcknowledged_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
			}
		}

		public void ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock(string logLine, RALROVO.Core.Access.Authentication.IRalrovoIdentity identity, IEventSystemRegister eventSystems)
		{
			ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock(logLine, identity, eventSystems, false);
		}
		public void ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock(string logLine, RALROVO.Core.Access.Authentication.IRalrovoIdentity identity, IEventSystemRegister eventSystems, bool forceReset)
		{
			if (ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock())
			{
				return;
			}

			// Unforced, this needs Active clear and Memory set. Forced, it wipes every flag,
			// including Active and Acknowledged.
			if (forceReset || ((m_AlarmStatus.State & AlarmState.Active) == AlarmState.Ok && (m_AlarmStatus.State & AlarmState.Memory) == AlarmState.Memory))
			{
				DateTime now = DateTime.UtcNow;
				m_AlarmStatus.State = AlarmState.Ok; //Memory is the only state on this point. Memory is reset here and not in a different target.
				m_AlarmStatus.User = identity.Name;
				m_AlarmStatus.MemoryAppearedTime = DateTime.MinValue;
				m_AlarmStatus.LogLine = logLine;
				m_AlarmStatus.LastChangeTime = now;
				m_LastChange = now;

				string unit;
				object value;
				SetValueAndUnit(out unit, out value);
				eventSystems.AddNewEventOfDatapoint(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id,
				   () => EventRecord.New(identity, "ALR_OP", "Alarm reset on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));

				m_ParentDataPoint.OnAlarmReset_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
				LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
			}
		}

		public void CancelAlarm_ReqSyncLockForAlarmAndBlockLock(string logLine, IEventSystemRegister eventSystems)
		{
			if(ClearAlarmIfNotEnabled_ReqSyncLockForAlarmAndBlockLock()) 
			{
				return;
			}

			// The pending delay is cleared even when the alarm is not active, so a raise that has
			// not yet passed its delay starts timing again.
			m_DelayedAlarmStart = DateTime.MinValue;
			if ((m_AlarmStatus.State & AlarmState.Active) == AlarmState.Active)
			{
				// With keepAck and memory set, only Active is removed and the Acknowledged flag
				// survives. Otherwise both flags go.
				if (m_AlarmDefintion.KeepAcknowledgeWhenNonActiveMemory && ((m_AlarmStatus.State & AlarmState.Memory) == AlarmState.Memory))
				{
					m_AlarmStatus.State &= ~AlarmState.Active;
				}
				else
				{
					m_AlarmStatus.State &= ~(AlarmState.Acknowledged | AlarmState.Active);
				}
				DateTime now = DateTime.UtcNow;
				m_AlarmStatus.Importance = 0.0;
				m_AlarmStatus.User = "SYSTEM";
				m_AlarmStatus.OccurredTime = DateTime.MinValue;
				// AcknowledgedTime is cleared in both branches, so a later acknowledge passes the
				// once-only check again.
				m_AlarmStatus.AcknowledgedTime = DateTime.MinValue;
				m_AlarmStatus.LogLine = logLine;
				m_AlarmStatus.LastChangeTime = now;
				m_LastChange = now;

				string unit;
				object value;
				SetValueAndUnit(out unit, out value);
				eventSystems.AddNewEventOfDatapoint(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id,
					() => EventRecord.NewSystem("ALR_STATE", "Alarm disappeared on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));

				LaunchAlarmStatusChangedNotification_MustBeCalledUnderSyncLockForAlarmAndBlockLock();
			}
		}

		/// <summary>
		/// Returns true if any of the generic alarms is active and false if they are not.
		/// Returns null if there are no generic alarms.
		/// </summary>
		/// <param name="dataPoint">The datapoint.</param>
		/// <param name="logText">The complete log text.</param>
		/// <returns>True if any of the generic alarms is active and false if they are not. Null if there are no generic alarms.</returns>
		public bool? CheckGenericAlarmsActive(DataPoint dataPoint, out string logText)
		{
			if (m_GenericAlarms != null && m_GenericAlarms.Count > 0)
			{
				bool any = false;
				StringBuilder completeLogText = new StringBuilder();
				foreach (IGenericAlarm alarm in m_GenericAlarms)
				{
					string alarmLogText;
					// `|=` does not short-circuit, so every generic alarm is evaluated and all log
					// texts are collected. For example, texts "A", "" and "B" give "A; B".
					any |= alarm.IsActive(dataPoint, out alarmLogText);
					if (!string.IsNullOrEmpty(alarmLogText))
					{
						if (completeLogText.Length > 0)
						{
							completeLogText.Append("; ");
						}
						completeLogText.Append(alarmLogText);
					}
				}
				logText = completeLogText.ToString();
				return any;
			}
			logText = string.Empty;
			return null;
		}
		/// <summary>
		/// Treats having no generic alarms as not active.
		/// </summary>
		public bool IsAnyGenericAlarmActive(DataPoint dataPoint, out string logText)
		{
			bool? some = CheckGenericAlarmsActive(dataPoint, out logText);
			return some.HasValue ? some.Value : false;
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}]", m_AlarmStatus, m_AlarmDefintion);
		}

		#region IRalrovoSerializable Members

		public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); } }

		public string DefaultName { get { return "alarm"; } }


		public void ReadFrom(IReader reader)
		{
			m_AlarmDefintion = reader.ReadObject<AlarmDefinition>("http://dev.jalmedor.eu/scada/datapoints", "def");
			m_AlarmStatus = reader.ReadObject<AlarmStatus>("http://dev.jalmedor.eu/scada/datapoints", "status");

			// The existing generic alarm list is replaced only when a list is read. Entries that
			// are not IGenericAlarm become null through the `as` cast.
			IList<IRalrovoSerializable> ga = reader.ReadListOfAbstractObjects("http://dev.jalmedor.eu/scada/datapoints", "galrs", "ga");
			if (ga != null)
			{
				m_GenericAlarms = new List<IGenericAlarm>();
				foreach (IRalrovoSerializable alarm in ga)
				{
					m_GenericAlarms.Add(alarm as IGenericAlarm);
				}
			}
		}

		public void WriteTo(IWriter writer)
		{
			bool omitAlarmParameters = false;

			var additionalData = writer.SerializationParameters;
			if (additionalData != null)
			{
				// When the "OmitDefinitionProps" parameter is true, only the status is written.
				// The default is false.
				omitAlarmParameters = additionalData.GetData("OmitDefinitionProps", omitAlarmParameters);
			}

			if(!omitAlarmParameters)
			{
				writer.WriteObject("http://dev.jalmedor.eu/scada/datapoints", "def", m_AlarmDefintion);
				if (m_GenericAlarms != null)
					writer.WriteListOfAbstractObjects("http://dev.jalmedor.eu/scada/datapoints", "galrs", "ga", m_GenericAlarms);
			}
			
			writer.WriteObject("http://dev.jalmedor.eu/scada/datapoints", "status", m_AlarmStatus);
		}

		#endregion
	}
}
