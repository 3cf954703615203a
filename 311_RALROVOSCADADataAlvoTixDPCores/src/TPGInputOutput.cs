using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties;
using RALROVO.SCADA.Data.CommunicationDPPropertiesRT2;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    /// <summary>
    /// DP core modelling TPG input output DP.
    /// </summary>
    [SerializationGuid("695246A8-5CFD-49D4-9DDD-990341880200")]
    public class TPGInputOutput : DPCore
    {
        /// <summary>
        /// Property name of TPG setup value property.
        /// </summary>
        public const string TPGSetupPropertyName = "TPGSetup";

        /// <summary>
        /// Set of TPG value property names.
        /// </summary>
        public static readonly string[] TPGPropertyNames = new string[] { "Source" };

        /// <summary>
        /// Set of default values for TPG value property defined in <see cref="TPGPropertyNames"/>.
        /// </summary>
        public static readonly TPGValue[] TPGDefaultValues = new TPGValue[] { TPGValue.CreateMinimalWellDefined() };

        /// <summary>
        /// Set of string value property names.
        /// </summary>
        public static readonly string[] StringPropertyNames = new string[] { "Output" };

        /// <summary>
        /// Set of default values for TPG value property defined in <see cref="StringPropertyNames"/>.
        /// </summary>
        public static readonly string[] StringDefaultValues = new string[] { string.Empty };

        /// <summary>
        /// Set of TPG setup value property names.
        /// </summary>
        public static readonly string[] TPGSetupPropertyNames = new string[] { "TPGSetup" };

        /// <summary>
        /// Set of default values for TPG setup value property defined in <see cref="TPGSetupPropertyNames"/>.
        /// </summary>
        public static readonly TPGSetupValue[] TPGSetupDefaultValues = new TPGSetupValue[] { TPGSetupValue.Empty };

        /// <summary>
        /// Property of type <see cref="TPGValue"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
        private DPValueProperty m_Source = null;

        /// <summary>
        /// Property of type <see cref="TPGSetupValue"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
        private DPValueProperty m_TPGSetup = null;

        /// <summary>
        /// Property of type <see cref="string"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1823:Avoid unused private fields", Justification = "It is a helper field")]
        private DPValueProperty m_Output = null;
        
        /// <summary>
		/// Creates new instance of TPG input/output data point core from data point.
		/// </summary>
		/// <param name="parentDataPoint">Parent data point.</param>
		public TPGInputOutput(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            // Starts with cleared property references; Initialize fills them.
            ResetHelperFields();
        }

        /// <summary>
        /// Resets all helper fields.
        /// </summary>
        private void ResetHelperFields()
        {
            this.m_Source = null;
            this.m_TPGSetup = null;
            this.m_Output = null;
        }

        /// <summary>
        /// Create all default properties in new dataPoint.
        /// </summary>
        /// <param name="propertySelection">Type of property selection.</param>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // Property names and default values are parallel arrays; each index pairs a name with
            // its default, so their lengths must match.
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                // TPG value properties
                for (int i = 0; i < TPGPropertyNames.Length; i++)
                {
                    TPGCommunicationValueProperty spValProp = new TPGCommunicationValueProperty(TPGPropertyNames[i], string.Empty, this.m_ParentDataPoint);                    
                    spValProp.SetValue(TPGDefaultValues[i], ValuePropertyAttributes.NowAndGood);
                    this.m_ParentDataPoint.AddValueProperty(spValProp);
                }

                // String value propertyies
                for (int i = 0; i < StringPropertyNames.Length; i++)
                {
                    StringValueProperty spValProp = new StringValueProperty(StringPropertyNames[i], string.Empty, this.m_ParentDataPoint);                    
                    spValProp.SetValue(StringDefaultValues[i], ValuePropertyAttributes.NowAndGood);
                    this.m_ParentDataPoint.AddValueProperty(spValProp);
                }

                // TPG setup properties
                for (int i = 0; i < TPGSetupPropertyNames.Length; i++)
                {
                    TPGSetupValueProperty tspValProp = new TPGSetupValueProperty(TPGSetupPropertyNames[i], this.m_ParentDataPoint);
                    tspValProp.SetValue(TPGSetupDefaultValues[i], ValuePropertyAttributes.NowAndGood);
                    this.m_ParentDataPoint.AddValueProperty(tspValProp);
                }
            }

            if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
            {
                // The SET action targets the Source property and defaults to a minimal
                // well-defined time program value.
                TPGValueSetActionProperty valSetAction = new TPGValueSetActionProperty("SET", TPGPropertyNames[0], true, TPGValue.CreateMinimalWellDefined(), this.m_ParentDataPoint);
                this.m_ParentDataPoint.AddActionProperty(valSetAction);
            }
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
            Type typeSrc = typeof(TPGValue);
            Type typeTPG = typeof(TPGSetupValue);

            // Source and TPGSetup are required with a fixed type; Output accepts any type.
            this.m_Source = this.m_ParentDataPoint.GetAndCheckValueProperty(ref ret, TPGPropertyNames[0], true, typeSrc, typeSrc, serverEnvironment);
            this.m_TPGSetup = this.m_ParentDataPoint.GetAndCheckValueProperty(ref ret, TPGSetupPropertyNames[0], true, typeTPG, null, serverEnvironment);
            this.m_Output = this.m_ParentDataPoint.GetAndCheckValueProperty(ref ret, StringPropertyNames[0], true, null, null, serverEnvironment);

            if (ret)
            {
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
            LocalRunResult localRunRes = new LocalRunResult();

            // get source value            
            TPGValue srcValue = this.m_Source.GetTypedValue<TPGValue>(out ValuePropertyAttributes vpa);
            string actVal = string.Empty;
            
            // Update current values
            srcValue.SetCurrentValues(DateTime.Now);
            
            if (this.m_TPGSetup != null)
            {
                // The setup label for the current values is used first; an empty label falls back
                // to the time program's own text.
                actVal = this.m_TPGSetup.GetTypedValue<TPGSetupValue>().GetItemLabel(srcValue.CurrentValues.Int64Value, srcValue.CurrentValues.DoubleValue, srcValue.CurrentValues.BoolValue);
            }

            // Set out value
            if (actVal == string.Empty)
            {
                // Get actual value
                actVal = TPGValue.GetStringValue(DateTime.Now, srcValue);
                // If that is also empty, the current bool, integer and double values are shown,
                // for example "B:True I:3 D:1.5".
                if (actVal == null || actVal == string.Empty || actVal.Length == 0)
                {
                    actVal = $"B:{srcValue.CurrentValues.BoolValue} I:{srcValue.CurrentValues.Int64Value} D:{srcValue.CurrentValues.DoubleValue}";
                }
            }

            // Write output value
            this.m_ParentDataPoint.GetValueProperty(StringPropertyNames[0]).SetValue(actVal, vpa);

            // Set comm error indication flag
            localRunRes.CommErrorOnOutputProperty = (vpa.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;

            // Get generic alarms
            this.ProcessGenericAlarms(localRunServices);

            return localRunRes;
        }

        /// <summary>
        /// Stop of data point.
        /// </summary>
        public override void Stop()
        {
            this.ResetHelperFields();
        }
        
        /// <summary>
		/// Sets new value to point and logs it.
		/// </summary>
		/// <param name="actionName">Action name.</param>
		/// <param name="newValue">New value to point.</param>
		/// <param name="timestamp">Timestamp, can be null, in such case <see cref="DateTime.UtcNow"/> is used.</param>
		/// <param name="identity">Identity.</param>
		/// <param name="eventSystems">Event systems service.</param>
		/// <param name="logWritten">Output parameter, true when log item was written.</param>
		private void SetNewValue(string actionName, TPGValue newValue, DateTime? timestamp,  IRalrovoIdentity identity, IEventSystemRegister eventSystems, out bool logWritten)
        {
            // Write value
            ValuePropertyAttributes attr = new ValuePropertyAttributes(timestamp ?? DateTime.UtcNow, ValuePropertyQuality.Good);
            // The value is written with good quality and the given or current UTC time, and a
            // reread is requested where the property supports it.
            this.m_Source.SetValue(newValue, attr);
            this.m_Source.SetPropertyRereadPendingActionWhenSupported(actionName, attr.TimeStamp);

            // Add log                                      
            logWritten = eventSystems.AddNewEventOfDatapoint(this.m_ParentDataPoint.ParentProject.Id, this.m_ParentDataPoint.Id, () => EventRecord.New(identity, "ACTION_EXEC", "New TPG se on \"{0}\"", this.m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(this.m_ParentDataPoint)));
        }
        
        /// <summary>
		/// Executes the action.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="parameter">Parameter used in action.</param>
		/// <param name="principal">Principal.</param>
		/// <param name="serverEnvironment">Server environment.</param>
		/// <param name="localRunServices"> Local run helpers. </param>
		/// <returns>Value with result.</returns>
		public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            ExecuteActionResult ret = default(ExecuteActionResult);

            if (action is TPGValueSetActionProperty)
            {
                if (parameter != null)
                {
                    try
                    {
                        // A parameter that is not a TPGValue fails the cast and the action reports
                        // nothing done instead of throwing.
                        this.SetNewValue(action.Name, (TPGValue)parameter.Value, parameter.Timestamp, principal?.Identity, serverEnvironment.EventSystemRegister, out ret.LogWritten);
                        ret.DetailedResult = null;
                        ret.Executed = true;
                        return ret;
                    }
                    catch
                    {
                        ret = ExecuteActionResult.Nothing;
                    }
                }
                else
                {
                    // With no parameter the point is set to the minimal well-defined value.
                    this.SetNewValue(action.Name, TPGValue.CreateMinimalWellDefined(), null, principal?.Identity, serverEnvironment.EventSystemRegister, out ret.LogWritten);
                    ret.Executed = true;
                    ret.DetailedResult = null;
                    return ret;
                }
            }
            else
            {
                return ExecuteActionResult.Nothing;
            }

            return ret;
        }
        
        /// <summary>
        /// Returns default name of data point core.
        /// </summary>
        public override string DefaultName
        {
            get => "tpgInputOutput";
        }
    }
}
