namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
    /// <summary>
    /// rezim driveru rozsireni sbus. parity/date
    /// </summary>
    public enum DriverMode
    {
        /// <summary>
        /// parity
        /// </summary>
        Parity,
        /// <summary>
        /// date
        /// </summary>
        Data,
    }
}
