namespace RALROVO.SCADA.Data.BasicDPCores
{
	#region using

	using System;
	using System.Globalization;

    using RALROVO.Core.Access.Authentication;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.SCADA.Shared;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins;
    using RALROVO.SCADA.Shared.Plugins.DataPoints;
    using RALROVO.SCADA.Shared.Runtime;
    using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
    using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
    using RALROVO.SCADA.Shared.Events;
    using Microsoft.Extensions.Logging;

    #endregion using

    /// <summary>
    /// DP core for time span input/output points
    /// </summary>
    [SerializationGuid("B5DE23CA-019D-4FCF-95A7-92CE6857658D")]
	public class TimeSpanInputOutput : DPCore
	{
		#region Constants

        /// <summary>
        /// Common properties names for the DP core.
        /// </summary>
		public const string DecrementValuePropertyName = "Dec";
		public const string IncrementValuePropertyName = "Inc";
		public const string MinValuePropertyName = "Min";
		public const string MaxValuePropertyName = "Max";
        public const string CheckMinValuePropertyName = "CheckMin";
        public const string CheckMaxValuePropertyName = "CheckMax";
        public const string LowAlarmLimitPropertyName = "LAlr";
		public const string HighAlarmLimitPropertyName = "HAlr";
        public const string LowAlarmLimitActivePropertyName = "LAlrAct";
        /// <summary>
        /// The value of this constant is the stored property name. Renaming the constant is
        /// harmless, but changing its value breaks existing configurations.
        /// </summary>
        public const string HighAlarmLimiActivetPropertyName = "HAlrAct";
		#endregion
		#region Public Static Fields

		/// <summary>
		/// The entries line up by index with DefaultValues, and BoolPropertyNames lines up with
		/// BoolDefaultValues. Both pairs must keep the same length and order.
		/// </summary>
		public static readonly String [] ValuePropertyNames = { "Source", "Output", LowAlarmLimitPropertyName, HighAlarmLimitPropertyName };
        public static readonly TimeSpan[] DefaultValues = { TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero };
        public static readonly String[] BoolPropertyNames = { LowAlarmLimitActivePropertyName, HighAlarmLimiActivetPropertyName };
        public static readonly bool[] BoolDefaultValues = { false, false };

        #endregion Public Static Fields

        #region Private Fields

        /// <summary>
        /// Value property with the actual input value.
        /// </summary>
        private DPValueProperty m_Source;
        private DPValueProperty m_Min;
        private DPValueProperty m_Max;
        /// <summary>
        /// The output value. Several processing may be neccessary to arrive at this value from the input value.
        /// </summary>
        private DPValueProperty m_Output;
        private DPValueProperty m_CheckMin;
        private DPValueProperty m_CheckMax;
        /// <summary>
        /// The low alarm limit value property.
        /// </summary>
		private DPValueProperty m_LoAlr = null;
        /// <summary>
        /// The high alarm limit value property.
        /// </summary>
		private DPValueProperty m_HiAlr = null;
		private DPValueProperty m_LAlrAct = null;
		private DPValueProperty m_HAlrAct = null;
        /// <summary>
        /// Logger.
        /// </summary>
        private static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<TimeSpanInputOutput>();

        #endregion

        #region Constructors

        public TimeSpanInputOutput(DataPoint parentDataPoint)
            : base(parentDataPoint)
		{
            ResetHelperFields();
		}

        #endregion

        #region Private Methods

        /// <summary>
        /// Reset all stored helpter fields.
        /// </summary>
        private void ResetHelperFields()
        {
            this.m_Source = null;
            this.m_Min = null;
            this.m_Max = null;
            this.m_Output = null;
            this.m_CheckMin = null;
            this.m_CheckMax = null;
			this.m_LoAlr = null;
			this.m_HiAlr = null;
            this.m_LAlrAct = null;
			this.m_HAlrAct = null;
		}

        #endregion

		#region DPCore Members

		#region Properties

        /// <summary>
        /// DefaultName of the DP core.
        /// </summary>
		public override string DefaultName
		{
			get
			{
				return "timeSpanInputOutput";
			}
		}

        #endregion Properties

		#region Methods

