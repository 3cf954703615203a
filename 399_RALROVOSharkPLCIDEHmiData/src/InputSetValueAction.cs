/*
 * Extends SetValueAction<T> with a title and with minimum, maximum and step values of type T.
 * HasExportableValue is overridden to false, so the inherited ReadFrom and WriteTo skip the value
 * attribute. This class then adds the title, minValue, maxValue and step attributes after the base
 * attributes. Untyped IInputSetValueAction setters convert through SetMinValue, SetMaxValue and
 * SetStep, each of which either stores a converted T or throws InvalidCastException.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class InputSetValueAction<T> : SetValueAction<T>, IInputSetValueAction
    {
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
        /// <summary>
        /// False makes SetValueAction neither read nor write the value attribute, so loading leaves
        /// Value at whatever it held before ReadFrom.
        /// </summary>
        public override Boolean HasExportableValue { get { return false; } }

        public T MinValue { get; set; }
        public T MaxValue { get; set; }
        public T Step { get; set; }
        /// <summary>
        /// Interface access for untyped callers. Setters go through the Set methods below, so a
        /// failed conversion throws and leaves the old value.
        /// </summary>
        object IInputSetValueAction.MinValue { get { return MinValue; } set { SetMinValue(value); } }
        object IInputSetValueAction.MaxValue { get { return MaxValue; } set { SetMaxValue(value); } }
        object IInputSetValueAction.Step { get { return Step; } set { SetStep(value); } }

        /// <summary>
        /// Assigns only when ValueHelpers.TryConvertValue succeeds. On failure the message uses
        /// System.Object as the source type if value is null.
        /// </summary>
        public virtual void SetMinValue(object value)
        {
            T newValue;

            if (ValueHelpers.TryConvertValue(value, out newValue))
            {
                MinValue = newValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Unable to convert {0} to {1}", (value != null ? value.GetType().FullName : typeof(object).FullName), ValueType.FullName));
            }
        }

        /// <summary>
        /// Same convert-or-throw rule as SetMinValue, for MaxValue.
        /// </summary>
        public virtual void SetMaxValue(object value)
        {
            T newValue;

            if (ValueHelpers.TryConvertValue(value, out newValue))
            {
                MaxValue = newValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Unable to convert {0} to {1}", (value != null ? value.GetType().FullName : typeof(object).FullName), ValueType.FullName));
            }
        }

        /// <summary>
        /// Same convert-or-throw rule, for Step.
        /// </summary>
        public virtual void SetStep(object value)
        {
            T newValue;

            if (ValueHelpers.TryConvertValue(value, out newValue))
            {
                Step = newValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Unable to convert {0} to {1}", (value != null ? value.GetType().FullName : typeof(object).FullName), ValueType.FullName));
            }
        }

        /// <summary>
        /// Calls the base first, so event, varRef and confirmationMessage are handled before these
        /// four attributes. Title defaults to null, and the others default to default(T), such as
        /// TimeSpan.Zero for the TimeSpan subclasses or DateTime.MinValue for the DateTime ones.
        /// </summary>
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            Title = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_title, defaultValue: (String)null);
            MinValue = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_minValue, default(T));
            MaxValue = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_maxValue, default(T));
            Step = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_step, default(T));
        }

        /// <summary>
        /// Writes all four attributes unconditionally after the base attributes, in the same order
        /// ReadFrom reads them.
        /// </summary>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, keyName: XML_ATTRIBUTE_title, value: Title);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_minValue, MinValue);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_maxValue, MaxValue);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_step, Step);
        }
    }
}
