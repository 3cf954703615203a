namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Send packet
    /// </summary>
    public delegate int BacnetSendTo(byte[] packet, int offset, int length);
}
