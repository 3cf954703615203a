namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// BacnetVendorId is a registered number representing a vendor of device. 
    /// You can see periodically refreshed list of these numbers, 
    /// http://bacnet.org/VendorID/VendorID.html, or send a request to bacnet.org.
    /// </summary>
    public enum VendorId
    {
        /// <summary>
        /// Registered vendor numbers; unlisted ids print as digits through ToString.
        /// </summary>
        ASHRAE = 0,
        Siemens_LaS = 7,
        Siemens = 9,
        Honeywell = 17,
        Oblerio = 222,
        CaldelioControlSystem = 384,
        UnipiTechnology = 1078,
        Cymerex = 1080
    }
}
