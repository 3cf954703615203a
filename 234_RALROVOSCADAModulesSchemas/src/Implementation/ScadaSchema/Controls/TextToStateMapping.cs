/*
 * Value type pairing a Text string with an integer State, stored as attributes "t" and "s" with
 * read defaults string.Empty and 0.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
	[SerializationGuid("BA5EF4C2-8553-4554-AA82-ACA67D90F3CF")]
	public struct TextToStateMapping : IRalrovoSerializable
	{
		private const string SchemaNs = "http://dev.vendor.example/scada/schemas";

		public string Text;
		public int State;
		public TextToStateMapping(string text, int state)
		{
			this.Text = text;
			State = state;
		}

		public string DefaultName
		{
			get
			{
				return "m";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			Text = reader.ReadValueAsAttribute(SchemaNs, "t", string.Empty);
			State = reader.ReadValueAsAttribute(SchemaNs, "s", 0);
		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsAttribute(SchemaNs, "t", Text);
			writer.WriteValueAsAttribute(SchemaNs, "s", State);
		}
	}
}
