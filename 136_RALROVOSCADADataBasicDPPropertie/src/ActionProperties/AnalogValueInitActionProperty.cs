/*
 * Sets a double on a named value property of the parent data point when the action runs, then logs
 * the outcome through the base class logger. The target name, the interactive flag and the fixed
 * value are fields of ValueInitActionPropertyBase. CreateActionParameterWrapper decides whether a
 * caller gets a DoubleValueActionParameterSerializationWrapper to fill in.
 * ExecuteActionInDefaultManner writes that wrapper's value, or the configured fixed value when its
 * parameter is null.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuidAttribute("90D4F1B9-C18C-4ce9-9799-D1475D949139")]
    public class AnalogValueInitActionProperty : ValueInitActionPropertyBase<double>
    {
        public AnalogValueInitActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        { }

        public AnalogValueInitActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint) { }

        public AnalogValueInitActionProperty(string name, string targetPropertyName, bool interactiveValueInput, double nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint) { }

        /// <summary>
        /// Interactive input gets a wrapper that starts at 0. Otherwise the result is null, and
        /// ExecuteActionInDefaultManner falls back to m_NonInteractiveValue whenever its parameter
        /// is null.
        /// </summary>
        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            if (m_InteractiveValueInput)
            {
                return new DoubleValueActionParameterSerializationWrapper();
            }
            else
            {
                return null;
            }
        }

        public override RALROVO.SCADA.Shared.Data.ExecuteActionResult ExecuteActionInDefaultManner(RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper parameter,
                                                                                               RALROVO.Core.Access.Authentication.PrincipalBase principal,
                                                                                               RALROVO.SCADA.Shared.Events.IEventSystemRegister eventSystems)
        {
            // Both branches return this result. The only change is LogWritten, which the logging
            // call sets through its out argument.
            ExecuteActionResult result = ExecuteActionResult.ExecutedInDefaultMannerBase;

            // A name that matches no value property gives null. That takes the misconfigured
            // branch, which writes nothing and only makes a log entry.
            var property = this.ParentDataPoint.GetValueProperty(m_TargetPropertyName);
            // A missing principal is allowed, and the log then gets a null name.
            string principalName = principal == null ? null : principal.Identity.Name;

            if (property != null)
            {
                // With non-interactive input no parameter is supplied, so the configured value is used.
                var value = parameter != null ? (double)parameter.Value : m_NonInteractiveValue;
                // The value is stored with NowAndGood attributes, whether it came from the
                // parameter or from the fixed value.
                property.SetValue(value, Shared.Data.ValuePropertyAttributes.NowAndGood, false);
                this.LogResultOfActionInDefaultManner(
                    "Setting Double of \"{1}\" by \"{0}\" on target property \"{2}\" to \"{3}\"", 
                    m_TargetPropertyName, 
                    value, 
                    principalName, 
                    eventSystems,
                    out result.LogWritten);
            }
            else
            {
                // Null is passed in place of a value because nothing was written.
                this.LogResultOfActionInDefaultManner(
                    "Setting Double of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.", 
                    m_TargetPropertyName, 
                    null, 
                    principalName, 
                    eventSystems,
                    out result.LogWritten);
            }

            return result;
        }

        public override string DefaultName
        {
            get { return "analogInitAction"; }
        }
    }
}
