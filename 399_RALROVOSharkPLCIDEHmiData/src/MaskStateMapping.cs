/*
 * One mapping for IntMaskStateEvaluator: two 64-bit masks and a state name, stored as three
 * attributes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("26618906-6DCB-4960-A53F-8FA1FACA179F")]
	public class MaskStateMapping : IRalrovoSerializable
	{
		public const string XML_ELEMENT_maskStateMapping = "maskStateMapping";

		public const string XML_ATTRIBUTE_andMask = "andMask";

		public const string XML_ATTRIBUTE_nopMask = "nopMask";

		public const string XML_ATTRIBUTE_state = "state";

		/// <summary>
		/// Using ulong keeps all 64 bits; nothing in this class interprets the masks.
		/// </summary>
		public ulong AndMask { get; set; }

		public ulong NopMask { get; set; }

		public string State { get; set; }


		public string DefaultName => XML_ELEMENT_maskStateMapping;

		public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			AndMask = reader.ReadValueAsAttribute<ulong>(NsHmi.NamespaceName, XML_ATTRIBUTE_andMask);
			NopMask = reader.ReadValueAsAttribute<ulong>(NsHmi.NamespaceName, XML_ATTRIBUTE_nopMask);
			// State falls back to an empty string, but the masks have no fallback, and WriteTo
			// writes all three attributes unconditionally.
			State = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_state, string.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_andMask, AndMask);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_nopMask, NopMask);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_state, State);
		}
	}
}
