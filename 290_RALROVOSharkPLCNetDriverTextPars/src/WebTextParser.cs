/*
 * Implements an HTTP text-parser driver in which write groups assemble the parts of a pending
 * request (headers, query arguments, body) and a paired ResponseBase read group sends it and
 * parses the reply. InitParsers collects each device's groups by device address and nonzero
 * pairing key into RequestAttachment objects. These hold the accumulated request parts and the
 * status, headers and stamp of the last response. WriteGroup serializes group values through the
 * group's message processor into the matching attachment. ReadRequest sends the request for
 * ResponseBase groups, while HeaderWriter reads parse a header of the stored response without any
 * network traffic. InitParsers must run before reads or writes with a pairing key, and SetChannel
 * before any send, because the attachment dictionary and the channel are assigned only there.
 */
using System;
using System.Buffers;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using RALROVO.Core.JPath.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.NetDriver.BasicChannels;
using RALROVO.SharkPLC.NetDriver.Shared;
using RALROVO.SharkPLC.NetDriver.TextParser.Evaluators;

namespace RALROVO.SharkPLC.NetDriver.TextParser
{
    public class WebTextParser : TextParserBase<WebTextParserSection, TextParserDeviceAddress, WebTextParserGroupAddress, TextParserVariableAddress>
    {
        public WebTextParser(IntegrationDriverSection driverSection, INetServerSink serverSink)
          : base(driverSection, serverSink)
        {
        }