        /// <summary>
        /// Create the default properties needed by this DP core.
        /// </summary>
        /// <param name="propertySelection">Which set of properties should be created.</param>
		public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
		{
            // Value and action properties can be requested separately or together through the flag
            // selector.
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                // Create each required value properties
                //
                for (int i = 0; i < ValuePropertyNames.Length; i++)
                {
                    // Create the value property
                    //
                    TimeSpanValueProperty valueProperty = new TimeSpanValueProperty(ValuePropertyNames[i], string.Empty, this.m_ParentDataPoint );

                    // Set the default value.
                    //
                    valueProperty.SetValue(DefaultValues[i], ValuePropertyAttributes.NowAndGood, false );

                    // and add it to the parent data point.
                    //
                    this.m_ParentDataPoint.AddValueProperty( valueProperty );
                }

                // create boolean properties
                for (int i = 0; i < BoolPropertyNames.Length; i++)
                {
                    // Create the value property
                    //
                    BoolValueProperty valueProperty = new BoolValueProperty(BoolPropertyNames[i], string.Empty, this.m_ParentDataPoint);

                    // Set the default value.
                    //
                    valueProperty.SetValue(BoolDefaultValues[i], ValuePropertyAttributes.NowAndGood, false);

                    // and add it to the parent data point.
                    //
                    this.m_ParentDataPoint.AddValueProperty(valueProperty);
                }

			}

			// Create the action properties
			//
			if( ( propertySelection & PropertyTypeSelector.Action ) == PropertyTypeSelector.Action )
			{
                // Create the 'init' action.
                TimeSpanValueInitActionProperty initActionProperty = new TimeSpanValueInitActionProperty("INIT", "Output", true, TimeSpan.Zero, m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(initActionProperty);

			}
		}

        /// <summary>
        /// Initialize the DP core using missing properties from the persistence file.
        /// The properties' values are not available yet.
        /// </summary>
        /// <returns></returns>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			bool valid = true;

			Type typeOfBool = typeof(bool);
			Type typeOfTimeSpan = typeof(TimeSpan);

