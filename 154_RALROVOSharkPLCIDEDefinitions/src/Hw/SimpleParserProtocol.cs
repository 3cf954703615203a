/*
 * Defines the simple parser communication protocol as one shared instance, Key, with kind
 * "communication" and name "SimpleParser". It lists serial line, TCP and UDP link protocols as its
 * co-protocols. It also declares protocol-level properties: the array of command definitions, the
 * CRC algorithm and the protocol mode. The parameter classes and the main menu compare against Key
 * by reference.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class SimpleParserProtocol : Protocol
    {
        /// <summary>
        /// Static readonly, so every lookup gets the same instance and reference equality can
        /// identify the protocol.
        /// </summary>
        public static readonly Protocol Key = new SimpleParserProtocol();

        public override string Kind => "communication";
        public override string Name => "SimpleParser";

        /// <summary>
        /// One array per instance, exposed directly as an IEnumerable.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { SerialLineLinkProtocol.Key, TcpLinkProtocol.Key, UdpLinkProtocol.Key };
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        #region Properties

        /// <summary>
        /// The stored default is null, while the lambda builds a new empty array each time it is
        /// called.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserProtocol))]
        public static readonly PropertyDefinitionBase<SimpleParserCommand[]> DefinitionsProperty =
            PropertyDefinitions.DefineSimple("Protocol.SimpleParser.Definitions",
                                              (SimpleParserCommand[])null,
                                              x => new SimpleParserCommand[0],
                                              PropertyFlags.Default);

        /// <summary>
        /// Defaults to no CRC.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserProtocol))]
        public static readonly PropertyDefinitionBase<SimpleParserCrc> CrcAlgorithmProperty =
            PropertyDefinitions.DefineSimple("Protocol.SimpleParser.CrcAlgorithm",
                                              SimpleParserCrc.None);

        /// <summary>
        /// Defaults to text mode.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SimpleParserProtocol))]
        public static readonly PropertyDefinitionBase<SimpleParserMode> ProtocolModeProperty =
            PropertyDefinitions.DefineSimple("Protocol.SimpleParser.ProtocolMode",
                                              SimpleParserMode.Text);

        #endregion
    }
}
