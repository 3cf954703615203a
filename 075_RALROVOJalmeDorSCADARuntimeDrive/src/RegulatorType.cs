namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Landis
{
    /// <summary>
    /// Enum to define the device types managed by this driver
    /// </summary>
    public enum RegulatorType
    {
        Rwp80_v1 = 1,
        Rwp80_v2_6,
        Pru1,
        Pru2,
        Pru10,
        /// <summary>
        /// Numbers run in declaration order except here: Pru10_v6 is 8, Rvp97 is 6 and SonoGyr is
        /// 7.
        /// </summary>
        Pru10_v6 = 8,
        Rvp97 = 6,
        SonoGyr
    }
}
