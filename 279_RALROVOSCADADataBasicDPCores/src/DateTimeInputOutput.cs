/*
 * Copies a DateTime Source to Output on each LocalRun, stamps ActTime with the current UTC time,
 * and raises an alarm when Source lags that time by at least the configured AlarmDifferenceLimit.
 * Initialize caches four properties and copies Source attributes to Output only when every lookup
 * succeeds, and Stop clears them again. The SET action writes a supplied or current UTC time to
 * Source, calls for a reread and logs the change against Output's previous value.
 */
namespace RALROVO.SCADA.Data.BasicDPCores
{
    using System;
    using System.Globalization;
    using System.Linq;

    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins;
    using RALROVO.SCADA.Shared.Runtime;

    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Persistence.Serialization;

    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

    [SerializationGuid("77B51A3E-FCE6-4F50-AAE7-45A1BD1839CC")]
    public class DateTimeInputOutput : DPCore
    {
        #region Variables

        /// <summary>
        /// Names and defaults are paired by index, and Initialize relies on the order Source,
        /// ActTime, Output for indexes 0, 1 and 2.
        /// </summary>
        public static readonly string[] DateTimePropertyNames = new string[] { "Source", "ActTime", "Output" };
        public static readonly DateTime[] DateTimeDefaultValues = new DateTime[] { DateTime.MinValue, DateTime.MinValue, DateTime.MinValue };

        public static readonly string[] TimeSpanPropertyNames = new string[] { AlrDiffLimitPropertyName };
        /// <summary>
        /// The alarm limit defaults to one minute.
        /// </summary>
        public static readonly TimeSpan[] TimeSpanDefaultValues = new TimeSpan[] { TimeSpan.FromMinutes(1) };

        public const string AlrDiffLimitPropertyName = "AlarmDifferenceLimit";
        public const string ActTimePropertyName = "ActTime";

        /// <summary>
        /// Initialize caches these and Stop clears them. LocalRun and SetNewValue use them without
        /// null checks.
        /// </summary>
        DPValueProperty m_Source;
        DPValueProperty m_AlrDiffLimit;
        DPValueProperty m_ActTime;
        DPValueProperty m_Output;

        #endregion

        #region Constructor

        public DateTimeInputOutput(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        private void ResetHelperFields()
        {
            m_Source = null;
            m_AlrDiffLimit = null;
            m_ActTime = null;
            m_Output = null;
        }

        #endregion

        #region Inherited from DPCore

        /// <summary>
        /// Method to create default values for the properties (value properties, prompt properties, action properties, alarms, ...).
        /// </summary>
        /// <param name="propertySelection">Bitmask defining which type of property should be created.</param>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // The Value and Action bits are checked independently. Each value property gets its
            // paired default with Good quality before it is added.
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                for (int i = 0; i < DateTimePropertyNames.Length; i++)
                {
                    DateTimeValueProperty dtvp = new DateTimeValueProperty(DateTimePropertyNames[i], string.Empty, m_ParentDataPoint);

                    dtvp.SetValue(DateTimeDefaultValues[i], ValuePropertyAttributes.NowAndGood);

                    m_ParentDataPoint.AddValueProperty(dtvp);
                }

                for ( int i = 0; i < TimeSpanPropertyNames.Length; i++ )
                {
                    TimeSpanValueProperty HHMMSSvp = new TimeSpanValueProperty(TimeSpanPropertyNames[i], string.Empty, m_ParentDataPoint);

                    HHMMSSvp.SetValue(TimeSpanDefaultValues[i], ValuePropertyAttributes.NowAndGood);

                    m_ParentDataPoint.AddValueProperty(HHMMSSvp);
                }
            }

            if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
            {
                // A new value from the SET action reaches Output through Source: SetNewValue
                // writes Source, and the next LocalRun copies it across.
                BasicDPProperties.ActionProperties.DateTimeValueInitActionProperty arsap = new BasicDPProperties.ActionProperties.DateTimeValueInitActionProperty("SET", "Output", true, DateTime.MinValue, m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(arsap);
            }
        }

        /// <summary>
        /// Method to initialize the DataPoint core. Will be called before the RunCommand is executed.
        /// Set variables based on configuration.
        /// Retrieve and check actual value properties.
        /// </summary>
        /// <param name="runCommand">The RunCommand which is running</param>
        /// <param name="serverEnvironment">Environment provided by the server</param>
        /// <returns>True if the initialization is successful</returns>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool allOk = true;

            Type dtType = typeof(DateTime),
                 hhmmssType = typeof(TimeSpan);

