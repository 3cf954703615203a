using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.Core.Persistence.Serialization;
using System.Globalization;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.History;
using RALROVO.Core.Access.Authentication;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    /// <summary> DP core for rt2 alarm point balloon or simple existence property </summary>
    [SerializationGuid("7134291C-2D11-4F6F-A7C8-82DF89EB02A5")]
    public class Rt2AlarmPoint : DPCore
    {
        /// <summary> Name of the ValidMasks property </summary>
        public const string ValidMasksPropertyName = "ValidMasks";
        /// <summary> String between multiple valid masks in the property value </summary>
        public const string ValidMasksSplitter = ";";
        /// <summary> Escape char between multiple valid masks in the property value </summary>
        public const char ValidMasksEscapeChar = '\\';

        /// <summary> Name of the ActiveStates property </summary>
        public const string ActiveStatesPropertyName = "ActiveStates";

        /// <summary> String for alarm state Ok </summary>
        public const string ALARM_OK_STATE_STRING = "OK";
        /// <summary> String for alarm state Active or Active/NotAcked (no difference at acknowledging and reseting) </summary>
        public const string ALARM_ACTIVE_STATE_STRING = "ACTIVE";
        /// <summary> String for alarm state Active/Acknowledged </summary>
        public const string ALARM_ACTIVE_ACKNOWLEDGED_STATE_STRING = "ACKNOWLEDGED";
        /// <summary> String for alarm state AckedMemory which is not Active at all </summary>
        public const string ALARM_ACKNOWLEDGED_MEMORY_STATE_STRING = "ACKED.MEMORY";
        /// <summary> String for alarm state Memory wich is not Active at all </summary>
        public const string ALARM_MEMORY_STATE_STRING = "MEMORY";

        /// <summary> Acknowledge action string put from driver </summary>
        public const string ACTION_ACK_STRING = "ACK";
        /// <summary> Reset action string put from driver </summary>
        public const string ACTION_RESET_STRING = "RESET";

        /// <summary> Name of the source property used for Alarm state mapping </summary>
        public const string AlarmStateMappingsPropertyName = "AlarmStateMappings";
        /// <summary> Name of the source property used to imported existing Alarm state mapping </summary>
        public const string AlarmStateImportedMappingsPropertyName = "AlarmStateImportedMappings";

        /// <summary> Default mapping for the Alar state property </summary>
        public static StateMappings DefaultAlarmStateMappings = new StateMappings 
        { 
            Mappings = new[] 
            {
                // States defined by generator:
                new StateMapping(0x00, 0x00, ALARM_OK_STATE_STRING, false),
                new StateMapping(0x01, 0x00, ALARM_ACTIVE_STATE_STRING, true),
                new StateMapping(0x02, 0x00, ALARM_ACTIVE_ACKNOWLEDGED_STATE_STRING, true),
                new StateMapping(0x03, 0x00, ALARM_ACKNOWLEDGED_MEMORY_STATE_STRING, false), 
                new StateMapping(0x04, 0x00, ALARM_MEMORY_STATE_STRING, false),
            }
        };

        private DPValueProperty m_Source;
        private DPValueProperty m_Output;
        private DPValueProperty m_ValidMasks;
        private DPValueProperty m_ActiveStates;
        private SscpAlarmStateType m_LastAlarmState;
        private volatile bool m_AcknowledgingFromLocalRun;
        private volatile bool m_ResetingFromLocalRun;
        private bool m_FirstRun = true;

        /// <summary> Cretes instance - used only for reling on serialization constructor so data point normally works </summary>
        /// <param name="parentDataPoint"> Parent data point </param>
        public Rt2AlarmPoint(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        private void ResetHelperFields()
        {
            m_Source = null;
            m_Output = null;
            m_ValidMasks = null;
            m_LastAlarmState = 0;
            m_FirstRun = true;
            m_AcknowledgingFromLocalRun = false;
            m_ResetingFromLocalRun = false;
        }

        /// <summary> The DP core generates its property and action template default </summary>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            CreateDefaultProperties(propertySelection, false);
        }

        /// <summary> The DP core generates its property and action template default </summary>
        /// <param name="propertySelection">what property to create</param>
        /// <param name="memoryIsAlarmState">the MEMORY is actually a state - no action is then needed to generate</param>
        public void CreateDefaultProperties(PropertyTypeSelector propertySelection, bool memoryIsAlarmState)
        {
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                m_ParentDataPoint.AddValueProperty(new RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.AlarmPointRt2CommunicationValueProperty("Source", string.Empty, m_ParentDataPoint));

                StateMappingValueProperty stateMappings = new StateMappingValueProperty(AlarmStateMappingsPropertyName, string.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(stateMappings);
                stateMappings.SetValue(DefaultAlarmStateMappings, ValuePropertyAttributes.NowAndGood, false);

                m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
                StringValueProperty validMasks = new StringValueProperty(ValidMasksPropertyName, string.Empty, m_ParentDataPoint);
                validMasks.SetValue("", ValuePropertyAttributes.NowAndGood, false);
                m_ParentDataPoint.AddValueProperty(validMasks);
                m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, m_ParentDataPoint));
            }

            if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
            {
                CreateDefaultActionProperties(ACTION_ACK_STRING, ACTION_RESET_STRING);
            }
        }

        /// <summary> creates the default actions for the dp wiht specidfied names </summary>
        /// <param name="ackString">acknowledge action name - it is used in code, cannot be changed during runtime</param>
        /// <param name="rstString">reset action name - it is used in code, cannot be changed during runtime</param>
        public void CreateDefaultActionProperties(string ackString, string rstString)
        {
            AlarmActionProperty action = new AlarmActionProperty(ackString, m_ParentDataPoint, AlarmActionProperty.AlarmActionKind.Acknowledge, true);
            m_ParentDataPoint.AddActionProperty(action);
            action = new AlarmActionProperty(rstString, m_ParentDataPoint, AlarmActionProperty.AlarmActionKind.Reset, true);
            m_ParentDataPoint.AddActionProperty(action);
        }

        /// <summary> Initialize basic DP core validates data point configuration and properties correctness </summary>
        /// <param name="runCommand"> The cause of the initialization (initialize from configuration file, after fetch from master, after change) </param>
        ///  <param name="serverEnvironment">Communication DP Server' core environment: server registers common for all DPCores instances, methods etc.</param>
        /// <returns> True if initialized otherwise false </returns>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool success = true;
            m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Source", true, typeof(RALROVO.JalmeDor.RT2Com.Shared.AlarmPointValue)
                    , null, serverEnvironment);

            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Output", true, typeof(string), null, serverEnvironment);

            // Older configurations may lack ActiveStates, so it is added before it is checked.
            var onlineStateProperty = m_ParentDataPoint.GetValueProperty(ActiveStatesPropertyName);
            if(onlineStateProperty==null)
            {
                m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, m_ParentDataPoint));
            }

            // success is passed by ref through all checks, so a single failed property
            // makes Initialize return false and skips copying the attributes.
            m_ActiveStates = m_ParentDataPoint.GetAndCheckValueProperty(ref success, ActiveStatesPropertyName, false, typeof(ActiveStateMappings)
                , null, serverEnvironment);
            if (success)
            {
                AssignSourceAttributesToOutput();
            }
            return success;
        }

        /// <summary> The method will be invoked every local data update (alarm points together with alarm property points are updated at first) </summary>
        /// <returns> Write-to-process mode request: write or not only values changed, ignore all other logic, write always (all) values now </returns>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            ValuePropertyAttributes sourceAttributes;
            // The cast assumes the Source property always holds an AlarmPointValue. Initialize
            // checks this type.
            AlarmPointValue sourceValue = (AlarmPointValue)m_Source.GetValue(out sourceAttributes);

            bool alarmPresent;
            bool okState;
            bool validMask;
            bool hasMemory=HasMemoryState(sourceValue.State);

            // Cleared before any alarm call, so a reset started elsewhere is still reported back
            // to the controller by OnAlarmReset.
            m_ResetingFromLocalRun = false;
            // The imported mappings are evaluated first only to fill ValidMasks. The result is
            // overwritten below and does not drive the alarm.
            string mappingString = GetMappingString(sourceValue.State, true, out alarmPresent,
                AlarmStateImportedMappingsPropertyName, out okState, out validMask, m_ActiveStates);
            if (validMask && m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName)!=null)
            {
                m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName).SetValue(mappingString, sourceAttributes, false);
            }
            // The configured mappings decide the Output text. If none of them fits the state, the
            // built-in defaults are used instead.
            mappingString = GetMappingString(sourceValue.State, true, out alarmPresent,
                AlarmStateMappingsPropertyName, out okState, out validMask, m_ActiveStates);
            if (!validMask)
            {
                mappingString = GetMappingString(sourceValue.State, true, out alarmPresent,
                    DefaultAlarmStateMappings, out okState, out validMask, m_ActiveStates);
            }
            // Output takes the source's attributes, so its quality and timestamp follow the
            // controller value.
            m_ParentDataPoint.GetValueProperty("Output").SetValue(mappingString, sourceAttributes, false);

            LocalRunResult result;

            result.CommErrorOnOutputProperty = (sourceAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;

            string genericAlarmText = string.Empty;
            // Generic alarms on the data point also count as present. Their explanation is
            // appended to the alarm text after "; ", but only when both parts are non-empty. For
            // example, "ACTIVE" and "X" give "ACTIVE; X".
            alarmPresent |= m_ParentDataPoint.Alarm != null ? m_ParentDataPoint.Alarm.IsAnyGenericAlarmActive(m_ParentDataPoint, out genericAlarmText) : false;

            // Transitions are evaluated only on good quality. m_LastAlarmState and m_FirstRun stay
            // unchanged otherwise, so the next good value is compared with the last good one.
            if (sourceAttributes.Quality.HasFlag(ValuePropertyQuality.Good))
            {
                // On the first good value there is no previous state. The alarm is simply raised
                // or cancelled to match the controller.
                if (m_FirstRun)
                {
                    switch (sourceValue.State)
                    {
                    case (uint)(SscpAlarmStateType.AckedMemory):
                    case (uint)(SscpAlarmStateType.Memory):
                    case (uint)(SscpAlarmStateType.Normal):
                        {
                            localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                string.Format("{0}{1}{2}",
                                mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                        }
                        break;
                    case (uint)(SscpAlarmStateType.Active):
                    case (uint)(SscpAlarmStateType.ActiveAcked):
                        {
                            localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                string.Format("{0}{1}{2}",
                                mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                        }
                        break;
                    }
                }
                else
                {
                    switch (sourceValue.State)
                    {
                    // Ok after Memory or AckedMemory needs a reset rather than a cancel, because
                    // the alarm is already cancelled while memory is held.
                    case (uint)(SscpAlarmStateType.Normal):
                        {
                            switch ((uint)m_LastAlarmState)
                            {
                            case (uint)(SscpAlarmStateType.Normal):
                                break;
                            case (uint)(SscpAlarmStateType.Active):
                            case (uint)(SscpAlarmStateType.ActiveAcked):
                                localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                    string.Format("{0}{1}{2}",
                                    mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                                break;
                            case (uint)(SscpAlarmStateType.AckedMemory):
                            case (uint)(SscpAlarmStateType.Memory):
                                // The flag makes OnAlarmReset skip sending a reset command back to
                                // the controller, which already reported this state. It is cleared
                                // right after the call.
                                m_ResetingFromLocalRun = true;
                                localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run helper reset", SystemIdentity.Rt2AlarmPointDpCore);
                                m_ResetingFromLocalRun = false;
                                break;
                            }
                        }
                        break;
                    case (uint)(SscpAlarmStateType.Active):
                        {
                            switch ((uint)m_LastAlarmState)
                            {
                            // The alarm is still held from the previous occurrence, so it is reset
                            // before being raised again. Raising first would find it still held.
                            case (uint)(SscpAlarmStateType.AckedMemory):
                                m_ResetingFromLocalRun = true;
                                localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run helper reset", SystemIdentity.Rt2AlarmPointDpCore);
                                m_ResetingFromLocalRun = false;
                                localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                    string.Format("{0}{1}{2}",
                                    mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                                break;
                            // Ok or Memory to Active raises a new alarm. Active to Active does
                            // nothing.
                            case (uint)(SscpAlarmStateType.Normal): // missed
                            case (uint)(SscpAlarmStateType.Memory): // missed
                                localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                    string.Format("{0}{1}{2}",
                                    mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                                break;
                            }
                        }
                        break;
                    case (uint)(SscpAlarmStateType.ActiveAcked):
                        {
                            switch ((uint)m_LastAlarmState)
                            {
                            case (uint)(SscpAlarmStateType.Normal):
                                break;
                            case (uint)(SscpAlarmStateType.ActiveAcked):
                                break;
                            case (uint)(SscpAlarmStateType.AckedMemory):
                                break;
                            case (uint)(SscpAlarmStateType.Memory):
                                break;
                            // Only the Active to Acknowledged step acknowledges locally. Every
                            // other previous state is deliberately ignored.
                            case (uint)(SscpAlarmStateType.Active):
                                {
                                    // The flag makes OnAlarmAcknowledged skip sending an
                                    // acknowledge command back to the controller, which caused
                                    // this acknowledge itself.
                                    m_AcknowledgingFromLocalRun = true;
                                    localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", SystemIdentity.Rt2AlarmPointDpCore);
                                    m_AcknowledgingFromLocalRun = false;
                                }
                                break;
                            }
                        }
                        break;
                    case (uint)(SscpAlarmStateType.Memory):
                        {
                            switch ((uint)m_LastAlarmState)
                            {
                            case (uint)(SscpAlarmStateType.Normal):
                                break;
                            case (uint)(SscpAlarmStateType.ActiveAcked):
                                break;
                            case (uint)(SscpAlarmStateType.AckedMemory):
                                break;
                            case (uint)(SscpAlarmStateType.Memory):
                                break;
                            // Active to Memory means the condition is gone but not acknowledged.
                            // The alarm is cancelled and stays to be acknowledged and reset.
                            case (uint)(SscpAlarmStateType.Active):
                                {
                                    localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                        string.Format("{0}{1}{2}",
                                        mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                                }
                                break;
                            }
                        }
                        break;
                    case (uint)(SscpAlarmStateType.AckedMemory):
                        {
                            switch ((uint)m_LastAlarmState)
                            {
                            case (uint)(SscpAlarmStateType.Normal):
                                break;
                            case (uint)(SscpAlarmStateType.Active):
                            case (uint)(SscpAlarmStateType.ActiveAcked):
                                {
                                    localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(
                                        string.Format("{0}{1}{2}",
                                        mappingString, (mappingString.Length > 0 && genericAlarmText.Length > 0 ? "; " : ""), genericAlarmText));
                                }
                                break;
                            // Memory to AckedMemory means the controller acknowledged the held
                            // alarm. The acknowledge is mirrored locally without echoing it back.
                            case (uint)(SscpAlarmStateType.Memory):
                                {
                                    m_AcknowledgingFromLocalRun = true;
                                    localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", SystemIdentity.Rt2AlarmPointDpCore);
                                    m_AcknowledgingFromLocalRun = false;
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
                // Stored only after a good-quality evaluation. States outside the five known
                // values are stored too, and on the next run they match none of the previous-state
                // cases.
                m_LastAlarmState = (SscpAlarmStateType)sourceValue.State;
                m_FirstRun = false;
            }
            try
            {
                // Presets the value that the Int64 ACK action writes without a prompt. Active
                // leads to Acknowledged and Memory leads to AckedMemory, while other states keep
                // the previous preset. Any failure here is ignored, so it cannot stop LocalRun.
                Int64ValueInitActionProperty ackAction = m_ParentDataPoint.GetActionProperty(ACTION_ACK_STRING) as Int64ValueInitActionProperty;
                if (ackAction != null)
                {
                    switch (sourceValue.State)
                    {
                    case (uint)SscpAlarmStateType.Active:
                        ackAction.NonInteractiveValue = (long)SscpAlarmStateType.ActiveAcked;
                        break;
                    case (uint)SscpAlarmStateType.Memory:
                        ackAction.NonInteractiveValue = (long)SscpAlarmStateType.AckedMemory;
                        break;
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary> checks if MEMORY state is active </summary>
        /// <param name="state">the state int</param>
        /// <returns>false if 0 thus OK</returns>
        static bool HasMemoryState(uint state)
        {
            return state != 0;
        }

        /// <summary> checks if ACKED state is active </summary>
        /// <param name="state">the state int</param>
        /// <returns>true if 0x03 or 0x02</returns>
        static bool HasAckedState(uint state)
        {
            return state == 0x03 || state == 0x02;
        }

        /// <summary> Gets mapping string from the source log enum value </summary>
        /// <param name="sourceValue">Source value to map</param>
        /// <param name="stopOnFirstValid">true to get just first (or default) mapping, false to concatenate all valid masks if multiple valid masks found</param>
        /// <param name="alarmPresent">Whether alarm is present as the result of masking in mapped value(s)</param>
        /// <param name="mappingPropertyName">Mapping properties name</param>
        /// <param name="matchesOkState">True when no masks with Alarm=true in mapping property fits</param>
        /// <param name="matchFound">True when any masks with Alarm=true or false in mapping property fits</param>
        /// <param name="activeStatesProp">Value property to write found aactive states to or null</param>
        /// <returns>Mapped string value</returns>
        private string GetMappingString(ulong sourceValue, bool stopOnFirstValid, out bool alarmPresent, string mappingPropertyName, out bool matchesOkState, out bool matchFound,
            DPValueProperty activeStatesProp)
        {
            string retStr = string.Empty;
            alarmPresent = false;
            matchesOkState = false;
            matchFound = false;
            try
            {
                DPValueProperty mappingProperty = m_ParentDataPoint.GetValueProperty(mappingPropertyName);
                if (mappingProperty != null)
                {
                    StateMappings mapValue = (RALROVO.SCADA.Data.BasicDPProperties.ValueProperties.StateMappings)mappingProperty.GetValue();
                    if (mapValue.Mappings != null)
                    {
                        retStr = GetMappingString(sourceValue, stopOnFirstValid, out alarmPresent, mapValue, out matchesOkState, out matchFound, activeStatesProp);
                    }
                }
            }
            catch
            {
            }
            return retStr;
        }

        /// <summary> Gets mapping string from the source log = value </summary>
        /// <param name="sourceValue">Source value to map</param>
        /// <param name="stopOnFirstValid">true to get just first (or default) mapping, false to concatenate all valid masks if multiple valid masks found</param>
        /// <param name="alarmPresent">Whether alarm is present as the result of masking in mapped value(s)</param>
        /// <param name="mappings">Mapping to use</param>
        /// <param name="matchesOkState">True when no masks with Alarm=true in mapping property fits</param>
        /// <param name="matchFound">True when any masks with Alarm=true or false in mapping property fits</param>
        /// <param name="activeStatesProp">Value property to write found aactive states to or null</param>
        private string GetMappingString(ulong sourceValue, bool stopOnFirstValid, out bool alarmPresent, StateMappings mappings, out bool matchesOkState, out bool matchFound,
            DPValueProperty activeStatesProp)
        {
            string retStr = string.Empty;
            alarmPresent = false;
            ulong sumMask=0;
            matchFound = false;
            List<ActiveStateMapping> activeStates = new List<ActiveStateMapping>();
            if (mappings.Mappings != null)
            {
                for (int mappingIndex = mappings.Mappings.Length, i = 0; i < mappingIndex; i++)
                {
                    if (mappings.Mappings[i].ValueFits(sourceValue))
                    {
                        // Every fitting mapping is recorded as active, even when the scan stops at
                        // the first one, because the scan stops right after recording it.
                        activeStates.Add(new ActiveStateMapping { Id = mappings.Mappings[i].Id });
                        matchFound = true;
                        // The masks of the fitting mappings are combined. matchesOkState is true
                        // only when something fitted and every fitting mask was zero. With the
                        // defaults, where all masks are 0, any match gives true.
                        sumMask |= mappings.Mappings[i].AndMask;
                        if (mappings.Mappings[i].AlarmState && !alarmPresent)
                            alarmPresent = true;

                        if (stopOnFirstValid)
                        {
                            retStr = mappings.Mappings[i].Text;
                            break;
                        }
                        if (retStr != string.Empty)
                            retStr += ValidMasksSplitter;
                        retStr += mappings.Mappings[i].Text.Escape(ValidMasksEscapeChar, ValidMasksSplitter);
                    }
                }
                // When nothing fits, UnknownState takes precedence over DefaultState. An
                // UnknownState with another Show kind leaves the text empty but still marks its Id
                // active. matchFound stays false in both cases, so callers still fall back to
                // other mappings.
                if (activeStates.Count == 0)
                {
                    if (mappings.UnknownState != null)
                    {
                        switch (mappings.UnknownState.Show)
                        {
                        case UnknownMappingStateType.Text:
                            retStr = mappings.UnknownState.Text;
                            break;
                        case UnknownMappingStateType.ValToString:
                            // The raw numeric state as invariant text, for example 7 gives "7".
                            retStr = Convert.ToString(sourceValue, CultureInfo.InvariantCulture);
                            break;
                        }
                        activeStates.Add(new ActiveStateMapping { Id = mappings.UnknownState.Id });
                    }
                    else
                    if (mappings.DefaultState != null && mappings.DefaultState.StateId != null)
                    {
                        StateMapping? defaultState = mappings.GetState(mappings.DefaultState.StateId);
                        if (defaultState != null)
                        {
                            retStr = defaultState.Value.Text;
                            activeStates.Add(new ActiveStateMapping { Id = defaultState.Value.Id });
                        }
                    }
                }
            }
            matchesOkState = matchFound && sumMask==0;
            if (activeStatesProp != null)
            {
                // ActiveStates is rewritten on every call with a target, and is emptied when
                // nothing fits and no unknown or default state is set.
                activeStatesProp.SetValue(new ActiveStateMappings() { ActiveMappings = activeStates.ToArray() }, ValuePropertyAttributes.NowAndGood, false);
            }
            return retStr;
        }

        /// <summary> Enables the DP core to release resources it was using during run mode - invoked after point is switched to Disabled or Config mode </summary>
        public override void Stop()
        {
            // Returns the helper state to its initial values, so the next run starts with
            // first-run behaviour.
            ResetHelperFields();
        }

        /// <summary> Raises when alarm indication (balloon, displayed messages etc.) has acknowledged from any source </summary>
        public override void OnAlarmAcknowledged()
        {
            // Any acknowledge not started by LocalRun is forwarded to the controller as an
            // acknowledge command. The flag is always cleared afterwards, so it suppresses one
            // echo at most.
            if (m_Source != null && !m_AcknowledgingFromLocalRun)
            {
                m_Source.SetValue(GetSourceValueWithCommand(AlarmCommandAction.Ack), ValuePropertyAttributes.NowAndGood, false);
            }
            m_AcknowledgingFromLocalRun = false;
        }

        bool SourceIsActive()
        {
            ValuePropertyAttributes attrs;
            AlarmPointValue sourceValue = (AlarmPointValue)m_Source.GetValue(out attrs);
            return sourceValue.State == (uint)(SscpAlarmStateType.Active) || sourceValue.State == (uint)(SscpAlarmStateType.ActiveAcked);
        }

        /// <summary> Raises when alarm was reset from any source </summary>
        public override void OnAlarmReset()
        {
            // Any reset not started by LocalRun is forwarded to the controller as a reset command.
            if (m_Source != null && !m_ResetingFromLocalRun)
            {
                m_Source.SetValue(GetSourceValueWithCommand(AlarmCommandAction.Rst), ValuePropertyAttributes.NowAndGood, false);
            }
            m_ResetingFromLocalRun = false;
        }

        AlarmPointValue GetSourceValueWithChangedState(uint state)
        {
            ValuePropertyAttributes attrs;
            AlarmPointValue sourceValue = (AlarmPointValue)m_Source.GetValue(out attrs);
            sourceValue.State = state;
            return sourceValue;
        }

        /// <summary>
        /// Builds the value to write from the current source value plus a command and the user who
        /// acted. The user is read under the data point's alarm lock.
        /// </summary>
        AlarmPointValue GetSourceValueWithCommand(AlarmCommandAction command)
        {
            ValuePropertyAttributes attrs;
            AlarmPointValue sourceValue = (AlarmPointValue)m_Source.GetValue(out attrs);
            sourceValue.CommandParams = new AlarmCommandParams { Action = command };
            lock (m_ParentDataPoint.SyncLockForAlarmAndBlockAccess_ForInternalUseOfDataPoints)
            {
                sourceValue.AlarmCommandUser = m_ParentDataPoint.Alarm.AlarmStatus_ReqSyncLockForAlarmAndBlockLock.User;
            }
            return sourceValue;
        }

        /// <summary> Execute the data point action including all general settings: set value/free text, log event etc. </summary>
        /// <param name="action">The action to be executed</param>
        /// <param name="parameter">New value, free text etc. - null if the property has not IPromptForActionParameter on config dialog specified</param>
        /// <param name="principal">Online-client login name</param>
        /// <param name="serverEnvironment">Server environment providing event register</param>
        /// <param name="localRunServices">local run result as a service</param>
        /// <returns>Result of the action execution</returns>
        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment,
            ILocalRunServices localRunServices)
        {
            ExecuteActionResult ret = ExecuteActionResult.Nothing;
            {
                // Alarm action properties are handled entirely by their own default execution.
                AlarmActionProperty alarmAction = action as AlarmActionProperty;
                if (alarmAction != null)
                {
                    // Cleared so that the acknowledge triggered by this operator action is sent to
                    // the controller.
                    m_AcknowledgingFromLocalRun = false;
                    ret = alarmAction.ExecuteActionInDefaultManner(parameter, principal, serverEnvironment.EventSystemRegister, null);
                    return ret;
                }
                Int64ValueInitActionProperty int64Action = action as Int64ValueInitActionProperty;
                // When local run services are present, ACK and RESET act on the alarm as the
                // operator. Without a principal identity they fall back to the DP core system
                // identity.
                if (localRunServices != null && int64Action!=null)
                {
                    switch (action.Name)
                    {
                    case ACTION_ACK_STRING:
                        {
                            localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", principal == null || principal.Identity == null ? SystemIdentity.Rt2AlarmPointDpCore : principal.Identity, true);
                        }
                        break;
                    case ACTION_RESET_STRING:
                        {
                            localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run helper reset", principal == null || principal.Identity == null ? SystemIdentity.Rt2AlarmPointDpCore : principal.Identity, true);
                        }
                        break;
                    }
                    ret = ExecuteActionResult.ExecutedInDefaultMannerBase;
                    ret.Executed = true;
                    ret.DetailedResult = null;
                }
                else
                if (int64Action != null)
                {
                    ret = ExecuteActionResult.ExecutedInDefaultMannerBase;
                    DPValueProperty targetProperty = m_ParentDataPoint.GetValueProperty(int64Action.TargetPropertyName);
                    if (targetProperty != null)
                    {
                        long oldValue = targetProperty.GetTypedValue<long>();
                        long newValue = parameter != null ? (long)parameter.Value : int64Action.NonInteractiveValue;
                        // The parameter's timestamp is used when present, otherwise the current
                        // UTC time.
                        ValuePropertyAttributes attributes = new ValuePropertyAttributes(parameter != null ? parameter.Timestamp ?? DateTime.UtcNow : DateTime.UtcNow, ValuePropertyQuality.Good);
                        targetProperty.SetValue(newValue, attributes, false);
                        ret.LogWritten = int64Action.LogValueChangedByActionInDefaultManner(serverEnvironment.EventSystemRegister, principal?.Identity,
                            int64Action.TargetPropertyName, "Int64", oldValue, targetProperty.Unit, newValue, targetProperty.Unit);
                    }
                    else
                    {
                        ret.LogWritten = int64Action.LogMisconfiguredInDefaultManner(serverEnvironment.EventSystemRegister, principal?.Identity,
                            int64Action.TargetPropertyName, "Int64");
                    }
                    ret.Executed = true;
                    ret.DetailedResult = null;
                }
                else
                {
                    ret = action.ExecuteActionInDefaultManner(parameter, principal, serverEnvironment.EventSystemRegister, null);
                }
            }
            return ret;
        }

        /// <summary> Default name for the DP core (the name assigned new instances for) </summary>
        public override string DefaultName
        {
            get { return "Rt2AlarmPoint"; }
        }

        /// <summary> Add a data value appointed for viewing alarm to the history. </summary>
        /// <typeparam name="T">Type of the property value to add </typeparam>
        /// <param name="propertyWithHistory">Historized value property</param>
        /// <param name="historyItem">Value item for the history</param>
        public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
        {
            // Numeric history of Output is stored as readable state text. The state is mapped with
            // the configured, then the imported, then the default mappings. "unknown" is stored
            // when none of them fits.
            if (typeof(T) == typeof(bool)|| typeof(T) == typeof(long) || typeof(T) == typeof(double))
            {
                if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
                {
                    bool alarmPresent;
                    bool okState;
                    bool validMask;
                    string mappingString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, out alarmPresent,
                        AlarmStateMappingsPropertyName, out okState, out validMask, null);
                    if (!validMask)
                    {
                        mappingString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, out alarmPresent,
                            AlarmStateImportedMappingsPropertyName, out okState, out validMask, null);
                        if (!validMask)
                        {
                            mappingString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, out alarmPresent,
                                DefaultAlarmStateMappings, out okState, out validMask, null);
                        }
                    }
                    historyItem.Value = validMask ? mappingString : "unknown";
                    base.AddHistoryValue<string>(propertyWithHistory, historyItem);
                    return;
                }
            }
            base.AddHistoryValue<T>(propertyWithHistory, historyItem);
        }
    }
}
