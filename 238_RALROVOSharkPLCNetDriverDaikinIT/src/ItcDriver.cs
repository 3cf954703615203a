/*
 * Serves group reads and writes for air conditioner groups by posting binary command frames over
 * HTTP to an endpoint built from the TCP client channel, then parsing the binary replies.
 * ReadGroup and WriteGroup look up the group and dispatch to a status read, a property read or a
 * status write. Each of these builds its request in the shared m_FrameBuffer, sends it through a
 * per-call HttpClient, copies raw bytes to the port monitor when one is attached, and writes
 * parsed values into the group's serialization infos. Every frame begins with an 8-byte header of
 * size and command id, and air conditioners are chosen by a 16-byte bitmap of addresses 0–127.
 * SetChannel must run before any read or write, and because every call reuses m_FrameBuffer for
 * request and response, one call must finish before the next begins.
 */
using System.Linq;
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;
using RequestCodes = RALROVO.SharkPLC.NetDriver.Shared.Function;

namespace RALROVO.SharkPLC.NetDriver.DaikinITc
{
    public partial class ItcDriver : INetDriver
    {
        /// <summary>
        /// These command names appear only in log messages, so warnings and errors show which
        /// exchange failed.
        /// </summary>
        private const string SetACStatusCommandName = "SetACStatus";
        private const string GetConnectionStatusCommandName = "GetConnectionStatus";
        private const string GetACStatusCommandName = "GetACStatus";
        private const string GetACPropertyCommandName = "GetACProperty";

        /// <summary>
        /// The sink supplies the clock (UtcNow), the logger factory, the HTTP client factory and
        /// the optional port monitor used throughout the exchanges.
        /// </summary>
        private readonly INetServerSink m_ServerSink;
        private readonly ILogger m_Logger;

        /// <summary>
        /// Set by SetChannel. CreateClient casts it to TcpClientChannel for host, port and SSL
        /// settings, and both channel id properties read through it, so none of them work before
        /// SetChannel.
        /// </summary>
        private NetReadWriteStreamChannel m_Channel;
        private ItcSection m_ItcSection;
        /// <summary>
        /// Single scratch buffer for every request and response, overwritten by each call. It is
        /// sized for the largest set-status request, 32 + 128 × 24 = 3104 bytes. Status reads take
        /// 97 frames of 32 bytes per chunk from it, and property reads take 36 frames of 84 bytes.
        /// </summary>
        private readonly Memory<byte> m_FrameBuffer;

        /// <summary>
        /// Returns ID of the parent PortMonitorChannel instance. ChannelId (sic) is 
        /// the ID of the NetReadWriteStreamChannel which is being monitored.
        /// </summary>
        protected uint PortMonitorChannelId
        {
            get { return m_Channel.ParentChannelId; }
        }

        /// <summary>
        /// Id of the monitored stream channel; like PortMonitorChannelId it needs SetChannel to
        /// have stored a channel.
        /// </summary>
        public uint ChannelId
        {
            get { return m_Channel.ChannelId; }
        }

        /// <summary>
        /// Allocates the shared frame buffer and takes the logger, then accepts only an ItcSection
        /// as configuration.
        /// </summary>
        public ItcDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
        {
            m_ServerSink = serverSink;
            // The logger is null when the sink has no logger factory, which is why every log call
            // below uses the null-conditional form.
            m_Logger = serverSink.LoggerFactory?.CreateLogger<ItcDriver>();
            // CalculateSetStatusRequestLength(128) gives 32 + 128 × 24 = 3104 bytes, the biggest
            // frame any command here writes or reads at once.
            m_FrameBuffer = new byte[ItcDriver.Metadata.CalculateSetStatusRequestLength(ItcDriver.Metadata.MaxACCount)];

            // Any section type other than ItcSection throws ArgumentException, so m_ItcSection is
            // never null after construction.
            if (!(driverSection is ItcSection))
            {
                throw new ArgumentException("driverSection");
            }

            m_ItcSection = (ItcSection) driverSection;
        }

        /// <summary>
        /// Accepts only a NetReadWriteStreamChannel that is also a BasicChannels.TcpClientChannel.
        /// The first check throws ArgumentException, the second NotImplementedException, and
        /// m_Channel is left unchanged on either failure.
        /// </summary>
        public void SetChannel(INetChannel channel)
        {
            var netStreamChannel = channel as NetReadWriteStreamChannel;
            if (netStreamChannel == null)
            {
                throw new ArgumentException("Channel must be a NetReadWriteStreamChannel");
            }

            // CreateClient later reads Host, Port, Ssl and ValidateCertificate from this channel
            // type, so no other stream channel can be used.
            if (!(channel is BasicChannels.TcpClientChannel))
            {
                throw new NotImplementedException("TODO: TcpClientChannel je potrebny pro parametry Host, Port a SSL validace");
            }

            m_Channel = netStreamChannel;
        }

        /// <summary>
        /// Reads status or property group.
        /// </summary>
        /// <param name="deviceId">ID of the device</param>
        /// <param name="groupId">ID of the group</param>
        /// <param name="protocolVersion">Version of Shark communication protocol</param>
        /// <param name="buffer">Buffer where to write response</param>
        public async ValueTask<CommunicationFrame> ReadGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer)
        {
            ReadOnlyVariableGroup readGroup;
            ItcDeviceAddress deviceAddress;
            ItcGroupAddress groupAddress;
            ErrorCode errorCode;
            // TryFindItcGroup resolves the ids into the group and its device and group addresses.
            // On failure, its error code goes back in a ReadGroup error frame instead of an
            // exception.
            if (TryFindItcGroup(deviceId, groupId, out readGroup, out deviceAddress, out groupAddress, out errorCode) == false)
            {
                return CommunicationFrame.CreateError(RequestCodes.ReadGroup, errorCode, buffer);
            }

            // Property and status groups use different commands (70002 and 70004). Any other group
            // type throws rather than returning an error frame.
            switch (groupAddress.GroupType)
            {
                case ItcGroupType.Property: return await ReadPropertyGroup(deviceAddress, readGroup, protocolVersion, buffer);
                case ItcGroupType.Status: return await ReadStatusGroup(deviceAddress, readGroup, protocolVersion, buffer);
                default: throw new NotImplementedException(string.Format("Unknown type of ItcGroup: {0}", groupAddress.GroupType));
            }
        }

        /// <summary>
        /// Only status groups can be written: property groups get an UnrecognizedFunctionCode error
        /// frame, and a failed lookup returns the lookup's own error code.
        /// </summary>
        public async ValueTask<CommunicationFrame> WriteGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
        {
            WriteOnlyVariableGroup writeGroup;
            ItcDeviceAddress deviceAddress;
            ItcGroupAddress groupAddress;
            ErrorCode errorCode;
            if (TryFindItcGroup(deviceId, groupId, out writeGroup, out deviceAddress, out groupAddress, out errorCode) == false)
            {
                return CommunicationFrame.CreateError(RequestCodes.WriteGroup, errorCode, buffer);
            }

            if (groupAddress.GroupType == ItcGroupType.Status)
            {
                return await WriteStatusGroup(deviceAddress, writeGroup, buffer, valueOffset);
            }
            else
            {
                return CommunicationFrame.CreateError(RequestCodes.WriteGroup, ErrorCode.UnrecognizedFunctionCode, buffer);
            }
        }

