/*
 * Declares a terminal-kind protocol named "None" that has no co-protocols, with its single shared
 * instance exposed as Key.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class NoneTerminalProtocol : Protocol
    {
        #region Public Fields

        public static readonly Protocol Key = new NoneTerminalProtocol();

        #endregion

        #region Public Properties

        public override string Kind => "terminal";

        public override string Name => "None";

        public override IEnumerable<Protocol> SupportedCoProtocols => null;

        #endregion
    }
}
