/*
 * Pairs a decimal value with a state name for IntStateEvaluator, stored as value and state
 * attributes.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	[SerializationGuid("26618906-6DCB-4960-A53F-8FA1FACA179F")]
	public class ValueStateMapping : IRalrovoSerializable
	{
		public const string XML_ELEMENT_valueStateMapping = "valueStateMapping";

		public const string XML_ATTRIBUTE_value = "value";

		public const string XML_ATTRIBUTE_state = "state";

		/// <summary>
		/// The value is a decimal, not an int, so a mapping can hold fractional values even though
		/// its evaluator's ValueType is int.
		/// </summary>
		public decimal Value { get; set; }

		public string State { get; set; }

		public string DefaultName => XML_ELEMENT_valueStateMapping;

		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

		public void ReadFrom(IReader reader)
		{
			Value = reader.ReadValueAsAttribute<decimal>(NsHmi.NamespaceName, XML_ATTRIBUTE_value);
			// State falls back to an empty string when read; Value has no fallback.
			State = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_state, string.Empty);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_value, Value);
			writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_state, State);
		}
	}
}
