using System;
using System.Linq;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPPropertiesRT2;
using RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.ValueProperties.MAR;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.JalmeDor.RT2Com.Shared;
namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
	/// <summary>
	/// Runtime core that turns the controller's alarm state into text through state mappings,
	/// raises, cancels, acknowledges and resets the data point alarm on state transitions, and
	/// records Output history as mapped text.
	/// </summary>
	[RALROVO.Core.Persistence.Serialization.SerializationGuid("7134291C-2D11-4F6F-A7C8-82DF89EB02A5")]
	public class Rt2AlarmPoint : DPCore
	{
		#region Constants

		/// <summary>
		/// "ValidMasks" property name.
		/// </summary>
		public const string ValidMasksPropertyName = "ValidMasks";

		/// <summary>
		/// The string that splits valid masks string.
		/// </summary>
		public const string ValidMasksSplitter = ";";
		/// <summary>
		/// The char that escapes valid masks string.
		/// </summary>
		public const char ValidMasksEscapeChar = '\\';

		/// <summary>
		/// Fallback mapping used when neither the configured nor the imported mapping matches the
		/// source state exactly. Each entry matches one exact state value; only the states 1 and 2
		/// count as alarm states.
		/// </summary>
		public static StateMappings DefaultAlarmStateMappings = new StateMappings
		{
			Mappings = new[]
							{
								new StateMapping(0x00000000, 0, ALARM_OK_STATE_STRING, false),
								new StateMapping(0x00000001, 0, ALARM_ACTIVE_STATE_STRING, true),
								new StateMapping(0x00000002, 0, ALARM_ACTIVE_ACKNOWLEDGED_STATE_STRING, true),
								new StateMapping(0x00000003, 0, ALARM_ACKNOWLEDGED_MEMORY_STATE_STRING, false),
								new StateMapping(0x00000004, 0, ALARM_MEMORY_STATE_STRING, false)
							}
		};

		public const string ALARM_OK_STATE_STRING = "OK";
		public const string ALARM_ACTIVE_STATE_STRING = "ACTIVE";
		public const string ALARM_ACTIVE_ACKNOWLEDGED_STATE_STRING = "ACKNOWLEDGED";
		public const string ALARM_ACKNOWLEDGED_MEMORY_STATE_STRING = "ACKED.MEMORY";
		public const string ALARM_MEMORY_STATE_STRING = "MEMORY";

		public const string ACTION_ACK_STRING = "ACK";

		public const string ACTION_RESET_STRING = "RESET";


		public const string AlarmStateMappingsPropertyName = "AlarmStateMappings";

		public const string AlarmStateImportedMappingsPropertyName = "AlarmStateImportedMappings";

		#endregion

		#region Member fields
		/// <summary>
		/// Source value property.
		/// </summary>
		private DPValueProperty m_Source;
		/// <summary>
		/// Output value property.
		/// </summary>
		private DPValueProperty m_Output;
		/// <summary>
		/// Valid masks value property.
		/// </summary>
		private DPValueProperty m_ValidMasks;
		/// <summary>
		/// Last alarm state.
		/// </summary>
		private SscpAlarmStateType m_LastAlarmState;
		/// <summary>
		/// Last alarm present.
		/// </summary>
		private bool m_LastAlarmPresent;
		/// <summary>
		/// Last alarm acknowledged present.
		/// </summary>
		private bool m_LastAlarmAckPresent;
		/// <summary>
		/// Last alarm memory present.
		/// </summary>
		private volatile bool m_LastAlarmMemPresent;
		/// <summary>
		/// Makes the first LocalRun after a start or Stop write the alarm once from the stored
		/// state rather than react to a transition.
		/// </summary>
		private bool m_FirstRun = true;
		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="Rt2AlarmPoint"/> class.
		/// </summary>
		/// <param name="parentDataPoint">Parent DataPoint.</param>
		public Rt2AlarmPoint(DataPoint parentDataPoint)
			: base(parentDataPoint)
		{
			ResetHelperFields();
		}

		#endregion

		#region Helper members

		/// <summary>
		/// Resets helper fields.
		/// </summary>
		private void ResetHelperFields()
		{
			m_Source = null;
			m_Output = null;
			m_ValidMasks = null;
			// Zero is the Ok state in the default mapping, so a reset core treats the previous
			// state as Ok.
			m_LastAlarmState = (SscpAlarmStateType)0;
			m_LastAlarmPresent = false;
			m_LastAlarmAckPresent = false;
			m_LastAlarmMemPresent = false;
			m_FirstRun = true;
		}

		#endregion

		#region DPCore members

		/// <summary>
		/// Creates default properties.
		/// </summary>
		/// <param name="propertySelection">Property type selector.</param>
		public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
			{
				CreateDefaultProperties(propertySelection, false);
			}

		/// <summary>
		/// Creates default properties.
		/// </summary>
		/// <param name="propertySelection">Property type selector.</param>
		/// <param name="memoryIsAlarmState">States, when true, memory state is alarm state. When false,
		/// memory state is ok state.
		/// </param>
		public void CreateDefaultProperties(PropertyTypeSelector propertySelection, bool memoryIsAlarmState)
		{
			if ((propertySelection & PropertyTypeSelector.ValueProperty) == PropertyTypeSelector.ValueProperty)
			{
				//Source
				m_ParentDataPoint.AddValueProperty(new AlarmPointRt2CommunicationValueProperty("Source", String.Empty, m_ParentDataPoint));

				//Alarm state mappings
				StateMappingValueProperty alarmStateMappingsProperty = new StateMappingValueProperty(AlarmStateMappingsPropertyName, string.Empty, m_ParentDataPoint);
				m_ParentDataPoint.AddValueProperty(alarmStateMappingsProperty);
				alarmStateMappingsProperty.SetValue(DefaultAlarmStateMappings, ValuePropertyAttributes.NowAndGood, false);

				//Output
				m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));

				//Valid masks
				StringValueProperty validMasksValueProperty = new StringValueProperty(ValidMasksPropertyName, string.Empty, m_ParentDataPoint);
				// The valid masks start empty; LocalRun overwrites them whenever the imported
				// mapping matches.
				validMasksValueProperty.SetValue("", ValuePropertyAttributes.NowAndGood, false);
				m_ParentDataPoint.AddValueProperty(validMasksValueProperty);
			}
			if ((propertySelection & PropertyTypeSelector.ActionProperty) == PropertyTypeSelector.ActionProperty)
			{
				// The ACK action writes 2 to Source and the RESET action writes 0, the
				// Acknowledged and Ok states of the default mapping.
				CreateDefaultActionProperties(ACTION_ACK_STRING, ACTION_RESET_STRING);
			}
		}

		/// <summary>
		/// Used to create default action properties if they are needed under different names.
		/// </summary>
		/// <param name="ackString">Ack action name.</param>
		/// <param name="rstString">Reset action name.</param>
		public void CreateDefaultActionProperties(string ackString, string rstString)
		{
			Int64ValueInitActionProperty ackActionProperty = new Int64ValueInitActionProperty(ackString, "Source", false, 2, m_ParentDataPoint);
			m_ParentDataPoint.AddActionProperty(ackActionProperty);

			Int64ValueInitActionProperty rstActionProperty = new Int64ValueInitActionProperty(rstString, "Source", false, 0, m_ParentDataPoint);
			m_ParentDataPoint.AddActionProperty(rstActionProperty);
		}

		/// <summary>
		/// Initializes core before runtime.
		/// </summary>
		/// <param name="runCommand">Run command.</param>
		/// <param name="serverEnvironment">Server environment.</param>
		/// <returns></returns>
		public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			bool success = true;

			m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Source", true, typeof(AlarmPointValue), null, serverEnvironment);
			m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Output", true, typeof(String), null, serverEnvironment);

			if (success)
			{
				// Runs only when both properties were found, because it works on those properties.
				AssignSourceAttributesToOutput();
			}

			return success;
		}

		/// <summary>
		/// Local run memory state.
		/// </summary>
		/// <param name="state">State</param>
		/// <returns>True if state has memory state, false otherwhise.</returns>
		static private bool HasMemoryState(uint state)
		{
			// Every state other than Ok counts as having memory, including Active and
			// Acknowledged.
			return state != (uint)SscpAlarmStateType.Ok;
		}

		/// <summary>
		/// Local run acknowledged state.
		/// </summary>
		/// <param name="state">State</param>
		/// <returns>True if state has acknowledged state, false otherwhise.</returns>
		static private bool HasAckedState(uint state)
		{
			return (state == (uint)SscpAlarmStateType.AcknowledgedMemory) || (state == (uint)SscpAlarmStateType.Acknowledged);
		}

		/// <summary>
		/// Performs local run calculation.
		/// </summary>
		/// <param name="localRunServices">Local run services</param>
		/// <returns></returns>
		public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
		{
			LocalRunResult localRunResult;

			ValuePropertyAttributes attributes = default(ValuePropertyAttributes);
			AlarmPointValue sourceValue = (AlarmPointValue)m_Source.GetValue(ref attributes);
			bool alarmPresent = false;
			bool hasMappings;
			bool sourceIsValid;

			// Check if this device has memory state.
			bool hasMemoryState = HasMemoryState(sourceValue.State);

			// An exact match in the imported mappings is copied to ValidMasks; the result is then
			// discarded and recomputed below.
			string outputValue = GetMappingString(sourceValue.State, true, true, out alarmPresent, AlarmStateImportedMappingsPropertyName, out hasMappings, out sourceIsValid);

			if (sourceIsValid && m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName) != null)
			{
				m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName).SetValue(outputValue, attributes, false);
			}

			// Always first look for mapping in special AlarmStateMappings property

			outputValue = GetMappingString(sourceValue.State, true, true, out alarmPresent, AlarmStateMappingsPropertyName, out hasMappings, out sourceIsValid);

			if (!sourceIsValid)
			{
				// Falls back to the built-in mapping when the configured mapping has no exact
				// match, so Output is not left empty for the five standard states.
				outputValue = GetMappingString(sourceValue.State, true, true, out alarmPresent, DefaultAlarmStateMappings, out hasMappings, out sourceIsValid);
			}

			m_ParentDataPoint.GetValueProperty("Output").SetValue(outputValue, attributes, false);

			localRunResult.CommErrorOnOutputProperty = (attributes.Quality & ValuePropertyQualityValues.Bad) == ValuePropertyQualityValues.Bad;

			string dataPointAlarmText = string.Empty;
			// A generic alarm on the data point also sets alarmPresent, and its text is appended
			// to the alarm message after "; ".
			alarmPresent |= (m_ParentDataPoint.Alarm != null) ? m_ParentDataPoint.Alarm.IsAnyGenericAlarmActive(m_ParentDataPoint, ref dataPointAlarmText) : false;

			// Alarm cancelling and acknowledging

			if (m_FirstRun)
			{
				// On the first run the current source state decides whether the alarm is
				// cancelled or raised, so an already active source raises it.
				switch ((SscpAlarmStateType)sourceValue.State)
				{
					case SscpAlarmStateType.Ok:
					case SscpAlarmStateType.Memory:
					case SscpAlarmStateType.AcknowledgedMemory:

						/* If variable is OK and memory is okay, write alarm with OK status */
						localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length>0 && dataPointAlarmText.Length>0? "; " : ""), dataPointAlarmText));
						break;

					case SscpAlarmStateType.Active:
					case SscpAlarmStateType.Acknowledged:

						/* If variable is in alarm condition or memory is in alarm or memory is acknowledged, write alarm event */
						localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length > 0 && dataPointAlarmText.Length > 0 ? "; " : ""), dataPointAlarmText));
						break;
				}
			}
			else
			{
				// Alarm events fire only on state transitions compared with the previous run; an
				// unchanged state sends nothing.
				switch ((SscpAlarmStateType)sourceValue.State)
				{
					case SscpAlarmStateType.Ok:
						switch (m_LastAlarmState)
						{
							case SscpAlarmStateType.Ok:
								break;
							case SscpAlarmStateType.Active:
							case SscpAlarmStateType.Acknowledged:

								/* If variable is not in alarm condition, write alarm event */
								localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length > 0 && dataPointAlarmText.Length > 0 ? "; " : ""), dataPointAlarmText));
								break;
							case SscpAlarmStateType.Memory:
							case SscpAlarmStateType.AcknowledgedMemory:

								/* If variable is not in alarm condition and memory has not any alarm, write alarm event */
								localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run helper reset", SystemIdentity.Rt2AlarmPointDpCore);
								// Leaving a memory state for Ok resets the alarm instead of
								// cancelling it, since the alarm was already cancelled when it
								// entered memory.
								break;
						}
						break;
					case SscpAlarmStateType.Active:
						switch (m_LastAlarmState)
						{
							case SscpAlarmStateType.AcknowledgedMemory:
								// Moving from acknowledged memory back to Active first resets the
								// old alarm, so the raise starts a new one.
								localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run helper reset", SystemIdentity.Rt2AlarmPointDpCore);
								localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length > 0 && dataPointAlarmText.Length > 0 ? "; " : ""), dataPointAlarmText));
								break;
							case SscpAlarmStateType.Ok:
							case SscpAlarmStateType.Memory:
								localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length > 0 && dataPointAlarmText.Length > 0 ? "; " : ""), dataPointAlarmText));
								break;
						}
						break;
					case SscpAlarmStateType.Acknowledged:
						switch (m_LastAlarmState)
						{
							case SscpAlarmStateType.Ok:
							case SscpAlarmStateType.Acknowledged:
								break;
							case SscpAlarmStateType.Active:
								// Only a direct change from Active is forwarded as an acknowledge;
								// the controller itself acknowledged the alarm.
								localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", SystemIdentity.Rt2AlarmDpCore);
								break;
							case SscpAlarmStateType.Memory:
							case SscpAlarmStateType.AcknowledgedMemory:
								break;
						}
						break;
					case SscpAlarmStateType.Memory:
						switch (m_LastAlarmState)
						{
							case SscpAlarmStateType.Memory:
								break;
							case SscpAlarmStateType.Active:
								localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length > 0 && dataPointAlarmText.Length > 0 ? "; " : ""), dataPointAlarmText));
								break;

							case SscpAlarmStateType.Ok:
							case SscpAlarmStateType.Acknowledged:
							case SscpAlarmStateType.AcknowledgedMemory:
						
								break;
						}
						break;
					case SscpAlarmStateType.AcknowledgedMemory:
						switch (m_LastAlarmState)
						{
							case SscpAlarmStateType.Memory:

								// Acknowledging a memory alarm on the controller is forwarded to
								// the data point alarm.
								localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", SystemIdentity.Rt2AlarmDpCore);
								break;
							case SscpAlarmStateType.Active:
							case SscpAlarmStateType.Acknowledged:
								localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(String.Format("{0}{1}{2}", outputValue, (outputValue.Length > 0 && dataPointAlarmText.Length > 0 ? "; " : ""), dataPointAlarmText));
								break;
							case SscpAlarmStateType.Ok:
							case SscpAlarmStateType.AcknowledgedMemory:
								break;
						}
						break;
				}
			}

			

			// Saved after the transition switch so the next run compares against this run's state.
			m_LastAlarmState = (SscpAlarmStateType)sourceValue.State;
			m_FirstRun = false;

			try
			{
			// The ACK action value follows the state: 2 while Active, 3 while in Memory. Other
			// states keep the last value.
			Int64ValueInitActionProperty ackProperty = m_ParentDataPoint.GetActionProperty(ACTION_ACK_STRING) as Int64ValueInitActionProperty;
					if (ackProperty != null)
					{
						switch ((SscpAlarmStateType)sourceValue.State)
						{
							case SscpAlarmStateType.Active:
								ackProperty.NonInteractiveValue = 2;
								break;
							case SscpAlarmStateType.Memory:

								ackProperty.NonInteractiveValue = 3;
								break;
						}
					}
			}
			catch{}

			return localRunResult;
		}

		/// <summary>
		/// Returns mapping string from mapping.
		/// </summary>
		/// <param name="sourceValue">Source value.</param>
		/// <param name="stopOnFirstValid">True to stop reading mapping on first valid value, false to read whole mapping.</param>
		/// <param name="exactMatch">Exact match.</param>
		/// <param name="alarmPresent">True if matched state has alarm state.</param>
		/// <param name="mappingPropertyName">Mapping property name.</param>
		/// <param name="matchesOkState">True when matches OK state.</param>
		/// <param name="matchFound">True when match found in defined mapping property.</param>
		/// <returns></returns>
		private string GetMappingString(ulong sourceValue, bool stopOnFirstValid, bool exactMatch,
			out bool alarmPresent, string mappingPropertyName, out bool matchesOkState, out bool matchFound)
		{
			// Every out flag starts false and the text starts empty, so a missing property, a
			// missing mapping or an exception yields "no match".
			string outputString = string.Empty;
			alarmPresent = false;
			matchesOkState = false;
			matchFound = false;

			try
			{
				DPValueProperty mappingsValueProperty = m_ParentDataPoint.GetValueProperty(mappingPropertyName);
				if (mappingsValueProperty != null)
				{
					// The cast throws if the property holds another type; the catch below turns
					// that into "no match".
					StateMappings mappings = (StateMappings)mappingsValueProperty.GetValue();

					if (mappings.Mappings != null)
					{
						outputString = GetMappingString(sourceValue, stopOnFirstValid, exactMatch,
							out alarmPresent, mappings, out matchesOkState, out matchFound);
					}
				}
			}
			catch
			{ }

			return outputString;
		}

		/// <summary>
		/// Returns mapping string from mapping.
		/// </summary>
		/// <param name="sourceValue">Source value.</param>
		/// <param name="stopOnFirstValid">True to stop reading mapping on first valid value, false to read whole mapping.</param>
		/// <param name="exactMatch">Exact match.</param>
		/// <param name="alarmPresent">Alarm present.</param>
		/// <param name="mappings">State mapping to use.</param>
		/// <param name="matchesOkState">True when matches OK state.</param>
		/// <param name="matchFound">True if this mapping has state that matches search parameter.</param>
		/// <returns></returns>
		private string GetMappingString(ulong sourceValue, bool stopOnFirstValid, bool exactMatch,
			out bool alarmPresent, StateMappings mappings, out bool matchesOkState, out bool matchFound)
		{
			string outputString = string.Empty;
			alarmPresent = false;

			ulong invalidBits = 0;
			matchFound = false;

			if (mappings.Mappings != null)
			{
				int mappingsLength = mappings.Mappings.Length;

				for (int i = 0; i < mappingsLength; ++i)
				{
					// With exactMatch the entry's AndMask must equal the source value; otherwise
					// ValueFits decides.
					if ((!exactMatch && mappings.Mappings[i].ValueFits(sourceValue)) ||
						mappings.Mappings[i].AndMask == sourceValue)
					{
						matchFound = true;
						// Collects the masks of all matching entries. The OK-state flag is true
						// only if every match has a zero mask, e.g. matching state 0 alone gives
						// true, and matching state 1 gives false.
						invalidBits |= mappings.Mappings[i].AndMask;
                        
						if (mappings.Mappings[i].AlarmState && !alarmPresent)
						{
							alarmPresent = true;
						}

						if (stopOnFirstValid)
						{
							outputString = mappings.Mappings[i].Text;
							break;
						}
						else
						{
							if (outputString != string.Empty)
							{
								outputString += ValidMasksSplitter;
							}
							// When all matches are collected, each text is escaped with the
							// backslash so the ";" splitter stays unambiguous, e.g. "A;B" and "C"
							// give "A\;B;C".
							outputString += mappings.Mappings[i].Text.Escape(ValidMasksEscapeChar, ValidMasksSplitter);
						}
					}
				}
			}

			matchesOkState = matchFound && invalidBits == 0;

			return outputString;
		}


		/// <summary>
		/// Stops the core.
		/// </summary>
		public override void Stop()
		{
			ResetHelperFields();
		}

		/// <summary>
		/// This method is called by the alvotix manager after a alarm was acknowledged
		/// </summary>
		public override void OnAlarmAcknowledged()
		{
			if (m_Source != null)
			{
				if (SourceIsActive())
				{
					// Writes back Acknowledged (2) while the alarm is still active, otherwise
					// AcknowledgedMemory (3), so the source state matches the acknowledgment.
					m_Source.SetValue(2L, ValuePropertyAttributes.NowAndGood);
				}
				else
				{
					m_Source.SetValue(3L, ValuePropertyAttributes.NowAndGood);
				}
			}
		}

		/// <summary>
		/// Active state test
		/// </summary>
		/// <returns>Returns true if source is in the active state</returns>
		private bool SourceIsActive()
		{
			ValuePropertyAttributes attributes = default(ValuePropertyAttributes);
			AlarmPointValue alarmValue = (AlarmPointValue)m_Source.GetValue(ref attributes);

			return (alarmValue.State == (uint)SscpAlarmStateType.Active) || (alarmValue.State == (uint)SscpAlarmStateType.Acknowledged);
		}

		/// <summary>
		/// This method is called by the alvotix manager after a alarm was reset
		/// </summary>
		public override void OnAlarmReset()
		{
			if (m_Source != null)
			{
				// A reset always returns the source to Ok (0), whatever its state was.
				m_Source.SetValue(0L, ValuePropertyAttributes.NowAndGood);
				m_LastAlarmMemPresent = false;
			}
		}

		/// <summary>
		/// Retuns source alarm value with changed state
		/// </summary>
		/// <param name="state">new state</param>
		/// <returns>new alarm value object</returns>
		private AlarmPointValue GetSourceValueWithChangedState(uint state)
		{
			ValuePropertyAttributes attributes = default(ValuePropertyAttributes);
			AlarmPointValue sourceValue = (AlarmPointValue)m_Source.GetValue(ref attributes);

			sourceValue.State = state;

			return sourceValue;
		}


		/// <summary>
		/// Adds history value of one value property. Value property belongs to this DP Core.
		/// </summary>
		/// <typeparam name="T">Property type</typeparam>
		/// <param name="propertyWithHistory">ValueProperty with history.</param>
		/// <param name="historyItem">History item to add.</param>
		public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
		{
			// Only numeric history of Output is rewritten as mapped text; any other type or
			// property goes to the base unchanged.
			if ((typeof(T) == typeof(bool) || typeof(T) == typeof(long) || typeof(T) == typeof(double)) &&
				propertyWithHistory != null && propertyWithHistory.Name == "Output")
			{
				bool alarmPresent;
				bool hasMappings;
				bool sourceIsValid;

				// Always first look for mapping in special AlarmStateMappings property

				string historyValueString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out alarmPresent, AlarmStateMappingsPropertyName, out hasMappings, out sourceIsValid);

				if (!sourceIsValid)
				{
					historyValueString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out alarmPresent, AlarmStateImportedMappingsPropertyName, out hasMappings, out sourceIsValid);
					if (!sourceIsValid)
					{
						historyValueString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out alarmPresent, DefaultAlarmStateMappings, out hasMappings, out sourceIsValid);
					}
				}
				
				// A value no mapping matches is stored as "unknown" instead of the raw number.
				historyItem.Value = sourceIsValid ? historyValueString : "unknown";

				base.AddHistoryValue<String>(propertyWithHistory, historyItem);
			}
			else
			{
				base.AddHistoryValue<T>(propertyWithHistory, historyItem);
			}
		}

		#endregion
		#region Public properties

		/// <summary>
		/// Default name.
		/// </summary>
		public override string DefaultName
		{
			get { return "Rt2AlarmPoint"; }
		}

		#endregion
	}

	public class Rt2AlarmPointDescription : DPCoreDescription
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Rt2AlarmPointDescription"/> class.
		/// </summary>
		public Rt2AlarmPointDescription()
			: base("Rt2 AlarmPoint")
		{
		}

		/// <summary>
		/// Creates new instance of <see cref="Rt2AlarmPoint"/> class.
		/// </summary>
		/// <param name="creationParameters">Instance creation parameters.</param>
		/// <returns></returns>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			// A first creation parameter that is not a DataPoint is passed on as null.
			return new Rt2AlarmPoint(creationParameters[0] as DataPoint);
		}
	}
}
