/*
 * Generic base for actions that hold a typed value, a variable reference and a confirmation
 * message. Value is typed T for direct use. The untyped ISetValueAction.Value goes through
 * SetValue, which converts with ValueHelpers.TryConvertValue or throws. Serialization runs
 * OnEventAction first, then value, varRef and confirmationMessage. The value attribute is handled
 * only when the virtual HasExportableValue is true, which the input subclasses switch off.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public class SetValueAction<T> : OnEventAction, ISetValueAction
    {
        public new const string XML_ELEMENT_setValueAction = "setValueAction";

        public const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_value = "value";
        public const string XML_ATTRIBUTE_confirmationMessage = "confirmationMessage";

        public new T Value { get; set; }
        public new Uri VariableReference { get; set; }
        public String ConfirmationMessage { get; set; }
        Object ISetValueAction.Value { get { return Value; } set { SetValue(value); } }

        /// <summary>
        /// ReadFrom and WriteTo both check this property, so a subclass returning false drops the
        /// value attribute from both directions symmetrically.
        /// </summary>
        public virtual Boolean HasExportableValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Stores only a successfully converted value. Otherwise it throws InvalidCastException
        /// naming the source type (System.Object for null) and ValueType, and Value keeps its old
        /// content.
        /// </summary>
        public virtual void SetValue(object newValue)
        {
            T convertedNewValue;

            if (ValueHelpers.TryConvertValue(newValue, out convertedNewValue))
            {
                Value = convertedNewValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Unable to convert {0} to {1}", (newValue != null ? newValue.GetType().FullName : typeof(object).FullName), ValueType.FullName));
            }
        }

        public Type ValueType
        {
            get
            {
                return typeof(T);
            }
        }

        public override string DefaultName => XML_ELEMENT_setValueAction;

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            if (HasExportableValue)
            {
                // default(T) is passed as the default here: 0 for numeric T, false for bool, null
                // for string.
                Value = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_value, defaultValue: default(T));
            }
            VariableReference = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, defaultValue: (Uri)null);
            ConfirmationMessage = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_confirmationMessage, defaultValue: (String)null);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            if (HasExportableValue)
            {
                writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_value, Value);
            }
            // Null references and blank confirmation messages are omitted, and ReadFrom restores
            // them through its null defaults, so a whitespace-only message does not survive a save
            // and load.
            if (VariableReference != null)
            {
                writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, VariableReference);
            }
            if (!String.IsNullOrWhiteSpace(ConfirmationMessage))
            {
                writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_confirmationMessage, ConfirmationMessage);
            }
        }
    }
}
