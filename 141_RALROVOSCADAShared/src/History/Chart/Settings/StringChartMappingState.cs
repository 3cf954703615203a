/*
 * One text and level pair, serialized as a state element with text and level attributes.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Shared.History.Chart.Settings
{
	[SerializationGuid("F05D7961-0E1D-404E-A778-3CF5CA1383A6")]
	public struct StringChartMappingState : IRalrovoSerializable
	{
		public string Text;
		public int Level;

		#region Serialization

		public string DefaultName
		{
			get
			{
				return "state";
			}
		}

		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(this.GetType());
			}
		}

		public void ReadFrom(IReader reader)
		{
			// A missing text attribute reads as an empty string before interning, and a missing
			// level reads as 0.
			this.Text = StringHelper.InternSafe(reader.ReadValueAsAttribute<string>(ChartFile.XmlNamespace, "text", ""));
			this.Level = reader.ReadValueAsAttribute<int>(ChartFile.XmlNamespace, "level", 0);
		}

		public void WriteTo(IWriter writer)
		{
			// Text is written as it stands, so a null Text in an unread struct reaches the writer
			// unchanged.
			writer.WriteValueAsAttribute<string>(ChartFile.XmlNamespace, "text", this.Text);
			writer.WriteValueAsAttribute<int>(ChartFile.XmlNamespace, "level", this.Level);
		}

		#endregion
	}
}
