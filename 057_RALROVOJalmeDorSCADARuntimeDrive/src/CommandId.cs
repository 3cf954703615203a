/*
 * Lists the command numbers a Fronius data point can address; FroniusHWAddress stores one, saves
 * its name to XML and prints its number in hex in the address string. The second group of names
 * are aliases that share the first group's values. Parsing either name gives the same command.
 * Turning a value back into a name may give either name, so saved XML and address strings can show
 * both forms.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Fronius
{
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
        /// These two values exceed short.MaxValue, which matters where the address string casts the
        /// id to short before formatting it.
        /// </summary>
        WritePowerLimit = 40705,
        WriteCosPhi = 40706,
        InverterStatus = 55,
        // The names the Fronius device tools (191) give the same commands.
        DeviceType = DeviceTypeCode, DeviceId = DeviceID, ActualAcPower = PowerNow, DayEnergy = EnergyDay, YearEnergy = EnergyYear,
        TotalEnergy = EnergyTotal, AcCurrent = CurrentAC, AcVoltage = VoltageAC, Frequency = FrequencyAC, DcCurrent = CurrentDC,
        DcVoltage = VoltageDC, OperationHours = OperatingHoursTotal, Current1 = CurrentPhase1, Current2 = CurrentPhase2,
        Current3 = CurrentPhase3, Voltage1 = VoltagePhase1, Voltage2 = VoltagePhase2, Voltage3 = VoltagePhase3,
        PowerLimit = WritePowerLimit, CosPhi = WriteCosPhi, SensorData11 = TemperatureChannel1, SensorData12 = TemperatureChannel2,
        SensorData13 = Irradiance, SensorData1F = DigitalChannel1, SensorData20 = DigitalChannel2
    }
}