        /// <summary>
        /// Reads one boolean per variable from the connection-status command. It sends a 32-byte
        /// 70000 request with an empty payload, expects a reply of exactly 36 bytes with command
        /// 70001, and takes each variable's bit from the 16-byte bitmap starting at byte 20.
        /// Transport failures and header mismatches set commError and still produce a read
        /// response. A generic exception here also sets commError instead of returning an error
        /// frame.
        /// </summary>
        private async ValueTask<CommunicationFrame> ReadConnectionStatusGroup(ItcDeviceAddress deviceAddress, ReadOnlyVariableGroup readGroup, byte protocolVersion, Memory<byte> buffer)
        {
            int dataLength;
            const int payloadLength = 32;   // payload without header

            // 70000
            // get connection status of all air conditioners
            if (!PrepareRequestBuffer(m_FrameBuffer, commandId: 70000, commandSize: payloadLength, clearBuffer: true, out dataLength))
            {
                return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
            }

            var context = new GroupContext<ItcGroupAddress, ItcVariableAddress>(readGroup);
            // Replaced by the time the response headers arrive; this initial value is reported
            // only when SendAsync throws.
            var requestStamp = m_ServerSink.UtcNow;
            var cancellationToken = CancellationToken.None;
            var commError = false;
            Memory<byte> responseFrame = default;

            try
            {
                using (var client = CreateClient(deviceAddress))
                using (var request = CreateBasicCommandRequest(m_FrameBuffer, offset: 0, payloadLength: payloadLength))
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    requestStamp = m_ServerSink.UtcNow;
                    if (CheckHttpResponse(response, GetConnectionStatusCommandName))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // Reads at most 36 bytes. If the stream ends sooner, the frame is
                            // shorter and ReadResponseHeader rejects it, because checkFrameLength
                            // demands exactly 36.
                            var responseLength = await ReadStreamAsync(stream: responseStream, buffer: m_FrameBuffer.Slice(0, 36), token: cancellationToken);
                            responseFrame = m_FrameBuffer.Slice(0, responseLength);
                        }
                    }
                    else
                    {
                        commError = true;
                    }
                }
            }
            catch (OperationCanceledException exception)
            {
                LogRequestTimeoutException(exception, cancellationToken, deviceAddress, readGroup, GetConnectionStatusCommandName);
                commError = true;
            }
            catch (Exception exception)
            {
                LogGenericRequestException(exception, deviceAddress, readGroup, GetConnectionStatusCommandName);
                commError = true;
            }

            if (!commError)
            {
                int headerOffset;
                uint commandId, commandFrameLength;
                if (ReadResponseHeader(responseFrame, 70001, 36, checkFrameLength: true, GetConnectionStatusCommandName, out headerOffset, out commandId, out commandFrameLength))
                {
                    // ReadResponseHeader leaves the offset at 8, and 12 more reach byte 20, where
                    // the 16-byte bitmap for addresses 0–127 runs to the end of the 36-byte frame.
                    headerOffset += 12;
                    for (int i = 0; i < context.Addresses.Length; i++)
                    {
                        var deviceAddressItem = context.Addresses[i].Address;
                        var addressBitMask = GetAddressBitMask(deviceAddressItem);
                        var addressByteOffset = GetAddressByteOffset(deviceAddressItem);
                        // Example: address 19 gives mask 0x08 and byte offset 2, so its flag is
                        // bit 3 of response byte 22.
                        var isOn = (responseFrame.Span[headerOffset + addressByteOffset] & addressBitMask) == addressBitMask;
                        context.SerializationInfos[i].BoolValue = isOn;
                    }
                }
                else
                {
                    commError = true;
                }
            }

            return CommunicationFrame.CreateReadGroupResponse(commError, requestStamp, protocolVersion, buffer, context.SerializationInfos);
        }

        /// <summary>
        /// Builds the 36-byte get-status request (70004): header at bytes 0–7, then a bitmap at
        /// bytes 16–31 with one bit per requested address. acCount counts distinct addresses,
        /// because a bit that is already set is not counted again. The reply must later report
        /// exactly this count, and length returns the number of bytes to send.
        /// </summary>
        private bool WriteGetACStatusRequestPayload(Memory<byte> memoryBuffer, ReadOnlyCollection<VariableAddress> variables, out int length, out int acCount)
        {
            acCount = 0;
            length = 36;
            int headerOffset;
            // request for status of air conditioners (70004), length 36
            if (!PrepareRequestBuffer(m_FrameBuffer, commandId: Metadata.GetStatusRequest, commandSize: length, clearBuffer: true, headerLength: out headerOffset))
            {
                return false;
            }

            // The 8 header bytes plus 8 more put the bitmap at byte 16. Its 16 bytes give 128
            // bits, one for each address 0–127.
            headerOffset += 8;
            var payload = memoryBuffer.Span.Slice(start: headerOffset, length: 16);
            for (int i = 0; i < variables.Count; i++)
            {
                var address = ((ItcVariableAddress) variables[i]).Address;
                var dataBit = GetAddressBitMask(address);
                var dataOffset = GetAddressByteOffset(address);
                // Example: two variables on address 5 and one on address 12 set mask 0x20 in slice
                // byte 0 and mask 0x10 in slice byte 1, giving acCount 2.
                if ((payload[dataOffset] & dataBit) != dataBit)
                {
                    payload[dataOffset] |= dataBit;
                    acCount++;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads status variables. It sends the bitmap request and reads a 32-byte reply header,
        /// then checks three things: command 70005, a declared length of 32 + 32 × the requested
        /// count, and the count field at bytes 28–31. It then streams one 32-byte status frame per
        /// air conditioner into the context. Length or count mismatches and generic exceptions
        /// return a FieldDataInvalid error frame. HTTP status errors, header mismatches, timeouts
        /// and a stream that ends early set commError and return a read response.
        /// </summary>
        private async ValueTask<CommunicationFrame> ReadStatusGroup(ItcDeviceAddress deviceAddress, ReadOnlyVariableGroup readGroup, byte protocolVersion, Memory<byte> buffer)
        {
            int offset, validAcCount;
            if (!WriteGetACStatusRequestPayload(m_FrameBuffer, readGroup.VariableAddresses, out offset, out validAcCount))
            {
                return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
            }

            var context = new GroupContext<ItcGroupAddress, ItcVariableAddress>(readGroup);
            var requestStamp = m_ServerSink.UtcNow;
            var cancellationToken = CancellationToken.None;
            var commError = false;

            try
            {
                using (var client = CreateClient(deviceAddress))
                using (var request = CreateBasicCommandRequest(m_FrameBuffer, offset: 0, payloadLength: offset))
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    // The request copy for the port monitor is stamped with this post-send time,
                    // so request and reply entries both carry reply-side timestamps.
                    requestStamp = m_ServerSink.UtcNow;
                    IPortMonitorDriverAccess portMonitorAccess;
                    // The sink's port monitor is fetched again before each use and skipped
                    // whenever it is null.
                    portMonitorAccess = m_ServerSink.PortMonitorDriverAccess;
                    if (portMonitorAccess != null)
                    {
                        var requestItem = new PortMonitorDefinitionItem
                        {
                            ChannelId = PortMonitorChannelId,
                            Tag = PortMonitorTag.ClientRequestRaw,
                            Timestamp = requestStamp
                        };
                        AddToPortMonitor(portMonitorAccess, requestItem, m_FrameBuffer.Slice(0, offset));
                    }
                    if (CheckHttpResponse(response, GetACStatusCommandName))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // Only the 32-byte header is read here; the status frames stay in the
                            // stream for ReadNextFrames.
                            var headerLength = await ReadStreamAsync(stream: responseStream, buffer: m_FrameBuffer.Slice(0, 32), token: cancellationToken);
                            portMonitorAccess = m_ServerSink.PortMonitorDriverAccess;
                            if (portMonitorAccess != null)
                            {
                                var responseItem = new PortMonitorDefinitionItem
                                {
                                    ChannelId = PortMonitorChannelId,
                                    Tag = PortMonitorTag.ServerResponseRaw,
                                    Timestamp = m_ServerSink.UtcNow
                                };
                                AddToPortMonitor(portMonitorAccess, responseItem, m_FrameBuffer.Slice(0, headerLength));
                            }

                            int headerOffset;
                            uint commandId, commandFrameLength;
                            // Passing -1 accepts any declared length at this point, because the
                            // length is checked against the requested count just below.
                            if (ReadResponseHeader(m_FrameBuffer.Slice(0, 32), 70005, -1, checkFrameLength: false, GetACStatusCommandName, out headerOffset, out commandId, out commandFrameLength))
                            {
                                // Example: three distinct requested addresses need a declared
                                // length of 32 + 3 × 32 = 128. validAcCount is at most 128, one
                                // per bitmap bit, so the byte cast cannot wrap.
                                if (Metadata.CalculateGetStatusResponseLength((byte) validAcCount) != commandFrameLength)
                                {
                                    return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
                                }

                                // Offset 8 plus 20 reaches byte 28, the last four header bytes,
                                // which hold the number of status frames that follow.
                                headerOffset += 20;

                                bool status;
                                var responseAcCount = FastBitConverter.ReadLoHiUint32(m_FrameBuffer.Span.Slice(headerOffset, m_FrameBuffer.Length - headerOffset), out status);
                                headerOffset += sizeof(uint);
                                if (responseAcCount != validAcCount)
                                {
                                    return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
                                }

                                int frameOffset = 0;
                                // Frames arrive in chunks that fit m_FrameBuffer, 97 frames of 32
                                // bytes each, so 128 air conditioners take two passes of 97 and
                                // 31. Each chunk overwrites the header bytes, which are no longer
                                // needed by then.
                                while (frameOffset < responseAcCount)
                                {
                                    try
                                    {
                                        // ReadNextFrames throws ItcDriverReadException when the
                                        // stream ends before a chunk is full, and that is caught
                                        // here as a communication error. A frame that fails to
                                        // parse throws a plain Exception that reaches the outer
                                        // handler and yields an error frame.
                                        var framesBuffer = await ReadNextFrames(responseStream, frameOffset, (int) responseAcCount, 32, m_FrameBuffer, cancellationToken, m_ServerSink, PortMonitorChannelId);
                                        WriteGetStatusFramesToContext(framesBuffer.Span, context);
                                        frameOffset += framesBuffer.Length / 32;
                                    }
                                    catch (ItcDriverReadException exception)
                                    {
                                        // The remaining frames are skipped; values copied from
                                        // earlier chunks stay in the context.
                                        m_Logger?.LogError(exception.Message);
                                        commError = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                commError = true;
                            }
                        }
                    }
                    else
                    {
                        commError = true;
                    }
                }
            }
            catch (OperationCanceledException exception)
            {
                LogRequestTimeoutException(exception, cancellationToken, deviceAddress, readGroup, GetACStatusCommandName);
                commError = true;
            }
            catch (Exception exception)
            {
                LogGenericRequestException(exception, deviceAddress, readGroup, GetACStatusCommandName);
                return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
            }

            return CommunicationFrame.CreateReadGroupResponse(commError, requestStamp, protocolVersion, buffer, context.SerializationInfos);
        }

        /// <summary>
        /// Reads property variables. It sends a 32-byte 70002 request and checks a 32-byte reply
        /// header for command 70003 and a declared length of 10784 (32 + 128 × 84). It then reads
        /// 84-byte property frames, one per address 0–127 in order, chunk by chunk until
        /// WritePropertyFramesToContext has passed every requested address. Frames after the
        /// highest requested address are never read.
        /// </summary>
        private async ValueTask<CommunicationFrame> ReadPropertyGroup(ItcDeviceAddress deviceAddress, ReadOnlyVariableGroup readGroup, byte protocolVersion, Memory<byte> buffer)
        {
            int headerLength;
            // 70002
            // request for property of air conditioner (70002), length 32
            if (!PrepareRequestBuffer(m_FrameBuffer, commandId: 70002, commandSize: 32, clearBuffer: true, headerLength: out headerLength))
            {
                return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
            }

            var context = new GroupContext<ItcGroupAddress, ItcVariableAddress>(readGroup);
            var requestStamp = m_ServerSink.UtcNow;
            var cancellationToken = CancellationToken.None;
            var commError = false;

            try
            {
                using (var client = CreateClient(deviceAddress))
                using (var request = CreateBasicCommandRequest(m_FrameBuffer, offset: 0, payloadLength: 32))
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    requestStamp = m_ServerSink.UtcNow;
                    IPortMonitorDriverAccess portMonitorAccess;
                    portMonitorAccess = m_ServerSink.PortMonitorDriverAccess;
                    if (portMonitorAccess != null)
                    {
                        var requestItem = new PortMonitorDefinitionItem
                        {
                            ChannelId = PortMonitorChannelId,
                            Tag = PortMonitorTag.ClientRequestRaw,
                            Timestamp = m_ServerSink.UtcNow
                        };
                        // The port monitor receives the 32-byte property request exactly as it was
                        // sent.
                        AddToPortMonitor(portMonitorAccess, requestItem, m_FrameBuffer.Slice(0, 32));
                    }
                    if (CheckHttpResponse(response, GetACPropertyCommandName))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // This needs a separate name because headerLength is already declared
                            // in this method for the request header size.
                            var headerLength_ = await ReadStreamAsync(stream: responseStream, buffer: m_FrameBuffer.Slice(0, 32), token: cancellationToken);
                            portMonitorAccess = m_ServerSink.PortMonitorDriverAccess;
                            if (portMonitorAccess != null)
                            {
                                var responseItem = new PortMonitorDefinitionItem
                                {
                                    ChannelId = PortMonitorChannelId,
                                    Tag = PortMonitorTag.ServerResponseRaw,
                                    Timestamp = m_ServerSink.UtcNow
                                };
                                AddToPortMonitor(portMonitorAccess, responseItem, m_FrameBuffer.Slice(0, headerLength_));
                            }

                            int headerOffset;
                            uint commandId, commandFrameLength;
                            // The header slice is only as long as what was actually read, so a
                            // reply shorter than 8 bytes fails the header check.
                            if (ReadResponseHeader(m_FrameBuffer.Slice(0, headerLength_), 70003, 10784, checkFrameLength: false, GetACPropertyCommandName, out headerOffset, out commandId, out commandFrameLength))
                            {
                                // Starting at address 0 with MoreData true makes the loop read at
                                // least the first chunk, beginning at frame 0.
                                var readState = new PropertyReadState {AddressOffset = 0, NextAddress = 0, MoreData = true};

                                do
                                {
                                    try
                                    {
                                        // Each chunk holds 36 frames (3024 of the 3104 buffer
                                        // bytes), so all 128 frames arrive in chunks of 36, 36, 36
                                        // and 20. Each chunk starts at frame
                                        // readState.AddressOffset.
                                        var framesBuffer = await ReadNextFrames(dataStream: responseStream, frameOffset: readState.AddressOffset, frameCount: 128, frameLength: 84, framesBuffer: m_FrameBuffer, cancellationToken: cancellationToken, serverSink: m_ServerSink, channelId: PortMonitorChannelId);
                                        // The returned state carries the first frame index of the
                                        // next chunk and whether any requested address still lies
                                        // ahead.
                                        readState = WritePropertyFramesToContext(readState, framesBuffer.Span, context);
                                    }
                                    catch (ItcDriverReadException exception)
                                    {
                                        m_Logger?.LogError(exception.Message);
                                        commError = true;
                                        break;
                                    }
                                } while (readState.MoreData);
                            }
                            else
                            {
                                commError = true;
                            }
                        }
                    }
                    else
                    {
                        commError = true;
                    }
                }
            }
            catch (OperationCanceledException exception)
            {
                LogRequestTimeoutException(exception, cancellationToken, deviceAddress, readGroup, nameof(ReadPropertyGroup));
                commError = true;
            }
            catch (Exception exception)
            {
                LogGenericRequestException(exception, deviceAddress, readGroup, nameof(ReadPropertyGroup));
                return CommunicationFrame.CreateError(RequestCodes.ReadGroup, ErrorCode.FieldDataInvalid, buffer);
            }

            return CommunicationFrame.CreateReadGroupResponse(commError, requestStamp, protocolVersion, buffer, context.SerializationInfos);
        }

        /// <summary>
        /// Copies property values for the requested addresses that fall inside one chunk. Frame i
        /// of the chunk belongs to address AddressOffset + i, so requested addresses are visited in
        /// ascending order and each is parsed at (address − AddressOffset) × 84. Once no requested
        /// address remains, it returns MoreData false. If the next address lies in a later chunk,
        /// it instead advances AddressOffset by the chunk's frame count.
        /// </summary>
        private PropertyReadState WritePropertyFramesToContext(PropertyReadState readState, ReadOnlySpan<byte> availableFrames, GroupContext<ItcGroupAddress, ItcVariableAddress> context)
        {
            int remainder;
            // A chunk that is not a whole number of 84-byte frames throws; ReadNextFrames only
            // hands over whole frames.
            var framesFit = Math.DivRem(availableFrames.Length, 84, out remainder);
            if (remainder != 0)
            {
                throw new ArgumentException($"Input data contains {remainder} trailing bytes", nameof(availableFrames));
            }

            int index;
            byte address;
            // Address is not in group
            if (!TryFindNextAddress(context.Addresses, readState.NextAddress, out index, out address))
            {
                readState.NextAddress = 0;
                readState.MoreData = false;
                return readState;
            }

            // Storing the found address lets the next chunk resume its search from here instead of
            // from address 0.
            readState.NextAddress = address;

            var parser = new PropertyFrameParser();

            // Example: AddressOffset 36 with 36 frames covers addresses 36–71. Requested address
            // 40 is parsed at byte (40 − 36) × 84 = 336, while a next address of 80 ends this loop
            // until the chunk starting at 72.
            while (address < readState.AddressOffset + framesFit)
            {
                var frameStart = (address - readState.AddressOffset) * PropertyFrameParser.FrameLength;
                var propertyFrame = availableFrames.Slice(frameStart, PropertyFrameParser.FrameLength);
                if (!parser.SetValueFromPropertyFrame(propertyFrame))
                {
                    throw new Exception($"Failed to parse property frame (offset: {frameStart}, frameBuffer length: {availableFrames.Length})");
                }

                // index is the first array position holding this address, so scanning from there
                // reaches every variable that shares it. Duplicate addresses each get the same
                // frame's values.
                for (int i = index; i < context.Addresses.Length; i++)
                {
                    var variableAddress = context.Addresses[i];
                    if (variableAddress.Address != address)
                    {
                        continue;
                    }

                    switch ((ItcPropertyKind) variableAddress.VariableKind)
                    {
                        case ItcPropertyKind.Type:
                            context.SerializationInfos[i].UInt16Value = parser.Type;
                            break;
                        case ItcPropertyKind.InnerType:
                            context.SerializationInfos[i].UInt16Value = parser.InnerType;
                            break;
                        default:
                            // Only Type and InnerType are mapped. Any other kind throws, and
                            // ReadPropertyGroup's generic handler turns that into an error frame.
                            throw new NotImplementedException($"Property {(ItcPropertyKind) variableAddress.VariableKind} is not supported.");
                    }
                }

                // Searching from address + 1 moves strictly upward, so each frame is parsed at
                // most once. Addresses here are at most 127, so the byte cast cannot wrap.
                if (!TryFindNextAddress(context.Addresses, (byte) (address + 1), out index, out address))
                {
                    readState.NextAddress = 0;
                    readState.MoreData = false;
                    return readState;
                }

                readState.NextAddress = address;
            }

            // The whole chunk has been consumed, so the next chunk starts right after its last
            // frame.
            readState.AddressOffset += framesFit;
            readState.MoreData = true;
            return readState;
        }

        /// <summary>
        /// Returns the smallest address at or above minIncl and the first array index holding it.
        /// It succeeds only for addresses up to 127, the last property frame. Because nextAddress
        /// starts at 0xFF and the comparison is strict, address 255 is never chosen. Example:
        /// addresses {5, 2, 9} with minIncl 3 give address 5 at index 0.
        /// </summary>
        private static bool TryFindNextAddress(ItcVariableAddress[] variableAddresses, byte minIncl, out int index, out byte nextAddress)
        {
            nextAddress = 0xFF;
            index = -1;

            for (int i = 0; i < variableAddresses.Length; i++)
            {
                var vaiableAddress = variableAddresses[i].Address;
                // Strict less-than keeps the earliest index when the same address appears more
                // than once.
                if (vaiableAddress < nextAddress && vaiableAddress >= minIncl)
                {
                    index = i;
                    nextAddress = vaiableAddress;

                    // If the address is minIncl, we can end earlier, because
                    // there cannot be a lower minIncl
                    if (vaiableAddress == minIncl)
                    {
                        return true;
                    }
                }
            }

            return nextAddress <= 127;
        }

        private HttpClient CreateClient(ItcDeviceAddress deviceAddress)
        {
            var channel = (BasicChannels.TcpClientChannel) m_Channel;

            var uriBuilder = new UriBuilder();
            uriBuilder.Host = channel.Host;
            uriBuilder.Port = channel.Port;
            uriBuilder.Scheme = channel.Ssl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            uriBuilder.Path = deviceAddress.Endpoint;

            HttpClient client;
            if (channel.Ssl && !channel.ValidateCertificate)
            {
                // SSL without certificate validation uses the named client "SSL-unchecked" from
                // the sink's factory; every other case uses the factory's default client.
                client = m_ServerSink.HttpClientFactory.CreateClient("SSL-unchecked");
            }
            else
            {
                client = m_ServerSink.HttpClientFactory.CreateClient();
            }

            client.BaseAddress = uriBuilder.Uri;
            client.Timeout = TimeSpan.FromMilliseconds(deviceAddress.CommunicationTimeout);

            return client;
        }

        /// <summary>
        /// Wraps payloadLength bytes of the buffer as a POST with an empty relative URI, so the
        /// request goes to the client's base address. Default request headers are cleared, and the
        /// content gets an explicit Content-Length and an application/octet-stream type.
        /// </summary>
        private HttpRequestMessage CreateBasicCommandRequest(Memory<byte> payloadBuffer, int offset, int payloadLength)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "");
            request.Headers.Clear();
            request.Content = CreateByteArrayContent(payloadBuffer, offset, payloadLength);
            request.Content.Headers.ContentLength = payloadLength;
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return request;
        }

        private ByteArrayContent CreateByteArrayContent(Memory<byte> buffer, int offset, int length)
        {
            var memorySlice = buffer.Slice(offset, length);
            // For array-backed memory such as m_FrameBuffer, the underlying array segment is used
            // directly; any other memory is first copied into a new array.
            if (!MemoryMarshal.TryGetArray<byte>(memorySlice, out var segment))
            {
                segment = new ArraySegment<byte>(memorySlice.ToArray());
            }

            return new ByteArrayContent(segment.Array, segment.Offset, segment.Count);
        }

        /// <summary>
        /// Writes the total command size into bytes 0–3 and the command id into bytes 4–7, and can
        /// zero the payload area up to commandSize. It returns false without writing anything when
        /// the buffer is shorter than commandSize. headerLength comes back as 8, the offset where
        /// each payload starts. Example: the 32-byte property request holds 32 and 70002 in its
        /// header and zeroes bytes 8–31.
        /// </summary>
        public static bool PrepareRequestBuffer(Memory<byte> memory, int commandId, int commandSize, bool clearBuffer, out int headerLength)
        {
            // Each request is started with { APDU size, command Id } header
            headerLength = 0;

            var span = memory.Span;
            if (span.Length < commandSize)
            {
                return false;
            }

            FastBitConverter.WriteLoHiUInt32(span.Slice(start: headerLength, length: span.Length - headerLength), (uint) commandSize);
            headerLength += 4;

            FastBitConverter.WriteLoHiUInt32(span.Slice(start: headerLength, length: span.Length - headerLength), (uint) commandId);
            headerLength += 4;

            if (clearBuffer)
            {
                // Set-status requests pass false here, so the status frames already written from
                // byte 32 onward survive.
                span.Slice(headerLength, commandSize - headerLength).Clear();
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CheckHttpResponse(HttpResponseMessage response, string commandName)
        {
            // Any status other than 200 OK is logged as a warning, and the caller treats it as a
            // communication failure without reading the body.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                m_Logger?.LogWarning($"Unexpected response code {response.StatusCode} for {commandName} command");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads Command Id and size of payload, including both values
        /// </summary>
        private bool ReadResponseHeader(Memory<byte> responseFrame, int expectedCommand, int expectedLength, bool checkFrameLength, string commandName, out int responseOffset, out uint responseCommand, out uint responseLength)
        {
            // An expectedLength of -1 means any length, which cannot be combined with checking the
            // number of bytes received.
            if (checkFrameLength && expectedLength == -1)
            {
                throw new ArgumentException("Cannot validate frame length if the expected length is any", nameof(checkFrameLength));
            }

            responseOffset = 0;
            responseCommand = 0;
            responseLength = 0;

            // Fewer than 8 bytes cannot hold the header; in that case all out values stay 0.
            if (responseFrame.Length < 8)
            {
                m_Logger?.LogWarning($"Not enough data to read {commandName} response header: {responseFrame.Length}B (needed: {8})");
                return false;
            }

            // Here status marks a failure. Each mismatch sets it but parsing goes on, so length
            // and command errors are both logged in one pass, and the method returns its negation.
            bool status = false;
            bool readStatus;
            responseLength = FastBitConverter.ReadLoHiUint32(responseFrame.Span.Slice(start: responseOffset, length: responseFrame.Span.Length - responseOffset), out readStatus);
            responseOffset += 4;
            // The declared length is checked first. Only when it matches or goes unchecked does
            // checkFrameLength compare the bytes actually read; for example, the connection-status
            // reply must declare 36 and supply exactly 36 bytes.
            if (expectedLength != -1 && expectedLength != responseLength)
            {
                m_Logger?.LogError($"Unexpected length of {commandName} response: {responseLength} (expected: {expectedLength})");
                status = true;
            }
            else if (checkFrameLength && responseFrame.Length != expectedLength)
            {
                m_Logger?.LogError($"Not enough data read from {commandName} response: {responseFrame.Length}B (needed: {expectedLength})");
                status = true;
            }

            responseCommand = FastBitConverter.ReadLoHiUint32(responseFrame.Span.Slice(start: responseOffset, length: responseFrame.Span.Length - responseOffset), out readStatus);
            // responseOffset ends at 8, and callers add their own fixed offsets from there to
            // reach the payload.
            responseOffset += 4;
            if (expectedCommand != responseCommand)
            {
                m_Logger?.LogError($"Unexpected command Id for {commandName} response: {responseCommand} (expected: {expectedCommand})");
                status = true;
            }

            return status == false;
        }

        private void LogGenericRequestException(Exception exception, ItcDeviceAddress device, VariableGroup group, string methodName)
        {
            // Logs only the method or command name and the exception text; the device and group
            // arguments are not included in the message.
            m_Logger?.LogWarning($"{methodName}: {exception}");
        }

        private void LogRequestTimeoutException(OperationCanceledException exception, CancellationToken cancellation, ItcDeviceAddress device, VariableGroup group, string commandName)
        {
            // Timeouts are logged at information level with just the command name, and the
            // exception itself is not written.
            m_Logger?.LogInformation($"{commandName} request timeout");
        }

        /// <summary>
        /// Parses each 32-byte status frame and copies the field chosen by each variable's kind
        /// into every variable whose address equals the frame's own address field. Matching uses
        /// the address inside the frame, so the order of frames in the reply does not matter. Kinds
        /// without a case are left untouched, and a frame that fails to parse throws, ending the
        /// whole read.
        /// </summary>
        private void WriteGetStatusFramesToContext(ReadOnlySpan<byte> availableFrames, GroupContext<ItcGroupAddress, ItcVariableAddress> context)
        {
            if (availableFrames.Length % 32 != 0)
            {
                throw new ArgumentException(nameof(availableFrames));
            }

            var parser = new StatusFrameParser();

            for (int offset = 0; offset < availableFrames.Length; offset += 32)
            {
                var sliced = availableFrames.Slice(offset, 32);
                if (!parser.SetValueFromStatusFrame(sliced))
                {
                    throw new Exception($"Failed to parse status frame (offset: {offset}, frameBuffer length: {availableFrames.Length})");
                }

                for (int i = 0; i < context.Addresses.Length; i++)
                {
                    var variableAddress = context.Addresses[i];
                    // parser.Address is a uint read from bytes 0–3 of the frame and compared with
                    // the variable's byte address.
                    if (variableAddress.Address != parser.Address)
                    {
                        continue;
                    }

                    switch ((ItcStatusKind) variableAddress.VariableKind)
                    {
                        case ItcStatusKind.Status:
                            context.SerializationInfos[i].UInt16Value = parser.Status;
                            break;
                        case ItcStatusKind.MalfunctionCode:
                            context.SerializationInfos[i].UInt16Value = parser.MalfunctionCode;
                            break;
                        case ItcStatusKind.OnOffControl:
                            context.SerializationInfos[i].UInt16Value = parser.OnOffState;
                            break;
                        case ItcStatusKind.OperationMode:
                            context.SerializationInfos[i].UInt16Value = parser.OperationMode;
                            break;
                        case ItcStatusKind.VentilationMode:
                            context.SerializationInfos[i].UInt16Value = parser.VentilationMode;
                            break;
                        case ItcStatusKind.VentilationAmount:
                            context.SerializationInfos[i].UInt16Value = parser.VentilationAmount;
                            break;
                        // EnableDisableTemperature is kept as a 32-bit value and the two
                        // temperatures as reals, while fan and filter fields are single bytes.
                        case ItcStatusKind.EnableDisableTemperature:
                            context.SerializationInfos[i].UInt32Value = parser.EnableDisableTemperature;
                            break;
                        case ItcStatusKind.TemperatureSetpoint:
                            context.SerializationInfos[i].RealValue = parser.SetTemperature;
                            break;
                        case ItcStatusKind.RoomTemperature:
                            context.SerializationInfos[i].RealValue = parser.RoomTemperature;
                            break;
                        case ItcStatusKind.FanSpeed:
                            context.SerializationInfos[i].ByteValue = parser.FanSpeed;
                            break;
                        case ItcStatusKind.FanDirection:
                            context.SerializationInfos[i].ByteValue = parser.FanDirection;
                            break;
                        case ItcStatusKind.FilterSign:
                            context.SerializationInfos[i].ByteValue = parser.FilterSign;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes status variables with one set-status request (70006) and checks the 36-byte 70007
        /// reply. Its bitmap at bytes 20–35 must have the bit of every written address set, or the
        /// write reports a communication error. HTTP errors, timeouts and header mismatches also
        /// set commError, while generic exceptions during the exchange return a FieldDataInvalid
        /// error frame.
        /// </summary>
        private async ValueTask<CommunicationFrame> WriteStatusGroup(ItcDeviceAddress deviceAddress, WriteOnlyVariableGroup writeGroup, Memory<byte> valuesBuffer, int valueOffset)
        {
            // The request is built outside the try block. A kind that cannot be written
            // (NotSupportedException) or a group with no variables (ArgumentOutOfRangeException
            // from the length calculation) therefore propagates to the caller.
            var usedPayloadLength = WriteSetStatusRequestToBuffer(writeGroup, valuesBuffer, valueOffset, m_FrameBuffer);
            var requestStamp = m_ServerSink.UtcNow;
            var commError = false;
            var cancellationToken = CancellationToken.None;
            Memory<byte> responseHeader = default;
            try
            {
                using (var client = CreateClient(deviceAddress))
                using (var request = CreateBasicCommandRequest(m_FrameBuffer, offset: 0, payloadLength: usedPayloadLength))
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    requestStamp = m_ServerSink.UtcNow;
                    IPortMonitorDriverAccess portMonitorAccess;
                    portMonitorAccess = m_ServerSink.PortMonitorDriverAccess;
                    if (portMonitorAccess != null)
                    {
                        var requestItem = new PortMonitorDefinitionItem
                        {
                            ChannelId = PortMonitorChannelId,
                            Tag = PortMonitorTag.ClientRequestRaw,
                            Timestamp = m_ServerSink.UtcNow
                        };
                        AddToPortMonitor(portMonitorAccess, requestItem, m_FrameBuffer.Slice(0, usedPayloadLength));
                    }
                    if (CheckHttpResponse(response, SetACStatusCommandName))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // The reply is read into the same buffer that held the request; those
                            // request bytes were already sent and copied to the port monitor
                            // before this read.
                            var headerLength = await ReadStreamAsync(stream: responseStream, buffer: m_FrameBuffer.Slice(0, 36), token: cancellationToken);
                            responseHeader = m_FrameBuffer.Slice(0, headerLength);
                            portMonitorAccess = m_ServerSink.PortMonitorDriverAccess;
                            if (portMonitorAccess != null)
                            {
                                var responseItem = new PortMonitorDefinitionItem
                                {
                                    ChannelId = PortMonitorChannelId,
                                    Tag = PortMonitorTag.ServerResponseRaw,
                                    Timestamp = m_ServerSink.UtcNow
                                };
                                AddToPortMonitor(portMonitorAccess, responseItem, m_FrameBuffer.Slice(0, headerLength));
                            }
                        }
                    }
                    else
                    {
                        commError = true;
                    }
                }
            }
            catch (OperationCanceledException exception)
            {
                LogRequestTimeoutException(exception, cancellationToken, deviceAddress, writeGroup, nameof(WriteStatusGroup));
                commError = true;
            }
            catch (Exception exception)
            {
                LogGenericRequestException(exception, deviceAddress, writeGroup, nameof(WriteStatusGroup));
                return CommunicationFrame.CreateError(RequestCodes.WriteGroup, ErrorCode.FieldDataInvalid, valuesBuffer);
            }

            if (!commError)
            {
                int headerOffset;
                uint commandId, commandFrameLength;
                if (ReadResponseHeader(responseHeader, 70007, 36, true, SetACStatusCommandName, out headerOffset, out commandId, out commandFrameLength))
                {
                    // Offset 8 plus 12 reaches byte 20, where the acknowledgment bitmap begins.
                    // Byte 20 + (address & 0x78) / 8 holds each address's bit.
                    headerOffset += 12;
                    for (int i = 0; i < writeGroup.VariableAddresses.Count; i++)
                    {
                        var address = ((ItcVariableAddress) writeGroup.VariableAddresses[i]).Address;
                        var addressBitMask = GetAddressBitMask(address);
                        var addressByteOffset = GetAddressByteOffset(address);
                        // Every written variable is checked, even when several share one address,
                        // and a single missing bit marks the whole write as failed.
                        if ((m_FrameBuffer.Span[headerOffset + addressByteOffset] & addressBitMask) != addressBitMask)
                        {
                            commError = true;
                        }
                    }
                }
                else
                {
                    commError = true;
                }
            }

            return CommunicationFrame.CreateWriteGroupResponse(commError, requestStamp, valuesBuffer);
        }

        /// <summary>
        /// Builds the set-status request in requestBuffer. The group's values are decoded from
        /// rtValuesBuffer at valueOffset, and each variable is written into a 24-byte frame for its
        /// air conditioner address. There is one frame per distinct address, in order of first
        /// appearance, starting at byte 32. The header and the frame count at bytes 8–11 are
        /// written last. Returns 32 + 24 × count; for example, variables on addresses 4, 7 and 4
        /// give two frames and 80 bytes.
        /// </summary>
        public static int WriteSetStatusRequestToBuffer(WriteOnlyVariableGroup writeGroup, Memory<byte> rtValuesBuffer, int valueOffset, Memory<byte> requestBuffer)
        {
            var usedAddresses = new List<byte>();
            var context = new GroupContext<ItcGroupAddress, ItcVariableAddress>(writeGroup);
            context.SetValuesFromWriteFrame(rtValuesBuffer.Span.Slice(valueOffset, rtValuesBuffer.Span.Length - valueOffset));
            for (int i = 0; i < writeGroup.VariableAddresses.Count; i++)
            {
                var variableAddress = (ItcVariableAddress) writeGroup.VariableAddresses[i];
                var statusFrame = EnsureSetStatusFrame(requestBuffer, usedAddresses, variableAddress);
                WriteVariableToSetStatusFrame(statusFrame, (ItcStatusKind) variableAddress.VariableKind, context.SerializationInfos[i]);
            }

            // A group with no variables makes this throw ArgumentOutOfRangeException, because the
            // length calculation requires at least one frame.
            var payloadLength = ItcDriver.Metadata.CalculateSetStatusRequestLength((byte) usedAddresses.Count);
            int headerOffset;
            // clearBuffer is false because zeroing after the header would erase the frames written
            // above.
            if (!PrepareRequestBuffer(requestBuffer, ItcDriver.Metadata.SetStatusRequest, payloadLength, false, out headerOffset))
            {
                throw new ArgumentException($"{nameof(requestBuffer)} is too small ({requestBuffer.Length}B, needed: {payloadLength}B)");
            }

            var span = requestBuffer.Span;
            // The frame count goes right after the 8-byte header, at bytes 8–11, ahead of the
            // first frame at byte 32.
            FastBitConverter.WriteLoHiUInt32(span.Slice(start: headerOffset, length: span.Length - headerOffset), (uint) usedAddresses.Count);
            return payloadLength;
        }

        /// <summary>
        /// Sets one field of a 24-byte set-status frame and its bit in the flags word at bytes 4–7.
        /// The bits are: 0 on/off (bytes 8–9), 1 operation mode (10–11), 2 ventilation mode
        /// (12–13), 3 ventilation amount (14–15), 4 setpoint as a float (16–19), 5 fan speed (20),
        /// 6 fan direction (21). The flags are read, extended and written back, so several
        /// variables for one address accumulate in one frame. Read-only kinds such as room
        /// temperature throw NotSupportedException.
        /// </summary>
        public static void WriteVariableToSetStatusFrame(Memory<byte> statusFrame, ItcStatusKind statusKind, ValueWithSerializationInfo serializationInfo)
        {
            if (statusFrame.Length < 24)
            {
                throw new ArgumentException("statusFrame is too small");
            }

            bool status;
            var flags = FastBitConverter.ReadLoHiUint32(statusFrame.Span.Slice(start: 4, length: statusFrame.Span.Length - 4), out status);
            switch (statusKind)
            {
                case  ItcStatusKind.OnOffControl:
                    flags |= 1U << 0;
                    FastBitConverter.WriteLoHiUInt16(statusFrame.Span.Slice(start: 8, length: statusFrame.Span.Length - 8), serializationInfo.UInt16Value);
                    break;
                case ItcStatusKind.OperationMode:
                    flags |= 1U << 1;
                    FastBitConverter.WriteLoHiUInt16(statusFrame.Span.Slice(start: 10, length: statusFrame.Span.Length - 10), serializationInfo.UInt16Value);
                    break;
                case ItcStatusKind.VentilationMode:
                    flags |= 1U << 2;
                    FastBitConverter.WriteLoHiUInt16(statusFrame.Span.Slice(start: 12, length: statusFrame.Span.Length - 12), serializationInfo.UInt16Value);
                    break;
                case ItcStatusKind.VentilationAmount:
                    flags |= 1U << 3;
                    FastBitConverter.WriteLoHiUInt16(statusFrame.Span.Slice(start: 14, length: statusFrame.Span.Length - 14), serializationInfo.UInt16Value);
                    break;
                case ItcStatusKind.TemperatureSetpoint:
                    flags |= 1U << 4;
                    FastBitConverter.WriteLoHiFloat32(statusFrame.Span.Slice(start: 16, length: statusFrame.Span.Length - 16), serializationInfo.RealValue);
                    break;
                case ItcStatusKind.FanSpeed:
                    flags |= 1U << 5;
                    statusFrame.Span[20] = serializationInfo.ByteValue;
                    break;
                case ItcStatusKind.FanDirection:
                    flags |= 1U << 6;
                    statusFrame.Span[21] = serializationInfo.ByteValue;
                    break;
                // FilterSign writes its byte and sets flag bit 7.
                case ItcStatusKind.FilterSign:
                    flags |= 1U << 7;
                    statusFrame.Span[22] = serializationInfo.ByteValue;
                    break;
                default:
                    throw new NotSupportedException($"{statusKind} is not writeable");
            }

            FastBitConverter.WriteLoHiUInt32(statusFrame.Span.Slice(start: 4, length: statusFrame.Span.Length - 4), flags);
        }

        /// <summary>
        /// Returns the 24-byte frame for the variable's address, at 32 + index × 24, where index is
        /// the address's position in usedAddresses. A new address is appended, its frame zeroed and
        /// the address written at bytes 0–3, while a known address reuses its frame as is. Example:
        /// the third distinct address gets bytes 80–103.
        /// </summary>
        private static Memory<byte> EnsureSetStatusFrame(Memory<byte> buffer, List<byte> usedAddresses, ItcVariableAddress variableAddress)
        {
            Memory<byte> statusFrame;
            var index = usedAddresses.IndexOf(variableAddress.Address);
            if (index == -1)
            {
                index = usedAddresses.Count;
                usedAddresses.Add(variableAddress.Address);
                statusFrame = buffer.Slice(32 + index * 24, 24);
                statusFrame.Span.Clear();
                FastBitConverter.WriteLoHiUInt32(statusFrame.Span, (uint) variableAddress.Address);
            }
            else
            {
                statusFrame = buffer.Slice(32 + index * 24, 24);
            }

            return statusFrame;
        }

        /// <summary>
        /// Bit within the bitmap byte: address 19 gives 1 &lt;&lt; 3 = 0x08.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte GetAddressBitMask(byte address) => (byte) (1 << (address % 8));

        /// <summary>
        /// Bitmap byte index from bits 3–6 of the address, 0–15 for addresses 0–127: address 19
        /// gives (19 &amp; 0x78) / 8 = 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetAddressByteOffset(byte address) => (address & 0x78) / 8;

        /// <summary>
        /// Command ids and fixed frame sizes. Each reply id is its request id plus one.
        /// </summary>
        public static class Metadata
        {
            public const int MaxACCount = 128;

            public const int GetConnectionStatusRequest = 70000;
            public const int GetConnectionStatusRequestLength = 32;
            public const int GetConnectionStatusResponse = 70001;
            public const int GetConnectionStatusResponseLength = 36;

            public const int GetPropertyRequest = 70002;
            public const int GetPropertyRequestLength = 32;
            public const int GetPropertyResponse = 70003;
            public const int GetPropertyResponseHeaderLength = 32;
            /// <summary>
            /// A 32-byte header plus 128 property frames of 84 bytes each.
            /// </summary>
            public const int GetPropertyResponseLength = 10784;

            public const int GetStatusRequest = 70004;
            public const int GetStatusRequestLength = 32;
            public const int GetStatusResponse = 70005;

            public const int SetStatusRequest = 70006;
            public const int SetStatusResponse = 70007;
            public const int SetStatusResponseLength = 36;

            /// <summary>
            /// Header plus one 32-byte status frame per air conditioner: 0 gives 32, and more than
            /// 128 throws.
            /// </summary>
            public static int CalculateGetStatusResponseLength(byte acCount)
            {
                if (acCount > MaxACCount) throw new ArgumentOutOfRangeException("acCount must be between 0 and 128");
                return 32 + acCount * 32;
            }

            /// <summary>
            /// Header plus one 24-byte frame per air conditioner, allowed for 1 to 128. The
            /// maximum, 3104, sizes m_FrameBuffer.
            /// </summary>
            public static int CalculateSetStatusRequestLength(byte acCount)
            {
                if (acCount < 1 || acCount > MaxACCount) throw new ArgumentOutOfRangeException("acCount must be between 1 and 128");
                return 32 + acCount * 24;
            }
        }

        /// <summary>
        /// Progress of a property read across chunks. AddressOffset is the address of the chunk's
        /// first frame, NextAddress is where the search resumes, and MoreData says whether another
        /// chunk must be read.
        /// </summary>
        private struct PropertyReadState
        {
            public bool MoreData { get; set; }
            public byte NextAddress { get; set; }
            public int AddressOffset { get; set; }
        }

        /// <summary>
        /// Splits an 84-byte property frame into short name (bytes 0–15), long name (16–79), Type
        /// (80–81) and InnerType (82–83). The names are slices of the input, so they hold only
        /// while that buffer keeps the frame. As a ref struct, the parser cannot be stored on the
        /// heap.
        /// </summary>
        public ref struct PropertyFrameParser
        {
            public const int FrameLength = 84;

            public ReadOnlySpan<byte> ShortName { get; set; }
            public ReadOnlySpan<byte> LongName { get; set; }
            public ushort Type { get; set; }
            public ushort InnerType { get; set; }

            /// <summary>
            /// A frame shorter than 84 bytes returns false and leaves the parser's values as they
            /// were.
            /// </summary>
            public bool SetValueFromPropertyFrame(ReadOnlySpan<byte> propertyFrame)
            {
                if (propertyFrame.Length < FrameLength)
                {
                    return false;
                }

                ShortName = propertyFrame.Slice(0, 16);
                LongName = propertyFrame.Slice(16, 64);
                bool status;
                Type = FastBitConverter.ReadLoHiUInt16(propertyFrame.Slice(80, 2), out status);
                InnerType = FastBitConverter.ReadLoHiUInt16(propertyFrame.Slice(82, FrameLength - 82), out status);
                return true;
            }
        }

        /// <summary>
        /// Reads a 32-byte status frame with these fields: address at bytes 0–3, status 4–5,
        /// malfunction code 6–7, on/off 8–9, operation mode 10–11, ventilation mode 12–13,
        /// ventilation amount 14–15, enable/disable temperature 16–19, room temperature 20–23,
        /// setpoint 24–27, then fan speed, fan direction and filter sign at 28–30. The set-status
        /// frame uses a different layout.
        /// </summary>
        public ref struct StatusFrameParser
        {
            public const int FrameLength = 32;

            public uint Address { get; set; }
            public ushort Status { get; set; }
            public ushort MalfunctionCode { get; set; }
            public ushort OnOffState { get; set; }
            public ushort OperationMode { get; set; }
            public ushort VentilationMode { get; set; }
            public ushort VentilationAmount { get; set; }
            public uint EnableDisableTemperature { get; set; }
            public float RoomTemperature { get; set; }
            public float SetTemperature { get; set; }
            public byte FanSpeed { get; set; }
            public byte FanDirection { get; set; }
            public byte FilterSign { get; set; }

            public bool SetValueFromStatusFrame(ReadOnlySpan<byte> statusFrame)
            {
                // A frame shorter than 32 bytes returns false and leaves the previous values in
                // place.
                if (statusFrame.Length < FrameLength)
                {
                    return false;
                }

                bool status;
                Address = FastBitConverter.ReadLoHiUint32(statusFrame.Slice(0, 4), out status);
                Status = FastBitConverter.ReadLoHiUInt16(statusFrame.Slice(4, 2), out status);
                MalfunctionCode = FastBitConverter.ReadLoHiUInt16(statusFrame.Slice(6, 2), out status);
                OnOffState = FastBitConverter.ReadLoHiUInt16(statusFrame.Slice(8, 2), out status);
                OperationMode = FastBitConverter.ReadLoHiUInt16(statusFrame.Slice(10, 2), out status);
                VentilationMode = FastBitConverter.ReadLoHiUInt16(statusFrame.Slice(12, 2), out status);
                VentilationAmount = FastBitConverter.ReadLoHiUInt16(statusFrame.Slice(14, 2), out status);
                EnableDisableTemperature = FastBitConverter.ReadLoHiUint32(statusFrame.Slice(16, 4), out status);
                RoomTemperature = FastBitConverter.ReadLoHiFloat32(statusFrame.Slice(20, 4), ref status);
                SetTemperature = FastBitConverter.ReadLoHiFloat32(statusFrame.Slice(24, 4), ref status);
                FanSpeed = statusFrame[28];
                FanDirection = statusFrame[29];
                FilterSign = statusFrame[30];
                return true;
            }
        }

        /// <summary>
        /// Thrown only by ReadNextFrames for a stream that ends early. The read methods catch it as
        /// a communication error rather than returning an error frame.
        /// </summary>
        private class ItcDriverReadException : Exception
        {
            public ItcDriverReadException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Keeps reading until the buffer is full or the stream reports its end with a read of 0.
        /// The returned count can be smaller than the buffer, so callers compare it with what they
        /// need.
        /// </summary>
        public static async ValueTask<int> ReadStreamAsync(Stream stream, Memory<byte> buffer, CancellationToken token = default)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                var readLength = await stream.ReadAsync(buffer.Slice(offset, buffer.Length - offset), token);
                if (readLength == 0)
                {
                    break;
                }

                offset += readLength;
            }

            return offset;
        }

        /// <summary>
        /// Reads the next chunk of whole frames into byte 0 of framesBuffer: as many as fit,
        /// limited to the frames left between frameOffset and frameCount. Once frameOffset reaches
        /// frameCount it returns empty memory. Example: with 32-byte frames, a 3104-byte buffer,
        /// 100 frames and frameOffset 97, it reads 3 × 32 = 96 bytes.
        /// </summary>
        public static async ValueTask<Memory<byte>> ReadNextFrames(Stream dataStream, int frameOffset, int frameCount, int frameLength, Memory<byte> framesBuffer, CancellationToken cancellationToken, INetServerSink serverSink, uint channelId)
        {
            if (frameOffset >= frameCount)
            {
                return Memory<byte>.Empty;
            }

            var frameCountPerRequest = framesBuffer.Length / frameLength;
            if (frameCountPerRequest <= 0)
            {
                throw new ArgumentException($"Buffer must be able to contain atleast single frame ({frameLength}B)", nameof(framesBuffer));
            }
            // From here the variable holds bytes, not frames: for property frames, 3104 / 84 = 36
            // frames becomes 3024 bytes.
            frameCountPerRequest = frameCountPerRequest * frameLength;

            var max = (frameCount - frameOffset) * frameLength;
            var intendedReadLength = Math.Min(frameCountPerRequest, max);

            var readLength = await ReadStreamAsync(dataStream, buffer: framesBuffer.Slice(0, intendedReadLength), token: cancellationToken);
            IPortMonitorDriverAccess portMonitorAccess;
            if (serverSink != null)
            {
                portMonitorAccess = serverSink.PortMonitorDriverAccess;
                if (portMonitorAccess != null)
                {
                    var responseItem = new PortMonitorDefinitionItem
                    {
                        ChannelId = channelId,
                        Tag = PortMonitorTag.ServerResponseRaw,
                        Timestamp = serverSink.UtcNow
                    };
                    // The bytes reach the port monitor before the length check, so a truncated
                    // chunk still shows up there.
                    AddToPortMonitor(portMonitorAccess, responseItem, framesBuffer.Slice(0, readLength));
                }
            }
            // A short read throws ItcDriverReadException with the byte counts, which the read
            // loops turn into a communication error.
            if (readLength != intendedReadLength)
            {
                throw new ItcDriverReadException($"Datastream ended prematurely, read {readLength}B (expected: {intendedReadLength}B)");
            }

            return framesBuffer.Slice(0, readLength);
        }

        /// <summary>
        /// Turns the memory into a read-only span and hands it to the port monitor by ref.
        /// </summary>
        private static void AddToPortMonitor(IPortMonitorDriverAccess portMonitorAccess, PortMonitorDefinitionItem item, Memory<byte> data)
        {
            var bytes = (ReadOnlySpan<byte>) data.Span;
            portMonitorAccess.AddDataToPortMonitor(item, ref bytes);
        }

        /// <summary>
        /// No connection is held between calls, because each request creates and disposes its own
        /// client, so stopping has nothing to release and completes at once.
        /// </summary>
        public Task Stop()
        {
            return Task.CompletedTask;
        }
    }
}
