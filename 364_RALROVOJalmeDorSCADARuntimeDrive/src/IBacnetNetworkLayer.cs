/*
 * Network layer built on the IBacnetPhysicalLayer held in PhysicalLayer. It sends network-layer
 * messages to an address, or APDUs to a device with a priority. It receives APDU responses into a
 * caller's buffer, optionally also returning the sender's address.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Network Layer
    /// </summary>
    public interface IBacnetNetworkLayer
    {
        IBacnetPhysicalLayer PhysicalLayer { get; set; }

        bool ProcessingPackets { get; }

        int ApduAvailable { get; }

        int SendNetworkLayerMsg(BacnetNetworkAddress address, BacnetMessageType msgType, byte[] message, int messageLength);

        int SendApduMessage(BacnetDevice device, byte[] apdu, int packetLength, BacnetNPDUPriority messagePriority);

        int ReceiveApduResponse(byte[] apdu, int maxSize);

        int ReceiveApduResponse(byte[] apdu, int maxSize, out BacnetNetworkAddress bacnetAddress);
    }
}
