/*
 * Address kinds that GetAddressFromPacket picks from an address block's length byte. The aliases
 * overlap: BAC_NO_ADDR and BAC_LOCAL_ADDR both equal None, and BAC_REMOTE_ADDR and Remote both
 * equal LonTalkUnicast.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// BacnetNetAddressType
    /// </summary>
    public enum BacnetNetAddressType
    {
        Ethernet = 0,
        Arcnet = 1,
        MasterSlave = 2,
        LonTalkDomainBroadcast = 3,
        LonTalkMulticast = 4,
        LonTalkUnicast = 5,
        LonTalkNeuronId = 6,
        Broadcast = 7,
        None = 8,
        // The names the BACnet driver (031) uses.
        BAC_NO_ADDR = None, BAC_LOCAL_ADDR = None, BAC_BROADCAST = Broadcast, BAC_REMOTE_ADDR = LonTalkUnicast, Remote = BAC_REMOTE_ADDR

    }
}
