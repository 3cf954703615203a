/*
 * Common base for value evaluators. It persists one variable reference under the varRef attribute,
 * the same name the state evaluators use, and supplies valueEvaluator as the element name for
 * subclasses that do not override it.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public abstract class ValueEvaluatorBase : EvaluatorBase
	{
		public const string XML_ELEMENT_valueEvaluator = "valueEvaluator";
		public const string XML_ATTRIBUTE_variableReference = "varRef";

		public Uri VariableReference { get; set; }

		public override string DefaultName => XML_ELEMENT_valueEvaluator;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			VariableReference = reader.ReadValueAsAttribute<Uri>(NsHmi.NamespaceName, XML_ATTRIBUTE_variableReference);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_variableReference, VariableReference);
		}
	}
}
