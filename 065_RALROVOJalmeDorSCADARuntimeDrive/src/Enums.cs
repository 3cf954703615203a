/*
 * Defines the numeric codes the IEC 62056 driver uses for object classes, PDU tags, access
 * results, HDLC frame kinds, operation outcomes, errors and measurement units. Each type is a
 * plain enum that can be cast to and from its integer code. Members are not listed in value order,
 * so the number written on each member is what counts.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IEC62056
{
    using System;

    /// <summary>
    /// Each member has its own explicit value, so reordering members changes nothing; for example
    /// IPv4Setup is 0x2a (42), between TCPUDPASetup 0x29 (41) and EthernetSetup 0x2b (43).
    /// </summary>
    public enum ClassId
    {
        SAPAssignment = 0x11,
        TCPUDPASetup = 0x29,
        IPv4Setup = 0x2a,
        ActivityCalendar = 20,
        AssociationLN = 15,
        AssociationSN = 12,
        AutoAnswer = 0x1c,
        AutoConnect = 0x1d,
        Clock = 8,
        Data = 1,
        DemandRegister = 5,
        EthernetSetup = 0x2b,
        ExtendedRegister = 4,
        GPRSModemSetup = 0x2d,
        IECHDLCSetup = 0x17,
        IECLocalPortSetup = 0x13,
        IECTwistedPairSetup = 0x18,
        ModemConfiguration = 0x1b,
        PPPSetup = 0x2c,
        ProfileGeneric = 7,
        Register = 3,
        RegisterActivation = 6,
        RegisterMonitor = 0x15,
        RegisterTable = 0x3d,
        Schedule = 10,
        ScriptTable = 9,
        SingleActionSchedule = 0x16,
        SMTPSetup = 0x2e,
        SpecialDaysTable = 11,
        StatusMapping = 0x3f,
        UtilityTables = 0x1a
    }

    /// <summary>
    /// Hex and decimal values are mixed; the get, set and action requests sit at 0xc0, 0xc1 and
    /// 0xc3, and their responses at 0xc4, 0xc5 and 0xc7, and every value fits in one byte.
    /// </summary>
    internal enum CosemPduChoice
    {
        aare = 0x61,
        aarq = 0x60,
        actionRequest = 0xc3,
        actionResponse = 0xc7,
        confirmedServiceError = 14,
        eventNotificationRequest = 0xc2,
        exceptionResponse = 0xd8,
        getRequest = 0xc0,
        getResponse = 0xc4,
        initiateRequest = 1,
        initiateResponse = 8,
        informationReportRequest = 0x18,
        readRequest = 5,
        readResponse = 12,
        setRequest = 0xc1,
        setResponse = 0xc5,
        unconfirmedWriteRequest = 0x16,
        writeRequest = 6,
        writeResponse = 13
    }

    /// <summary>
    /// The numbering has gaps (5 to 8 and 10), so casting an arbitrary code can give an unnamed
    /// value; Enum.IsDefined tells these apart.
    /// </summary>
    public enum DataAccessResult
    {
        success = 0,
        hardwareFault = 1,
        temporaryFailure = 2,
        readWriteDenied = 3,
        objectUndefined = 4,
        objectClassInconsistent = 9,
        objectUnavailable = 11,
        typeUnmatched = 12,
        scopeOfAccessViolated = 13,
        dataBlockUnavaliable = 14,
        longGetAborted = 15,
        noLongGetInProgress = 0x10,
        longSetAborted = 0x11,
        noLongSetInProgress = 0x12,
        otherReason = 0xff
    }

    /// <summary>
    /// Unknown uses 0xff, which no other member here uses.
    /// </summary>
    internal enum HdlcFrameType
    {
        DisconnectedMode = 15,
        Disconnect = 0x43,
        FrameRejectResponse = 0x87,
        Information = 0,
        ReceiveNotReady = 5,
        ReceiveReady = 1,
        SetNormalResponseMode = 0x83,
        Unknown = 0xff,
        UnnumberedAck = 0x63,
        UnnumberedInformation = 3
    }

    /// <summary>
    /// Ok through DataType take the implicit values 0 to 4; Oper is set equal to Ok, so both are 0,
    /// compare equal, and ToString on 0 is not guaranteed to give either particular name.
    /// </summary>
    public enum Result
    {
        Ok,
        Error,
        Exception,
        Timeout,
        DataType,
        Oper = Ok
    }

    /// <summary>
    /// Numbering starts at 1, so ServiceNotSupported is 2, OtherReason is 3, and
    /// default(ServiceError) is an unnamed 0.
    /// </summary>
    public enum ServiceError
    {
        OperationNotPossible = 1,
        ServiceNotSupported,
        OtherReason
    }

    /// <summary>
    /// Starts at 1 like ServiceError, so ServiceUnknown is 2 and the default 0 has no name.
    /// </summary>
    public enum StateError
    {
        ServiceNotAllowed = 1,
        ServiceUnknown
    }

    /// <summary>
    /// All codes fit in one byte; Other is 0xfe and NoUnitDefined is 0xff, while the rest are
    /// smaller, for example Watt 0x1b (27) and WattHour 30.
    /// </summary>
    public enum Unit
    {
        Ampere = 0x21,
        AmperePerMeter = 0x2a,
        AmpereHour = 0x39,
        Bar = 0x18,
        Coulomb = 0x22,
        CubicMeter = 13,
        CubicMeterCorrected = 14,
        CubicMeterPerDay = 0x11,
        CubicMeterPerDayCorrected = 0x12,
        CubicMeterPerHour = 15,
        CubicMeterPerHourCorrected = 0x10,
        Currency = 10,
        Day = 4,
        Degree = 8,
        DegreeCelsius = 9,
        Farad = 0x25,
        Hertz = 0x2c,
        Henry = 0x2b,
        Hour = 5,
        Joule = 0x19,
        JoulePerHour = 0x1a,
        JoulePerCubicMeter = 0x3d,
        Kelvin = 0x34,
        Kilogram = 20,
        KilogramPerSecond = 50,
        Liter = 0x13,
        Meter = 11,
        MeterPerSecond = 12,
        Minute = 6,
        MolPercent = 0x3e,
        Month = 2,
        NewtonMeter = 0x16,
        Newton = 0x15,
        NoUnitDefined = 0xff,
        Ohm = 0x26,
        Other = 0xfe,
        Pascal = 0x17,
        PascalSecond = 0x40,
        Second = 7,
        GramePerCubicMeter = 0x3f,
        Resisitivity = 0x27,
        Siemens = 0x33,
        Tesla = 0x29,
        Volt = 0x23,
        VoltPerMeter = 0x24,
        VoltAmpere = 0x1c,
        VArHour = 0x20,
        VoltAmpereHour = 0x1f,
        VAr = 0x1d,
        Watt = 0x1b,
        WattHourPerCubicMeter = 60,
        WattHour = 30,
        Week = 3,
        Weber = 40,
        Year = 1
    }
}
