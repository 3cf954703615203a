/*
 * A state evaluator over int values that carries a list of mask-to-state mappings, serialized as a
 * mappings list after the base's defaultState and varRef attributes.
 */
using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("D4127878-1B1E-4320-9E57-2900704248CF")]
	public class IntMaskStateEvaluator : StateEvaluatorBase<int>, IRalrovoSerializable
	{
		public const string XML_ELEMENT_intMaskStateEvaluator = "intMaskStateEvaluator";

		public const string XML_ELEMENT_mappings = "mappings";

		public IEnumerable<MaskStateMapping> Mappings { get; set; }

		public override string DefaultName => XML_ELEMENT_intMaskStateEvaluator;

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);

			Mappings = reader.ReadListOfObjects<MaskStateMapping>(NsHmi.NamespaceName, XML_ELEMENT_mappings);
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);

			// Mappings stays null until it is set or read, so a null list is skipped on write,
			// while an empty sequence still reaches WriteListOfObjects.
			if (Mappings != null)
			{
				writer.WriteListOfObjects(NsHmi.NamespaceName, XML_ELEMENT_mappings, Mappings);
			}
		}
	}
}
