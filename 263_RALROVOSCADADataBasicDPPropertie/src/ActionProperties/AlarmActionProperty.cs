/*
 * Lets a data point acknowledge or reset its own alarm. A stored kind chooses the operation, and a
 * force flag is passed through to the alarm call. Execution does nothing when there is no parent
 * point or no alarm. Otherwise it dispatches on the kind and then logs the action. The kind and
 * flag are saved as attributes after the base content and read back in the same order, falling
 * back to Nothing and false. The description class marks this as an action property and builds
 * instances from a name and a parent data point.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	[SerializationGuidAttribute("690D4ED3-25E8-4A72-B38B-111B1F5917D3")]
	public class AlarmActionProperty : RALROVO.SCADA.Shared.Data.DPActionProperty
	{
		#region Enums
		/// <summary>
		/// Selects the alarm call made on execution. Nothing is also the fallback when the
		/// attribute is missing on read, so such an action changes no alarm but is still logged.
		/// </summary>
		public enum AlarmActionKind
		{
			Acknowledge,
			Reset,
			Nothing
		}
		#endregion

		#region Fields
		private AlarmActionKind m_ActionKind;
		/// <summary>
		/// Passed unchanged as the last argument of both alarm calls. It is set only by the full
		/// constructor or on read, because the property has no setter.
		/// </summary>
		private bool m_Force;
		#endregion

		#region Properties
		public AlarmActionKind ActionKind
		{
			get { return m_ActionKind; }
			set { m_ActionKind = value; }
		}

		public bool Force
		{
			get { return m_Force; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Chains to the two-argument constructor with the name "???". The kind stays at its zero
		/// value, Acknowledge, and force stays false until content is read.
		/// </summary>
		public AlarmActionProperty(RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public AlarmActionProperty(string name, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
		}

		public AlarmActionProperty(string name, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint,
			AlarmActionKind actionKind, bool force)
			: base(name, parentDataPoint)
		{
			m_ActionKind = actionKind;
			m_Force = force;
		}
		#endregion

		/// <summary>
		/// Returns null because this action takes no input from the caller.
		/// </summary>
		public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			return null;
		}

		/// <summary>
		/// Starts from the base result and changes only LogWritten, through the out argument. If
		/// the parent or its alarm is null, nothing is acted on or logged, and that base value is
		/// returned.
		/// </summary>
		public override ExecuteActionResult ExecuteActionInDefaultManner(
			ActionParameterSerializationWrapper parameter,
			PrincipalBase principal,
			IEventSystemRegister eventSystems, IActionsRegister executeActions)
		{
			ExecuteActionResult retval = ExecuteActionResult.ExecutedInDefaultMannerBase;

			if (m_ParentDataPoint != null)
			{
				if (m_ParentDataPoint.Alarm != null)
				{
					switch (m_ActionKind)
					{
						case AlarmActionKind.Acknowledge:
							// principal?.Identity passes a null identity when no principal is
							// given, and the alarm call still runs.
							m_ParentDataPoint.Alarm.AcknowledgeAlarm_ReqSyncLockForAlarmAndBlockLock("Alarm action: acknowledge",
								principal?.Identity, eventSystems, m_Force);
							break;
						case AlarmActionKind.Reset:
							m_ParentDataPoint.Alarm.ResetAlarmMemory_ReqSyncLockForAlarmAndBlockLock("Alarm action: reset",
								principal?.Identity, eventSystems, m_Force);
							break;
						case AlarmActionKind.Nothing:
						default:
							break;
					}

					// Runs after the switch for every kind, including Nothing and unknown values,
					// so each execution against an existing alarm is logged with the kind name and
					// the data point id.
					LogResultOfActionInDefaultManner(
						"Executing alarm action \"{0}\" on \"{1}\"", m_ActionKind.ToString(), m_ParentDataPoint.Id,
						principal?.Identity, eventSystems, out retval.LogWritten);
				}
			}

			return retval;
		}

		#region Read/Write
		public override string DefaultName
		{
			get { return "alarmAction"; }
		}

		public override bool IsServerProperty
		{
			get { return false; }
		}

		public override bool IsDefinitionProperty
		{
			get { return false; }
		}

		/// <summary>
		/// Reads the base content first, then the action and force attributes, matching the order
		/// WriteContent uses.
		/// </summary>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			m_ActionKind = reader.ReadValueAsAttribute<AlarmActionKind>("http://dev.jalmedor.eu/scada/basic-props", "action", AlarmActionKind.Nothing);
			m_Force = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/basic-props", "force", false);
		}

		/// <summary>
		/// Must stay in step with ReadContent: same namespace, same attribute names, same order
		/// after the base content.
		/// </summary>
		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "action", m_ActionKind);
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "force", m_Force);
		}
		#endregion
	}

	public class AlarmActionPropertyDescription : DPPropertyDescription
	{
		public AlarmActionPropertyDescription()
			: base("Alarm action")
		{
		}

		public override bool IsActionProperty
		{
			get { return true; }
		}

		/// <summary>
		/// Expects a string name at index 0 and the parent DataPoint at index 1. Other types fail
		/// the casts, and fewer than two entries throws an index error.
		/// </summary>
		public override RALROVO.SCADA.Shared.Data.DPProperty CreateInstance(params object[] creationParameters)
		{
			return new AlarmActionProperty((string)creationParameters[0], (RALROVO.SCADA.Shared.Data.DataPoint)creationParameters[1]);
		}
	}
}
