/*
 * Bool-typed state evaluator with its own serialization GUID, written under the boolStateEvaluator
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid( "D270CB21-585D-4163-A116-471E23099574" )]
	public class BoolStateEvaluator : StateEvaluatorBase<bool>
	{
		public const string XML_ELEMENT_boolStateEvaluator = "boolStateEvaluator";

		public override string DefaultName => XML_ELEMENT_boolStateEvaluator;
	}
}
