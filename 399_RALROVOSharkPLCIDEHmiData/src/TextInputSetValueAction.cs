/*
 * Generic text-input set-value action that adds a title and typed MinValue, MaxValue and Step
 * bounds to SetValueAction<T>. Callers that only know IInputSetValueAction use object-typed
 * properties. Their setters convert the value to T or throw, so a failed conversion never reaches
 * a typed bound. ReadFrom and WriteTo first call the base and then handle the four extra shark_hmi
 * attributes. The closed subclasses in the sibling files fix T and the element name.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("9845BC81-2328-49D4-A966-05754D378DCB")]
    public class TextInputSetValueAction<T> : SetValueAction<T>, IInputSetValueAction
    {
        public const string XML_ELEMENT_textInputSetValueAction = "textInputSetValueAction";

        public const string XML_ATTRIBUTE_title = "title";

        public const string XML_ATTRIBUTE_minValue = "minValue";
        public const string XML_ATTRIBUTE_maxValue = "maxValue";
        public const string XML_ATTRIBUTE_step = "step";

        private string m_Title;

        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public override bool HasExportableValue => false;

        public T MinValue { get; set; }
        public T MaxValue { get; set; }
        public T Step { get; set; }

        /// <summary>
        /// The getters box the typed bound. The setters go through the virtual Set methods, so
        /// subclasses can change how the conversion works.
        /// </summary>
        object IInputSetValueAction.MinValue { get => MinValue; set => SetMinValue(value); }
        object IInputSetValueAction.MaxValue { get => MaxValue; set => SetMaxValue(value); }
        object IInputSetValueAction.Step { get => Step; set => SetStep(value); }

        /// <summary>
        /// Converts with ValueHelpers.TryConvertValue. If it fails, MinValue keeps its old value
        /// and the method throws instead of storing a default.
        /// </summary>
        public virtual void SetMinValue(object value)
        {
            if (ValueHelpers.TryConvertValue(value, out T convertedValue))
            {
                MinValue = convertedValue;
            }
            else
            {
                // When value is null, the message names System.Object as the source type.
                throw new InvalidCastException($"Unable to convert {value?.GetType().FullName ?? typeof(object).FullName} to {ValueType.FullName}");
            }
        }

        public virtual void SetMaxValue(object value)
        {
            if (ValueHelpers.TryConvertValue(value, out T convertedValue))
            {
                MaxValue = convertedValue;
            }
            else
            {
                throw new InvalidCastException($"Unable to convert {value?.GetType().FullName ?? typeof(object).FullName} to {ValueType.FullName}");
            }
        }

        public virtual void SetStep(object value)
        {
            if (ValueHelpers.TryConvertValue(value, out T convertedValue))
            {
                Step = convertedValue;
            }
            else
            {
                throw new InvalidCastException($"Unable to convert {value?.GetType().FullName ?? typeof(object).FullName} to {ValueType.FullName}");
            }
        }

        public override string DefaultName => XML_ELEMENT_textInputSetValueAction;

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Title = reader.ReadValueAsAttribute<string>(Namespaces.shark_hmi, XML_ATTRIBUTE_title);

            // If an attribute is missing, the bound becomes default(T): 0 for the numeric
            // subclasses, or null for string.
            MinValue = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_minValue, default(T));
            MaxValue = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_maxValue, default(T));
            Step = reader.ReadValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_step, default(T));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_title, Title);

            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_minValue, MinValue);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_maxValue, MaxValue);
            writer.WriteValueAsAttribute(Namespaces.shark_hmi, XML_ATTRIBUTE_step, Step);
        }
    }
}
