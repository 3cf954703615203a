using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Definition of PlatformIO protocol for HW modules.
    /// </summary>
    public class PlatformIOProtocol : Protocol
    {
        /// <summary>
        /// Communication kind.
        /// </summary>
        public override string Kind => "communication";

        /// <summary>
        /// Protocol name.
        /// </summary>
        public override string Name => "PlatformIO";

        /// <summary>
        /// Co-protocols supported by this protocol. Used to limit a list of co-protocols in
        /// co-protocol combo listbox in GUI.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            // Returns the same array instance every time, so the GUI combo list always offers
            // exactly these four co-protocols in this order.
            get { return m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new Protocol[] { I2CLinkProtocol.Key, OneWireLinkProtocol.Key, SPILinkProtocol.Key, GPIOLinkProtocol.Key }); }
        }

        /// <summary>
        /// The order here is the order shown in the co-protocol combo. A new link protocol only
        /// appears as a co-protocol choice once its key is added here.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols;

        /// <summary>
        /// Protocol singleton.
        /// </summary>
        public static readonly Protocol Key = new PlatformIOProtocol();
    } // class PlatformIOProtocol
}
