using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPPropertiesRT2;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
	/// <summary>
	/// DP core modelling AlvoTix alarm.
	/// Masky:
	/// 0x00000001 - Request to ack (writed to runtime alarm)
	/// 0x00000002 - Request to reset (writed to runtime alarm)
	///
	/// 0x00000100 - Active (active alarm), read from runtime alarm
	/// 0x00000200 - Ack (Ackonowledge state in runtime), read from runtime alarm
	/// 0x00000400 - Memory (AlvoTix alarm in memory), read from runtime alarm
	/// </summary>
	[SerializationGuid("D316D6A3-0F5C-4E01-BC0D-E6DF9B34A05D")]
	public class AlvoTixAlarm : DPCore
	{
		/// <summary>
		/// Masks of values for 
		/// </summary>
		public const string ValidMasksPropertyName = "ValidMasks";

		/// <summary>
		/// Splitter for masks.
		/// </summary>
		public const string ValidMasksSplitter = ";";

		/// <summary>
		/// Escape character for masks.
		/// </summary>
		public const char ValidMasksEscapeChar = '\\';

		/// <summary>
		/// Property used for storing active states in mapping property.
		/// </summary>
		public const string ActiveStatesPropertyName = "ActiveStates";

		/// <summary>
		/// Request to ack mask.
		/// </summary>
		public const UInt64 REQ_TO_ACK_BIT_MASK = 0b1;

		/// <summary>
		/// Request to reset mask.
		/// </summary>
		public const UInt64 REQ_TO_RES_BIT_MASK = 0b10;

		/// <summary>
		/// Alarm active mask.
		/// </summary>
		public const UInt64 ALARM_ACTIVE_BIT_MASK = 0b1_00000000;

		/// <summary>
		/// Alarm ack mask.
		/// </summary>
		public const UInt64 ALARM_ACK_BIT_MASK = 0b10_00000000;

		/// <summary>
		/// Alarm write in memory mask.
		/// </summary>
		public const UInt64 ALARM_MEM_BIT_MASK = 0b100_00000000;

		/// <summary>
		/// Alarm OK bitmask.
		/// </summary>
		public const UInt64 ALARM_OK_BIT_MASK = 0;

		/// <summary>
		/// String value in <see cref="AlarmStateMappingsPropertyName"/> for alarm state OK.
		/// </summary>
		public const string ALARM_OK_STATE_STRING = "OK";

		/// <summary>
		/// String value in <see cref="AlarmStateMappingsPropertyName"/> for alarm state ACTIVE (alarm running).
		/// </summary>
		public const string ALARM_ACTIVE_STATE_STRING = "ACTIVE";

		/// <summary>
		/// String value in <see cref="AlarmStateMappingsPropertyName"/> for alarm state ACKNOWLEDGED (alarm running, but acknowledged).
		/// </summary>
		public const string ALARM_ACKNOWLEDGED_STATE_STRING = "ACKNOWLEDGED";

		/// <summary>
		/// String value in <see cref="AlarmStateMappingsPropertyName"/> for alarm state MEMORY (alarm is in memory).
		/// </summary>
		public const string ALARM_MEMORY_STATE_STRING = "MEMORY";

		/// <summary>
		/// Name of the acknowledge action.
		/// </summary>
		public const string ACTION_ACK_STRING = "ACK";

		/// <summary>
		/// Name of the reset action.
		/// </summary>
		public const string ACTION_RESET_STRING = "RESET";

		/// <summary>
		/// Property name for alarm mappings property (dataPoint state).
		/// </summary>
		public const string AlarmStateMappingsPropertyName = "AlarmStateMappings";

		/// <summary>
		/// Property name for imported mappings in alarm.
		/// </summary>
		public const string AlarmStateImportedMappingsPropertyName = "AlarmStateImportedMappings";

		/// <summary>
		/// Definition of default mappings.
		/// </summary>
		public static StateMappings DefaultAlarmStateMappings = new StateMappings()
		{
			Mappings = new StateMapping[] {
				new StateMapping(ALARM_OK_BIT_MASK, 0UL, ALARM_OK_STATE_STRING, false),
				new StateMapping(ALARM_ACTIVE_BIT_MASK, ~ALARM_ACTIVE_BIT_MASK, ALARM_ACTIVE_STATE_STRING, true),
				new StateMapping(ALARM_ACK_BIT_MASK, ~ALARM_ACK_BIT_MASK, ALARM_ACKNOWLEDGED_STATE_STRING, false),
				new StateMapping(ALARM_MEM_BIT_MASK, ~ALARM_MEM_BIT_MASK, ALARM_MEMORY_STATE_STRING, false)
			}
		};

		/// <summary>
		/// Property of type in.
		/// </summary>
		[SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
		private DPValueProperty m_Source;

		/// <summary>
		/// Property of type string.
		/// </summary>
		[SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
		private DPValueProperty m_Output;

		/// <summary>
		/// Property of type string.
		/// </summary>
		[SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
		private DPValueProperty m_ValidMasks;

		/// <summary>
		/// Property of type <see cref="ActiveStateMappings"/>.
		/// </summary>
		[SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
		private DPValueProperty m_ActiveStates;

        /// <summary>
        /// Last alarm state.
        /// </summary>
        private AlarmState m_LastAlarmState;

		/// <summary>
		/// True when last state has present any alarm.
		/// </summary>
		private bool m_LastAlarmPresent;

		/// <summary>
		/// True when last state had acknowledged alarm.
		/// </summary>
		private bool m_LastAlarmAckPresent;

		/// <summary>
		/// True when last state had alarm in memory.
		/// </summary>
		private volatile bool m_LastAlarmMemPresent;

		/// <summary>
		/// True for only first run (after run or rescan).
		/// </summary>
		private bool m_FirstRun = true;

		/// <summary>
		/// Creates new instance of AlvoTix alarm data point core.
		/// </summary>
		/// <param name="parentDataPoint">Parent data point.</param>
		public AlvoTixAlarm(DataPoint parentDataPoint)
			: base(parentDataPoint)
		{
			// Starts with cleared property references and idle alarm memory, so the first local
			// run counts as a first run.
			ResetHelperFields();
		}

		/// <summary>
		/// Resets all helper fields.
		/// </summary>
		private void ResetHelperFields()
		{
            this.m_Source = null;
            this.m_Output = null;
            this.m_ValidMasks = null;
            this.m_ActiveStates = null;
            // Stop calls this too, so a restart after a rescan forgets previous alarm, acknowledge
            // and memory states and cannot cancel or reset from stale flags.
            this.m_LastAlarmState = AlarmState.Ok;
            this.m_LastAlarmPresent = false;
            this.m_LastAlarmAckPresent = false;
            this.m_LastAlarmMemPresent = false;
            // While true, an acknowledge bit seen on the first good run is not logged as a new
            // acknowledgement.
            this.m_FirstRun = true;
        }

        /// <summary>
        /// Create all default properties in new dataPoint.
        /// </summary>
        /// <param name="propertySelection">Type of property selection.</param>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // Without the extra flag the memory bit is not treated as an alarm state.
            this.CreateDefaultProperties(propertySelection, false);
        }

        /// <summary>
		/// Create all default properties in new dataPoint.
		/// </summary>
		/// <param name="propertySelection">Type of property selection.</param>
		/// <param name="memoryIsAlarmState">Driver uses ALARM state flag in memory state (MEM).</param>
		public void CreateDefaultProperties(PropertyTypeSelector propertySelection, bool memoryIsAlarmState)
		{
			// Both flags must be fully set in the selector; a selector with only some bits of
			// ValueProperties set adds nothing.
			if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
			{
                this.m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, this.m_ParentDataPoint));
				// The mappings property gets the default mappings at once, so a new point maps OK,
				// ACTIVE, ACKNOWLEDGED and MEMORY without setup.
				StateMappingValueProperty propertyMappings = new StateMappingValueProperty(AlarmStateMappingsPropertyName, string.Empty, this.m_ParentDataPoint);
				this.m_ParentDataPoint.AddValueProperty(propertyMappings);

				// Set default state mapping and active state property
				propertyMappings.SetValue(DefaultAlarmStateMappings, ValuePropertyAttributes.NowAndGood);

                this.m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, this.m_ParentDataPoint));
				StringValueProperty validMasks = new StringValueProperty(ValidMasksPropertyName, string.Empty, this.m_ParentDataPoint);
				// An empty string means no valid masks until the first local run writes them.
				validMasks.SetValue(string.Empty, ValuePropertyAttributes.NowAndGood);
                this.m_ParentDataPoint.AddValueProperty(validMasks);

                this.m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, this.m_ParentDataPoint));
			}

			if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
			{
                // The action names double as the state texts and ids of their mask mappings.
                this.CreateDefaultActionProperties(ACTION_ACK_STRING, ACTION_RESET_STRING);
			}
		}

        /// <summary>
        /// Create default actions.
        /// </summary>
        /// <param name="ackString">Ack action name.</param>
        /// <param name="rstString">Rst action name.</param>
        public void CreateDefaultActionProperties(string ackString, string rstString)
        {
            // The acknowledge action writes bit 0x1 into Source; NopMask 0 leaves no other bits
            // ignored.
            StateMapping ackMapping = new StateMapping()
            {
                AlarmState = false,
                AndMask = REQ_TO_ACK_BIT_MASK,
                NopMask = 0UL,
                Text = ackString,
                Id = ackString,
                Value = null,
                Type = StateMappingType.Mask
            };
            MaskValueActionProperty action = new MaskValueActionProperty(ackMapping.Text, "Source", ackMapping, this.m_ParentDataPoint);
            this.m_ParentDataPoint.AddActionProperty(action);

            // The reset action writes bit 0x2 into Source.
            StateMapping resetMapping = new StateMapping()
            {
                AlarmState = false,
                AndMask = REQ_TO_RES_BIT_MASK,
                NopMask = 0UL,
                Text = rstString,
                Id = rstString,
                Value = null,
                Type = StateMappingType.Mask
            };
            action = new MaskValueActionProperty(resetMapping.Text, "Source", resetMapping, this.m_ParentDataPoint);
            this.m_ParentDataPoint.AddActionProperty(action);
        }

        /// <summary>
		/// Initializes data point.
		/// </summary>
		/// <param name="runCommand">Last run state (how was the server ended previous time or startete current time).</param>
		/// <param name="serverEnvironment">Server environment.</param>
		/// <returns>Success flag.</returns>
		public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			bool ret = true;
			// Source must be Int64 because LocalRun converts it to a 64-bit mask.
			Type srcType = typeof(Int64);

			// Check and get value props and auto create some props (if they do not exist)
            this.m_Source = this.m_ParentDataPoint.GetAndCheckValueProperty(ref ret, "Source", true, srcType, srcType, serverEnvironment);
            this.m_Output = this.m_ParentDataPoint.GetAndCheckValueProperty(ref ret, "Output", true, typeof(string), null, serverEnvironment);
			// Older points may lack the ActiveStates property, so it is added here before it is
			// checked, which keeps the check below from failing on them.
			if (this.m_ParentDataPoint.GetValueProperty(ActiveStatesPropertyName) == null)
			{
                this.m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, this.m_ParentDataPoint));
			}
			// Passing false here means a missing ActiveStates property is not auto-created by the
			// check itself.
			this.m_ActiveStates = this.m_ParentDataPoint.GetAndCheckValueProperty(ref ret, ActiveStatesPropertyName, false, typeof(ActiveStateMappings), null, serverEnvironment);

			if (ret)
			{
				// Output only takes over Source attributes when all required properties were
				// found.
				this.AssignSourceAttributesToOutput();
			}

			return ret;
		}

		/// <summary>
		/// Runs the data point logic locally (script, calculations ...).
		/// </summary>
		/// <param name="localRunServices"> Local run helpers. </param>
		/// <returns> Result of run. </returns>
		public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
		{
			LocalRunResult locRunRes = new LocalRunResult();

            // Get and convert values from source value
            ValuePropertyAttributes sourceAttributes;
            // Negative Int64 values cause Convert.ToUInt64 to throw an overflow exception.
            UInt64 sourceValue = Convert.ToUInt64(this.m_Source.GetValue(out sourceAttributes));

            // Check alarm bit states
            // Get all valid mask values
            bool alarmPresent = false;
            bool okStatePresent = false;
            bool matchFound = false;
            // The memory bit is sampled directly from the raw value, independent of any mapping,
            // so a later reset can be detected even with custom mappings.
            bool memoryPresent = (sourceValue & ALARM_MEM_BIT_MASK) == ALARM_MEM_BIT_MASK;

            // Get valid mask values
            string newMaskValue = this.GetMappingString(sourceValue, false,
                false, out alarmPresent, AlarmStateImportedMappingsPropertyName, out okStatePresent, out matchFound, this.m_ActiveStates);

            // Write valid mask values
            if (this.m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName) != null)
            {
                // ValidMasks lists every imported mapping that fits, joined by ";" with the text
                // escaped, unlike Output which keeps only the first exact match.
                this.m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName).SetValue(newMaskValue, sourceAttributes);
            }

            // Get new mapping value
            newMaskValue = this.GetMappingString(sourceValue, true, true, out alarmPresent,
                AlarmStateMappingsPropertyName, out okStatePresent, out matchFound, this.m_ActiveStates);

            // If no mapping was found
            if (matchFound == false)
            {
                // Use default mapping
                newMaskValue = this.GetMappingString(sourceValue, false,
                    false, out alarmPresent, DefaultAlarmStateMappings, out okStatePresent, out matchFound, this.m_ActiveStates);
            }

            // Write output value
            this.m_ParentDataPoint.GetValueProperty("Output").SetValue(newMaskValue, sourceAttributes);

            // Set comm error indication flag
            locRunRes.CommErrorOnOutputProperty = (sourceAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;

            // Get generic alarm activity
            string genericAlarmsMsg = string.Empty;
            // A generic alarm on the point raises the alarm even when the status word maps to no
            // alarm state.
            alarmPresent |=
                (this.m_ParentDataPoint.Alarm != null ?
                    this.m_ParentDataPoint.Alarm.IsAnyGenericAlarmActive(this.m_ParentDataPoint, out genericAlarmsMsg) :
                    false);

            // If quality is GOOD
            if (sourceAttributes.Quality.HasFlag(ValuePropertyQuality.Good))
            {
                // Check alarm states
                if (alarmPresent)
                {
                    // The alarm text joins the mapped state and any generic alarm message with ";
                    // " only when both are non-empty, for example "ACTIVE; Limit".
                    localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                        newMaskValue +
                        (newMaskValue.Length > 0 && genericAlarmsMsg.Length > 0 ? "; " : "") +
                        genericAlarmsMsg);
                }
                else
                {
                    // With no alarm now, a state that did not match the OK mapping still raises
                    // the alarm, once, because the flag stored below becomes true.
                    if (this.m_LastAlarmPresent == false && okStatePresent == false)
                    {
                        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                            newMaskValue +
                            (newMaskValue.Length > 0 && genericAlarmsMsg.Length > 0 ? "; " : "") + 
                            genericAlarmsMsg);
                    }

                    // Cancel alarm
                    if (this.m_LastAlarmPresent == true)
                    {
                        // Cancels only when the previous good run had an alarm or a non-OK state.
                        localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                            newMaskValue + 
                            (newMaskValue.Length > 0 && genericAlarmsMsg.Length > 0 ? "; " : "") + 
                            genericAlarmsMsg);
                    }
                    // A reset is issued when the memory bit falls from set to clear between good
                    // runs.
                    if (memoryPresent == false && this.m_LastAlarmMemPresent)
                    {
                        localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                "Local run reset", SystemIdentity.AlvoTixAlarmDpCore);
                    }
                }

                // Check ack
                if ((sourceValue & ALARM_ACK_BIT_MASK) == ALARM_ACK_BIT_MASK)
                {
                    // If alarm was not ackw alarm, write ACK log to memory
                    if (this.m_FirstRun == false && this.m_LastAlarmAckPresent == false)
                    {
                        localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                            "Local run acknowledged", SystemIdentity.Rt2AlarmDpCore);
                    }
                    this.m_LastAlarmAckPresent = true;
                }
                else
                {
                    // Clearing here lets the next rising ack edge be acknowledged again.
                    this.m_LastAlarmAckPresent = false;
                }

                // Remember states
                this.m_LastAlarmMemPresent = memoryPresent;
                // A non-OK state is remembered like an alarm, so the next OK run cancels it.
                this.m_LastAlarmPresent = alarmPresent || okStatePresent == false;
                // States are only updated on good quality, so a communication error freezes the
                // edge detection until quality returns.
                this.m_FirstRun = false;
            }

            // return result
            return locRunRes;
        }

		/// <summary>
		/// Gets mapping for value.
		/// </summary>
		/// <param name="sourceValue">Value for mapping.</param>
		/// <param name="stopOnFirstValid">Stop on first valid mapping.</param>
		/// <param name="exactMatch">Parameter <paramref name="sourceValue"/> must be exact match, no nop bits are considered.</param>
		/// <param name="alarmPresent">True when there are any mappings with AlarmState flag.</param>
		/// <param name="mappingPropertyName">Property name of property with mappings</param>
		/// <param name="matchesOkState">True when mapping matches OK state.</param>
		/// <param name="matchFound">True when some mapping was found.</param>
		/// <param name="activeStatesProp">Property where active states will be saved.</param>
		/// <returns>Mapped string.</returns>
		private string GetMappingString(UInt64 sourceValue, bool stopOnFirstValid, bool exactMatch, out bool alarmPresent, string mappingPropertyName, out bool matchesOkState, out bool matchFound, DPValueProperty activeStatesProp)
		{
			// Any failure below, including a mapping property whose value is not StateMappings,
			// yields an empty string with all flags false.
			string ret = string.Empty;
            alarmPresent = false;
            matchesOkState = false;
            matchFound = false;

            // Get output value.
            try
			{
                DPValueProperty mapping = this.m_ParentDataPoint.GetValueProperty(mappingPropertyName);
				if (mapping != null)
				{
					// Construct mask string
					StateMappings mappings = (StateMappings)mapping.GetValue();

					if (mappings.Mappings != null)
					{
                        // Delegates to the overload that works on a mappings object, which also
                        // writes the active states.
                        ret = this.GetMappingString(sourceValue, stopOnFirstValid, exactMatch, out alarmPresent, mappings, out matchesOkState, out matchFound, activeStatesProp);
					}
				}
			}
			catch { }
            return ret;
        }

        /// <summary>
		/// Gets mapping for value.
		/// </summary>
		/// <param name="sourceValue">Value for mapping.</param>
		/// <param name="stopOnFirstValid">Stop on first valid mapping.</param>
		/// <param name="exactMatch">Parameter <paramref name="sourceValue"/> must be exact match, no nop bits are considered.</param>
		/// <param name="alarmPresent">True when there are any mappings with AlarmState flag.</param>
		/// <param name="mappings">Mappings to use for mapping.</param>
		/// <param name="matchesOkState">True when mapping matches OK state.</param>
		/// <param name="matchFound">True when some mapping was found.</param>
		/// <param name="activeStatesProp">Property where active states will be saved.</param>
		/// <returns>Mapped string.</returns>
		private string GetMappingString(UInt64 sourceValue, bool stopOnFirstValid, bool exactMatch, out bool alarmPresent, StateMappings mappings, out bool matchesOkState, out bool matchFound, DPValueProperty activeStatesProp)
		{
			string ret = string.Empty;
            alarmPresent = false;
            // The union of the AND masks of all matching mappings; zero means only mappings with
            // an empty mask matched, which is the OK state.
            UInt64 occurredBits = 0UL;
            matchFound = false;
			List<ActiveStateMapping> activeMappings = new List<ActiveStateMapping>();

            if (mappings.Mappings != null)
            {
                // Mappings are checked in array order, so with stopOnFirstValid the earliest
                // fitting entry decides the text.
                for (int i = 0, count = mappings.Mappings.Length; i < count; i++)
                {
                    if (mappings.Mappings[i].ValueFits(sourceValue, exactMatch))
                    {
                        // Add active mapping
                        activeMappings.Add(new ActiveStateMapping()
                        {
                            Id = mappings.Mappings[i].Id
                        });
                        matchFound = true;

                        // Check occurred bits
                        occurredBits |= mappings.Mappings[i].AndMask;

                        // Check alarm state mapping
                        if (mappings.Mappings[i].AlarmState)
                        {
                            if (alarmPresent == false)
                            {
                                alarmPresent = true;
                            }
                        }

                        // Stop on first match
                        if (stopOnFirstValid)
                        {
                            ret = mappings.Mappings[i].Text;
                            break;
                        }
                        else
                        {
                            if (ret != string.Empty)
                            {
                                ret += ";";
                            }
                            // Texts are escaped with the backslash so a ";" inside a text is not
                            // read as a separator.
                            ret += mappings.Mappings[i].Text.Escape(ValidMasksEscapeChar, ValidMasksSplitter);
                        }
                    }
                }

                // Get default state if there are no active states
                if (activeMappings.Count == 0)
                {                    
                    // Check if custom unknown setup is defined
                    if (mappings.UnknownState != null)
                    {
                        switch (mappings.UnknownState.Show)
                        {
                            case UnknownMappingStateType.Text:
                                ret = mappings.UnknownState.Text;
                                break;
                            case UnknownMappingStateType.ValToString:
                                // For example, a raw value of 1280 is shown as "1280".
                                ret = Convert.ToString(sourceValue, CultureInfo.InvariantCulture);
                                break;
                        }
                        activeMappings.Add(new ActiveStateMapping()
                        {
                            Id = mappings.UnknownState.Id
                        });
                    }
                    else
                    {
                        // Check if default state stateId is defined
                        if (mappings.DefaultState != null && mappings.DefaultState.StateId != null)
                        {
                            // A default state id that names no mapping leaves the text empty and
                            // no active state recorded.
                            StateMapping? defaultState = mappings.GetState(mappings.DefaultState.StateId);
                            if (defaultState != null)
                            {
                                ret = defaultState.Value.Text;
                                activeMappings.Add(new ActiveStateMapping()
                                {
                                    Id = defaultState.Value.Id
                                });
                            }
                        }
                    }
                }
            }

            // Get OK state
            matchesOkState = matchFound && occurredBits == 0UL;

            // Save active states
            if (activeStatesProp != null)
            {
                // The active states are always overwritten, with an empty array when nothing
                // matched and no fallback applied.
                activeStatesProp.SetValue(new ActiveStateMappings()
                {
                    ActiveMappings = activeMappings.ToArray()
                }, ValuePropertyAttributes.NowAndGood);
            }

            // Return value
            return ret;
        }

        /// <summary>
        /// Stop of data point.
        /// </summary>
        public override void Stop()
        {
            this.ResetHelperFields();
        }

        /// <summary>
        /// Run after alarm ack action run handler;
        /// </summary>
        public override void OnAlarmAcknowledged()
        {
            if (this.m_Source != null)
            {
                // Writes only the acknowledge request bit, replacing the whole Source value rather
                // than setting one bit in it.
                this.m_Source.SetValue((Int64)REQ_TO_ACK_BIT_MASK, ValuePropertyAttributes.NowAndGood, false);
            }
        }

        /// <summary>
        /// Run after alarm reset action run handler;
        /// </summary>
        public override void OnAlarmReset()
        {
            if (this.m_Source != null)
            {
                this.m_Source.SetValue((Int64)REQ_TO_RES_BIT_MASK, ValuePropertyAttributes.NowAndGood, false);
                // Clearing the memory flag after the reset request keeps the next local run from
                // issuing a second reset for the same memory clear.
                this.m_LastAlarmMemPresent = false;
            }            
        }

        /// <summary>
        /// Adds <see cref="ValuePropertyHistoryItem"/> to <see cref="DPValueProperty"/>.
        /// </summary>
        /// <param name="propertyWithHistory">Property witch value type is <see cref="ValuePropertyHistoryItem"/>.</param>
        /// <param name="historyItem">Property value.</param>
        public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
        {
            // Only numeric history of Output is turned into state text; other types and properties
            // keep their stored value.
            if (typeof(T) == typeof(bool) || typeof(T) == typeof(Int64) || typeof(T) == typeof(double))
            {
                // Check if we should parse text from mapping
                if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
                {
                    // Get output value.
                    bool alarmPresent;
                    bool matchesOkState;
                    bool matchFound;
                    
                    // Lookup order for history is stored mappings, then imported mappings, then
                    // the defaults; a value none of them fit is stored as "unknown".
                    string txt = this.GetMappingString(
                        Convert.ToUInt64(historyItem.Value),
                        true, 
                        true, 
                        out alarmPresent, 
                        AlarmStateMappingsPropertyName, 
                        out matchesOkState, 
                        out matchFound, 
                        null);

                    if (matchFound == false)
                    {
                        txt = this.GetMappingString(
                            Convert.ToUInt64(historyItem.Value),
                            true, 
                            true, 
                            out alarmPresent, 
                            AlarmStateImportedMappingsPropertyName, 
                            out matchesOkState, 
                            out matchFound, 
                            null);

                        if (matchFound == false)
                        {
                            txt = this.GetMappingString(
                                Convert.ToUInt64(historyItem.Value),
                                false, 
                                false, 
                                out alarmPresent, 
                                DefaultAlarmStateMappings, 
                                out matchesOkState, 
                                out matchFound, 
                                null);
                        }
                    }

                    // Set string value
                    historyItem.Value = matchFound ? txt : "unknown";
                    // The item is stored as a string because its value now holds the mapped text.
                    base.AddHistoryValue<string>(propertyWithHistory, historyItem);
                    return;
                }
            }
            
            base.AddHistoryValue<T>(propertyWithHistory, historyItem);
        }

        /// <summary>
        /// Returns default name of data point core.
        /// </summary>
        public override string DefaultName
		{
            get => "alvoTixAlarm";
		}
    }
}
