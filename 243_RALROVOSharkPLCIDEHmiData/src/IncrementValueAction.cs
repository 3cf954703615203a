namespace RALROVO.SharkPLC.IDE.HmiData
{
    using System;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Persistence.Serialization;

    /// <summary>
    /// Increments the specified variable value.
    /// </summary>
    /// <remarks>
    /// <para>Variable must be of type <typeparamref name="T"/> though.</para>
    /// </remarks>
    /// <typeparam name="T">Value type of the variable.</typeparam>
    public class IncrementValueAction<T> : OnEventAction, IIncrementValueAction
    {
        /// <summary>
        /// Unlike the decrement base, this class is not abstract. This name applies only when
        /// DefaultName is not overridden.
        /// </summary>
        public const string XML_ELEMENT_incrementValueAction = "incrementValueAction";
        public const string XML_ATTRIBUTE_varRef = "varRef";
        public const string XML_ATTRIBUTE_maxValue = "maxValue";
        public const string XML_ATTRIBUTE_step = "step";

        /// <summary>
        /// Gets or sets the variable reference.
        /// </summary>
        public Uri VariableReference
        {
            get;
            set;
        }

        #region IIncrementValueAction Members

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public T MaxValue
        {
            get;
            set;
        }

        /// <summary>
        /// This explicit member serves callers that do not know T. Its setter goes through
        /// SetMaxValue, so a value that cannot be converted throws instead of being stored.
        /// </summary>
        object IIncrementValueAction.MaxValue
        {
            get
            {
                return MaxValue;
            }
            set
            {
                SetMaxValue(value);
            }
        }

        /// <summary>
        /// Gets or sets the step.
        /// </summary>
        public T Step
        {
            get;
            set;
        }

        /// <summary>
        /// This member is routed through SetStep, with the same conversion and exception as
        /// MaxValue.
        /// </summary>
        object IIncrementValueAction.Step
        {
            get
            {
                return Step;
            }
            set
            {
                SetStep(value);
            }
        }
        #endregion

        #region IOnEventVariableAction Members

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        public Type ValueType => typeof(T);

        /// <summary>
        /// Sets the Maximum value.
        /// </summary>
        /// <param name="value">The value.</param>
        public virtual void SetMaxValue(object value)
        {
            // Conversion is left to ValueHelpers. On failure, the message names the source type,
            // or System.Object when the value is null.
            if (ValueHelpers.TryConvertValue(value, out T convertedValue))
            {
                MaxValue = convertedValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Unable to convert {0} to {1}", (value is not null ? value.GetType().FullName : typeof(object).FullName), ValueType.FullName));
            }
        }

        /// <summary>
        /// Sets the step value.
        /// </summary>
        /// <param name="value">The value.</param>
        public virtual void SetStep(object value)
        {
            if (ValueHelpers.TryConvertValue(value, out T convertedValue))
            {
                Step = convertedValue;
            }
            else
            {
                throw new InvalidCastException(string.Format("Unable to convert {0} to {1}", (value is not null ? value.GetType().FullName : typeof(object).FullName), ValueType.FullName));
            }
        }
        #endregion

        #region IRalrovoSerializable Members

        /// <summary>
        /// Gets the default element name to be used when adding this object to parent element.
        /// </summary>
        public override string DefaultName => XML_ELEMENT_incrementValueAction;

        /// <summary>
        /// Reads this action from <see cref="IReader" />.
        /// </summary>
        /// <param name="reader">The <see cref="IReader" />.</param>
        public override void ReadFrom(IReader reader)
        {
            // The base attributes are read first, in the same order WriteTo writes them.
            base.ReadFrom(reader);
            // A missing varRef gives null. A missing maxValue or step gives default(T), which is 0
            // for the numeric types.
            VariableReference = reader.ReadValueAsAttribute<Uri>("http://dev.jalmedor.eu/shark-hmi", XML_ATTRIBUTE_varRef, null);
            MaxValue = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", XML_ATTRIBUTE_maxValue, default(T));
            Step = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", XML_ATTRIBUTE_step, default(T));
        }

        /// <summary>
        /// Writes this action to <see cref="IWriter" />.
        /// </summary>
        /// <param name="writer">The <see cref="IWriter" />.</param>
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", XML_ATTRIBUTE_varRef, VariableReference);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", XML_ATTRIBUTE_maxValue, MaxValue);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-hmi", XML_ATTRIBUTE_step, Step);
        }
        #endregion
    }
}
