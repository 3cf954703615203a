namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Virtual Link Control messages
    /// </summary>
    public enum BacnetVlc
    {
        /// <summary>
        /// Codes are explicit and not in order; Forwarded, at 0x04, is below both originals.
        /// </summary>
        OrigUnicast = 0x0a,
        OrigBroadcast = 0x0b,
        Forwarded = 0x04,
        // The names the BACnet driver (031) uses.
        BvlcNpdu = OrigUnicast

    }
}
