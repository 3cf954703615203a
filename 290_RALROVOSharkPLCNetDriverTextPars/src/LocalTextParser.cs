/*
 * Reads a whole local file as one frame and turns it into a read-group response for the PLC
 * runtime. A read is logged to the port monitor and read in one pass into the shared frame buffer.
 * An optional message processor then writes values into the group, and the group's text evaluator
 * (regex, XPath or JPath) fills its parser-value variables. Every failing step only sets the
 * group's comm error flag. Any exception becomes a NativeError frame.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.TextParser
{
    // LocalTextParser: sub-driver for reading from local files
    // Reads text content from local files and parses using regex/XPath/JPath
    public class LocalTextParser : TextParserBase<LocalTextParserSection, TextParserDeviceAddress, TextParserGroupAddress, TextParserVariableAddress>
    {
        public LocalTextParser(IntegrationDriverSection driverSection, INetServerSink serverSink)
            : base(driverSection, serverSink) { }

        /// <summary>
        /// Created from the sink's logger factory; when the sink has no factory, the
        /// null-conditional call yields a null logger.
        /// </summary>
        protected override Microsoft.Extensions.Logging.ILogger CreateLogger(INetServerSink serverSink)
            => serverSink.LoggerFactory?.CreateLogger<WebTextParser>();

        public override void SetChannel(INetChannel channel)
        {
            // Only a FileChannel is accepted; any other channel type throws here, so m_Channel
            // never holds a channel this driver can't read from.
            if (channel is not FileChannel fileChannel)
                throw new NotImplementedException($"Unsupported channel: {channel}");
            m_Channel = fileChannel;
        }

        protected override async ValueTask<CommunicationFrame> ReadRequest(
            TextParserDeviceAddress deviceAddress,
            TextParserGroupAddress groupAddress,
            ReadOnlyVariableGroup readGroup,
            byte protocolVersion,
            Memory<byte> buffer)
        {
            // Taken once, before the file is opened, and used for both the GroupStart monitor
            // entry and the response frame; the GroupResponse entry takes its own later time.
            var timestamp = m_ServerSink.UtcNow;
            var commError = false;

            // Never cancelled, so the file read runs until it returns.
            CancellationToken cancellationToken = CancellationToken.None;

            // Wraps the group's variables; the message processor adapter and the evaluator loop
            // both write into its SerializationInfos, which the response frame is built from.
            var groupContext = new GroupContext<TextParserGroupAddress, TextParserVariableAddress>(readGroup);

            try
            {
                int bytesRead;
                // Opening throws when the path is missing or can't be read; the catch below turns
                // that into a NativeError frame.
                using (var fileStream = CreateFileStream(deviceAddress, groupAddress))
                {
                    // Read Frame from Stream
                    // One file = one frame, no incremental reading
                    m_ServerSink.PortMonitorDriverAccess?.AddDataToPortMonitor(
                        new PortMonitorDefinitionItem
                        {
                            ChannelId = PortMonitorChannelId,
                            Tag = PortMonitorTag.GroupStart,
                            Timestamp = timestamp,
                        },
                        data: ReadOnlySpan<byte>.Empty);

                    _ = fileStream.Length; // frame size — not needed, buffer is pre-allocated
                    // A single read into the shared frame buffer reads at most the buffer's
                    // length, and only the byte count it returns becomes the frame; for example,
                    // 300 bytes returned give a 300-byte frame.
                    bytesRead = await fileStream.ReadAsync(m_FrameBuffer, cancellationToken);
                }

                var frame = m_FrameBuffer.Slice(0, bytesRead);

                var portMonitorInterface = m_ServerSink.PortMonitorDriverAccess;

                // The monitor access is read once into a local, so the null check and the call use
                // the same instance; when PortMonitorVisible is false the entry is still added,
                // with an empty payload.
                if (portMonitorInterface is not null)
                {
                    portMonitorInterface.AddDataToPortMonitor(
                        new PortMonitorDefinitionItem
                        {
                            ChannelId = PortMonitorChannelId,
                            Tag = PortMonitorTag.GroupResponse,
                            Timestamp = m_ServerSink.UtcNow,
                        },
                        data: groupAddress.PortMonitorVisible
                            ? frame.Span
                            : ReadOnlySpan<byte>.Empty);
                }

                // --- Metadata Variables Processing ---
                var metadata = GetGroupMetadata(groupAddress);

                // Process the registered Message Processor
                if (groupAddress.MessageProcessor is { } messageFilter)
                {
                    MessageProcessorAdapter<TextParserGroupAddress, TextParserVariableAddress> messageProcessor = new(groupContext);
                    // A failed message processor read marks the group as a comm error; later steps
                    // can only add errors and never clear this one.
                    commError = !messageFilter.Read(frame.Span, out _, messageProcessor);
                }

                // --- Evaluator Logic ---
                if (TryGetEvaluator(groupAddress, out var parser))
                {
                    // Runs the formula selected in TryGetEvaluator over the frame, limited by the
                    // group's cached match count and overlap setting; if it fails, no variable is
                    // written and the whole group is flagged.
                    if (parser!.ProcessFormula(
                        input: frame,
                        matchCount: metadata.MaxMatchCount,
                        checkOverlap: metadata.CheckOverlap,
                        out var allSucceeded))
                    {
                        for (var i = 0; i < groupContext.Addresses.Length; i++)
                        {
                            var address = groupContext.Addresses[i];
                            var serializationInfo = groupContext.SerializationInfos[i];

                            // Skip unsupported variable types
                            if (address.Type is not (>= TextParserVariableType.ParserValue_Uint8 and <= TextParserVariableType.Max_ParserValue))
                            {
                                continue;
                            }

                            // A failing variable sets commError, but the loop goes on, so the
                            // remaining variables still get their values.
                            WriteValueFromEvaluator(parser, address, serializationInfo, ref commError);
                        }
                    }
                    else
                    {
                        commError = true;
                    }

                    // Called whether or not the formula succeeded, since the same evaluator
                    // instance serves every group of its kind.
                    parser.Cleanup();
                }

                // Built from the values now held in the serialization infos, with commError
                // flagging the group when any step above failed.
                return CommunicationFrame.CreateReadGroupResponse(
                    commError: commError,
                    timestamp: timestamp,
                    protocolVersion: protocolVersion,
                    shortBuffer: buffer,
                    serializationInfos: groupContext.SerializationInfos);
            }
            catch (Exception)
            {
                // Any exception, from opening the file through evaluation, yields an error frame
                // instead of a partial response.
                return CommunicationFrame.CreateError(
                    function: Function.ReadGroupResponse,
                    errorCode: ErrorCode.NativeError,
                    shortBuffer: buffer);
            }
        }

        /// <summary>
        /// FileMode.Open requires an existing file, and sharing ReadWrite lets other processes keep
        /// the file open for reading or writing during this read.
        /// </summary>
        private FileStream CreateFileStream(
            TextParserDeviceAddress deviceAddress,
            TextParserGroupAddress groupAddress)
        {
            // Open file with sharing: allow other processes to read/write while we read
            return new FileStream(
                path: deviceAddress.Path,
                mode: FileMode.Open,
                access: FileAccess.Read,
                share: FileShare.ReadWrite);  // Enable concurrent read/write
        }
    }
}
