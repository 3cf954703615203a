/*
 * Gives names to fixed object numbers, and DiehlAddress writes the name into its read address. The
 * trailing aliases share values with earlier members, so both spellings parse to the same member.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
    #region ObjectType

    public enum ObjectType
    {
        OperatingState = 11,
        DCVoltage = 17,
        DCCurrent = 20,
        DCPower = 23,
        ACVoltage = 26,
        ACCurrent = 29,
        ACPower = 32,
        Frequency = 35,
        EnergyToday = 36,
        EnergyTotal = 37,
        OperatingTimeToday = 38,
        TotalOperatingTime = 39,
        VoltageL1 = 82,
        VoltageL2 = 86,
        VoltageL3 = 90,
        PhaseShiftAngle = 113,
        ReactivePowerActual = 118,
        PowerReduce = 130,
        OTYPE_MINI_INFO = 144,
        OTYPE_MINI_DATA= 145,
        OTYPE_MINI_DATA_DET= 146,
        // The names the editor's tables (046) use.
        DcVoltage = DCVoltage,
        DcCurrent = DCCurrent,
        DcPower = DCPower,
        AcVoltage = ACVoltage,
        AcCurrent = ACCurrent,
        AcPower = ACPower,
        PqCosPhi = PhaseShiftAngle,
        PqReactivePower = ReactivePowerActual,
        PqPowerLimit = PowerReduce,
        /// <summary>
        /// These share values 145 and 146 with the OTYPE_MINI entries; they are ObjectType members,
        /// separate from CommunicationType.EasyConnect.
        /// </summary>
        EasyConnect1 = OTYPE_MINI_DATA,
        EasyConnect2 = OTYPE_MINI_DATA_DET
    }
    #endregion
}
