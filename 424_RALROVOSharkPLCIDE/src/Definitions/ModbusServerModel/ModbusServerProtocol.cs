/*
 * Defines the Modbus server protocol, exposed as a single shared Key instance. Its kind is
 * servercommunication, and it supports the serial line link and TCP link co-protocols.
 */
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel
{
    public class ModbusServerProtocol : Protocol
    {
        public override string Kind => "servercommunication";

        public override string Name => "ModbusServer";

        public static readonly Protocol Key = new ModbusServerProtocol();

        /// <summary>
        /// The array is built per instance from the other protocols' shared keys and returned
        /// directly through SupportedCoProtocols.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[]
                {
                    SerialLineLinkProtocol.Key, TcpLinkProtocol.Key
                };

        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;
    }
}
