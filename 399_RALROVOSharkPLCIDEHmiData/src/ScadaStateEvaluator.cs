/*
 * A state evaluator whose ValueType is string; it adds only its own element name to the generic
 * base's attributes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("1A4B66FA-6214-41AF-902D-9B494B9056A8")]
	public class ScadaStateEvaluator : StateEvaluatorBase<string>
	{
		private const string XML_ELEMENT_scadaStateEvaluator = "scadaStateEvaluator";

		public override string DefaultName => XML_ELEMENT_scadaStateEvaluator;
	}
}
