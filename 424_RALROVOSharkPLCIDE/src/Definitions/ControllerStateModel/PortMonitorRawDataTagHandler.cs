using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Process and prints the raw data sent and received using Modbus protocol.
    /// </summary>
    internal abstract class PortMonitorRawDataTagHandler : PortMonitorModbusTagHandler
    {
        /// <summary>
        /// Common base for the raw send and receive handlers of both the serial and the TCP link.
        /// </summary>
        protected PortMonitorRawDataTagHandler(int tag, SolutionModel.Protocol transportProtocol) : base(tag, transportProtocol)
        {
        }
    }
}
