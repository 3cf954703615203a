/*
 * Decodes raw Modbus bytes captured on serial lines. Each captured chunk is first checked as a
 * whole frame by its CRC. A chunk that fails is either joined to a stored front fragment or kept,
 * per tag, in the context's IncompleteFrames for a later chunk. The send handler parses requests
 * and stores the latest one with its timestamp in the context. The receive handler parses
 * responses and pairs each with that stored request by slave address and function code, so send
 * entries must pass through the same context before their responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.PortMonitor;

namespace RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel
{
    /// <summary>
    /// Base class with Modbus helper methods.
    /// </summary>
    internal abstract class ModbusSerialRawDataTagHandler : PortMonitorRawDataTagHandler
    {
        /// <summary>
        /// Implementations get only buffers that passed the CRC check and return whether to print
        /// and what to print.
        /// </summary>
        protected abstract (bool Processed, string PrintResult) ProcessData( ModbusSerialParserContext context, DateTime timestamp, byte[] datagram);

        /// <summary>
        /// Buffers shorter than this are never treated as whole frames, so no CRC is computed on
        /// them.
        /// </summary>
        private const int MinimumFrameLength = 5;
        /// <summary>
        /// Registered for the serial line link protocol, so the handler lookup offers it only on
        /// serial channels.
        /// </summary>
        public ModbusSerialRawDataTagHandler(KnowPMTags tag) : base((int)tag, SerialLineLinkProtocol.Key)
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

            ModbusSerialParserContext serialContext = context as ModbusSerialParserContext;
            if (serialContext == null)
            {
                return false;
            }

            var tag = (KnowPMTags)Tag;
            bool parsed = false;
            var timestamp = entry.Time;

            // A chunk that passes the CRC on its own is parsed directly, and any stored fragments
            // are left untouched.
            if (IsLikelyWholeFrame(rawData))
            {
                (parsed, processed) = ProcessData(serialContext, timestamp, rawData);
            }
            else
            {
                // Otherwise the chunk is tried as the tail of a stored front fragment.
                if (TryMatchIncompleteFrame(rawData, serialContext, out byte[] completeFrame))
                {
                    (parsed, processed) = ProcessData(serialContext, timestamp, completeFrame);
                }
                else
                {
                    // An unmatched chunk is kept as a possible front part for a later chunk and
                    // nothing is printed. Keying by tag keeps send and receive fragments apart.
                    if (serialContext.IncompleteFrames.ContainsKey(tag))
                    {
                        serialContext.IncompleteFrames[tag].Add(rawData);
                    }
                    else
                    {
                        serialContext.IncompleteFrames[tag] = new List<byte[]>() { rawData };
                    }

                    parsed = false;
                }
            }

            return parsed;
        }

        public override bool ProcessTag(PortMonitorEntry entry, out string processed)
        {
            processed = string.Empty;

            return false;
        }

        public bool IsLikelyWholeFrame(byte[] frame)
        {
            if (frame.Length < MinimumFrameLength)
            {
                return false;
            }

            // The last two bytes hold the CRC. For an 8-byte frame, crcOffset is 6, the CRC is
            // calculated over bytes 0 to 5, and it is compared with bytes 6 and 7 as read by
            // BEConverter.
            int crcOffset = frame.Length - 2;
            var crc = BEConverter.GetUint16FromBuffer(frame, crcOffset);
            var calculatedCrc = ModbusCrc.CalculateCrc(frame, 0, crcOffset);
            if (calculatedCrc != crc)
            {
                return false;
            }
            return true;
        }

        public bool TryMatchIncompleteFrame(
            byte[] frameEnd,
            ModbusSerialParserContext context,
            out byte[] completeFrame)
        {
            if (context == null)
            {
                throw new ArgumentNullException("Context cannot be null");

            }
            // Mark 'out' parameter not-assigned and return 'false' by default
            completeFrame = Array.Empty<byte>();
            var tag = (KnowPMTags)Tag;

            if (context.IncompleteFrames.ContainsKey(tag))
            {
                List<byte[]> incompleteFrames = context.IncompleteFrames[tag];
                // Stored fragments are tried in insertion order, each placed before the new chunk.
                // The first join that passes the CRC is used and removed from the list, so a
                // fragment completes at most one frame.
                for (int i = 0; i < incompleteFrames.Count; i++)
                {
                    byte[] frameFront = incompleteFrames[i];
                    // For example, stored bytes 01 03 02 joined with a new chunk 00 0A xx xx give
                    // a 7-byte candidate, which is then checked by CRC.
                    completeFrame = frameFront.Concat(frameEnd).ToArray();

                    if (IsLikelyWholeFrame(completeFrame))
                    {
                        incompleteFrames.RemoveAt(i);
                        return true;
                    }
                }
            }

            // On false, completeFrame may still hold the last tried join, so callers must ignore
            // it.
            return false;
        }
    }

    /// <summary>
    /// Pars a Modbus serial 'Send Data' tag.
    /// </summary>
    [Export(typeof(PortMonitorModbusTagHandler))]
    internal sealed class ModbusSerialSendRawDataTagHandler : ModbusSerialRawDataTagHandler
    {
        public ModbusSerialSendRawDataTagHandler() : base(KnowPMTags.SendRawData)
        {
        }

        protected override (bool Processed, string PrintResult) ProcessData(ModbusSerialParserContext context, DateTime timestamp, byte[] data)
        {
            // Parse raw data
            int i = 0;
            // Parsing starts at offset 0; the advanced index is not used afterwards.
            var request = ModbusFrameParser.Instance.ParseSerialRequest(data, ref i);

            // Update last valid timestamp
            context.LastEncounteredRequest = (timestamp, request);

            // A parsed request is always printed.
            return (Processed: true, PrintResult: request.ToString());
        }
    }

    /// <summary>
    /// Pars a Modbus serial 'Receive Data' tag.
    /// </summary>
    [Export(typeof(PortMonitorModbusTagHandler))]
    internal sealed class ModbusSerialReceiveRawDataTagHandler : ModbusSerialRawDataTagHandler
    {
        public ModbusSerialReceiveRawDataTagHandler() : base(KnowPMTags.ReceiveRawData)
        {
        }

        protected override (bool Processed, string PrintResult) ProcessData(ModbusSerialParserContext context, DateTime timestamp, byte[] data)
        {
            var i = 0;
            var response = ModbusFrameParser.Instance.ParseSerialResponse(data, ref i);

            // Each send overwrites LastEncounteredRequest, so a response can match only the most
            // recent request.
            if (IsLastRequestMatchForResponse(context.LastEncounteredRequest.Request, response))
            {
                // If the request was stamped at T and the response at T plus 35 ms, the output
                // starts with "(+35 ms) ".
                if (timestamp >= MinimumValidTimestamp && context.LastEncounteredRequest.Timestamp >= MinimumValidTimestamp)
                {
                    // We can print time between request and its response only if both timestamps are valid
                    TimeSpan timeDifference = timestamp - context.LastEncounteredRequest.Timestamp;
                    return (Processed: true, PrintResult: $"(+{timeDifference.TotalMilliseconds} ms) " + response.GetParsedText(context.LastEncounteredRequest.Request));
                }

                return (Processed: true, PrintResult: response.GetParsedText(context.LastEncounteredRequest.Request));
            }

            // A response with no matching request returns false, so the parser prints nothing for
            // it.
            return (Processed: false, PrintResult: string.Empty);
        }

        private bool IsLastRequestMatchForResponse(ModbusSerialRequest request, ModbusSerialResponse response)
        {
            // The request is null until a send entry has been parsed in this context.
            if (request == null)
            {
                return false;
            }
            else
            {
                // Only the slave address and the function code are compared.
                var addressMatch = request.Header.SlaveAddress == response.Header.SlaveAddress;
                var functionCodeMatch = request.Payload.FunctionCode == response.Payload.FunctionCode;

                return addressMatch && functionCodeMatch;
            }
        }
    }
}
