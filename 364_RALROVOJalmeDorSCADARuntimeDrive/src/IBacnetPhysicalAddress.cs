namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Physical Address
    /// </summary>
    public interface IBacnetPhysicalAddress
    {
        /// <summary>
        /// Returns the interface type, so callers copy an address without knowing its class.
        /// </summary>
        IBacnetPhysicalAddress Clone();
    }
}
