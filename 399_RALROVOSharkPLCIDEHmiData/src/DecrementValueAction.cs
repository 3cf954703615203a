/*
 * Generic base for decrement actions that hold a variable URI, a minimum and a step, the last two
 * of type T; typed subclasses fix T and the element name. Non-generic callers reach MinValue and
 * Step as object through IDecrementValueAction, and their writes pass through ValueHelpers
 * conversion. ReadFrom and WriteTo add varRef, minValue and step after the base action's data.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class DecrementValueAction<T> : OnEventAction, IDecrementValueAction
    {
        #region Public fields

        public const string XML_ELEMENT_decrementValueAction = "decrementValueAction";
        public const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_minValue = "minValue";
        public const string XML_ATTRIBUTE_step = "step";
        #endregion

        #region Public properties

		/// <summary>
		/// The variable to map to a shark versiable
		/// </summary>
		public Uri VariableReference { get; set; }
		/// <summary>
		/// The minimum value for the variable. 
		/// </summary>
		public  T MinValue { get; set; }

		/// <summary>
		/// The decrement step for the variable.
		/// </summary>
		public  T Step { get; set; }

		/// <summary>
		/// Explicit interface members box the typed values on read and route writes through
		/// SetMinValue/SetStep, so a value that cannot be converted to T throws instead of being
		/// stored.
		/// </summary>
		object IDecrementValueAction.MinValue { get => MinValue; set => SetMinValue(value); }
		object IDecrementValueAction.Step { get => Step; set => SetStep(value); }

		public Type ValueType => typeof(T);

		/// <summary>
		/// When TryConvertValue fails, the property is left unchanged and the InvalidCastException
		/// names the source type, or System.Object for a null value.
		/// </summary>
		public virtual void SetMinValue(object value) {
            if (ValueHelpers.TryConvertValue<T>(value, out T result))
            {
                MinValue = result;
            } else throw new InvalidCastException($"Unable to convert {value?.GetType().FullName??typeof(object).FullName} to {ValueType.FullName}");
        }
		public virtual void SetStep(object value) {
            if (ValueHelpers.TryConvertValue<T>(value, out T result))
            {
                Step = result;
            } 
            else throw new InvalidCastException($"Unable to convert {value?.GetType().FullName??typeof(object).FullName} to { ValueType.FullName}");
        }

        #endregion

        #region OnEventAction implementation

        public override string DefaultName => XML_ELEMENT_decrementValueAction;

        #endregion


        #region IRalrovoSerializable implementation

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // default(Uri) is null, so a missing varRef leaves no variable reference; minValue and
            // step fall back to default(T), which is zero for every numeric subclass.
            VariableReference = reader.ReadValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_varRef, default(Uri));
            MinValue = reader.ReadValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_minValue, default(T));
            Step = reader.ReadValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_step, default(T));
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_varRef, VariableReference);
            writer.WriteValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_minValue, MinValue);
            writer.WriteValueAsAttribute(Connection.XML_NAMESPACE, XML_ATTRIBUTE_step, Step);
        }
        #endregion


    }
}
