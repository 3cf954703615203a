/*
 * Drives a data point whose Source holds a weekly time-program value and whose Output string names
 * the state in force now. Initialize caches the Source, TPGSetup and Output properties. Each
 * LocalRun tries a live Bool, Int or Double output property chosen by the setup type, and
 * otherwise takes the schedule item for the project's local time. The value is mapped to a setup
 * label when one matches, mirrored into three Actual properties, written to Output with Source's
 * attributes, and stored back as Source's current value. The SET action replaces Source and logs
 * an event, and Stop clears the cached properties.
 */
namespace RALROVO.SCADA.Data.BasicDPCores
{
    using System;
    using System.Linq;

    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins;
    using RALROVO.SCADA.Shared.Runtime;

    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Persistence.Serialization;

    using RALROVO.JalmeDor.RT2Com.Shared;

    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

    [SerializationGuid("D3AD89C7-8321-4B81-A476-5956519743FB")]
    public class BasicTpgInputOutput : DPCore
    {
        #region Variables

        /// <summary>
        /// Source must hold a BasicTpgValue, and Initialize looks it up by index 0 of this array.
        /// </summary>
        public static readonly string[] BasicTpgPropertyNames = new string[] { "Source" };
        public static readonly BasicTpgValue[] BasicTpgDefaultValues = new BasicTpgValue[] { BasicTpgValue.CreateMinimalWellDefined() };

        /// <summary>
        /// Output and its empty default are paired by index, and CreateDefaultProperties creates
        /// one StringValueProperty per entry with Good quality.
        /// </summary>
        public static readonly string[] StringPropertyNames = new string[] { "Output" };
        public static readonly string[] StringDefaultValues = new string[] { "" };

        public const string BasicTpgSetupPropertyName = "TPGSetup";

        /// <summary>
        /// The setup holds labelled values and a TPGType. The type selects which live output
        /// property LocalRun reads and how the state is compared against the labels.
        /// </summary>
        public static readonly string[] BasicTpgSetupPropertyNames = new string[] { BasicTpgSetupPropertyName };
        public static readonly TPGSetupValue[] TPGSetupDefaultValues = new TPGSetupValue[] { TPGSetupValue.Empty };

        /// <summary>
        /// These name optional live state properties. CreateDefaultProperties does not add them, so
        /// when one is absent or lacks Good quality, LocalRun resolves the state from the schedule
        /// instead.
        /// </summary>
        public const string BasicTpgBoolOutputPropertyName = "BoolOutput";
        public const string BasicTpgIntOutputPropertyName = "IntOutput";
        public const string BasicTpgDoubleOutputPropertyName = "DoubleOutput";

        /// <summary>
        /// Mirror properties that LocalRun refreshes with the resolved state in bool, Int64 and
        /// double form, whether it came from a live property or from a schedule item.
        /// </summary>
        public const string BasicTpgActualBoolValuePropertyName = "ActualBoolValue";
        public const string BasicTpgActualIntValuePropertyName = "ActualIntOutputValue";
        public const string BasicTpgActualDoubleValuePropertyName = "ActualDoubleOutputValue";
        public const string BasicTpgDefaultValuePropertyName = "DefaultValue";

        /// <summary>
        /// Initialize fills these and ResetHelperFields clears them. LocalRun dereferences m_Source
        /// without a null check, so it needs a successful Initialize first.
        /// </summary>
        DPValueProperty m_Source;
        DPValueProperty m_TpgSetup;
        DPValueProperty m_Output;

        #endregion

        #region Constructor

