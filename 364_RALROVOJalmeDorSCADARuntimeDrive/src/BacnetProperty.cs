/*
 * Property identifiers with their numeric codes. Functions.TryGetPropertyType uses them to choose
 * a .NET type, and VE.SiemensProperty uses them to build a display name. Declaration order is not
 * numeric order and the numbering has gaps, so look a property up by value: 130 resolves to
 * EventTimestamps although it sits between 36 and 38. VE.SiemensProperty renames values at or
 * above 3000 through the vendor property enum; every standard member here stays below 175.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Proprety
    /// </summary>
    public enum BacnetProperty
    {
        AckedTransitions = 0,
        AckRequired = 1,
        Action = 2,
        ActionText = 3,
        ActiveText = 4,
        AlarmValue = 6,
        AlarmValues = 7,
        All = 8,
        AllWriteSuccesful = 9,
        APDUSegmentTimeout = 10,
        APDUTimeout = 11,
        ApplicationSoftwareVersion = 12,
        Archive = 13,
        ChangeOfStateCount = 15,
        ChangeOfStateTime = 16,
        NotificationClass = 17,
        COVIncrement = 22,
        DateList = 23,
        DaylightSavingsStatus = 24,
        DeadBand = 25,
        Description = 28,
        DescriptionForHalt = 29,
        DeviceAddressBinding = 30,
        DeviceType = 31,
        EffectivePeriod = 32,
        ElapsedActiveTime = 33,
        EventEnable = 35,
        EventState = 36,
        /// <summary>
        /// This value is out of numeric order. PROP_EVENT_TIME_STAMPS, further down, repeats the
        /// same 130 as a plain literal.
        /// </summary>
        EventTimestamps = 130,
        ExceptionSchedule = 38,
        FaultValues = 39,
        FeedBackValue = 40,
        FileAccessMethod = 41,
        FileSize = 42,
        FileType = 43,
        FirmwareRevision = 44,
        HighLimit = 45,
        InactiveText = 46,
        InProcess = 47,
        InstanceOf = 48,
        IssueConfirmedNotifications = 51,
        LimitEnable = 52,
        ListOfGroupMembers = 53,
        ListOfObjPropReferences = 54,
        LocalDate = 56,
        LocalTime = 57,
        Location = 58,
        LowLimit = 59,
        MaxAPDULengthSupported = 62,
        MaximalValue = 135,
        MaxPresValue = 65,
        MinimalValue = 136,
        MinimumOffTime = 66,
        MinimumOnTime = 67,
        MinPresValue = 69,
        ModelName = 70,
        ModificationDate = 71,
        NotifyType = 72,
        NumberOfAPDURetries = 73,
        NumberOfStates = 74,
        ObjectIdentifier = 75,
        ObjectList = 76,
        ObjectName = 77,
        ObjectType = 79,
        Optional = 80,
        OutOfService = 81,
        Polarity = 84,
        /// <summary>
        /// Paired with an analog object type, this is the only combination TryGetPropertyType maps
        /// to Double.
        /// </summary>
        PresentValue = 85,
        Priority = 86,
        PriorityArray = 87,
        PriorityForWriting = 88,
        ProfileName = 168,
        ProcessIdentifier = 89,
        ProgramChange = 90,
        ProgramLocation = 91,
        ProgramState = 92,
        ProtocolConformanceClass = 95,
        ProtocolObjectTypesSupported = 96,
        ProtocolServiceSupported = 97,
        ProtocolVersion = 98,
        ReadOnly = 99,
        ReasonForHalt = 100,
        Recipient = 101,
        RecipientList = 102,
        Reliability = 103,
        RelinquishDefault = 104,
        Required = 105,
        Resolution = 106,
        ScheduleDefault = 174,
        SegmentationSupported = 107,
        StateText = 110,
        /// <summary>
        /// TryGetPropertyType maps this property to the StatusFlags type for every object type.
        /// Other properties fall back to int unless the analog PresentValue case applies.
        /// </summary>
        StatusFlags = 111,
        SystemStatus = 112,
        TimeDelay = 113,
        TimeOfActiveTimeReset = 114,
        TimeOfStateCountReset = 115,
        Units = 117,
        UpdateInterval = 118,
        UTCOffset = 119,
        VendorIdentifier = 120,
        VendorName = 121,
        WeeklySchedule = 123,
        // The Siemens lists Helpers.EnumerateDeviceObjects walks (SiemensProps HiearchyList 3004, InterfaceList 3002).
        SiemensLaS_BlockHeirarchyMembers = 1000 + 2004,
        SiemensLaS_BaseTypeTypeName = 1000 + 2002,
        // The names the BACnet driver (031) uses.
        PROP_ACKED_TRANSITIONS = AckedTransitions, PROP_STATUS_FLAGS = StatusFlags, PROP_PRESENT_VALUE = PresentValue, BACNET_PROPERTY_PRESENT_VALUE = PresentValue,
        PROP_EVENT_TIME_STAMPS = 130, BACNET_PROPERTY_LOCAL_DATE = LocalDate, BACNET_PROPERTY_LOCAL_TIME = LocalTime

    }
}
