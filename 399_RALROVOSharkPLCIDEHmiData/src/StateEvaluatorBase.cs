/*
 * Splits state evaluators into two layers. The non-generic base holds the defaultState and varRef
 * data. The generic layer fixes ValueType to T and does the reading and writing. Code can
 * therefore handle any state evaluator through the non-generic type and ask it for its value type,
 * for example typeof(bool) for BoolStateEvaluator or typeof(int) for IntStateEvaluator.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public abstract class StateEvaluatorBase<T> : StateEvaluatorBase
	{
		public override Type ValueType => typeof(T);

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			// A missing defaultState becomes an empty string, but varRef has no fallback.
			DefaultState = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_defaultState, string.Empty);
			VariableReference = reader.ReadValueAsAttribute<Uri>(NsHmi.NamespaceName, XML_ATTRIBUTE_varRef);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_defaultState, DefaultState);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_varRef, VariableReference);

		}
	}

	public abstract class StateEvaluatorBase : EvaluatorBase
	{
		public const string XML_ATTRIBUTE_defaultState = "defaultState";


		public const string XML_ATTRIBUTE_varRef = "varRef";

		public abstract Type ValueType { get; }

		public Uri VariableReference { get; set; }

		public string DefaultState { get; set; }
	}
}