        public BasicTpgInputOutput(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        private void ResetHelperFields()
        {
            m_Source = null;
            m_TpgSetup = null;
            m_Output = null;
        }
        #endregion

        #region Inherited from DPCore

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // The Value and Action bits are tested separately, so one call can create both groups
            // of properties.
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                for (int i = 0; i < StringPropertyNames.Length; i++)
                {
                    StringValueProperty svp = new StringValueProperty(StringPropertyNames[i], string.Empty, m_ParentDataPoint);

                    svp.SetValue(StringDefaultValues[i], ValuePropertyAttributes.NowAndGood);

                    m_ParentDataPoint.AddValueProperty(svp);
                }

                for (int i = 0; i < BasicTpgSetupPropertyNames.Length; i++)
                {
                    TPGSetupValueProperty tpgSetupValue = new TPGSetupValueProperty(BasicTpgSetupPropertyNames[i], m_ParentDataPoint);

                    tpgSetupValue.SetValue(TPGSetupDefaultValues[i], ValuePropertyAttributes.NowAndGood);

                    m_ParentDataPoint.AddValueProperty(tpgSetupValue);
                }

                // The three Actual properties start at false, 0 and 0.0 with Good quality, so they
                // hold a value before the first LocalRun.
                BoolValueProperty boolValueProperty = new BoolValueProperty(BasicTpgActualBoolValuePropertyName, string.Empty, m_ParentDataPoint);
                boolValueProperty.SetValue(false, ValuePropertyAttributes.NowAndGood);
                m_ParentDataPoint.AddValueProperty(boolValueProperty);

                Int64ValueProperty int64ValueProperty = new Int64ValueProperty(BasicTpgActualIntValuePropertyName, string.Empty, m_ParentDataPoint);
                int64ValueProperty.SetValue(0, ValuePropertyAttributes.NowAndGood);
                m_ParentDataPoint.AddValueProperty(int64ValueProperty);

                DoubleValueProperty doubleValueProperty = new DoubleValueProperty(BasicTpgActualDoubleValuePropertyName, string.Empty, m_ParentDataPoint);
                doubleValueProperty.SetValue(0.0, ValuePropertyAttributes.NowAndGood);
                m_ParentDataPoint.AddValueProperty(doubleValueProperty);
            }

            if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
            {
                // The SET action targets the Source property. ExecuteAction recognises it by type
                // and passes its parameter to SetNewValue.
                BasicDPProperties.ActionProperties.BasicTpgValueSetActionProperty artsap = new BasicDPProperties.ActionProperties.BasicTpgValueSetActionProperty("SET", "Source", m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(artsap);
            }
        }

        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool allOk = true;

