/*
 * Lets a data point action write a TimeSpan into one of its value properties. The parameter
 * wrapper holds the TimeSpan an interactive caller supplies and serializes it as one value
 * element. TimeSpanValueInitActionProperty hands out that wrapper only in interactive mode. On
 * execution it reads the old value, writes the new one, and logs either the change or a missing
 * target. The description class builds instances from a name and a parent data point.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuid("2611C33E-5E44-4757-A660-5050E1100808")]
    public class TimeSpanValueActionParameterSerializationWrapper : ActionParameterSerializationWrapper
    {
        /// <summary>
        /// Only the value is kept and serialized; no timestamp accompanies it.
        /// </summary>
        private TimeSpan m_Value;

        public TimeSpanValueActionParameterSerializationWrapper()
            : this(TimeSpan.Zero)
        {
        }

        public TimeSpanValueActionParameterSerializationWrapper(TimeSpan value)
        {
            m_Value = value;
        }

        public override Type WrappedValueType
        {
            get { return typeof(TimeSpan); }
        }

        public override object Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Only a boxed TimeSpan is accepted: null, or any other type including a number, returns
        /// false and keeps the previous value.
        /// </summary>
        public override bool SetValue(object value)
        {
            if (value != null)
                try
                {
                    m_Value = (TimeSpan)value;
                    return true;
                }
                catch
                {
                }

            return false;
        }

        public override void ReadFrom(IReader reader)
        {
            // A missing value element falls back to TimeSpan.Zero, the same value the
            // parameterless constructor starts with.
            m_Value = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "value",
                TimeSpan.Zero);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value);
        }
    }

    [SerializationGuid("CF56EB71-1737-44D1-9C24-73F0728FD58B")]
    public class TimeSpanValueInitActionProperty : ValueInitActionPropertyBase<TimeSpan>
    {
        public TimeSpanValueInitActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        public TimeSpanValueInitActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public TimeSpanValueInitActionProperty(string name, string targetPropertyName,
            bool interactiveValueInput, TimeSpan nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
        {
        }

        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            // The new wrapper starts at TimeSpan.Zero until the caller sets a value; a
            // non-interactive action gets null and needs no parameter.
            if (m_InteractiveValueInput) return new TimeSpanValueActionParameterSerializationWrapper();
            return null;
        }

        public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter
            , PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions)
        {
            var result = ExecuteActionResult.ExecutedInDefaultMannerBase;
            var property = ParentDataPoint.GetValueProperty(m_TargetPropertyName);
            if (property != null)
            {
                // The old value is read in typed form before the write, so the log can record both
                // old and new values with the property's unit.
                var oldValue = property.GetTypedValue<TimeSpan>();
                // A non-interactive action has no parameter and writes the configured value.
                var newValue = m_InteractiveValueInput ? (TimeSpan)parameter.Value : m_NonInteractiveValue;
                // By this point an interactive call has already unboxed the parameter, so a null
                // parameter or a non-TimeSpan value throws before this write.
                property.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
                result.LogWritten = LogValueChangedByActionInDefaultManner(eventSystems,
                    principal?.Identity, m_TargetPropertyName, "TimeSpan", oldValue, property.Unit, newValue,
                    property.Unit);
            }
            else
                result.LogWritten = LogMisconfiguredInDefaultManner(eventSystems, principal?.Identity,
                    m_TargetPropertyName, "TimeSpan");

            return result;
        }

        public override string DefaultName
        {
            get { return "timeSpanInitAction"; }
        }
    }

    public class TimeSpanValueInitActionPropertyDescription : DPPropertyDescription
    {
        public TimeSpanValueInitActionPropertyDescription()
            : base("TimeSpan init")
        {
        }

        public override bool IsActionProperty
        {
            get { return true; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 must be the name string and index 1 the parent data point; a shorter array
            // or a wrong type throws.
            return new TimeSpanValueInitActionProperty((string)creationParameters[0],
                (DataPoint)creationParameters[1]);
        }
    }
}
