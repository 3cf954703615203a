/*
 * Defines the "link"-kind protocol named "uPLC", exposed as one shared instance through Key, whose
 * only supported co-protocol is UPLCInternalBusProtocol.Key.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class UPLCInternalBusLinkProtocol : Protocol
    {
        #region Protocol Implementation

        public override string Kind { get => "link"; }
        public override string Name { get => "uPLC"; }
        public override IEnumerable<Protocol> SupportedCoProtocols { get => m_SupportedCoProtocols; }

        #endregion

        /// <summary>
        /// Built per instance from UPLCInternalBusProtocol.Key, and reading it triggers that
        /// class's static initialization on first use.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[]
        {
            UPLCInternalBusProtocol.Key,
        };

        public UPLCInternalBusLinkProtocol() {}

        public static readonly Protocol Key = new UPLCInternalBusLinkProtocol();
    }
}
