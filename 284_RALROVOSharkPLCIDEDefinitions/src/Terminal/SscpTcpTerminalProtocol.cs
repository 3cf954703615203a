/*
 * Declares a terminal-kind protocol named "SSCP TCP" that has no co-protocols. Its single shared
 * instance, Key, is the defining protocol reported by SscpTcpTerminalParameters.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class SscpTcpTerminalProtocol : Protocol
    {
        #region Public Fields

        public static readonly Protocol Key = new SscpTcpTerminalProtocol();

        #endregion

        #region Public Properties

        public override string Kind => "terminal";

        public override string Name => "SSCP TCP";

        public override IEnumerable<Protocol> SupportedCoProtocols => null;

        #endregion
    }
}
