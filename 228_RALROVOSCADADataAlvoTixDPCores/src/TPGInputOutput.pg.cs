/*
 * Turns a TPG value into a text label inside a data point. CreateDefaultProperties adds the
 * Source, Output and TPGSetup value properties and a SET action to the parent data point.
 * Initialize caches those properties and must succeed before LocalRun, which reads them without
 * null checks. Each LocalRun evaluates Source at the current time, asks TPGSetup for a matching
 * item label, falls back to text built from the value itself, and writes the result to Output.
 * ExecuteAction writes a new TPGValue into Source and logs an event, and Stop clears the cached
 * properties until the next Initialize.
 */
using System;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.XML;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    [SerializationGuid("695246A8-5CFD-49D4-9DDD-990341880200")]
    public class TPGInputOutput : DPCore
    {
        #region Constants

        /// <summary>
        /// Names and defaults are parallel arrays: CreateDefaultProperties pairs entry i of each
        /// names array with entry i of its defaults array, so both must keep the same length and
        /// order.
        /// </summary>
        public static readonly string[] TPGPropertyNames = new string[] { "Source" };
        public static readonly TPGValue[] TPGDefaultValues = new TPGValue[] { TPGValue.CreateMinimalWellDefined() };

        public static readonly string[] StringPropertyNames = new string[] { "Output" };
        public static readonly string[] StringDefaultValues = new string[] { "" };

        public const string TPGSetupPropertyName = "TPGSetup";
        public static readonly string[] TPGSetupPropertyNames = new string[] { TPGSetupPropertyName };
        public static readonly TPGSetupValue[] TPGSetupDefaultValues = new TPGSetupValue[] { TPGSetupValue.Empty };

        #endregion

        #region Fields

        /// <summary>
        /// Cached references to the parent's properties, null until Initialize and again after
        /// Stop.
        /// </summary>
        private DPValueProperty m_Source;
        private DPValueProperty m_TPGSetup;
        private DPValueProperty m_Output;

        #endregion

        #region Constructors

        public TPGInputOutput(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        #endregion

        #region Methods

        #region Private

        private void ResetHelperFields()
        {
            m_Source = null;
            m_TPGSetup = null;
            m_Output = null;
        }

        #endregion

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // The flag test needs every ValueProperties bit set, not just any one of them.
            if ((propertySelection & PropertyTypeSelector.ValueProperties) == PropertyTypeSelector.ValueProperties)
            {
                for (int i = 0; i < TPGPropertyNames.Length; i++)
                {
                    TPGCommunicationValueProperty newValueProperty = new TPGCommunicationValueProperty(TPGPropertyNames[i], string.Empty, m_ParentDataPoint, CommunicationValueProperty.DateTimeKindTreatment.TreatLikeInstalledTimeZone);
                    newValueProperty.SetValue(TPGDefaultValues[i], ValuePropertyAttributes.NowAndGood);
                    m_ParentDataPoint.AddValueProperty(newValueProperty);
                }
                for (int i = 0; i < StringPropertyNames.Length; i++)
                {
                    BasicDPProperties.ValueProperties.StringValueProperty newValueProperty = new BasicDPProperties.ValueProperties.StringValueProperty(StringPropertyNames[i], string.Empty, m_ParentDataPoint);
                    newValueProperty.SetValue(StringDefaultValues[i], ValuePropertyAttributes.NowAndGood);
                    m_ParentDataPoint.AddValueProperty(newValueProperty);
                }
                for (int i = 0; i < TPGSetupPropertyNames.Length; i++)
                {
                    TPGSetupValueProperty newValueProperty = new TPGSetupValueProperty(TPGSetupPropertyNames[i], m_ParentDataPoint);
                    newValueProperty.SetValue(TPGSetupDefaultValues[i], ValuePropertyAttributes.NowAndGood);
                    m_ParentDataPoint.AddValueProperty(newValueProperty);
                }
            }
            if ((propertySelection & PropertyTypeSelector.ActionProperties) == PropertyTypeSelector.ActionProperties)
            {
                // The SET action is bound to the first TPG property name, so its writes go to
                // Source.
                TPGValueSetActionProperty newActionProperty = new TPGValueSetActionProperty("SET", TPGPropertyNames[0], true, TPGValue.CreateMinimalWellDefined(), m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(newActionProperty);
            }
        }
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            m_Source = m_ParentDataPoint.GetValueProperty(TPGPropertyNames[0]);
            m_TPGSetup = m_ParentDataPoint.GetValueProperty(TPGSetupPropertyNames[0]);
            m_Output = m_ParentDataPoint.GetValueProperty(StringPropertyNames[0]);
            // A missing Source or Output fails, since LocalRun reads both without a null check. A
            // missing TPGSetup still succeeds; when it exists, Source must give a TPGValue and
            // TPGSetup must give a TPGSetupValue.
            return
                m_Source != null &&
                m_Output != null &&
                (m_TPGSetup == null ||
                (m_Source.CanGetType(typeof(TPGValue)) &&
                m_TPGSetup.CanGetType(typeof(TPGSetupValue))));
        }
        /// <summary>
        /// Source's attributes travel through to Output, so its quality and timestamp reach the
        /// published label.
        /// </summary>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            LocalRunResult LR;
            ValuePropertyAttributes VPAttrs;
            TPGValue readValue = m_Source.GetTypedValue<TPGValue>(out VPAttrs);
            string output = string.Empty;
            // The current values are fixed once at the present local time, so the label lookup and
            // both fallbacks read the same Int64, double and bool snapshot.
            readValue.SetCurrentValues(DateTime.Now);
            if (m_TPGSetup != null)
            {
                // TPGSetup gets all three current values, and an empty result falls through to the
                // fallbacks below.
                output = m_TPGSetup.GetTypedValue<TPGSetupValue>().GetItemLabel(readValue.CurrentValues.Int64Value , readValue.CurrentValues.DoubleValue, readValue.CurrentValues.BoolValue);
            }
            // An empty string here means there is no TPGSetup or it returned no label.
            if (output == string.Empty)
            {
                output = TPGValue.GetStringValue(DateTime.Now, readValue);
                // If the value has no string form either, the raw values are shown; for example
                // bool true, Int64 5 and double 2.5 give "B:True I:5 D:2.5".
                if ((output == null) || (output == string.Empty) || (output.Length == 0))
                {
                    output = string.Format("B:{0} I:{1} D:{2}", readValue.CurrentValues.BoolValue, readValue.CurrentValues.Int64Value, readValue.CurrentValues.DoubleValue);
                }
            }
            // Output gets the same attributes that were read from Source, not fresh ones.
            m_ParentDataPoint.GetValueProperty("Output").SetValue(output, VPAttrs);
            // The error flag is set only when Source's quality includes the CommunicationFailure
            // bit; LocalRun sets no other field of the result.
            LR.CommErrorOnOutputProperty = ((VPAttrs.Quality & TagQuality.CommunicationFailure) == TagQuality.CommunicationFailure);
            return LR;
        }
        public override void Stop()
        {
            ResetHelperFields();
        }

        /// <summary>
        /// Writes the value with the current time and good quality, marks a pending reread under
        /// the action name with that same timestamp, then logs an event. The event record is built
        /// inside a lambda, and logWritten is whatever AddNewEvent returns.
        /// </summary>
        private void SetNewValue(string actionName, TPGValue newValue, string user, IEventSystemRegister eventSystems, out bool logWritten)
        {
            ValuePropertyAttributes attribs = ValuePropertyAttributes.NowAndGood;
            m_Source.SetValue(newValue, attribs);
            m_Source.SetPropertyRereadPendingActionWhenSupported(actionName, attribs.TimeStamp);
            logWritten = eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id, () => EventRecord.New(user, "ACTION_EXEC", "New TPG se on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));
        }

        /// <summary>
        /// Only TPGValueSetActionProperty is handled; every other action returns
        /// ExecuteActionResult.Nothing. A null principal leaves the user null.
        /// </summary>
        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IServerEnvironment serverEnvironment)
        {
            ExecuteActionResult retVal = new ExecuteActionResult();
            string user = principal?.Identity.Name;
            if (action is TPGValueSetActionProperty)
            {
                if (parameter != null)
                {
                    // If the parameter is not a TPGValue, the cast throws and the call returns
                    // ExecuteActionResult.Nothing. Any exception from SetNewValue ends the same
                    // way.
                    try
                    {
                        SetNewValue(action.Name, (TPGValue)parameter.Value, user, serverEnvironment.EventSystemRegister, out retVal.LogWritten);
                        retVal.DetailedResult = null;
                        retVal.Executed = true;
                        return retVal;
                    }
                    catch
                    {
                        return ExecuteActionResult.Nothing;
                    }
                }
                else
                {
                    // A null parameter resets Source to the minimal well-defined value, the same
                    // value CreateDefaultProperties uses.
                    SetNewValue(action.Name, TPGValue.CreateMinimalWellDefined(), user, serverEnvironment.EventSystemRegister, out retVal.LogWritten);
                    retVal.Executed = true;
                    retVal.DetailedResult = null;
                    return retVal;
                }
            }
            else
            {
                return ExecuteActionResult.Nothing;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed name returned through the DefaultName override.
        /// </summary>
        public override string DefaultName
        {
            get { return "tpgInputOutput"; }
        }

        #endregion
    }

    /// <summary>
    /// Supplies the "TPG input/output" display text and creates TPGInputOutput instances.
    /// </summary>
    public class TPGInputOutputDescription : DPCoreDescription
    {
        #region Constructor

        public TPGInputOutputDescription()
            : base("TPG input/output")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Expects the parent DataPoint as the first creation parameter; an empty array throws, and
        /// a non-DataPoint argument passes null to the constructor.
        /// </summary>
        public override DPCore CreateInstance(params object[] creationParameters)
        {
            return new TPGInputOutput(creationParameters[0] as DataPoint);
        }

        #endregion
    }
}
