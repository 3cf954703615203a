using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Utils;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// BACnet is offered as a communication protocol that runs together with the UDP link protocol.
    /// </summary>
    public class BacnetProtocol : Protocol
    {
        /// <summary>
        /// Single shared instance; menu predicates and device parameters compare protocols against
        /// this key by equality.
        /// </summary>
        public static readonly Protocol Key = new BacnetProtocol();

        private Protocol[] m_SupportedCoProtocols = { UdpLinkProtocol.Key };

        public override string Kind => "communication";

        public override string Name => "BACnet";

        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        /// <summary>
        /// Currently accepts exactly the data types the base protocol accepts; kept as an override
        /// point for BACnet-specific rules.
        /// </summary>
        public override bool IsSupportedDataType(LibraryElement type)
        {
            return base.IsSupportedDataType(type);
        }
    }
}
