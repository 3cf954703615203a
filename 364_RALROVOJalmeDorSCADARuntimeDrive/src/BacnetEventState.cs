/*
 * Five event states numbered 0 to 4. The upper-case aliases reuse the first three values, so
 * ToString may print either name.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    public enum BacnetEventState
    {
        Normal = 0,
        Fault = 1,
        OffNormal = 2,
        HighLimit = 3,
        LowLimit = 4,
        // The names the BACnet driver (031) uses.
        EVENT_STATE_NORMAL = Normal, EVENT_STATE_FAULT = Fault, EVENT_STATE_OFFNORMAL = OffNormal

    }
}
