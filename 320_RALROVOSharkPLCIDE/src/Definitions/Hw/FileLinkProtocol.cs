/*
 * Defines the "link"-kind protocol named "File (.NET)", exposed through the static Key, whose only
 * supported co-protocol is TextParserProtocol.Key.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class FileLinkProtocol : Protocol
	{
		public override string Kind => "link";

		public override string Name => "File (.NET)";

		private Protocol[] m_SupportedCoProtocols;

		
		/// <summary>
		/// Built on first access: TextParserProtocol's field initializer reads
		/// FileLinkProtocol.Key, so an eager read of TextParserProtocol.Key during static setup
		/// could see null.
		/// </summary>
		public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new[] { TextParserProtocol.Key });
		

		protected override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
		}

		public static readonly Protocol Key = new FileLinkProtocol();
	}
}
