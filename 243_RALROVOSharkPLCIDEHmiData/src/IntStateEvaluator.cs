/*
 * Int-typed state evaluator with its own serialization GUID, written under the intStateEvaluator
 * element name.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid( "70339662-3D44-43B1-987E-929D42994B1D" )]
	public class IntStateEvaluator : StateEvaluatorBase<int>
	{
		public const string XML_ELEMENT_intStateEvaluator = "intStateEvaluator";

		public override string DefaultName => XML_ELEMENT_intStateEvaluator;
	}
}