            // The same allOk flag passes by reference through all four lookups, and each property
            // is checked with its own pair of type arguments.
            m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, DateTimePropertyNames[0], true, dtType, dtType, serverEnvironment);
            m_AlrDiffLimit = m_ParentDataPoint.GetAndCheckValueProperty( ref allOk, TimeSpanPropertyNames[0], true, hhmmssType, null, serverEnvironment );
            m_ActTime = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, DateTimePropertyNames[1], true, null, dtType, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref allOk, DateTimePropertyNames[2], true, dtType, null, serverEnvironment);

            if (allOk)
                AssignSourceAttributesToOutput();

            return allOk;
        }

        /// <summary>
        /// Method which contains core's actual calculation algorithm and eventually alarm detection algorithm
        /// </summary>
        /// <param name="localRunServices">Services provided by the server for local core run (at the moment, alarm raising method is provided)</param>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            LocalRunResult result;

            // Reset flags
            bool alarmState = false;
            string alarmComment = String.Empty;

            // Rewrite act time
            DateTime actTime = DateTime.UtcNow;
            // ActTime is written before Source is read, and the same actTime value is reused for
            // the alarm difference below.
            m_ActTime.SetValue(actTime, ValuePropertyAttributes.NowAndGood);

            // Read source
            ValuePropertyAttributes sourceAttributes = default(ValuePropertyAttributes);
            DateTime source = m_Source.GetTypedValue<DateTime>(out sourceAttributes);
            // The CommError bit of Source's quality is reported, and the same attributes are
            // written along with Output.
            result.CommErrorOnOutputProperty = (sourceAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;

            // Write output
            m_Output.SetValue(source, sourceAttributes);

            // Check alarms
            // -- Difference
            TimeSpan valueDiff = actTime - source.ToUniversalTime();
            TimeSpan alrDiffLimit = m_AlrDiffLimit.GetTypedValue<TimeSpan>();

            // Source is converted to UTC before subtracting. With the default one-minute limit, a
            // Source of 10:00:00 UTC and an actTime of 10:01:30 give a 90-second difference, so
            // the alarm is raised. A Source later than actTime gives a negative difference and
            // never alarms.
            alarmState = alrDiffLimit <= valueDiff;
            // The comment text reports the configured limit, formatted with the invariant culture,
            // not the measured difference.
            alarmComment = String.Format(String.Format(CultureInfo.InvariantCulture, "Diff: {0}", alrDiffLimit));

            // Raise/cancel alarm
            RaiseOrCancelAlarm(localRunServices, alarmState, true, alarmComment, sourceAttributes);

            return result;
        }

        public override void Stop()
        {
            ResetHelperFields();
        }

        private void SetNewValue(string actionName, DateTime newValue, DateTime? timestamp, IRalrovoIdentity identity, Shared.Events.IEventSystemRegister eventSystems, out bool logWritten)
        {
            // Output's current value and unit are captured before the write so the log entry can
            // show the old value. The same unit is logged for both the old and the new value.
            DateTime oldValue = m_Output.GetTypedValue<DateTime>();
            string oldUnit = m_Output.Unit;

            ValuePropertyAttributes pa = new ValuePropertyAttributes(timestamp ?? DateTime.UtcNow, ValuePropertyQuality.Good);

            m_Source.SetValue(newValue, pa, false);

            // This is called after the write, with the action name and the same timestamp that was
            // written to Source.
            m_Source.SetPropertyRereadPendingActionWhenSupported(actionName, pa.TimeStamp);
            logWritten = LogValueChangedInDefaultManner(eventSystems, identity, "DateTime", oldValue, oldUnit, newValue, oldUnit);
        }

        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            // Only DateTimeValueInitActionProperty is handled; other actions return Nothing.
            if (action is BasicDPProperties.ActionProperties.DateTimeValueInitActionProperty)
            {
                if (parameter != null)
                {
                    try
                    {
                        ExecuteActionResult result;

                        // Convert.ToDateTime accepts DateTime values or convertible ones such as
                        // strings. A conversion failure, or any exception from SetNewValue,
                        // returns Nothing.
                        SetNewValue(action.Name, Convert.ToDateTime(parameter.Value), parameter.Timestamp, principal?.Identity, serverEnvironment.EventSystemRegister, out result.LogWritten);

                        result.Executed = true;
                        result.DetailedResult = null;

                        return result;
                    }
                    catch { return ExecuteActionResult.Nothing; }
                }
                else
                {
                    ExecuteActionResult result;

                    // Without a parameter, Source is set to the current UTC time with no caller
                    // timestamp. This branch has no try block, so exceptions from SetNewValue
                    // reach the caller.
                    SetNewValue(action.Name, DateTime.UtcNow, null, principal?.Identity, serverEnvironment.EventSystemRegister, out result.LogWritten);

                    result.Executed = true;
                    result.DetailedResult = null;
                    return result;
                }
            }

            return ExecuteActionResult.Nothing;
        }

        public override string DefaultName
        {
            get { return "dateTimeInputOutput"; }
        }

        #endregion
    }
}
