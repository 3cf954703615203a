namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
    /// <summary>
    /// transportni vrstva komunikace SBus
    /// </summary>
    public enum SbusTransport
    {
        /// <summary>
        /// komunikace pres UDP
        /// </summary>
        UDP = 1,
        /// <summary>
        /// komunikace pres seriovou linku
        /// </summary>
        Serial = 2,
    }
}
