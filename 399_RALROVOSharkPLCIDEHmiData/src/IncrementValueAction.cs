/*
 * Stores the settings of an increment action: a variable reference, plus an upper bound and a step
 * of type T, on top of the event handled by OnEventAction. Typed callers set MaxValue and Step
 * directly. The untyped IIncrementValueAction setters route to SetMaxValue and SetStep, which
 * convert or throw. Serialization calls the base first, then varRef, maxValue and step, in the
 * same order for reading and writing.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public class IncrementValueAction<T> : OnEventAction, IIncrementValueAction
    {
        public const string XML_ELEMENT_incrementValueAction = "incrementValueAction";
        public const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_maxValue = "maxValue";
        public const string XML_ATTRIBUTE_step = "step";

        public new Uri VariableReference { get; set; }
        public T MaxValue { get; set; }
        public T Step { get; set; }
        /// <summary>
        /// Interface reads box the stored value. Interface writes convert through the Set methods
        /// and throw InvalidCastException on failure, leaving the previous value in place.
        /// </summary>
        object IIncrementValueAction.MaxValue { get { return MaxValue; } set { SetMaxValue(value); } }
        object IIncrementValueAction.Step { get { return Step; } set { SetStep(value); } }

        public Type ValueType
        {
            get
            {
                return typeof(T);
            }
        }

        /// <summary>
        /// Stores the result of ValueHelpers.TryConvertValue only on success. Otherwise it throws,
        /// naming the source type (System.Object for a null value) and ValueType; for example, a
        /// failing conversion for the float subclass reports "to System.Single".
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
        /// Same convert-or-throw rule as SetMaxValue, applied to Step.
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

        public override string DefaultName => XML_ELEMENT_incrementValueAction;


        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // The defaults passed here are null for the reference and default(T) for maxValue and
            // step, which is 0 for the numeric subclasses.
            VariableReference = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, default(Uri));
            MaxValue = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_maxValue, default(T));
            Step = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_step, default(T));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, VariableReference);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_maxValue, MaxValue);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_step, Step);
        }
    }
}
