/*
 * Turns an integer source value into text by matching it against a configurable table of state
 * mappings. It publishes that text, the IDs of the matching states, a nonzero flag, a comm-error
 * flag and an alarm. CreateDefaultProperties builds the properties with a two-entry OFF/ON table.
 * Initialize binds them to fields and must succeed before LocalRun reads them each cycle.
 * GetMappedStateString does the matching for both the live run, which joins every match, and
 * history conversion, which takes only the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.BasicDPCores
{
    [SerializationGuid("2F04D90C-EE95-4cb6-B945-146E33021945")]
    public class DiscreteInput : DPCore
    {
        /// <summary>
        /// These names are used both when the properties are created and when Initialize looks them
        /// up, so the two must stay in step.
        /// </summary>
        public  const string MappingsPropertyName = "Mappings";
        public  const string SourceIsNonZeroPropertyName = "SourceNonZero";
        public  const string ActiveStatesPropertyName = "ActiveStates";

        /// <summary>
        /// Bound in Initialize and null until then; the code that reads the mappings and
        /// nonzero-flag fields treats them as possibly null.
        /// </summary>
        private DPValueProperty m_Source;
        private DPValueProperty m_Output;
        private DPValueProperty m_Mappings;
        private DPValueProperty m_SourceNonZeroProp;
        private DPValueProperty m_ActiveStates;

        public DiscreteInput(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
        }

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // Nothing is added unless both flags of the selector are set.
            if ((propertySelection & PropertyTypeSelector.Both) == PropertyTypeSelector.Both)
            {
                m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, m_ParentDataPoint));
                StateMappingValueProperty mappings = new StateMappingValueProperty(MappingsPropertyName, string.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(mappings);
                // The default table has two mask mappings: OFF with AndMask 0 and ON with AndMask
                // 1. Neither raises an alarm, and there is no default or unknown state.
                var v = new StateMappings();
                v.Mappings = new StateMapping[2];
                v.Mappings[0].AlarmState = false;
                v.Mappings[0].AndMask = 0;
                v.Mappings[0].NopMask = 0;
                v.Mappings[0].Text = "OFF";
                v.Mappings[0].Id = "OFF";
                v.Mappings[0].Value = null;
                v.Mappings[0].Type = StateMappingType.Mask;
                v.Mappings[1].AlarmState = false;
                v.Mappings[1].AndMask = 1;
                v.Mappings[1].NopMask = 0;
                v.Mappings[1].Text = "ON";
                v.Mappings[1].Id = "ON";
                v.Mappings[1].Value = null;
                v.Mappings[1].Type = StateMappingType.Mask;
                v.DefaultState = null;
                v.UnknownState = null;
                // The table is stored as current and good, so the first run already has mappings
                // to match against.
                mappings.SetValue(v, ValuePropertyAttributes.NowAndGood, false);

                m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
                m_ParentDataPoint.AddValueProperty(new Int64ValueProperty(SourceIsNonZeroPropertyName, string.Empty, m_ParentDataPoint));
                m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, m_ParentDataPoint));
            }
        }
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool okSoFar = true;
            m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref okSoFar, "Source", true, typeof(Int64), null, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref okSoFar, "Output", true, typeof(string), null, serverEnvironment);
            m_Mappings = m_ParentDataPoint.GetAndCheckValueProperty(ref okSoFar, MappingsPropertyName, false,
                typeof(StateMappings), null, serverEnvironment);
            m_SourceNonZeroProp = m_ParentDataPoint.GetAndCheckValueProperty(ref okSoFar, SourceIsNonZeroPropertyName, false,
                typeof(Int64), null, serverEnvironment);

            // A data point whose property set lacks ActiveStates gets one here, so the check below
            // finds it instead of failing.
            if (m_ParentDataPoint.GetValueProperty(ActiveStatesPropertyName) == null)
                m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, m_ParentDataPoint));
            m_ActiveStates = m_ParentDataPoint.GetAndCheckValueProperty(ref okSoFar, ActiveStatesPropertyName, false,
                typeof(ActiveStateMappings), null, serverEnvironment);

            // The source's attributes are copied to the output only when every binding above
            // succeeded.
            if (okSoFar)
                AssignSourceAttributesToOutput();

            return okSoFar;
        }
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            var result = new LocalRunResult();

            ValuePropertyAttributes attr;
            // The source's attributes are read along with its value and reused for every write
            // below, so the source's quality carries through to the outputs.
            UInt64 sourceValue = Convert.ToUInt64(m_Source.GetValue(out attr));
            bool alarmPresent;
            var sourceMapped = GetMappedStateString(sourceValue, out alarmPresent, m_ParentDataPoint, false, m_ActiveStates, m_Mappings);
            
            if (m_SourceNonZeroProp != null)
                m_SourceNonZeroProp.SetValue(sourceValue != 0 ? 1 : 0, attr, false);
            m_Output.SetValue(sourceMapped, attr, false);
            RaiseOrCancelAlarm(localRunServices, alarmPresent, true, sourceMapped, attr);
            // The comm error is reported only when the source quality has the CommError bit.
            result.CommErrorOnOutputProperty = (attr.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;
            return result;
        }

        /// <summary>
        /// Walks the mapping table in order and collects the ID of every mapping whose ValueFits
        /// accepts the value. The alarm flag is set if any of those mappings is an alarm state.
        /// When onlyFirstValid is true, the method returns the first match's text at once. With a
        /// null mappings property, the result is an empty string, there is no alarm and the
        /// active-state list is empty.
        /// </summary>
        internal static string GetMappedStateString(UInt64 sourceValue, out bool alarmPresent, DataPoint parentDataPoint, bool onlyFirstValid,
                                                    DPValueProperty activeStatesProp, DPValueProperty mappingsProp)
        {
            string result = string.Empty;
            List<ActiveStateMapping> activeStates = new List<ActiveStateMapping>();
            if (mappingsProp != null)
            {
                StateMappings mappings = (StateMappings)mappingsProp.GetValue();
                alarmPresent = false;
                if (mappings.Mappings != null)
                {
                    for (int i = 0, stateCount = mappings.Mappings.Length; i < stateCount; i++)
                    {
                        if (mappings.Mappings[i].ValueFits(sourceValue))
                        {
                            activeStates.Add(new ActiveStateMapping() { Id = mappings.Mappings[i].Id });
                            if (mappings.Mappings[i].AlarmState && !alarmPresent)
                                alarmPresent = true;
                            // This early return skips writing the active states, so history
                            // conversion never changes them.
                            if (onlyFirstValid)
                                return mappings.Mappings[i].Text;
                            else
                            {
                                // With matches whose texts are "A" and then "B", the result
                                // becomes "A, B".
                                if (result != string.Empty)
                                    result += ", ";
                                result += mappings.Mappings[i].Text;
                            }
                        }
                    }
                    // With no match, an unknown state takes precedence over the default state. A
                    // default state only applies when it has a StateId.
                    if (activeStates.Count == 0)
                    {
                        if (mappings.UnknownState != null)
                        {
                            // Any Show value other than the two handled leaves the result empty,
                            // but the unknown state's ID is still recorded as active.
                            switch (mappings.UnknownState.Show)
                            {
                                case UnknownMappingStateType.Text:
                                    result = mappings.UnknownState.Text;
                                    break;
                                case UnknownMappingStateType.ValToString:
                                    // A source of 42 yields "42", formatted with the invariant
                                    // culture.
                                    result = Convert.ToString(sourceValue, CultureInfo.InvariantCulture);
                                    break;
                            }
                            activeStates.Add(new ActiveStateMapping() { Id = mappings.UnknownState.Id });
                        }
                        else if (mappings.DefaultState != null && mappings.DefaultState.StateId != null)
                        {
                            // When the default ID is not found in the table, the result stays
                            // empty and no state is marked active.
                            var defIt = mappings.GetState(mappings.DefaultState.StateId);
                            if (defIt.HasValue)
                            {
                                result = defIt.Value.Text;
                                activeStates.Add(new ActiveStateMapping() { Id = defIt.Value.Id });
                            }
                        }
                    }
                }
            }
            else
                alarmPresent = false;

            // The active states are written as current and good whatever the source's quality was.
            if (activeStatesProp != null)
                activeStatesProp.SetValue(new ActiveStateMappings() { ActiveMappings = activeStates.ToArray() }, ValuePropertyAttributes.NowAndGood, false);

            return result;
        }
        public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
        {
            // Only a bool, Int64 or double history value of the Output property is converted to
            // mapped text before storing. Other types or properties pass through unchanged.
            if (typeof(T) == typeof(bool) || typeof(T) == typeof(Int64) || typeof(T) == typeof(double))
            {
                if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
                {
                    bool alarmPresent;
                    // Only the first match is used. A null active-states property keeps this
                    // history conversion from overwriting the live ActiveStates value.
                    historyItem.Value = GetMappedStateString(Convert.ToUInt64(historyItem.Value), out alarmPresent, m_ParentDataPoint, true, null,
                                                             m_Mappings);
                    // The item now holds a string, so it is passed on as a string history value.
                    base.AddHistoryValue<string>(propertyWithHistory, historyItem);
                    return;
                }
            }

            base.AddHistoryValue<T>(propertyWithHistory, historyItem);
        }

        public override string DefaultName
        {
            get { return "discreteInput"; }
        }
    }
}
