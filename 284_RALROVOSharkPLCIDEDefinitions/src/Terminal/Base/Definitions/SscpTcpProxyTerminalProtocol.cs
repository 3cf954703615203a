/*
 * Describes the proxied SSCP-over-TCP terminal protocol, which has kind "terminal" and no
 * co-protocols. It exposes one shared Key instance, which SscpTcpProxyTerminalParameters returns
 * as its DefiningProtocol and the uploader lists among its supported co-protocols.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal.Base.Definitions
{
    public class SscpTcpProxyTerminalProtocol : Protocol
    {
        public override string Kind
        {
            get
            {
                return "terminal";
            }
        }

        public override string Name
        {
            get
            {
                return "SSCP TCP (Proxy)";
            }
        }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get
            {
                //Terminal can't handle co-protocol
                return null;
            }
        }

        public static readonly Protocol Key = new SscpTcpProxyTerminalProtocol();
    }
}
