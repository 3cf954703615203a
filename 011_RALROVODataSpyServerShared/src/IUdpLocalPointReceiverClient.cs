/*
 * Callback a UDP endpoint invokes for each relayed datagram, with source, destination and send
 * mode.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace RALROVO.DataSpy.Server.Shared
{
    public interface IUdpLocalPointReceiverClient
    {
        ValueTask DataReceived(Memory<byte> buffer, EndPoint sourceEndPoint, EndPoint destinationEndPoint, UdpTransmissionPacket.SendModeType sendMode);
    }

}
