/*
 * Holds one GSM alarm-channel command (its kind, position, command text and expected reply) and
 * persists it as four attributes through the reader and writer interfaces. ReadFrom reads back the
 * same attribute names that WriteTo emits, substituting defaults for missing ones.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class AlarmChannelGsmCommand : IRalrovoSerializable
	{
		private const string XmlNamespace = "http://dev.vendor.example/shark-ide-2";

		#region Properties

		public AlarmGsmChannelCommandType Type { get; set; }

		public int Order { get; set; }

		public string Command { get; set; }

		public string ExpectedResponse { get; set; }

		#endregion

		public string DefaultName => "AlarmChannelGsmCommandItem";
		public void ReadFrom(IReader reader)
		{
			try
			{
				// Enum.Parse throws on an empty or unrecognized name, so a missing or unknown
				// cmdtype attribute falls back to Normal instead of failing the whole read.
				Type = (AlarmGsmChannelCommandType) Enum.Parse(typeof(AlarmGsmChannelCommandType), reader.ReadValueAsAttribute(XmlNamespace, "cmdtype", ""));
			}
			catch (Exception)
			{
				Type = AlarmGsmChannelCommandType.Normal;
			}
			// Missing attributes take the defaults passed here: order 0, and empty command and
			// response.
			Order = reader.ReadValueAsAttribute(XmlNamespace, "order", 0);
			Command = reader.ReadValueAsAttribute(XmlNamespace, "command", "");
			ExpectedResponse = reader.ReadValueAsAttribute(XmlNamespace, "expectedresponse", "");
		}

		public Guid TypeId { get; } = new Guid("6A160266-C08A-43E7-968D-41A8607BC548");

		public void WriteTo(IWriter writer)
		{
			// ToString writes the enum member name, which is the form Enum.Parse in ReadFrom
			// accepts.
			writer.WriteValueAsAttribute(XmlNamespace, "cmdtype", Type.ToString());
			writer.WriteValueAsAttribute(XmlNamespace, "order", Order);
			writer.WriteValueAsAttribute(XmlNamespace, "command", Command);
			writer.WriteValueAsAttribute(XmlNamespace, "expectedresponse", ExpectedResponse);
		}
	}
}
