namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{
    /// <summary>
    /// Values are written in hexadecimal into address text, so changing one alters every stored
    /// address string.
    /// </summary>
    public enum CommandId
    {
        DeviceTypeCode = 2,
        DeviceID = 191,
        PowerNow = 16,
        EnergyTotal = 17,
        EnergyDay = 18,
        EnergyYear = 19,
        CurrentAC = 20,
        VoltageAC = 21,
        FrequencyAC = 22,
        CurrentDC = 23,
        VoltageDC = 24,
        OperatingHoursTotal = 30,
        CurrentPhase1 = 43,
        CurrentPhase2 = 44,
        CurrentPhase3 = 45,
        VoltagePhase1 = 46,
        VoltagePhase2 = 47,
        VoltagePhase3 = 48,
        TemperatureChannel1 = 224,
        TemperatureChannel2 = 225,
        Irradiance = 226,
        DigitalChannel1 = 242,
        DigitalChannel2 = 243,
        /// <summary>
        /// These values exceed 255 and show as four hex digits, e.g. 40705 becomes 0x9F01.
        /// </summary>
        WritePowerLimit = 40705,
        WriteCosPhi = 40706,
        InverterStatus = 55
    }
}
