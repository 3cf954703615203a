namespace RALROVO.AlvoTix.HW.Interface.Editors.CommLynx
{
    /// <summary>
    /// An inverter found on the channel (a row of the special functions form's dgFoundBoxes): its kind
    /// and its network, subnet and address, from which the special tool makes its device tool.
    /// </summary>
    internal class CommLynxDevice
    {
        public CommLynxDeviceType DeviceType { get; set; }
        public byte Network { get; set; }
        public byte Subnet { get; set; }
        public byte Address { get; set; }
        public string ProductNumber { get; set; }
        public string SerialNumber { get; set; }
    }
}
