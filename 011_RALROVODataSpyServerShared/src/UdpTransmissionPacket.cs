/*
 * Describes a UDP transport packet that is either a control packet, such as a ping, or a data
 * packet carrying a payload between two endpoints. The constructor is private, so packets are
 * built only through the static factories. The factories fix Version at 0 and fill the fields that
 * do not apply to a packet's type with null or None.
 */
using System;
using System.Net;

namespace RALROVO.DataSpy.Server.Shared
{

    public readonly struct UdpTransmissionPacket
    {
        public enum PacketType : byte
        {
            Control = 0,
            Data = 1,
        }

        public enum ControlFunction : byte
        {
            None = 0,
            Ping = 1,
        }

        public enum Tag : byte
        {
            ControlFunction = 0,
            SourceEndPoint = 1,
            DestinationEndPoint = 2,
            SendMode = 3,
            Payload = 4
        }

        /// <summary>
        /// Flag values combine, so Broadcast | UseGateway is 0x81.
        /// </summary>
        [Flags]
        public enum SendModeType : byte
        {
            // Same values as sockets
            Direct = 0,
            /// <summary>
            /// Direct is 0, so it is the absence of flags and cannot be detected with HasFlag.
            /// </summary>
            Broadcast = 1,
            // Values for extending usage of transport layer
            // Use disjoined group of bits from OOB api
            UseGateway = 1 << 7
        }

        public readonly byte Version;
        public readonly PacketType Type;

        public readonly EndPoint SourceEndPoint;
        public readonly EndPoint DestinationEndPoint;
        public readonly SendModeType SendMode;
        public readonly ControlFunction CtrlFunction;

        /// <summary>
        /// For control packets the null array converts to a default, empty Memory&lt;byte&gt;.
        /// </summary>
        public readonly Memory<byte> Payload;

        UdpTransmissionPacket(byte version, PacketType packetType, Memory<byte> payload,
            EndPoint sourceEndPoint, EndPoint destinationEndpoint, SendModeType sendMode, ControlFunction controlFunction)
        {
            Version = version;
            Type = packetType;
            Payload = payload;
            SourceEndPoint = sourceEndPoint;
            DestinationEndPoint = destinationEndpoint;
            SendMode = sendMode;
            CtrlFunction = controlFunction;
        }

        public static UdpTransmissionPacket CreateControlPacket(ControlFunction function)
        {
            // Control packets have no endpoints and an empty payload, and they always use Direct
            // mode.
            return new UdpTransmissionPacket(0, PacketType.Control, null, null, null, SendModeType.Direct, function);
        }

        public static UdpTransmissionPacket CreatePingPacket()
        {
            return CreateControlPacket(ControlFunction.Ping);
        }

        public static UdpTransmissionPacket CreateDataPacket(Memory<byte> payload, EndPoint sourceEndPoint,
            EndPoint destinationEndPoint, SendModeType sendMode)
        {
            // Data packets always carry ControlFunction.None.
            return new UdpTransmissionPacket(0, PacketType.Data, payload, sourceEndPoint,
                destinationEndPoint, sendMode, ControlFunction.None);
        }
    }
}
