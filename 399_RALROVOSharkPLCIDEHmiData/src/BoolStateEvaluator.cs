/*
 * A state evaluator over bool values that adds nothing to its generic base except its own
 * serialized element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("D270CB21-585D-4163-A116-471E23099574")]
	public class BoolStateEvaluator : StateEvaluatorBase<bool>
	{
		public const string XML_ELEMENT_boolStateEvaluator = "boolStateEvaluator";

		public override string DefaultName => XML_ELEMENT_boolStateEvaluator;
	}
}
