namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// receive packet from physical layer
    /// </summary>
    public delegate int BacnetReceiveFrom(byte[] packet, int offset, int maxLength);
}