        /// <summary>
        /// Runs base initialization and then rebuilds the attachment map. Only groups with a
        /// nonzero pairing key take part. The first ResponseBase group met for a key becomes that
        /// attachment's ResponseGroup, and later ones are ignored. HeaderWriter, ArgumentField and
        /// RequestPayload groups are registered as request parts only when they are
        /// WriteOnlyVariableGroup instances. Because the device address is part of the key, two
        /// devices that both use pairing key 1 get separate attachments.
        /// </summary>
        protected override void InitParsers(TextParserBaseSection fileDriverSection)
        {
            base.InitParsers(fileDriverSection);
            // The map is recreated on every call, so attachments from an earlier configuration do
            // not survive re-initialization.
            m_RequestAttachments = new Dictionary<(TextParserDeviceAddress, byte), RequestAttachment>();
            foreach (IntegrationDevice device in ((IntegrationDriverSection)fileDriverSection).Devices)
            {
                // TryParse has to pass ByDeviceIdGetter mapper parameters when creating addresses - otherwise, this cast fails              
                if (device.DeviceAddress is not TextParserDeviceAddress deviceAddress)
                {
                    // Devices whose address is not a TextParserDeviceAddress get no attachments,
                    // and all of their groups are skipped.
                    continue;
                }
                foreach (VariableGroup group in device.VariableGroups)
                {
                    // TryParse passes ByDeviceIdGetter parameters now
                    if (group.GroupAddress is WebTextParserGroupAddress groupAddress && groupAddress.PairingKey != 0)
                    {
                        // The attachment is created on the first group seen for this key, whatever
                        // its type. A key used only by a ResponseBase group therefore still gets
                        // an attachment, and that attachment has no parts.
                        if (!m_RequestAttachments.TryGetValue((deviceAddress, groupAddress.PairingKey), out RequestAttachment? requestAttachment))
                        {
                            m_RequestAttachments[(deviceAddress, groupAddress.PairingKey)] = requestAttachment = new RequestAttachment();
                        }
                        switch (groupAddress.WebGroupType)
                        {
                            case WebGroupType.ResponseBase:
                                // Keeps the first ResponseBase group for the key; duplicates leave
                                // it unchanged.
                                if (requestAttachment.ResponseGroup == null)
                                {
                                    requestAttachment.ResponseGroup = groupAddress;
                                }
                                break;
                            case WebGroupType.HeaderWriter:
                            case WebGroupType.ArgumentField:
                            case WebGroupType.RequestPayload:
                                // HeaderWriter groups that are read-only, and therefore read
                                // response headers, are not registered as parts. This means they
                                // never hold back CanSendRequest.
                                if (group is WriteOnlyVariableGroup)
                                {
                                    requestAttachment.RegisterWriteGroupPart(group, groupAddress);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logging is optional: without an ILoggerFactory on the sink, no logger is created and
        /// null is returned.
        /// </summary>
        protected override ILogger? CreateLogger(INetServerSink serverSink)
        {
            if (serverSink.LoggerFactory is ILoggerFactory loggerFactory)
            {
                return loggerFactory.CreateLogger<WebTextParser>();
            }
            return null;
        }

        /// <summary>
        /// CreateClient later casts the stored channel to TcpClientChannel to read Host, Port and
        /// SSL options, so only that channel type is accepted. Channels that are not stream
        /// channels at all fail with ArgumentException. Other stream channel types fail with
        /// NotImplementedException.
        /// </summary>
        public override void SetChannel(INetChannel channel)
        {
            if (channel is not NetReadWriteStreamChannel)
            {
                throw new ArgumentException("Channel must be a NetReadWriteStreamChannel");
            }
            if (channel is not TcpClientChannel)
            {
                throw new NotImplementedException("TODO: TcpClientChannel je potrebny pro parametry Host, Port a SSL validace");
            }
            m_Channel = (NetReadWriteStreamChannel)channel;
        }

        /// <summary>
        /// Decodes the incoming values into a GroupContext and serializes them with the group's
        /// message processor. The result is stored in the paired attachment: a HeaderWriter result
        /// becomes a request header, an ArgumentField result a query argument, and a RequestPayload
        /// result the body. Nothing is sent here; the ResponseBase read sends the assembled
        /// request. A response with error flag false is returned only when the part was stored and
        /// marked written.
        /// </summary>
        public override async ValueTask<CommunicationFrame> WriteGroup(uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
        {
            if (!TryResolveGroup(deviceId, groupId, out WriteOnlyVariableGroup? group, out TextParserDeviceAddress? deviceAddress, out WebTextParserGroupAddress? groupAddress, out ErrorCode errorCode))
            {
                return CommunicationFrame.CreateError(Function.WriteValue, errorCode, buffer);
            }
            GroupContext<WebTextParserGroupAddress, TextParserVariableAddress> groupContext = new GroupContext<WebTextParserGroupAddress, TextParserVariableAddress>(group);
            // Set variables from DataValueParts
            groupContext.SetValuesFromWriteFrame(buffer.Span.Slice(valueOffset));
            // sendStamp is taken before serialization and recorded in the part node. startStamp,
            // taken later, goes into the response frame.
            DateTime sendStamp = m_ServerSink.UtcNow;
            byte pairingKey = groupAddress.PairingKey;
            RequestAttachment? requestAttachment = null;
            switch (groupAddress.WebGroupType)
            {
                case WebGroupType.HeaderWriter:
                case WebGroupType.ArgumentField:
                case WebGroupType.RequestPayload:
                    // find PairingKey attachment
                    if (pairingKey == 0 || !m_RequestAttachments.TryGetValue((deviceAddress, pairingKey), out requestAttachment))
                    {
                        return CommunicationFrame.CreateError(Function.WriteValue, ErrorCode.InternalError, buffer);
                    }
                    break;
                default:
                    // Other group types cannot be written
                    return CommunicationFrame.CreateError(Function.WriteValue, ErrorCode.InternalError, buffer);
            }
            // Every failure path below returns before OnPartWritten, so a failed write never
            // counts toward CanSendRequest.
            DateTime startStamp = m_ServerSink.UtcNow;
            // Find MessageProcessor for the group and write the payload
            if (!TryWritePayload(groupContext, out int payloadLength, out IMemoryOwner<byte>? payloadBuffer))
            {
                return CommunicationFrame.CreateError(Function.WriteValue, ErrorCode.InternalError, buffer);
            }
            // Header and argument payloads are turned into strings. Their rented buffer is
            // disposed once decoded, because only the string is kept; RequestPayload keeps its
            // buffer instead. An ArgumentField value replaces any earlier value with the same
            // case-insensitive name, and an empty string later leaves that argument out of the
            // URL.
            if (groupAddress.WebGroupType == WebGroupType.HeaderWriter || groupAddress.WebGroupType == WebGroupType.ArgumentField)
            {
                // Convert to format for web
                string value;
                using (payloadBuffer)
                {
                    // Latin-1 maps each byte 0 to 255 to exactly one character, so every payload
                    // byte survives as one character of the header or argument value.
                    var encoding = Encoding.GetEncoding(28591); // Latin-1
                    try
                    {
                        value = encoding.GetString(payloadBuffer!.Memory.Span.Slice(0, payloadLength));
                    }
                    catch
                    {
                        // A decoding failure is reported with error flag true, and the part is not
                        // marked as written.
                        return CommunicationFrame.CreateWriteGroupResponse(true, startStamp, buffer);
                    }
                }
                // If header validation fails in Overlapped mode, the earlier value for that header
                // is removed; in other modes it stays. In both cases the write is reported with
                // error flag true and the part is not marked as written.
                if (groupAddress.WebGroupType == WebGroupType.HeaderWriter)
                {
                    // Try write header            
                    if (!requestAttachment!.TryWriteRequestHeader(groupAddress.HeaderName, value, clearOnFailure: groupAddress.ProcessingMode == WebGroupProcessingMode.Overlapped))
                    {
                        return CommunicationFrame.CreateWriteGroupResponse(true, startStamp, buffer);
                    }
                }
                else
                {
                    // No need for sync for use-group-once-per-request
                    // variable groups are not overlapped, so there's always only one ReadRequest/WriteGroup being processed at a time
                    requestAttachment!.RequestArguments[groupAddress.HeaderName] = value;
                }
            }
            else
            {
                // AttachRequest takes ownership of the rented buffer and disposes the previous
                // one. For that reason this method must not dispose payloadBuffer on this path.
                requestAttachment!.AttachRequest(payloadLength, payloadBuffer!);
            }
            // Every assigned group writes it's stamp to its parts - this is to space out valid request construction properly
            requestAttachment.OnPartWritten(groupAddress, sendStamp);
            return CommunicationFrame.CreateWriteGroupResponse(false, startStamp, buffer);
        }

        /// <summary>
        /// Rents a buffer of GetMaxContentSize bytes from the shared MemoryPool and lets the
        /// message processor serialize the group into it. On success the caller owns the buffer and
        /// must dispose it. On failure or exception, the finally block returns it to the pool,
        /// because rentedBuffer is still set. Without a message processor it returns false without
        /// renting. The pool may hand out more memory than requested, so payloadLength, not the
        /// buffer length, marks where the data ends.
        /// </summary>
        private static bool TryWritePayload(GroupContext<WebTextParserGroupAddress, TextParserVariableAddress> groupContext, out int payloadLength, out IMemoryOwner<byte>? buffer)
        {
            IMessageProcessor? messageProcessor = groupContext.GroupAddress.MessageProcessor;
            if (messageProcessor == null)
            {
                payloadLength = 0;
                buffer = null;
                return false;
            }
            MessageProcessorAdapter<WebTextParserGroupAddress, TextParserVariableAddress> messageProcessorAdapter = new MessageProcessorAdapter<WebTextParserGroupAddress, TextParserVariableAddress>(groupContext);
            int maxByteCount = messageProcessor.GetMaxContentSize(messageProcessorAdapter);
            // doLogicalOr comes from the parent WriteOnlyVariableGroup and defaults to false when
            // there is none.
            bool doLogicalOrOverlapped = groupContext.GroupAddress?.FindParent<WriteOnlyVariableGroup>()?.DoLogicalOrOverlapped ?? false;
            IMemoryOwner<byte>? rentedBuffer = buffer = MemoryPool<byte>.Shared.Rent(maxByteCount);
            try
            {
                if (messageProcessor.Write(buffer.Memory.Span, out payloadLength, doLogicalOr: doLogicalOrOverlapped, adapter: messageProcessorAdapter))
                {
                    // The buffer is handed over to the caller
                    rentedBuffer = null;
                    return true;
                }
            }
            finally
            {
                // Runs on every exit. It disposes only when the write failed or threw, because
                // success clears rentedBuffer first.
                rentedBuffer?.Dispose();
            }
            payloadLength = 0;
            buffer = null;
            return false;
        }

        /// <summary>
        /// Only ResponseBase groups perform HTTP traffic; HeaderWriter reads go to
        /// ProcessHeaderReader, and all other types fail. For ResponseBase, the method builds a
        /// client and request from the device path and merges the attachment's arguments, headers
        /// and body. It then sends the request, stores the response in the attachment for later
        /// header reads and fills the metadata variables. The body is parsed only when the status
        /// matches ExpectedStatusCode.
        /// </summary>
        protected override async ValueTask<CommunicationFrame> ReadRequest(TextParserDeviceAddress deviceAddress, TextParserGroupAddress _groupAddress, ReadOnlyVariableGroup readGroup, byte protocolVersion, Memory<byte> buffer)
        {
            var groupAddress = (WebTextParserGroupAddress)_groupAddress;
            DateTime sentStamp = m_ServerSink.UtcNow;
            bool communicationError = false;
            // No cancellation token is supplied, so body reading is never cancelled from here.
            // Cancellation can still come from the HttpClient timeout.
            CancellationToken token = CancellationToken.None;
            GroupContext<WebTextParserGroupAddress, TextParserVariableAddress> groupContext = new GroupContext<WebTextParserGroupAddress, TextParserVariableAddress>(readGroup);
            RequestAttachment? requestAttachment = null;
            byte pairingKey = groupAddress.PairingKey;
            // Pairing key 0 never has an attachment, so such a request goes out with no arguments,
            // custom headers or body.
            if (pairingKey != 0)
            {
                m_RequestAttachments.TryGetValue((deviceAddress, pairingKey), out requestAttachment);
            }
            // Determine GroupType for the group
            switch (groupAddress.WebGroupType)
            {
                // With no attachment, CanSendRequest evaluates to null rather than false, so the
                // request is sent without waiting for any parts.
                case WebGroupType.ResponseBase:
                    // The request is sent only when all of its written parts are ready
                    if (requestAttachment?.CanSendRequest() is false)
                    {
                        return CommunicationFrame.CreateError(Function.ReadFrame, ErrorCode.InternalError, buffer);
                    }
                    break;
                case WebGroupType.HeaderWriter:
                    // Header groups read the response stored in the attachment by the ResponseBase group
                    return await ProcessHeaderReader(deviceAddress, groupAddress, groupContext, requestAttachment, protocolVersion, buffer);
                default:
                    // Other group types cannot be read
                    return CommunicationFrame.CreateError(Function.ReadFrame, ErrorCode.InternalError, buffer);
            }

            // An HttpClient timeout raises OperationCanceledException. That still produces a
            // normal read-group response, with the error flag set and metadata possibly already
            // filled. Any other exception produces an error frame instead.
            try
            {
                using HttpClient httpClient = CreateClient(deviceAddress);

                using HttpRequestMessage request = CreateEmptyRequest(deviceAddress, groupAddress);
                // Stays empty when there is no attachment. AttachToRequest replaces it with the
                // body only when the request group allows port monitoring.
                ReadOnlyMemory<byte> portMonitorData = ReadOnlyMemory<byte>.Empty;
                requestAttachment?.AttachToRequest(request, out portMonitorData);

                // Runs after the attachment's headers are added, so a User-Agent written by a
                // HeaderWriter part takes precedence over the default.
                EnsureDefaultRequestHeaders(request);

                using HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

                // sentStamp is overwritten once the response headers arrive. The frame timestamp,
                // the port monitor entry and the attachment's ResponseStamp therefore all mark the
                // time of receipt.
                sentStamp = m_ServerSink.UtcNow;

                IPortMonitorDriverAccess? portMonitorDriverAccess = m_ServerSink.PortMonitorDriverAccess;
                if (portMonitorDriverAccess != null)
                {
                    PortMonitorDefinitionItem portMonitorDefinitionItem = new()
                    {
                        ChannelId = PortMonitorChannelId,
                        Tag = PortMonitorTag.WriteData,
                        Timestamp = sentStamp,
                    };
                    portMonitorDriverAccess.AddDataToPortMonitor(portMonitorDefinitionItem, portMonitorData.Span);
                }

                // The response is stored before the status code is checked, so header readers also
                // see responses with an unexpected status.
                requestAttachment?.OnResponseReceived(response, sentStamp);

                // A missing Content-Length, as with a chunked body, is treated as 0. The value is
                // clamped to the UInt16 range of the metadata variable, so 70000 becomes 65535.
                long length = response.Content.Headers.ContentLength ?? 0;
                if (length > 0xffff) length = 0xffff;
                else if (length < 0) length = 0;
                GroupMetadata groupMetadata = GetGroupMetadata(groupAddress);

                ProcessMetadataVariables(groupContext, response.StatusCode, length, groupMetadata);

                // An ExpectedStatusCode of 0 accepts any status. If 200 is expected and the
                // response is 404, the group is marked bad, but the status and length variables
                // already hold 404 and the length.
                if (groupAddress.ExpectedStatusCode == 0 || (ushort)response.StatusCode == groupAddress.ExpectedStatusCode)
                {
                    using Stream contentStream = await response.Content.ReadAsStreamAsync();
                    // The shared frame buffer bounds what is read: body bytes beyond its length
                    // are neither read nor parsed.
                    int streamBytesRead = await ReadStreamAsync(contentStream, m_FrameBuffer, token);

                    communicationError = ProcessReadGroup(groupAddress, groupContext, groupMetadata, m_FrameBuffer.Slice(0, streamBytesRead), sentStamp);
                }
                else
                {
                    // Unexpected status code - setting the group as bad
                    communicationError = true;
                }
            }
            catch (OperationCanceledException)
            {
                // When the program is closing we need to release this thread as quickly as possible
                communicationError = true;
            }
            catch (System.Exception)
            {
                // prevent system termination in case of some unexpected error
                return CommunicationFrame.CreateError(Function.ReadFrame, ErrorCode.InternalError, buffer);
            }
            return CommunicationFrame.CreateReadGroupResponse(communicationError, sentStamp, protocolVersion, buffer, groupContext.SerializationInfos);
        }

        /// <summary>
        /// Writes the status code and content length into variables of those two types and leaves
        /// all other variables untouched. The loop is skipped entirely when the group metadata
        /// reports no metadata variables.
        /// </summary>
        private static void ProcessMetadataVariables(GroupContext<WebTextParserGroupAddress, TextParserVariableAddress> context, HttpStatusCode statusCode, long contentLength, GroupMetadata groupMetadata)
        {
            if (groupMetadata.HasMetadataVariables)
            {
                for (int i = 0; i < context.Addresses.Length; i++)
                {
                    switch (context.Addresses[i].Type)
                    {
                        case TextParserVariableType.WebResponseDataLength:
                            context.SerializationInfos[i].UInt16Value = (UInt16)contentLength;
                            break;
                        case TextParserVariableType.WebResponseStatusCode:
                            context.SerializationInfos[i].UInt16Value = (UInt16)statusCode;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// First logs the payload to the port monitor, as an empty span when the group is not
        /// monitor-visible. It then parses the payload with the group's message processor if one is
        /// set, or otherwise with its text evaluator. It returns true when the group must be marked
        /// bad: the processor read failed, no evaluator exists, the formula found no match, or
        /// WriteValueFromEvaluator flagged an error.
        /// </summary>
        private bool ProcessReadGroup(WebTextParserGroupAddress groupAddress, GroupContext<WebTextParserGroupAddress, TextParserVariableAddress> context, GroupMetadata groupMetadata, ReadOnlyMemory<byte> payload, DateTime receiveStamp)
        {
            bool communicationError = false;

            IPortMonitorDriverAccess? portMonitorDriverAccess = m_ServerSink.PortMonitorDriverAccess;
            if (portMonitorDriverAccess != null)
            {
                PortMonitorDefinitionItem portMonitorDefinitionItem = new()
                {
                    ChannelId = PortMonitorChannelId,
                    Tag = PortMonitorTag.ReadData,
                    Timestamp = receiveStamp,
                };
                portMonitorDriverAccess.AddDataToPortMonitor(portMonitorDefinitionItem, groupAddress.PortMonitorVisible ? payload.Span : []);
            }
            IMessageProcessor? messageProcessor = groupAddress.MessageProcessor;
            if (messageProcessor is not null)
            {
                MessageProcessorAdapter<WebTextParserGroupAddress, TextParserVariableAddress> messageProcessorAdapter = new MessageProcessorAdapter<WebTextParserGroupAddress, TextParserVariableAddress>(context);
                communicationError = !messageProcessor.Read(payload.Span, out _, adapter: messageProcessorAdapter);
            }
            else
            {
                if (TryGetEvaluator(groupAddress, out TextEvaluatorBase processor))
                {
                    if (processor.ProcessFormula(payload, groupMetadata.MaxMatchCount, groupMetadata.CheckOverlap, out _))
                    {
                        for (int i = 0; i < context.Addresses.Length; i++)
                        {
                            TextParserVariableAddress variableAddress = context.Addresses[i];
                            // Only value variable types (ParserValue_Uint8..Max_ParserValue) are filled
                            // from the evaluator; metadata variables such as status code and data
                            // length were set earlier and are skipped.
                            if (variableAddress.Type >= TextParserVariableType.ParserValue_Uint8 && variableAddress.Type <= TextParserVariableType.Max_ParserValue)
                            {
                                WriteValueFromEvaluator(processor, variableAddress, context.SerializationInfos[i], ref communicationError);
                            }
                        }
                    }
                    else
                    {
                        // Failure, did not find match - setting the group as bad
                        communicationError = true;
                    }
                    // Cleanup runs after both the matched and the unmatched path, so the evaluator
                    // starts fresh on the next read.
                    processor.Cleanup();
                }
                else
                {
                    // No evaluator for the group - setting the group as bad
                    communicationError = true;
                }
            }

            return communicationError;
        }

        /// <summary>
        /// Sends nothing. It parses the header named HeaderName from the last response that the
        /// paired ResponseBase group stored in the attachment. The header's values are Latin-1
        /// encoded back to back into the frame buffer with no separator, so values "a" and "bc"
        /// become "abc" with length 3. A header that does not fit in the buffer, a missing header,
        /// or a missing attachment marks the group bad. In those cases the stamp stays
        /// DateTime.MinValue unless the header was found.
        /// </summary>
        private ValueTask<CommunicationFrame> ProcessHeaderReader(TextParserDeviceAddress deviceAddress, WebTextParserGroupAddress groupAddress, GroupContext<WebTextParserGroupAddress, TextParserVariableAddress> context, RequestAttachment? attachment, byte protocolVersion, Memory<byte> buffer)
        {
            DateTime responseStamp = DateTime.MinValue;
            bool communicationError = false;
            Span<byte> frameBuffer = m_FrameBuffer.Span;
            // Response headers are cleared on every response, so a header missing from the latest
            // response fails here even if an earlier response carried it.
            if (attachment != null && attachment.TryGetResponseHeader(groupAddress.HeaderName, out string[]? values))
            {
                responseStamp = attachment.ResponseStamp;
                Encoding encoding = Encoding.GetEncoding(28591); // Latin-1
                int headerLength = 0;
                for (int i = 0; i < values!.Length; i++)
                {
                    // Header values are joined into the frame buffer
                    if (!encoding.TryGetBytes(values[i], frameBuffer.Slice(headerLength), out int bytesWritten))
                    {
                        communicationError = true;
                        break;
                    }
                    headerLength += bytesWritten;
                }
                if (!communicationError)
                {
                    GroupMetadata groupMetadata = GetGroupMetadata(groupAddress);
                    // The length reported as metadata is the number of encoded header bytes. The
                    // status code is the one of the stored response.
                    ProcessMetadataVariables(context, attachment.StatusCode, headerLength, groupMetadata);
                    communicationError = ProcessReadGroup(groupAddress, context, groupMetadata, m_FrameBuffer.Slice(0, headerLength), responseStamp);
                }
            }
            else
            {
                // No response header available
                communicationError = true;
            }
            return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateReadGroupResponse(communicationError, responseStamp, protocolVersion, buffer, context.SerializationInfos));
        }

        /// <summary>
        /// Holds the shared state for one device and pairing key. On the write side it keeps
        /// request headers (message and content kept apart), query arguments, the body buffer and
        /// one node per request part. On the read side it keeps the status, stamp and headers of
        /// the last response. Nothing in it is locked.
        /// </summary>
        private class RequestAttachment
        {
            // no need for lock as long as this is accessed from single thread at the time
            Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            /// <summary>
            /// Content-* headers must be set on HttpContent, not on the request, so they are stored
            /// apart and added to the body in AttachToRequest.
            /// </summary>
            Dictionary<string, string> m_RequestContentHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public Dictionary<string, string> RequestArguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public DateTime ResponseStamp;
            public HttpStatusCode StatusCode { get; private set; }
            /// <summary>
            /// Holds message and content headers of the last response in one case-insensitive map.
            /// A name present in both keeps the content header value, because content headers are
            /// copied second.
            /// </summary>
            public Dictionary<string, string[]> ResponseHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

            public WebTextParserGroupAddress? RequestGroup;
            public IMemoryOwner<byte>? RequestBuffer;
            public ReadOnlyMemory<byte> RequestPayload;
            public WebTextParserGroupAddress? ResponseGroup;

            /// <summary>
            /// Counter counts successful writes of the part, and LastStamp records the stamp of the
            /// latest one. A default LastStamp means the part has never been written.
            /// </summary>
            private sealed class PartNode
            {
                public int Counter;
                public DateTime LastStamp;
            }

            /// <summary>
            /// Blocks sending while any OnceInResponse part has never been written or any
            /// Overlapped part has zero writes. Nothing in this class resets the counters or
            /// stamps. Once every such part has been written, all later sends are therefore
            /// allowed.
            /// </summary>
            public bool CanSendRequest()
            {
                foreach (var part in Parts)
                {
                    switch (part.Key.ProcessingMode)
                    {
                        case WebGroupProcessingMode.OnceInResponse:
                            if (part.Value.LastStamp == default)
                            {
                                // The request contains part that was not yet invoked
                                return false;
                            }
                            break;
                        case WebGroupProcessingMode.Overlapped:
                            if (part.Value.Counter == 0)
                            {
                                // This group didn't write anything yet, so trying to send the request might cause a later response to overwrite old data in ParseProgress. We can send this request after the group writes something to it.
                                return false;
                            }
                            break;
                        default:
                            // Other modes do not block sending
                            break;
                    }
                }
                return true;
            }

            /// <summary>
            /// Used only to make a relative request URI absolute so that UriBuilder accepts it. The
            /// host is dropped again when the relative form is restored from PathAndQuery.
            /// </summary>
            private static readonly Uri s_BaseUri = new Uri("http://test");

            /// <summary>
            /// Appends every non-empty argument as name=value, joined with '&amp;' to any existing
            /// query. This method applies no escaping of its own. For example, path "/api?x=1" with
            /// arguments id=5 and an empty tag gives the query "?x=1&amp;id=5". A body is always
            /// attached, empty when no payload was written, and the stored content and message
            /// headers are added to it and to the request.
            /// </summary>
            public void AttachToRequest(HttpRequestMessage request, out ReadOnlyMemory<byte> portMonitorData)
            {
                // Adding the arguments to the url
                if (this.RequestArguments.Count > 0)
                {
                    Uri rawUri = request.RequestUri!;
                    UriBuilder uriBuilder;
                    if (!rawUri.IsAbsoluteUri)
                    {
                        uriBuilder = new UriBuilder(new Uri(s_BaseUri, rawUri));
                    }
                    else
                    {
                        uriBuilder = new UriBuilder(rawUri);
                    }

                    // Iterate through each argument in the dictionary
                    foreach (var argument in this.RequestArguments)
                    {
                        if (!string.IsNullOrEmpty(argument.Value))
                        {
                            // Append the argument to the query string
                            if (!string.IsNullOrEmpty(uriBuilder.Query))
                                uriBuilder.Query += "&";

                            uriBuilder.Query += $"{argument.Key}={argument.Value}";
                        }
                    }

                    // Restore the modified URI back into the HttpRequestMessage
                    if (!rawUri.IsAbsoluteUri)
                    {
                        request.RequestUri = new Uri(uriBuilder.Uri.PathAndQuery, UriKind.Relative);
                    }
                    else
                    {
                        request.RequestUri = uriBuilder.Uri;
                    }
                }

                ReadOnlyMemory<byte> portMonitorData1 = RequestPayload;
                // Adding the body    
                HttpContent body = new ReadOnlyMemoryContent(portMonitorData1);
                foreach (var entry in m_RequestContentHeaders)
                {
                    body.Headers.Add(entry.Key, entry.Value);
                }
                foreach (var header in m_RequestHeaders)
                {
                    request.Headers.Add(header.Key, header.Value);
                }

                portMonitorData = RequestGroup?.PortMonitorVisible == true ? portMonitorData1 : ReadOnlyMemory<byte>.Empty;
                request.Content = body;
            }

            /// <summary>
            /// Replaces the stored stamp, status and headers with those of this response, so
            /// nothing from an earlier response remains.
            /// </summary>
            public void OnResponseReceived(HttpResponseMessage response, DateTime requestStamp)
            {
                this.ResponseStamp = requestStamp;
                this.StatusCode = (HttpStatusCode)response.StatusCode;
                if (ResponseHeaders != null)
                {
                    ResponseHeaders.Clear();
                    foreach (var kvp in response.Headers)
                    {
                        ResponseHeaders[kvp.Key] = kvp.Value.ToArray();
                    }
                    foreach (var kvp in response.Content.Headers)
                    {
                        ResponseHeaders[kvp.Key] = kvp.Value.ToArray();
                    }
                }
            }

            /// <summary>
            /// The lookup is case-insensitive, matching the comparer of ResponseHeaders.
            /// </summary>
            public bool TryGetResponseHeader(string header, out string[]? values)
            {
                if (ResponseHeaders is Dictionary<string, string[]> headers)
                {
                    return headers.TryGetValue(header, out values);
                }
                values = null;
                return false;
            }

            /// <summary>
            /// Disposes the previously held buffer before storing the new one. The payload is
            /// sliced to the written length because pooled memory can be longer. The attachment
            /// keeps owning the buffer until the next payload write, and every later request body
            /// is built from this same memory.
            /// </summary>
            internal void AttachRequest(int payloadLength, IMemoryOwner<byte> payloadBuffer)
            {
                Interlocked.Exchange(ref RequestBuffer, null)?.Dispose();
                this.RequestPayload = payloadBuffer.Memory.Slice(0, payloadLength);
                this.RequestBuffer = payloadBuffer;
            }

            /// <summary>
            /// Writes of groups that were not registered as parts are ignored and never affect
            /// CanSendRequest.
            /// </summary>
            internal void OnPartWritten(WebTextParserGroupAddress groupAddress, DateTime timeStamp)
            {
                if (!Parts.TryGetValue(groupAddress, out PartNode? partNode))
                {
                    return;
                }
                partNode.Counter++;
                partNode.LastStamp = timeStamp;
            }

            Dictionary<WebTextParserGroupAddress, PartNode> Parts = [];
            /// <summary>
            /// Registering the same address again replaces its node with a fresh one, which resets
            /// its counter and stamp.
            /// </summary>
            internal void RegisterWriteGroupPart(VariableGroup group, WebTextParserGroupAddress groupAddress)
            {
                Parts[groupAddress] = new PartNode();
            }

            /// <summary>
            /// Validates the value, then stores it in the content or message header map as
            /// HeaderValidator decides. When clearOnFailure is set, an invalid value removes the
            /// earlier value so it is no longer sent. Otherwise the earlier value stays.
            /// </summary>
            internal bool TryWriteRequestHeader(string headerName, string value, bool clearOnFailure)
            {
                if (!HeaderValidator.IsValidHeaderValue(headerName, value, out bool isContentHeader))
                {
                    if (clearOnFailure)
                    {
                        if (isContentHeader)
                        {
                            m_RequestContentHeaders.Remove(headerName);
                        }
                        else
                        {
                            m_RequestHeaders.Remove(headerName);
                        }
                    }
                    return false;
                }
                if (isContentHeader)
                {
                    m_RequestContentHeaders[headerName] = value;
                }
                else
                {
                    m_RequestHeaders[headerName] = value;
                }
                return true;
            }

            /// <summary>
            /// Tests a name and value by adding them to scratch header collections and removing
            /// them again. HttpHeaders.Add throws for malformed values and for names used on the
            /// wrong kind of collection, and that exception becomes a false result. Names in the
            /// content set are checked against content headers, all other names against request
            /// headers.
            /// </summary>
            static class HeaderValidator
            {
                static readonly FrozenSet<string> m_ContentHeaderNames = new[]
                {
                    "Content-Disposition",
                    "Content-Encoding",
                    "Content-Language",
                    "Content-Length",
                    "Content-Location",
                    "Content-MD5",
                    "Content-Range",
                    "Content-Security-Policy",
                    "Content-Security-Policy-Report-Only",
                    "Content-Type"
                }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

                /// <summary>
                /// Shared by all callers and locked while used, because HttpHeaders is not safe for
                /// concurrent modification. Only the header collections are kept after their
                /// message and content objects are disposed.
                /// </summary>
                static readonly HttpRequestHeaders m_RequestHeaderGuard;
                static readonly HttpContentHeaders m_ContentHeaderGuard;

                static HeaderValidator()
                {
                    using var requestLabel = new HttpRequestMessage();
                    m_RequestHeaderGuard = requestLabel.Headers;
                    using var readOnlyMemoryContent = new ReadOnlyMemoryContent(ReadOnlyMemory<byte>.Empty);
                    m_ContentHeaderGuard = readOnlyMemoryContent.Headers;
                }

                public static bool IsContentHeader(string headerName) => m_ContentHeaderNames.Contains(headerName);
                /// <summary>
                /// Returns false with isContentHeader false for an empty or null name or a null
                /// value. Name matching against the content set ignores case, so "content-type" and
                /// "Content-Type" are both validated as content headers. A name like "X-Id" is
                /// validated as a request header.
                /// </summary>
                public static bool IsValidHeaderValue(string headerName, string value, out bool isContentHeader)
                {
                    isContentHeader = false;
                    if (string.IsNullOrEmpty(headerName) || value == null)
                    {
                        return false;
                    }
                    if (m_ContentHeaderNames.TryGetValue(headerName, out string? key))
                    {
                        isContentHeader = true;
                        lock (m_ContentHeaderGuard)
                        {
                            try
                            {
                                m_ContentHeaderGuard.Add(headerName, value);
                            }
                            catch
                            {
                                return false;
                            }
                            m_ContentHeaderGuard.Remove(headerName);
                        }
                    }
                    else
                    {
                        lock (m_RequestHeaderGuard)
                        {
                            try
                            {
                                m_RequestHeaderGuard.Add(headerName, value);
                            }
                            catch
                            {
                                return false;
                            }
                            m_RequestHeaderGuard.Remove(headerName);
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Null until InitParsers assigns it.
        /// </summary>
        Dictionary<(TextParserDeviceAddress, byte), RequestAttachment> m_RequestAttachments = null!;

        /// <summary>
        /// Static, so it is shared by every driver instance and guarded by a lock in GetHttpMethod.
        /// It gains one entry per distinct custom method name, compared case-sensitively.
        /// </summary>
        private static Dictionary<string, HttpMethod> m_MethodCache = new();

        /// <summary>
        /// Builds the base address from the channel's host and port, using https when SSL is on and
        /// http otherwise. The device path is split at its first '?': "/data?x=1" becomes path
        /// "/data" and query "?x=1". A new client is taken from the sink's IHttpClientFactory for
        /// each request, chosen by the channel's SSL options. The timeout is CommunicationTimeout
        /// in milliseconds; a value of 0 makes the Timeout setter throw, which ReadRequest turns
        /// into an error frame.
        /// </summary>
        private HttpClient CreateClient(TextParserDeviceAddress deviceAddress)
        {
            TcpClientChannel photo = (TcpClientChannel)m_Channel!;
            UriBuilder uriBuiller = new UriBuilder();
            uriBuiller.Host = photo.Host;
            uriBuiller.Port = photo.Port;
            uriBuiller.Scheme = photo.Ssl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            // Path is firstly applied here (after connection channel settings) and can be overriden later by RoHeaderAccess
            int index = deviceAddress.Path.IndexOf('?');
            if (index > -1)
            {
                uriBuiller.Path = deviceAddress.Path.Substring(0, index);
                uriBuiller.Query = deviceAddress.Path.Substring(index);
            }
            else
            {
                uriBuiller.Path = deviceAddress.Path;
            }
            HttpClient httpClient = photo.Ssl && !photo.ValidateCertificate
                ? m_ServerSink.HttpClientFactory.CreateClient("SSL-unchecked")
                : m_ServerSink.HttpClientFactory.CreateClient();
            httpClient.BaseAddress = uriBuiller.Uri;
            httpClient.Timeout = TimeSpan.FromMilliseconds(deviceAddress.CommunicationTimeout);
            return httpClient;
        }

        /// <summary>
        /// Loops because ReadAsync may return fewer bytes than asked for. It stops at end of stream
        /// or when the buffer is full. For a 10240-byte buffer and a 25000-byte body, it returns
        /// 10240 and leaves the rest unread. An empty buffer returns 0 without reading.
        /// </summary>
        public static async ValueTask<int> ReadStreamAsync(Stream stream, Memory<byte> buffer, CancellationToken token = default)
        {
            int totalBytesRead = 0;
            while (totalBytesRead < buffer.Length)
            {
                var res = await stream.ReadAsync(buffer.Slice(totalBytesRead, buffer.Length - totalBytesRead), token);
                if (res == 0)
                {
                    break;
                }
                totalBytesRead += res;
            }
            return totalBytesRead;
        }

        /// <summary>
        /// Creates empty request with method, as is specified in the configuration bound group address
        /// </summary>        
        /// <param name="deviceAddress">device address that is bound to the parent variable group</param>
        /// <param name="groupAddress">group address that has the WebGroupType.ResponseBase</param>     
        static HttpRequestMessage CreateEmptyRequest(TextParserDeviceAddress deviceAddress, WebTextParserGroupAddress groupAddress)
        {
            // The request URI is the device path as a string. It is resolved against the client's
            // BaseAddress when sent. Headers are cleared so that only the attachment's headers and
            // the defaults are sent.
            HttpRequestMessage request = new HttpRequestMessage(method: GetHttpMethod(groupAddress.HttpMethodType, groupAddress.CustomHttpMethodName), requestUri: deviceAddress.Path);

            request.Headers.Clear();
            return request;
        }

        /// <summary>
        /// Adds default values of required headers
        /// </summary>        
        /// <param name="request">request to complete</param>
        static void EnsureDefaultRequestHeaders(HttpRequestMessage request)
        {
            // Adds the default User-Agent only when none is set yet. For this reason it must run
            // after the attachment's headers are added.
            if (!request.Headers.Contains("User-Agent"))
            {
                request.Headers.Add("User-Agent", "CaldelioRT/1.0");
            }
        }

        /// <summary>
        /// Maps the enum to the shared HttpMethod instances. CUSTOM reuses one cached instance per
        /// name. An unknown value throws NotImplementedException, which ReadRequest catches and
        /// turns into an error frame, since the request is built inside its try block.
        /// </summary>
        static HttpMethod GetHttpMethod(HttpMethodType methodType, string customMethodName)
        {
            switch (methodType)
            {
                case HttpMethodType.DELETE:
                    return HttpMethod.Delete;
                case HttpMethodType.POST:
                    return HttpMethod.Post;
                case HttpMethodType.GET:
                    return HttpMethod.Get;
                case HttpMethodType.TRACE:
                    return HttpMethod.Trace;
                case HttpMethodType.PUT:
                    return HttpMethod.Put;
                case HttpMethodType.OPTIONS:
                    return HttpMethod.Options;
                case HttpMethodType.HEAD:
                    return HttpMethod.Head;
                case HttpMethodType.CUSTOM:
                    lock (m_MethodCache)
                    {
                        if (!m_MethodCache.TryGetValue(customMethodName, out HttpMethod? method))
                        {
                            method = new HttpMethod(customMethodName);
                            m_MethodCache.Add(customMethodName, method);
                        }
                        return method;
                    }
                default:
                    throw new NotImplementedException($"Unknown type of http method: {methodType}");
            }
        }
    }
}
