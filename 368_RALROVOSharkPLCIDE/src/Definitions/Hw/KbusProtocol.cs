/*
 * Defines the KBUS communication protocol as a single shared Key instance, which the KBUS
 * parameter classes return and the menu predicates compare against. It reports the kind
 * "communication" and the name "KBUS", lists KbusLinkProtocol.Key as its only supported
 * co-protocol, and registers a terminal validation property that defaults to DoNotValidate.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	using System.Collections.Generic;

	using ApplicationModel.Definitions.CompositionAttributes;
	using ApplicationModel.Infrastructure.Document;
	using ExecutableImage.Communications.Drivers.Client.Kbus;
	using SolutionModel;

	public class KbusProtocol : Protocol
	{
		/// <summary>
		/// The menu predicates compare protocols with == against this field, so code that needs to
		/// recognise KBUS must use this one instance.
		/// </summary>
		public static readonly Protocol Key = new KbusProtocol();

		public override string Kind => "communication";
		public override string Name => "KBUS";

		/// <summary>
		/// This is an instance field, so the array is built when Key is constructed and reads
		/// KbusLinkProtocol.Key at that point.
		/// </summary>
		private Protocol[] m_SupportedCoProtocols = new Protocol[] { KbusLinkProtocol.Key };

		public override IEnumerable<Protocol> SupportedCoProtocols =>
			m_SupportedCoProtocols;

		#region properties

		[ItemDefinition]
		[Definition(typeof(KbusProtocol))]
		public static readonly PropertyDefinitionBase<KbusTerminalCompare> TerminalValidationMethodProperty =
			PropertyDefinitions.DefineSimple("Protocol.Kbus.TerminalValidationMethod",
											 KbusTerminalCompare.DoNotValidate,
											 null,
											 PropertyFlags.Hidden | PropertyFlags.IgnoreBuild |
											 PropertyFlags.EditableByUser | PropertyFlags.AffectRebuild);

		#endregion properties
	}
}
