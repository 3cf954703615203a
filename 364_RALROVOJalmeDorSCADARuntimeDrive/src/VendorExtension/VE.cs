namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.VendorExtension
{
    /// <summary>
    /// Vendor Extension
    /// </summary>
    public class VE
    {
        /// <summary>
        /// Gets the name of the siemens property.
        /// </summary>
        public static string SiemensProperty(BacnetProperty property)
        {
            string siemens = "Siemens-";
            // Vendor property ids start at 3000, e.g. 3091 gives the prefix plus AccessPassword;
            // ids with no member print as digits.
            if ((int)property >= 3000)
            {
                return siemens + ((SiemensProps)property).ToString();
            }
            else
            {
                return property.ToString();
            }
        }
    }
}
