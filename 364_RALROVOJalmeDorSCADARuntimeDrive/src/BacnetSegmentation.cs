namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// BacnetSegmemtation
    /// </summary>
    public enum BacnetSegmentation
    {
        /// <summary>
        /// Both is 0, not Transmit | Receive.
        /// </summary>
        Both = 0,
        Transmit = 1,
        Receive = 2,
        NoSegmentation = 3,
    }

    /// <summary>
    /// BacnetSegmemtationMaxSize
    /// </summary>
    public enum BacnetSegmentationMaxSize
    {
        // http://www.bacnet.org/Addenda/Add-135-2004v-8.htm
        bseg50 = 0,
        /// <summary>
        /// The value is a code, not the size: bseg480 is 3.
        /// </summary>
        bseg128 = 1,
        bseg206 = 2,
        bseg480 = 3,
        bseg1024 = 4,
        bseg1476 = 5,
        // The names the BACnet driver (031) uses.
        Size5 = bseg1476,
    }
}
