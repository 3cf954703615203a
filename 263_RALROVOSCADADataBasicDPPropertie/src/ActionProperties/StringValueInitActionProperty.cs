/*
 * Lets a data point action write a string into one of its value properties.
 * SimpleValueActionParameterSerializationWrapper carries a typed action parameter plus an optional
 * timestamp, and subclasses supply the conversion and the default value; the string wrapper
 * supplies both. StringValueInitActionProperty creates that wrapper only when the action takes
 * interactive input. On execution it reads the target property's old value, writes either the
 * parameter or the configured fixed value, and logs the change. The description class builds
 * instances from a name and a parent data point.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    public abstract class SimpleValueActionParameterSerializationWrapper<T> : ActionParameterSerializationWrapper
    {
        private T m_Value;
        private DateTime? m_TimeStamp;

        /// <summary>
        /// Stamps the value with the current UTC time, so a wrapper built this way always carries a
        /// timestamp.
        /// </summary>
        public SimpleValueActionParameterSerializationWrapper(T value)
            : this(value, DateTime.UtcNow)
        {
        }

        public SimpleValueActionParameterSerializationWrapper(T value, DateTime? timeStamp)
        {
            m_Value = value;
            m_TimeStamp = timeStamp;
        }

        public override Type WrappedValueType
        {
            get { return typeof(T); }
        }

        public override object Value
        {
            get { return m_Value; }
        }

        public override DateTime? Timestamp
        {
            get { return m_TimeStamp; }
        }

        /// <summary>
        /// Null, or a value that ConvertValue rejects by throwing, returns false and keeps the
        /// previous value; the timestamp is never changed here.
        /// </summary>
        public override bool SetValue(object value)
        {
            if (value != null)
                try
                {
                    m_Value = ConvertValue(value);
                    return true;
                }
                catch
                {
                }

            return false;
        }

        public override void ReadFrom(IReader reader)
        {
            // Value and timestamp are separate elements: a missing value falls back to
            // GetDefaultValue and a missing timestamp to null.
            m_Value = reader.ReadValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "value",
                GetDefaultValue());
            m_TimeStamp = reader.ReadValueAsElement<DateTime?>("http://dev.jalmedor.eu/scada/basic-props",
                "timestamp", null);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "value", m_Value,
                GetDefaultValue());
            writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "timestamp", m_TimeStamp, null);
        }

        public abstract T ConvertValue(object value);

        public abstract T GetDefaultValue();
    }

    [SerializationGuid("71B0768A-F65E-41C3-ABEB-73B40C3CA0A2")]
    public class StringValueActionParameterSerializationWrapper
        : SimpleValueActionParameterSerializationWrapper<string>
    {
        public StringValueActionParameterSerializationWrapper()
            : base(string.Empty)
        {
        }

        public StringValueActionParameterSerializationWrapper(string value)
            : base(value)
        {
        }

        public override string ConvertValue(object value)
        {
            // This is a direct cast, so a non-string argument throws, and SetValue turns that into
            // a false result.
            return (string)value;
        }

        public override string GetDefaultValue()
        {
            return string.Empty;
        }
    }

    [SerializationGuid("4D07499F-AE5B-49AC-A8D3-A49A3228091F")]
    public class StringValueInitActionProperty : ValueInitActionPropertyBase<string>
    {
        public StringValueInitActionProperty(DataPoint parentDataPoint)
            : this("???", parentDataPoint)
        {
        }

        public StringValueInitActionProperty(string name, DataPoint parentDataPoint)
            : base(name, parentDataPoint)
        {
        }

        public StringValueInitActionProperty(string name, string targetPropertyName,
            bool interactiveValueInput, string nonInteractiveValue, DataPoint parentDataPoint)
            : base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
        {
        }

        public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
        {
            // A non-interactive action needs no parameter, so null is returned and execution uses
            // the configured value.
            if (m_InteractiveValueInput) return new StringValueActionParameterSerializationWrapper(string.Empty);
            return null;
        }

        public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter
            , PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions)
        {
            // The result starts from the default-manner base, and only its LogWritten flag is set
            // below.
            var result = ExecuteActionResult.ExecutedInDefaultMannerBase;
            // GetValueProperty looks the target up by name; when it returns null, the action
            // writes nothing and only logs a misconfiguration.
            var property = ParentDataPoint.GetValueProperty(m_TargetPropertyName);
            if (property != null)
            {
                var oldValue = property.GetTypedValue<string>();
                // In interactive mode the parameter's Value is cast to string, so a null parameter
                // throws, and so does a Value of another type.
                var newValue = m_InteractiveValueInput ? (string)parameter.Value : m_NonInteractiveValue;
                // The write uses ValuePropertyAttributes.NowAndGood and ignores any timestamp the
                // parameter carries.
                property.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
                result.LogWritten = LogValueChangedByActionInDefaultManner(eventSystems,
                    principal?.Identity, m_TargetPropertyName, "String", oldValue, property.Unit, newValue,
                    property.Unit);
            }
            else
                result.LogWritten = LogMisconfiguredInDefaultManner(eventSystems, principal?.Identity,
                    m_TargetPropertyName, "String");

            return result;
        }

        public override string DefaultName
        {
            get { return "stringInitAction"; }
        }
    }

    public class StringValueInitActionPropertyDescription : DPPropertyDescription
    {
        public StringValueInitActionPropertyDescription()
            : base("String init")
        {
        }

        public override bool IsActionProperty
        {
            get { return true; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at index 0 and the parent data point at index 1; later entries are
            // ignored, and a wrong type at either index throws on its cast.
            return new StringValueInitActionProperty((string)creationParameters[0],
                (DataPoint)creationParameters[1]);
        }
    }
}
