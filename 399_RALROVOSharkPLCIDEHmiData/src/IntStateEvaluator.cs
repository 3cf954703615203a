/*
 * A state evaluator over int values whose mappings pair a decimal value with a state name,
 * serialized as a mappings list after the base attributes.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("70339662-3D44-43B1-987E-929D42994B1D")]
	public class IntStateEvaluator : StateEvaluatorBase<int>
	{
		public const string XML_ELEMENT_intStateEvaluator = "intStateEvaluator";

		public const string XML_ELEMENT_mappings = "mappings";

		public IEnumerable<ValueStateMapping> Mappings { get; set; }

		public override string DefaultName => XML_ELEMENT_intStateEvaluator;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			Mappings = reader.ReadListOfObjects<ValueStateMapping>(NsHmi.NamespaceName, XML_ELEMENT_mappings);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			// A null Mappings writes nothing, while an empty sequence is still passed to the
			// writer.
			if (Mappings != null)
			{
				writer.WriteListOfObjects(NsHmi.NamespaceName, XML_ELEMENT_mappings, Mappings);
			}
		}
	}
}
