/*
 * Answers port-monitor requests: a GetPortMonitorRecords frame gets a response that the server
 * fills with queued records, and any other function gets an UnrecognizedFunctionCode error frame.
 */
using System;
using System.Threading.Tasks;

using RALROVO.SharkPLC.NetDriver.Shared;

using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
  internal class PortMonitorResponder : Responder
  {

    public PortMonitorResponder(INetDriverServer server, ILogger logger, byte protocolVersion, uint maxPacketSize) :
      base(server, logger, protocolVersion, maxPacketSize)
    {
    }

    internal override ValueTask<CommunicationFrame> RespondToFrame(CommunicationFrame frame, Memory<byte> buffer)
    {
      switch (frame.Function)
      {
        case Function.GetPortMonitorRecords:
          return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateGetPortMonitorRecordsResponse(m_Server, buffer));

        default:
          return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.Error, ErrorCode.UnrecognizedFunctionCode, buffer));
      }
    }
  }
}
