/*
 * Stores the settings of a decrement action: a variable reference, plus a lower bound and a step
 * of type T, on top of the event handled by OnEventAction. Typed callers set MinValue and Step
 * directly. Untyped callers go through IDecrementValueAction, whose setters route to SetMinValue
 * and SetStep; these convert the value or throw. ReadFrom and WriteTo each call the base first,
 * then handle varRef, minValue and step in the same order.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class DecrementValueAction<T> : OnEventAction, IDecrementValueAction
    {
        public const string XML_ELEMENT_decrementValueAction = "decrementValueAction";
        public const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_minValue = "minValue";
        public const string XML_ATTRIBUTE_step = "step";

        public new Uri VariableReference { get; set; }
        public T MinValue { get; set; }
        public T Step { get; set; }
        /// <summary>
        /// Reading through the interface boxes the stored value. Writing goes through the Set
        /// methods, so a value that cannot be converted to T raises InvalidCastException instead of
        /// being stored.
        /// </summary>
        object IDecrementValueAction.MinValue { get { return MinValue; } set { SetMinValue(value); } }
        object IDecrementValueAction.Step { get { return Step; } set { SetStep(value); } }

        public Type ValueType
        {
            get
            {
                return typeof(T);
            }
        }

        /// <summary>
        /// Assigns only when ValueHelpers.TryConvertValue succeeds, so on failure MinValue keeps
        /// its old value. The message names the source type, or System.Object when value is null;
        /// for example, if a null fails to convert for the ulong subclass, it reads "Unable to
        /// convert System.Object to System.UInt64".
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
        /// Same convert-or-throw rule as SetMinValue, applied to Step.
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

        public override string DefaultName => XML_ELEMENT_decrementValueAction;

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Each read passes a default: null for varRef, and default(T) for minValue and step,
            // which is 0 for the numeric subclasses.
            VariableReference = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, default(Uri));
            MinValue = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_minValue, default(T));
            Step = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_step, default(T));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_varRef, VariableReference);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_minValue, MinValue);
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_step, Step);
        }
    }
}
