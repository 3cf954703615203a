/*
 * Names the quantities a value can describe and gives each a fixed int code from 0x00 to 0x5F,
 * with no gaps or duplicates. One physical quantity often appears several times, once per unit or
 * scale, such as energy in Wh, J, MWh and GJ, or the durations in seconds, minutes, hours and
 * days. The unit is therefore carried by the member itself rather than by a separate field.
 */
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Backed by int, so casting any int outside 0x00 to 0x5F still compiles and yields an unnamed
    /// value for which Enum.IsDefined returns false.
    /// </summary>
    public enum ValueInformation : int
    {
        /// <summary>
        /// Because Unknown is zero, it is what an unassigned field or a new array element of this
        /// type holds.
        /// </summary>
        Unknown = 0x00,
        Vendor = 0x01,
        EnergyWh = 0x02,
        EnergyJ = 0x03,
        VolumeM3 = 0x04,
        MassKg = 0x05,
        /// <summary>
        /// This group and the operating-time, averaging and actuality groups each step through
        /// seconds, minutes, hours and days in that order, so their codes rise by one per unit.
        /// </summary>
        OnTimeSec = 0x06,
        OnTimeMin = 0x07,
        OnTimeHour = 0x08,
        OnTimeDay = 0x09,
        OperatingTimeSec = 0x0A,
        OperatingTimeMin = 0x0B,
        OperatingTimeHour = 0x0C,
        OperatingTimeDay = 0x0D,
        PowerW = 0x0E,
        PowerJH = 0x0F,
        VolumeFlowM3h = 0x10,
        VolumeFlowM3min = 0x11,
        VolumeFlowM3s = 0x12,
        MassFlowKgh = 0x13,
        FlowTemperature = 0x14,
        ReturnTemperature = 0x15,
        TemperatureDifference = 0x16,
        ExternalTemperature = 0x17,
        PressureBar = 0x18,
        TimePointDate = 0x19,
        TimePointDateTime = 0x1A,
        AveragingDurationSec = 0x1B,
        AveragingDurationMin = 0x1C,
        AveragingDurationHour = 0x1D,
        AveragingDurationDay = 0x1E,
        ActualityDurationSec = 0x1F,
        ActualityDurationMin = 0x20,
        ActualityDurationHour = 0x21,
        ActualityDurationDay = 0x22,
        FabricationNo = 0x23,
        BusAddress = 0x24,
        Credit = 0x25,
        Debit = 0x26,
        AccessNumber = 0x27,
        Medium = 0x28,
        Manufacturer = 0x29,
        ParameterSet = 0x2A,
        ModelVersion = 0x2B,
        HardwareVersion = 0x2C,
        FirmwareVersion = 0x2D,
        SoftwareVersion = 0x2E,
        CustomerLocation = 0x2F,
        Customer = 0x30,
        AccessCodeUser = 0x31,
        AccessCodeOperator = 0x32,
        AccessCodeSystemOperator = 0x33,
        AccessCodeDeveloper = 0x34,
        Password = 0x35,
        ErrorFlags = 0x36,
        ErrorMask = 0x37,
        DigitalOutput = 0x38,
        DigitalInput = 0x39,
        Baudrate = 0x3A,
        ResponseDelayTime = 0x3B,
        Retry = 0x3C,
        DimensionLessOrNoVif = 0x3D,
        Volts = 0x3E,
        Amperes = 0x3F,
        ResetCounter = 0x40,
        CumulationCounter = 0x41,
        ControlSignal = 0x42,
        DayOfWeek = 0x43,
        WeekNumber = 0x44,
        TimePointOfDayChange = 0x45,
        StateOfParameterActivation = 0x46,
        SpecialSupplierInformation = 0x47,
        /// <summary>
        /// These two groups instead step through hours, days, months and years.
        /// </summary>
        DurationSinceLastCumulationHour = 0x48,
        DurationSinceLastCumulationDay = 0x49,
        DurationSinceLastCumulationMonth = 0x4A,
        DurationSinceLastCumulationYear = 0x4B,
        OperatingTimeBatteryHour = 0x4C,
        OperatingTimeBatteryDay = 0x4D,
        OperatingTimeBatteryMonth = 0x4E,
        OperatingTimeBatteryYear = 0x4F,
        DateAndTimeOfBatteryChange = 0x50,
        EnergyMWh = 0x51,
        ReactiveEnergykVARh = 0x52,
        ApparentEnergykVAh = 0x53,
        EnergyGJ = 0x54,
        /// <summary>
        /// This is a separate code from VolumeM3 at 0x04, so an equality test against one does not
        /// match the other.
        /// </summary>
        VolumeM3_Ext = 0x55,
        ReactivePowerkVAR = 0x56,
        MassTons = 0x57,
        PowerMW = 0x58,
        PhaseU2U = 0x59,
        PhaseU2I = 0x5A,
        Frequency = 0x5B,
        PowerGJh = 0x5C,
        ApparentPowekVA = 0x5D,
        /// <summary>
        /// The time points of the pressure VIF range (E1101 101a: a = 0 actual, 1 billing) that the VIF
        /// decoding names; new codes at the end.
        /// </summary>
        PressureTimePointActual = 0x5E,
        PressureTimePointBilling = 0x5F
    }
}
