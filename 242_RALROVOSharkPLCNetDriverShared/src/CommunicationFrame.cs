using System;
using System.Buffers.Binary;
using System.Text;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    /// <summary>
    /// One frame of the net-driver protocol over the bytes that hold it: a 2-byte function code, a
    /// 4-byte body length and the body, all big-endian (see <see cref="FrameReader"/>). A response
    /// carries its request's function code with <see cref="Function.OkResponseMask"/> or, with a
    /// one-byte <see cref="ErrorCode"/> body, <see cref="Function.ErrorResponseMask"/>. The Create
    /// methods build a response at the start of the given buffer.
    /// </summary>
    public readonly struct CommunicationFrame
    {
        private const int HeaderLength = 6;

        public CommunicationFrame(Memory<byte> frameData)
        {
            FrameData = frameData;
        }

        public Memory<byte> FrameData { get; }

        public Function Function => (Function)BinaryPrimitives.ReadUInt16BigEndian(FrameData.Span);

        public Span<byte> Payload => FrameData.Span.Slice(HeaderLength);

        private static CommunicationFrame Create(Function function, int bodyLength, Memory<byte> buffer)
        {
            BinaryPrimitives.WriteUInt16BigEndian(buffer.Span, (ushort)function);
            BinaryPrimitives.WriteUInt32BigEndian(buffer.Span.Slice(2), (uint)bodyLength);
            return new CommunicationFrame(buffer.Slice(0, HeaderLength + bodyLength));
        }

        private static Function Ok(Function function) => (Function)((ushort)function | (ushort)Function.OkResponseMask);

        public static CommunicationFrame CreateOk(Function function, Memory<byte> buffer) => Create(Ok(function), 0, buffer);

        public static CommunicationFrame CreateError(Function function, ErrorCode errorCode, Memory<byte> shortBuffer)
        {
            shortBuffer.Span[HeaderLength] = (byte)errorCode;
            return Create((Function)((ushort)function | (ushort)Function.ErrorResponseMask), 1, shortBuffer);
        }

        public static CommunicationFrame CreateInvalidFunction(Memory<byte> buffer) => Create(Function.InvalidFunction, 0, buffer);

        public static CommunicationFrame CreateInvalidVersion(Memory<byte> buffer) => Create(Function.InvalidVersion, 0, buffer);

        /// <summary>Body: the packet size the server takes (4 bytes).</summary>
        public static CommunicationFrame CreateSetChannelTypeResponse(uint maxPacketSize, Memory<byte> buffer)
        {
            BinaryPrimitives.WriteUInt32BigEndian(buffer.Span.Slice(HeaderLength), maxPacketSize);
            return Create(Ok(Function.SetChannelType), 4, buffer);
        }

        /// <summary>Body: image GUID (16 bytes), image unique id (4), server state (1), protocol version (1).</summary>
        public static CommunicationFrame CreateGetStatusResponse(Guid imageGuid, uint imageUniqueId, ServerState state, byte protocolVersion, Memory<byte> buffer)
        {
            var body = buffer.Span.Slice(HeaderLength);
            imageGuid.ToByteArray().CopyTo(body);
            BinaryPrimitives.WriteUInt32BigEndian(body.Slice(16), imageUniqueId);
            body[20] = (byte)state;
            body[21] = protocolVersion;
            return Create(Ok(Function.GetStatus), 22, buffer);
        }

        /// <summary>Body: the port-monitor records that fit.</summary>
        public static CommunicationFrame CreateGetPortMonitorRecordsResponse(INetDriverServer server, Memory<byte> buffer)
        {
            int length = server.FillDataFomPortMonitor(buffer.Span.Slice(HeaderLength));
            return Create(Ok(Function.GetPortMonitorRecords), length, buffer);
        }

        /// <summary>
        /// Body: communication error flag (1 byte), time stamp as UTC ticks (8), then the values, each
        /// stored at its own offset.
        /// </summary>
        public static CommunicationFrame CreateReadGroupResponse(bool commError, DateTime timestamp, byte protocolVersion, Memory<byte> shortBuffer, ReadOnlySpan<ValueWithSerializationInfo> serializationInfos)
        {
            var values = shortBuffer.Span.Slice(HeaderLength + 9);
            int valuesLength = 0;
            foreach (var info in serializationInfos)
            {
                if (info != null && info.StoreValue(values, out int dataLength))
                {
                    valuesLength = Math.Max(valuesLength, info.Offset + dataLength);
                }
            }
            WriteStatus(commError, timestamp, shortBuffer);
            return Create(Ok(Function.ReadGroup), 9 + valuesLength, shortBuffer);
        }

        /// <summary>Body: communication error flag (1 byte) and time stamp as UTC ticks (8).</summary>
        public static CommunicationFrame CreateWriteGroupResponse(bool commError, DateTime timestamp, Memory<byte> buffer)
        {
            WriteStatus(commError, timestamp, buffer);
            return Create(Ok(Function.WriteGroup), 9, buffer);
        }

        private static void WriteStatus(bool commError, DateTime timestamp, Memory<byte> buffer)
        {
            buffer.Span[HeaderLength] = commError ? (byte)1 : (byte)0;
            BinaryPrimitives.WriteInt64BigEndian(buffer.Span.Slice(HeaderLength + 1), timestamp.ToUniversalTime().Ticks);
        }

        /// <summary>Body: protocol version (1 byte), packet size (4), channel type (1).</summary>
        public void ParseChannelType(out byte version, out uint maxPacketSize, out ChannelType channelType)
        {
            var body = Payload;
            version = body[0];
            maxPacketSize = BinaryPrimitives.ReadUInt32BigEndian(body.Slice(1));
            channelType = (ChannelType)body[5];
        }

        /// <summary>Body: image format version (1 byte), image size (4).</summary>
        public void ParseUploadImageInit(out byte version, out int imageSize)
        {
            var body = Payload;
            version = body[0];
            imageSize = BinaryPrimitives.ReadInt32BigEndian(body.Slice(1));
        }

        /// <summary>Body: offset in the image (4 bytes), then the segment's bytes.</summary>
        public void ParseUploadImageSegment(out int offset, out ReadOnlySpan<byte> fragment)
        {
            var body = Payload;
            offset = BinaryPrimitives.ReadInt32BigEndian(body);
            fragment = body.Slice(4);
        }

        /// <summary>Body: commissioning mode flag (1 byte).</summary>
        public void ParseStartImage(out bool commissioningMode)
        {
            commissioningMode = Payload[0] != 0;
        }

        /// <summary>
        /// Body: key length (1 byte) and UTF-8 key, value type (1), then the value: a byte for
        /// Bool, 4 bytes for Sint32, or length (2) and UTF-8 text for String.
        /// </summary>
        public void ParseSendOemKeyValue(out string key, out OemParameterType valueType, out object value, out bool success)
        {
            var body = Payload;
            key = null;
            value = null;
            valueType = OemParameterType.Unspecified;
            success = false;
            if (body.Length < 1 || body.Length < 2 + body[0])
            {
                return;
            }
            key = Encoding.UTF8.GetString(body.Slice(1, body[0]).ToArray());
            valueType = (OemParameterType)body[1 + body[0]];
            var data = body.Slice(2 + body[0]);
            switch (valueType)
            {
                case OemParameterType.Bool when data.Length >= 1:
                    value = data[0] != 0;
                    break;
                case OemParameterType.Sint32 when data.Length >= 4:
                    value = BinaryPrimitives.ReadInt32BigEndian(data);
                    break;
                case OemParameterType.String when data.Length >= 2 && data.Length >= 2 + BinaryPrimitives.ReadUInt16BigEndian(data):
                    value = Encoding.UTF8.GetString(data.Slice(2, BinaryPrimitives.ReadUInt16BigEndian(data)).ToArray());
                    break;
                default:
                    return;
            }
            success = true;
        }

        /// <summary>Body: range low (2 bytes), range high (2), offset (2, signed), name format length (1) and UTF-8 text.</summary>
        public bool ParseSendSerialPortMapItem(out SerialPortMapNode mapItem)
        {
            var body = Payload;
            mapItem = default;
            if (body.Length < 7 || body.Length < 7 + body[6])
            {
                return false;
            }
            mapItem = new SerialPortMapNode
            {
                RangeLow = BinaryPrimitives.ReadUInt16BigEndian(body),
                RangeHigh = BinaryPrimitives.ReadUInt16BigEndian(body.Slice(2)),
                Offset = BinaryPrimitives.ReadInt16BigEndian(body.Slice(4)),
                NameFormat = Encoding.UTF8.GetString(body.Slice(7, body[6]).ToArray()),
            };
            return true;
        }
    }
}
