/*
 * Copies a string source value to an output on each LocalRun, works out which configured states
 * are active, and raises or cancels an alarm when the source matches the alarm strings.
 * CreateDefaultProperties adds the value properties, and Initialize stores them in fields that
 * stay null until it runs, so it must come before LocalRun or ExecuteAction. An action writes its
 * new string to Source, not to Output, so the change reaches Output on a later LocalRun.
 * SetActiveStates gathers the matching state-mapping ids and action values into the ActiveStates
 * property.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.BasicDPCores
{
    [SerializationGuid("8F715691-F7D9-4007-8852-EA4F38EA9411")]
    public class StringInput : DPCore
    {
        /// <summary>
        /// Used as a property name for both adding and looking up the alarm strings, so renaming it
        /// changes which stored property is found.
        /// </summary>
        public const string AlarmStringsPropertyName = "AlarmStrings";
        /// <summary>
        /// Initialize looks up the Mappings property, but CreateDefaultProperties never adds it.
        /// </summary>
        public const string MappingsPropertyName = "Mappings";

        /// <summary>
        /// The logger is null when no logger factory is set, which is why every call goes through
        /// m_Logger?.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<StringInput>();

        private DPValueProperty m_Source;
        private DPValueProperty m_Output;
        private DPValueProperty m_Mappings;
        private DPValueProperty m_ActiveStates;

        public StringInput(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
        }

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // Value properties are added only when the Value flag is set in the selector mask,
            // whatever other flags are present.
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                m_ParentDataPoint.AddValueProperty(new StringValueProperty("Source", string.Empty, m_ParentDataPoint));

                AlarmStringsValueProperty alarmStringsProp = new AlarmStringsValueProperty(AlarmStringsPropertyName, string.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(alarmStringsProp);

                m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
                m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty("ActiveStates", string.Empty, m_ParentDataPoint));
            }
        }

        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool valuePropertiesOk = true;
            bool actionPropertiesOk = true;

            Type stringType = typeof(String);

            m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref valuePropertiesOk, "Source", true, stringType, stringType, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref valuePropertiesOk, "Output", true, stringType, null, serverEnvironment);

            m_Mappings = m_ParentDataPoint.GetAndCheckValueProperty(ref actionPropertiesOk, MappingsPropertyName, false, typeof(StateMappings), null,
                serverEnvironment);

            // A data point without an ActiveStates property gets one here, so the check below can
            // find it.
            if (m_ParentDataPoint.GetValueProperty("ActiveStates") == null)
            {
                m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty("ActiveStates", string.Empty, m_ParentDataPoint));
            }

            m_ActiveStates = m_ParentDataPoint.GetAndCheckValueProperty(ref valuePropertiesOk, "ActiveStates", false, typeof(ActiveStateMappings),
                null, serverEnvironment);

            // Source attributes are copied onto Output only when every value-property check
            // passed; the result of the Mappings check is not part of the returned value.
            if (valuePropertiesOk)
            {
                AssignSourceAttributesToOutput();
            }

            return valuePropertiesOk;
        }

        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            LocalRunResult localRunResult = new LocalRunResult();
            ValuePropertyAttributes attributes;
            // The source's attributes are read once and reused for the alarm decision, the Output
            // write and the comm-error flag.
            string source = m_Source.GetTypedValue<string>(out attributes);

            SetActiveStates(source, m_ActiveStates);
            // The alarm step is skipped if the property is missing or is not an
            // AlarmStringsValueProperty.
            AlarmStringsValueProperty alarmProperty = m_ParentDataPoint.GetValueProperty(AlarmStringsPropertyName) as AlarmStringsValueProperty;
            if (alarmProperty != null)
            {
                AlarmStrings alarms = alarmProperty.GetTypedValue<AlarmStrings>();
                bool isAlarm = alarms.IsAlarm(source);
                RaiseOrCancelAlarm(localRunServices, isAlarm, true, source, attributes);
            }
            // Output gets the source string together with the source's own timestamp and quality.
            m_ParentDataPoint.GetValueProperty("Output").SetValue(source, attributes, false);

            // This is true only when every bit of Bad is set in the source quality.
            localRunResult.CommErrorOnOutputProperty = (attributes.Quality & ValuePropertyQuality.Bad) == ValuePropertyQuality.Bad;

            return localRunResult;
        }

        /// <summary>
        /// Builds the active list from three sources: each mapping whose Text equals the state,
        /// checked case-sensitively, adds its Id. If none match, the UnknownState id is used, or
        /// failing that the mapping found through DefaultState.StateId. For example, with mappings
        /// "ON" and "OFF", the state "on" matches neither, so the fallback applies. Matching init
        /// actions are then appended, and nothing is deduplicated.
        /// </summary>
        private void SetActiveStates(string state, DPValueProperty activeStatesProp)
        {
            List<ActiveStateMapping> map = new List<ActiveStateMapping>();
            if (m_Mappings != null)
            {
                StateMappings stateMaps = (StateMappings)m_Mappings.GetValue();
                bool alarmFound = false;
                if (stateMaps.Mappings != null)
                {
                    int mapCount = stateMaps.Mappings.Length;
                    for (int m = 0; m < mapCount; m++)
                    {
                        if (stateMaps.Mappings[m].Text.Equals(state))
                        {
                            map.Add(new ActiveStateMapping() { Id = stateMaps.Mappings[m].Id });
                            if (stateMaps.Mappings[m].AlarmState && !alarmFound)
                            {
                                alarmFound = true;
                            }
                        }
                    }

                    // The fallback is used only when no mapping text matched, and UnknownState
                    // takes precedence over DefaultState.
                    if (map.Count == 0)
                    {
                        if (stateMaps.UnknownState != null)
                        {
                            map.Add(new ActiveStateMapping() { Id = stateMaps.UnknownState.Id });
                        }
                        else if ((stateMaps.DefaultState != null) && (stateMaps.DefaultState.StateId != null))
                        {
                            StateMapping? foundState = stateMaps.GetState(stateMaps.DefaultState.StateId);

                            if (foundState != null)
                            {
                                map.Add(new ActiveStateMapping() { Id = foundState.Value.Id });
                            }
                        }
                    }
                }
            }

            if (m_ParentDataPoint.ActionProperties != null)
            {
                // The enumerator is walked by hand and disposed in finally, the same as a foreach
                // loop.
                IEnumerator<KeyValuePair<string, DPActionProperty>> actionsEnum = m_ParentDataPoint.ActionProperties.GetEnumerator();
                try
                {
                    KeyValuePair<string, DPActionProperty> kvpAction;
                    while (actionsEnum.MoveNext())
                    {
                        kvpAction = actionsEnum.Current;

                        StringValueInitActionProperty actionProp = kvpAction.Value as StringValueInitActionProperty;

                        if (actionProp != null && actionProp.NonInteractiveValue.Equals(state))
                        {
                            // The action's value itself is used as the Id, so the list can mix
                            // mapping ids with raw action strings.
                            map.Add(new ActiveStateMapping() { Id = actionProp.NonInteractiveValue });
                        }
                    }
                }
                finally
                {
                    actionsEnum.Dispose();
                }
            }

            if (activeStatesProp != null)
            {
                // The list is stamped with the current time and good quality; when nothing
                // matched, an empty array is written.
                activeStatesProp.SetValue(new ActiveStateMappings() { ActiveMappings = map.ToArray() }, ValuePropertyAttributes.NowAndGood, false);
            }
        }

        /// <summary>
        /// Writes the new string to Source, not Output, marks a reread as pending for the action,
        /// and logs the change against the current Output value. Output's unit is used on both
        /// sides of the log entry.
        /// </summary>
        private void SetNewValue(string actionName, string newValue, DateTime? timestamp, IRalrovoIdentity identity, IEventSystemRegister eventSystems,
            out bool logWritten)
        {
            string oldValue = m_Output.GetTypedValue<string>();
            string unit = m_Output.Unit;

            ValuePropertyAttributes setAttr;
            // Without a caller timestamp, the current UTC time is used.
            DateTime ts = timestamp ?? DateTime.UtcNow;
            setAttr = new ValuePropertyAttributes(ts, ValuePropertyQuality.Good);
            m_Source.SetValue(newValue, setAttr, false);
            m_Source.SetPropertyRereadPendingActionWhenSupported(actionName, setAttr.TimeStamp);
            logWritten = LogValueChangedInDefaultManner(eventSystems, identity, "String", oldValue, unit, newValue, unit);
        }

        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter,
            PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            m_Output.GetTypedValue<string>();

            ExecuteActionResult executeResult = new ExecuteActionResult();
            StringValueInitActionProperty stringAction = action as StringValueInitActionProperty;

            if (stringAction != null)
            {
                try
                {
                    // Interactive actions take the value and timestamp from the parameter; a value
                    // that is not a string makes the cast throw, which is handled by the catch
                    // below.
                    if (stringAction.InteractiveValueInput)
                    {
                        if (parameter != null)
                        {
                            SetNewValue(action.Name, (string)parameter.Value, parameter.Timestamp, principal?.Identity, serverEnvironment.EventSystemRegister,
                                out executeResult.LogWritten);
                        }
                        else
                        {
                            // With no parameter nothing is written, but the action is still
                            // reported as executed.
                            executeResult.LogWritten = false;
                        }
                    }
                    else
                    {
                        // Non-interactive actions write their configured value, stamped with the
                        // current time.
                        SetNewValue(action.Name, stringAction.NonInteractiveValue, null, principal?.Identity, serverEnvironment.EventSystemRegister,
                            out executeResult.LogWritten);
                    }
                    executeResult.DetailedResult = null;
                    executeResult.Executed = true;
                }
                catch (Exception ex)
                {
                    // Any failure while setting the value is logged, and the method returns
                    // Nothing instead of the partly filled result.
                    m_Logger?.LogCritical("Problem with action {0} on DP id {1} in the project id {2}: {3}", action.Name, action.ParentDataPoint.Id,
                        action.ParentDataPoint.ParentProject.Id, ex.ToString());
                    return ExecuteActionResult.Nothing;
                }
            }
            else
            {
                // Actions of any other type are not handled by this core.
                return ExecuteActionResult.Nothing;
            }

            return executeResult;
        }

        public override string DefaultName
        {
            get
            {
                return "stringInput";
            }
        }
    }
}
