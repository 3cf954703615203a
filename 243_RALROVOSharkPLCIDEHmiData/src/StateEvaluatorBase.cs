/*
 * Gives state evaluators a variable reference URI and a default state, in a non-generic form and
 * in a generic form that fixes the state's type. The generic class hides DefaultState behind a
 * typed property that stores into the base object, reports T as ValueType, and serializes both
 * attributes after the evaluator base.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public abstract class StateEvaluatorBase : EvaluatorBase
    {
        public Uri VariableReference { get; set; }

        /// <summary>
        /// Untyped store behind the generic DefaultState; the generic class reads and writes it.
        /// </summary>
        public object DefaultState { get; set; }

        public abstract Type ValueType { get; }

        public const string XML_ATTRIBUTE_defaultState = "defaultState";
        public const string XML_ATTRIBUTE_varRef = "varRef";
    }

    public abstract class StateEvaluatorBase<T> : StateEvaluatorBase
    {
        /// <summary>
        /// Declared with new, so code holding the non-generic type still sees the same stored
        /// object, only untyped.
        /// </summary>
        public new T DefaultState
        {
            // Throws if the base holds a value of another type; a null base gives default(T).
            get { return base.DefaultState == null ? default(T) : (T)base.DefaultState; }
            set { base.DefaultState = value; }
        }

        public override Type ValueType
        {
            get { return typeof(T); }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // default(T) is passed as the fallback, and the assignment goes through the typed
            // setter, so the base stores the value boxed as T.
            DefaultState = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_defaultState, default(T));
            // The URI is read with an explicit null fallback.
            VariableReference = reader.ReadValueAsAttribute<Uri>(Index.XML_NAMESPACE, XML_ATTRIBUTE_varRef, null);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_defaultState, DefaultState);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_varRef, VariableReference);
        }
    }
}
