/*
 * Physical-layer contract held by the network layer's PhysicalLayer property. SendTo and
 * ReceiveFrom work on an offset and length within a caller's byte array, and Poll takes a TimeSpan
 * timeout.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Physical Layer
    /// </summary>
    public interface IBacnetPhysicalLayer
    {
        IBacnetPhysicalAddress OriginatorAddress { get; }

        void ClearInput();

        int SendTo(byte[] packet, int offset, int length, BacnetNetworkAddress address);

        int ReceiveFrom(byte[] packet, int offset, int maxLength);

        bool Poll(TimeSpan timeOut);
    }
}
