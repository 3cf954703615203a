/*
 * Holds a value of type T together with a variable reference URI and an optional confirmation
 * message, and persists them as attributes after the base action's own data. The untyped
 * ISetValueAction.Value routes writes through SetValue, which converts the incoming object to T or
 * throws. Subclasses fix T and the element name, and can rename the value attribute through
 * ValueName or suppress it through HasExportableValue.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public class SetValueAction<T> : OnEventAction, ISetValueAction
    {
        public const string XML_ELEMENT_setValueAction = "setValueAction";
        public const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_value = "value";
        public const string XML_ATTRIBUTE_confirmationMessage = "confirmationMessage";



        public T Value { get; set; }
        public Uri VariableReference { get; set; }
        public string ConfirmationMessage { get; set; }

        #region ISetValueAction Members

        /// <summary>
        /// Reads box Value, and writes go through SetValue, so an object of another type is either
        /// converted to T or rejected with InvalidCastException.
        /// </summary>
        object ISetValueAction.Value
        {
            get => Value;
            set => SetValue(value);
        }

        #endregion ISetValueAction Members

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_setValueAction;

        public virtual string ValueName => XML_ATTRIBUTE_value;

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // When HasExportableValue is false, the value attribute is skipped on both read and
            // write. Value then keeps whatever it held before ReadFrom, which is default(T) for a
            // new instance.
            if (HasExportableValue)
            {
                Value = reader.ReadValueAsAttribute<T>(RALROVO.SharkPLC.IDE.HmiData.HmiNamespace.NAMESPACE, ValueName, default(T));
            }
            this.VariableReference = reader.ReadValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, SetValueAction<T>.XML_ATTRIBUTE_varRef, null);
            this.ConfirmationMessage = reader.ReadValueAsAttribute<string>(HmiNamespace.NAMESPACE, SetValueAction<T>.XML_ATTRIBUTE_confirmationMessage, null);
        }
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            if (HasExportableValue)
            {
                writer.WriteValueAsAttribute<T>(RALROVO.SharkPLC.IDE.HmiData.HmiNamespace.NAMESPACE, ValueName, Value);
            }
            writer.WriteValueAsAttribute<Uri>(HmiNamespace.NAMESPACE, SetValueAction<T>.XML_ATTRIBUTE_varRef, VariableReference);
            writer.WriteValueAsAttribute<string>(HmiNamespace.NAMESPACE, SetValueAction<T>.XML_ATTRIBUTE_confirmationMessage, ConfirmationMessage);
        }

        public virtual bool HasExportableValue => true;

        #endregion IRalrovoSerializable Members

        /// <summary>
        /// If conversion fails, the message names the source type, or System.Object for null input.
        /// For example, a failed string on SetValueAction&lt;byte&gt; reports "Unable to convert
        /// System.String to System.Byte".
        /// </summary>
        public virtual void SetValue(object newValue)
        {
            if (ValueHelpers.TryConvertValue(newValue, out T outValue))
            {
                Value = (T)outValue;
            }
            else
            {
                throw new InvalidCastException(
                    $"Unable to convert {(newValue != null ? newValue.GetType().FullName : typeof(object).FullName)} to {ValueType.FullName}");
            }
        }

        public Type ValueType => typeof(T);
    }
}
