/*
 * Decodes Modbus TCP packets from send and receive raw data entries, treating each entry as one
 * complete packet with no fragment handling. The send handler parses a request and adds it, with
 * its timestamp, to the context's PendingRequests. The receive handler parses a response and asks
 * PendingRequests for its matching request. It prints the response text interpreted against that
 * request, prefixed with the elapsed milliseconds when both timestamps are valid. A response with
 * no matching request produces no output, so requests must pass through the same context first.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Modbus;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Processes 'Send Data' and 'Receive Data' port monitor tags. 
    /// </summary>
    internal abstract class ModbusTcpRawDataTagHandler : PortMonitorRawDataTagHandler
    {
        /// <summary>
        /// Registered for the TCP link protocol, so the handler lookup offers it only on TCP
        /// channels.
        /// </summary>
        public ModbusTcpRawDataTagHandler(KnowPMTags tag) : base((int)tag, TcpLinkProtocol.Key)
        {
        }

        public override bool ProcessEntry(PortMonitorEntry entry, ModbusParserContext context, out string processed)
        {
            processed = string.Empty;

            if (entry.Tag != Tag)
            {
                return false;
            }

            // Only octet data values carry bytes; any other value type leaves the entry
            // unprocessed.
            var rawData = (entry.ValueBase as PMValueOctetData)?.Value;
            if (rawData == null)
            {
                return false;
            }

            ModbusTcpParserContext tcpContext = context as ModbusTcpParserContext;
            if (tcpContext == null)
            {
                return false;
            }

            // The whole buffer is handed over as a single packet.
            var result = ProcessData(tcpContext, entry.Time, rawData);
            if (result.success)
            {
                // processed stays empty unless ProcessData succeeds.
                processed = result.parsedPrint;
            }

            return result.success;
        }

        public override bool ProcessTag(PortMonitorEntry entry, out string processed)
        {
            processed = string.Empty;

            return false;
        }

        public abstract (bool success, string parsedPrint) ProcessData(ModbusTcpParserContext context, DateTime timestamp, byte[] data);
    }

    /// <summary>
    /// Handles and parsed 'Send Data' TCP packet.
    /// </summary>
    [Export(typeof(PortMonitorModbusTagHandler))]
    internal sealed class ModbusTcpSendRawDataTagHandler : ModbusTcpRawDataTagHandler
    {
        public ModbusTcpSendRawDataTagHandler() : base(KnowPMTags.SendRawData)
        {
        }

        public override (bool success, string parsedPrint) ProcessData(ModbusTcpParserContext context, DateTime timestamp, byte[] data)
        {
            int i = 0;
            var request = ModbusFrameParser.Instance.ParseTcpRequest(data, ref i);
            // The request is queued so that a later receive entry can find it; the matching rules
            // belong to PendingRequests.
            context.PendingRequests.AddRequest(timestamp, request);

            return (true, request.ToString());
        }
    }

    /// <summary>
    /// Handles and parsed 'Receive Data' TCP packet.
    /// </summary>
    [Export(typeof(PortMonitorModbusTagHandler))]
    internal sealed class ModbusTcpReceiveRawDataTagHandler : ModbusTcpRawDataTagHandler
    {
        public ModbusTcpReceiveRawDataTagHandler() : base(KnowPMTags.ReceiveRawData)
        {
        }

        public override (bool success, string parsedPrint) ProcessData(ModbusTcpParserContext context, DateTime timestamp, byte[] data)
        {
            // The response is parsed from the start of the buffer.
            var response = ModbusFrameParser.Instance.ParseTcpResponse(data);

            // Without a matching pending request, the response is reported unprocessed and nothing
            // is printed.
            if (!context.PendingRequests.TryMatchRequest(response, out (DateTime timestamp, ModbusTcpRequest request) requestLevel))
            {
                return (success: false, parsedPrint: string.Empty);
            }

            // If the request was stamped at T and the response at T plus 12 ms, the output starts
            // with "(+12 ms) ".
            if (timestamp >= MinimumValidTimestamp && requestLevel.timestamp >= MinimumValidTimestamp)
            {
                // We can print time between request and its response only if both timestamps are valid
                TimeSpan timeDifference = timestamp - requestLevel.timestamp;
                return (success: true, parsedPrint: $"(+{timeDifference.TotalMilliseconds} ms) " + response.GetParsedText(requestLevel.request));
            }

            return (success: true, parsedPrint: response.GetParsedText(requestLevel.request));
        }
    }
}
