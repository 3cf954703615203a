using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    /// <summary>
    /// Represents the SCADA protocol.
    /// </summary>
    public class SCADATerminalProtocol : Protocol
    {
        /// <summary>
        /// The identifier of the protocol.
        /// </summary>
        public static readonly Protocol Key = new SCADATerminalProtocol();

        /// <summary>
        /// Get the kind of this protocol.
        /// </summary>
        /// <value>
        /// The kind of the protocol.
        /// </value>
        public override string Kind
        {
            // Groups this protocol with the other terminal-kind protocols; the exact string is
            // what the comparison uses, so its spelling matters.
            get { return "terminal"; }
        }

        /// <summary>
        /// Gets the name of the driver.
        /// </summary>
        public override string Name
        {
            // Name shown for the protocol.
            get { return "SCADA API"; }
        }

        /// <summary>
        /// Gets the co drivers supported by this driver.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            // Returns null instead of an empty sequence, so callers must check for null before
            // enumerating.
            get { return null; }
        }

    }
}