            // allOk is shared by reference across the three lookups, so every lookup runs, and
            // AssignSourceAttributesToOutput is called only if the flag is still true after all of
            // them.
            m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, BasicTpgPropertyNames[0], true, typeof(BasicTpgValue), typeof(BasicTpgValue), serverEnvironment);
            m_TpgSetup = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, BasicTpgSetupPropertyNames[0], true, typeof(TPGSetupValue), null, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, StringPropertyNames[0], true, null, null, serverEnvironment);

            if (allOk)
                AssignSourceAttributesToOutput();

            return allOk;
        }

        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            ValuePropertyAttributes outputAttributes = default(ValuePropertyAttributes); LocalRunResult result;
            // Source's attributes are captured here and later stamp both Output and the rewritten
            // Source, so a communication error on Source carries through to Output.
            BasicTpgValue tpg = m_Source.GetTypedValue<BasicTpgValue>(out outputAttributes); BasicTpgValueItem currentTpgValue = default(BasicTpgValueItem);

            string stringOutputValue = String.Empty;

            if (m_TpgSetup != null)
            {
                TPGSetupValue setup = m_TpgSetup.GetTypedValue<TPGSetupValue>();

                bool gotIt = false;

                // Each supported type reads its own live output property with the matching CLR
                // type. Any other setup type throws NotImplementedException out of LocalRun.
                switch (setup.Type)
                {
                    case TPGType.Bool:
                        gotIt = GetActualTpgState<bool>(BasicTpgBoolOutputPropertyName, out stringOutputValue, ref currentTpgValue);
                        break;

                    case TPGType.Double:
                        gotIt = GetActualTpgState<double>(BasicTpgDoubleOutputPropertyName, out stringOutputValue, ref currentTpgValue);
                        break;

                    case TPGType.Int:
                        gotIt = GetActualTpgState<Int64>(BasicTpgIntOutputPropertyName, out stringOutputValue, ref currentTpgValue);
                        break;

                    default:
                        throw new NotImplementedException("Get TPG output state for universal TPG not implemented.");
                }

                // With no usable live value, the state comes from the weekly schedule, looked up
                // with the project's local time converted from the current UTC time.
                if (!gotIt)
                {
                    if (tpg.WeekItems != null)
                    {
                        DateTime localTime = m_ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(DateTime.UtcNow);

                        currentTpgValue = BasicTpgValue.FindItem(localTime, tpg);

                        // A matching setup label wins. Otherwise the raw field that fits the setup
                        // type is printed, so for example an Int setup with Int16Value 3 gives
                        // "3".
                        stringOutputValue = GetActualTPGStateFromSetup(currentTpgValue, setup, out gotIt);

                        if (!gotIt)
                        {
                            switch (setup.Type)
                            {
                                case TPGType.Bool:
                                    stringOutputValue = Convert.ToString(currentTpgValue.BoolValue);
                                    break;

                                case TPGType.Double:
                                    stringOutputValue = Convert.ToString(currentTpgValue.Float32Value);
                                    break;

                                case TPGType.Int:
                                    stringOutputValue = Convert.ToString(currentTpgValue.Int16Value);
                                    break;

                                default:
                                    stringOutputValue = String.Format("I: {0} B: {1} F: {2}", currentTpgValue.Int16Value, currentTpgValue.BoolValue, currentTpgValue.Float32Value);
                                    break;
                            }
                        }

                        // The mirror properties are refreshed from the schedule item here, because
                        // GetActualTpgState only refreshes them on the live path.
                        m_ParentDataPoint.GetValueProperty(BasicTpgActualBoolValuePropertyName).SetValue(currentTpgValue.BoolValue, ValuePropertyAttributes.NowAndGood);
                        m_ParentDataPoint.GetValueProperty(BasicTpgActualIntValuePropertyName).SetValue(Convert.ToInt64(currentTpgValue.Int16Value), ValuePropertyAttributes.NowAndGood);
                        m_ParentDataPoint.GetValueProperty(BasicTpgActualDoubleValuePropertyName).SetValue(Convert.ToDouble(currentTpgValue.Float32Value), ValuePropertyAttributes.NowAndGood);
                    }
                    else stringOutputValue = "Empty";
                }
                else
                {
                    // On the live path, GetActualTpgState has already filled in the numeric text
                    // and the mirrors. A matching label replaces that text, and with no match the
                    // text is kept.
                    string tpgValueString = GetActualTPGStateFromSetup(currentTpgValue, setup, out gotIt);

                    if (gotIt) stringOutputValue = tpgValueString;
                }
            }

            // This happens when TPGSetup is missing, since stringOutputValue then keeps its
            // initial empty value.
            if (stringOutputValue == String.Empty) stringOutputValue = "unresolved state";

            m_ParentDataPoint.GetValueProperty("Output").SetValue(stringOutputValue, outputAttributes);

            // Only the CommError bit of Source's quality is reported back to the caller.
            result.CommErrorOnOutputProperty = (outputAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;

            // The resolved item is saved as Source's CurrentValue, and Source is rewritten with
            // its own attributes. Without a setup, the default item is stored.
            tpg.CurrentValue = currentTpgValue;

            m_Source.SetValue(tpg, outputAttributes, true);

            ProcessGenericAlarms(localRunServices);

            return result;
        }

        /// <summary>
        /// Reads the named live property. Only when it exists with the Good bit set does it fill
        /// the text, the three mirrors and the three item fields, and return true; otherwise state
        /// stays empty and it returns false. For a double 2.5 this gives the text 2.5 in the
        /// current culture, Bool true, Int64 2 and Int16 2, since Convert rounds halves to even.
        /// </summary>
        private bool GetActualTpgState<T>(string outputPropertyName, out string state, ref BasicTpgValueItem currentTpgValue)
        {
            DPValueProperty outputProperty = null; state = "";

            if ((outputProperty = m_ParentDataPoint.GetValueProperty(outputPropertyName)) != null)
                if ((outputProperty.GetAttributes().Quality & ValuePropertyQuality.Good) == ValuePropertyQuality.Good)
                {
                    T tpgStateValue = outputProperty.GetTypedValue<T>();

                    state = Convert.ToString(tpgStateValue);
                    m_ParentDataPoint.GetValueProperty(BasicTpgActualBoolValuePropertyName).SetValue(Convert.ToBoolean(tpgStateValue), ValuePropertyAttributes.NowAndGood);
                    m_ParentDataPoint.GetValueProperty(BasicTpgActualIntValuePropertyName).SetValue(Convert.ToInt64(tpgStateValue), ValuePropertyAttributes.NowAndGood);
                    m_ParentDataPoint.GetValueProperty(BasicTpgActualDoubleValuePropertyName).SetValue(Convert.ToDouble(tpgStateValue), ValuePropertyAttributes.NowAndGood);

                    currentTpgValue.BoolValue = Convert.ToBoolean(tpgStateValue);
                    currentTpgValue.Float32Value = Convert.ToSingle(tpgStateValue);
                    // Values outside -32768..32767 are clamped to that range before Convert.ToInt16.
                    currentTpgValue.Int16Value = Convert.ToInt16(Math.Max(Int16.MinValue, Math.Min(Int16.MaxValue, Convert.ToDouble(tpgStateValue))));
                }
                else outputProperty = null;

            return outputProperty != null;
        }

        /// <summary>
        /// Walks the setup items in order and returns the label of the first item whose value
        /// matches and whose label is non-empty; a match with an empty label does not stop the
        /// search. gotIt reports whether a label was found, and an empty string is returned
        /// otherwise.
        /// </summary>
        private string GetActualTPGStateFromSetup(BasicTpgValueItem currentState, TPGSetupValue tpgSetup, out bool gotIt)
        {
            string result = "";

            gotIt = false;

            foreach (TPGSetupValue.TPGSetupItem item in tpgSetup.Items)
            {
                switch (tpgSetup.Type)
                {
                    case TPGType.Bool:
                        if (currentState.BoolValue == item.BoolValue) result = item.Label;
                        break;

                    case TPGType.Double:
                        // The float is widened to double and compared exactly, so an item value of
                        // 0.1 does not match a state of 0.1f, which widens to about 0.10000000149.
                        if (Convert.ToDouble(currentState.Float32Value) == item.DoubleValue) result = item.Label;
                        break;

                    case TPGType.Int:
                        if (currentState.Int16Value == item.IntValue) result = item.Label;
                        break;

                    default:
                        // Without a specific type, all three fields must equal the item's values.
                        if (currentState.BoolValue == item.BoolValue &&
                            Convert.ToDouble( currentState.Float32Value) == item.DoubleValue &&
                            currentState.Int16Value == item.IntValue) result = item.Label;
                        break;
                }

                if (result.Length > 0)
                {
                    gotIt = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Once the cached properties are dropped, LocalRun and SetNewValue need another Initialize
        /// before they can run.
        /// </summary>
        public override void Stop()
        {
            ResetHelperFields();
        }

        private void SetNewValue(BasicTpgValue newValue, DateTime? timestamp, IRalrovoIdentity identity, Shared.Events.IEventSystemRegister eventSystems, out bool logWritten)
        {
            // The caller's timestamp is used when given, otherwise the current UTC time, and the
            // quality is always Good.
            ValuePropertyAttributes pa = new ValuePropertyAttributes(timestamp ?? DateTime.UtcNow, ValuePropertyQuality.Good);

            m_Source.SetValue(newValue, pa, false);

            // The event record is passed as a factory delegate, so the datapoint's path on the
            // default tree is computed when the delegate is invoked, not here.
            Func<Shared.Events.EventRecord> elf = () =>
            {
                return Shared.Events.EventRecord.New(
                identity,
                "ACTION_EXEC",
                "New TPG se on \"{0}\"",
                m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint));
            };

            logWritten = eventSystems.AddNewEventOfDatapoint(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id, elf);
        }

        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // Only the TPG set action with a non-null parameter is handled. Any exception,
            // including a failed cast of the parameter to BasicTpgValue, yields
            // ExecuteActionResult.Nothing.
            if (action is BasicDPProperties.ActionProperties.BasicTpgValueSetActionProperty && parameter != null)
            {
                ExecuteActionResult r;

                try
                {
                    SetNewValue((BasicTpgValue)parameter.Value, parameter.Timestamp, principal?.Identity, serverEnvironment.EventSystemRegister, out r.LogWritten);

                    r.DetailedResult = null;
                    r.Executed = true;

                    return r;
                }
                catch
                {
                    return ExecuteActionResult.Nothing;
                }
            }

            return ExecuteActionResult.Nothing;
        }

        public override string DefaultName
        {
            get { return "basicTpgInputOutput"; }
        }
        #endregion
    }
}