			// Source and Output are mandatory TimeSpan properties. Min, Max and the check flags
			// are optional, so those fields may stay null and SetNewValue has to test them. Each
			// call clears the valid flag on failure, and every property is still looked up so that
			// all the problems are reported.
			m_Source = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, "Source", true, typeOfTimeSpan, typeOfTimeSpan, serverEnvironment );
            m_Min = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, MinValuePropertyName, false, typeOfTimeSpan, null, serverEnvironment );
            m_Max = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, MaxValuePropertyName, false, typeOfTimeSpan, null, serverEnvironment );
            m_Output = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, "Output", true, typeOfTimeSpan, typeOfTimeSpan, serverEnvironment);
            m_CheckMin = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, CheckMinValuePropertyName, false, typeOfBool, null, serverEnvironment);
            m_CheckMax = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, CheckMaxValuePropertyName, false, typeOfBool, null, serverEnvironment);
			// The alarm limits and their activation flags are mandatory, because LocalRun reads
			// them without null checks.
			m_LoAlr = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, LowAlarmLimitPropertyName, true, typeOfTimeSpan, null, serverEnvironment);
			m_HiAlr = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, HighAlarmLimitPropertyName, true, typeOfTimeSpan, null, serverEnvironment);
            m_LAlrAct = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, LowAlarmLimitActivePropertyName, true, typeOfBool, null, serverEnvironment);
			m_HAlrAct = this.m_ParentDataPoint.GetAndCheckValueProperty(ref valid, HighAlarmLimiActivetPropertyName, true, typeOfBool, null, serverEnvironment);
			// Source attributes are only copied to the output once every mandatory property has
			// been resolved.
			if (valid)
			{
				this.AssignSourceAttributesToOutput();
			}
			return valid;
		}

        /// <summary>
        /// Implements the DP core specific part of the 'local run' for based on the input value.
        /// </summary>
        /// <param name="localRunServices">Delegate to acquire references to other value properties required for the 'local run'.</param>
        /// <returns>Result of the 'local run'.</returns>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
		{
            LocalRunResult result;
            ValuePropertyAttributes dataAttributes;
            TimeSpan myValue;
            bool setAlarm = false;
            string alarmMessage = string.Empty;
            
            // Read the input value.
            myValue = m_Source.GetTypedValue<TimeSpan>(out dataAttributes);
            // Quality is read from the source attributes before they are copied, so the caller
            // learns of a communication error even though the value is still passed on.
            result.CommErrorOnOutputProperty = ((dataAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError);
            // Copy the value with its attributes
            m_Output.SetValue(myValue, dataAttributes, false );
            // Check if we have to raise/cancel an alarm.
            bool activeLow = m_LAlrAct.GetTypedValue<Boolean>();
            TimeSpan low = m_LoAlr.GetTypedValue<TimeSpan>();
            bool activeHigh = m_HAlrAct.GetTypedValue<Boolean>();
            TimeSpan high = m_HiAlr.GetTypedValue<TimeSpan>();
            // Raises when an enabled limit is crossed strictly. A value equal to the limit does
            // not raise. Example: with the low limit active at 00:05:00, 00:04:59 raises and
            // 00:05:00 does not. If both flags are false, the alarm is always cancelled.
            setAlarm = activeLow && myValue < low || activeHigh && myValue > high;
            // Define the alarm message.
            alarmMessage = String.Format(CultureInfo.InvariantCulture, "{0:c} {1}", myValue, m_Output.Unit);
            RaiseOrCancelAlarm(localRunServices, setAlarm, true, alarmMessage, dataAttributes);
            
            return result;
        }

        /// <summary>
        /// Handle an action with a TimeSpan value.
        /// </summary>
        /// <param name="action">The Action property that has been invoked.</param>
        /// <param name="parameter">Within parameter containing the passed value and its timestamp.</param>
        /// <param name="principal">The principal who executes the action.</param>
        /// <param name="serverEnvironment">Access point to generic server environment, like the event systems.</param>
        /// <param name="localRunServices">Required access to local services, when necessary.</param>
        /// <returns>Execution result</returns>
        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal,
        IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            ExecuteActionResult retRes = new ExecuteActionResult();
            TimeSpan output = this.m_Output.GetTypedValue<TimeSpan>();
            string outputUnit = this.m_Output.Unit;

            // Handle the increment/decrement action
            //
            IncDecActionProperty incDecActionProperty = action as IncDecActionProperty;
            if (incDecActionProperty != null)
            {
                // Inc/dec actions that target any other property are not handled by this core.
                if (incDecActionProperty.TargetPropertyName != "Output")
                {
                    return ExecuteActionResult.Nothing;
                }

                // Check for processing to set the new value.
                // Use the set time as timestamp.
                TimeSpan difference = TimeSpan.Zero;
                try
                {
                    DPValueProperty differenceProperty = this.m_ParentDataPoint.GetValueProperty(incDecActionProperty.DifferencePropertyName);
                    if (differenceProperty != null)
                    {
                        difference = differenceProperty.GetTypedValue<TimeSpan>();
                    }
                }
                catch
                {
                    // ignore
                }
                // A zero difference is treated as "nothing to do". This covers a missing property,
                // an unreadable property and a configured zero alike, and none of them writes a
                // log entry.
                if (difference != TimeSpan.Zero)
                {
                    // Example: an output of 00:01:30 plus a difference of -00:00:45 requests
                    // 00:00:45 before Min/Max clamping. Decrement uses the same path with a
                    // negative difference.
                    TimeSpan newValue = output + difference;
                    SetNewValue(action.Name, newValue, null, output, outputUnit, principal?.Identity, serverEnvironment.EventSystemRegister, out retRes.LogWritten);
                }
                else
                {
                    retRes.LogWritten = false;
                }
                retRes.Executed = true;
                retRes.DetailedResult = null;
                return retRes;
            }

            // Handle value initialization actions
            //
            TimeSpanValueInitActionProperty initActionProperty = action as TimeSpanValueInitActionProperty;
            if (initActionProperty != null)
            {
                try
                {
                    // Check if we have to look for a parameter (interactive input)
                    if (initActionProperty.InteractiveValueInput)
                    {
                        // An interactive init without a parameter still counts as executed, but
                        // the value is unchanged.
                        if (parameter != null)
                        {
                            // Set the new value. If no timestamp is available use now.
                            SetNewValue(action.Name, (TimeSpan)parameter.Value, parameter.Timestamp, output, outputUnit, principal?.Identity, serverEnvironment.EventSystemRegister, out retRes.LogWritten);
                        }
                        else
                        {
                            retRes.LogWritten = false;
                        }
                    }
                    else
                    {
                        // Set the new value based on the NonInteractiveValue from the initActionProperty.
                        SetNewValue(action.Name, initActionProperty.NonInteractiveValue, null, output, outputUnit, principal?.Identity, serverEnvironment.EventSystemRegister, out retRes.LogWritten);
                    }

                    retRes.DetailedResult = null;
                    retRes.Executed = true;
                    return retRes;
                }
                catch(Exception ex)
                {
                    // Logging is skipped when no logger factory was available at type load.
                    m_Logger?.LogCritical("Problem with action {0} on DP id {1} in the project id {2}: {3}", action.Name, action.ParentDataPoint.Id, action.ParentDataPoint.ParentProject.Id, ex.ToString());
                    return ExecuteActionResult.Nothing;
                }
            }

            // Action is unknown: return Nothing
            return ExecuteActionResult.Nothing;
        }

        /// <summary>
        /// Log the change and set the new value.
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="newValue"></param>
        /// <param name="timestamp"></param>
        /// <param name="currValue"></param>
        /// <param name="unit"></param>
        /// <param name="identity"></param>
        /// <param name="eventSystems"></param>
        /// <param name="logWritten"></param>
        private void SetNewValue(string actionName, TimeSpan newValue, DateTime? timestamp, 
            TimeSpan currValue, string unit, IRalrovoIdentity identity, IEventSystemRegister eventSystems, out bool logWritten)
        {
            TimeSpan singleMargin;

            // Make sure the value is in the range of Min and Max, if active (note that both must be given for this to be active in process).
            if (m_CheckMin != null && m_Min != null)
            {
                // If activated, limit to Min.
                bool checkMin = m_CheckMin.GetTypedValue<bool>();
                singleMargin = m_Min.GetTypedValue<TimeSpan>();
                if (checkMin && newValue < singleMargin)
                {
                    newValue = singleMargin;
                }
            }
            // Max is applied after Min. If Min is greater than Max and both checks are on, Max
            // wins. Example: Min 00:10:00, Max 00:05:00 and a request of 00:01:00 give 00:05:00.
            if (m_CheckMax != null && m_Max != null)
            {
                // If activated, limit to Max.
                bool checkMax = m_CheckMax.GetTypedValue<bool>();
                singleMargin = m_Max.GetTypedValue<TimeSpan>();
                if (checkMax && newValue > singleMargin)
                {
                    newValue = singleMargin;
                }
            }

            // When the caller gives no timestamp, UTC now is used, and a value set by an action is
            // always marked Good.
            ValuePropertyAttributes attribs = new ValuePropertyAttributes(timestamp ?? DateTime.UtcNow, ValuePropertyQuality.Good);
            // The new value goes to the source, not the output. The output only follows on the
            // next local run, which copies the source across.
            this.m_Source.SetValue(newValue, attribs, false);

            // Set the "source" property also to reread, indicating that is has to wait until the control is acknowledged
            // that the new control value is accepted.
            m_Source.SetPropertyRereadPendingActionWhenSupported(actionName, attribs.TimeStamp);

            // Log
            logWritten = LogValueChangedInDefaultManner(eventSystems, identity, "TimeSpan", currValue, unit, newValue, unit);
        }

        /// <summary>
        /// Stop is called when the runtime knot or system changes from 'run' to 'stop'.
        /// </summary>
        public override void Stop()
        {
            // Clears the cached property references so a later Initialize resolves them again from
            // the data point.
            this.ResetHelperFields();
        }

        #endregion

		#endregion
	}

	/// <summary>
	/// Plugin description that creates <see cref="TimeSpanInputOutput"/> DP cores.
	/// </summary>
	public class TimeSpanInputOutputDescription : DPCoreDescription
	{
		/// <summary>
		/// The only constructor.
		/// </summary>
		public TimeSpanInputOutputDescription()
			: base("TimeSpan input/output")
		{
		}

		public override DPCore CreateInstance(params Object[] creationParameters)
		{
			// The first creation parameter is expected to be the parent data point. If it is not a
			// DataPoint, null is passed to the constructor.
			return new TimeSpanInputOutput(creationParameters[0] as DataPoint);
		}
	}
}
