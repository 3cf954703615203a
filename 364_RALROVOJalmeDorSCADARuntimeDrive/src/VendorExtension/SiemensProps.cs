namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.VendorExtension
{
    /// <summary>
    /// Siemens Proprietary
    /// </summary>
    public enum SiemensProps
    {
        /// <summary>
        /// Description: Access-Password
        /// </summary>
        AccessPassword = 1000 + 2091,
        /// <summary>
        /// Description: AccessAccessRight
        /// </summary>
        AccessRight = 1000 + 2043,
        /// <summary>
        /// Description: Ack-Initials
        /// </summary>
        AckInitials = 1000 + 2015,
        /// <summary>
        /// Description: Active-Text
        /// </summary>
        ActiveText = 1000 + 2215,
        /// <summary>
        /// Description: Address
        /// </summary>
        Address = 1000 + 2019,
        /// <summary>
        /// Description: AlarmClass
        /// </summary>
        AlarmClass = 1000 + 2114,
        /// <summary>
        /// Description: AlarmCollectionRef
        /// </summary>
        AlarmCollectionRef = 1000 + 2113,
        /// <summary>
        /// Description: AlarmEnable
        /// </summary>
        AlarmEnable = 1000 + 2011,
        /// <summary>
        /// Description: AlarmPrioLimit
        /// </summary>
        AlarmPrioLimit = 1000 + 2099,
        /// <summary>
        /// Description: ComInterfakeList
        /// </summary>
        ComInterfaceList = 1000 + 2092,
        /// <summary>
        /// Description: Commissioning-State
        /// </summary>
        CommissioningState = 1000 + 2021,
        /// <summary>
        /// Description: Communication-Statistics
        /// </summary>
        CommunicationStatistics = 1000 + 2039,
        /// <summary>
        /// Description: Connect
        /// </summary>
        Connect = 1000 + 2097,
        /// <summary>
        /// Description: ConnectionList
        /// </summary>
        ConnectionList = 1000 + 2093,
        /// <summary>
        /// Description: ControlledPower
        /// </summary>
        ControlledPower = 1000 + 2118,
        /// <summary>
        /// Description: Count
        /// </summary>
        Count = 1000 + 2201,
        /// <summary>
        /// Description: CountBeforeReset
        /// </summary>
        CountBeforeReset = 1000 + 2202,
        /// <summary>
        /// Description: CovPeriod
        /// </summary>
        COVPeriod = 1000 + 2203,
        /// <summary>
        /// Description: Cycle-Time-Statistics
        /// </summary>
        CycleTimeStatistics = 1000 + 2037,
        /// <summary>
        /// Description: DateTimeSubType
        /// </summary>
        DateTimeSubType = 1000 + 2083,
        /// <summary>
        /// Description: DayAfterTomorrow
        /// </summary>
        DayAfterTomorrow = 1000 + 2101,
        /// <summary>
        /// Description: DaylightSavingBeginDate
        /// </summary>
        DaylightSavingBeginDate = 1000 + 2061,
        /// <summary>
        /// Description: DaylightSavingBeginTime
        /// </summary>
        DaylightSavingBeginTime = 1000 + 2062,
        /// <summary>
        /// Description: DaylightSavingEndDate
        /// </summary>
        DaylightSavingEndDate = 1000 + 2063,
        /// <summary>
        /// Description: DaylightSavingEndTime
        /// </summary>
        DaylightSavingEndTime = 1000 + 2064,
        /// <summary>
        /// Description: DealyOff
        /// </summary>
        DelayOff = 1000 + 2111,
        /// <summary>
        /// Description: DelayOn
        /// </summary>
        DelayOn = 1000 + 2110,
        /// <summary>
        /// Description: DestinationList
        /// </summary>
        DestinationList = 1000 + 2025,
        /// <summary>
        /// Description: Diagnostics
        /// </summary>
        Diagnostics = 1000 + 2041,
        /// <summary>
        /// Description: ElapsedTime
        /// </summary>
        ElapsedTime = 1000 + 2068,
        /// <summary>
        /// Description: ElapsedTimeLimit
        /// </summary>
        ElapsedTimeLimit = 1000 + 2047,
        /// <summary>
        /// Description: ElementType
        /// </summary>
        ElementType = 1000 + 2005,
        /// <summary>
        /// Description: EnableActiveTime
        /// </summary>
        EnableActiveTime = 1000 + 2046,
        /// <summary>
        /// Description: Exceptions
        /// </summary>
        Exceptions = 1000 + 2056,
        /// <summary>
        /// Description: Expired
        /// </summary>
        Expired = 1000 + 2067,
        /// <summary>
        /// Description: ExpiredDate
        /// </summary>
        ExpiredDate = 1000 + 2052,
        /// <summary>
        /// Description: FeedbackAddr
        /// </summary>
        FeedbackAddr = 1000 + 2023,
        /// <summary>
        /// Description: FeedbackIntercept
        /// </summary>
        FeedbackIntercept = 1000 + 2055,
        /// <summary>
        /// Description: FeedbackPolarity
        /// </summary>
        FeedbackPolarity = 1000 + 2053,
        /// <summary>
        /// Description: FeedbackSlope
        /// </summary>
        FeedbackSlope = 1000 + 2054,
        /// <summary>
        /// Description: FuncitonName
        /// </summary>
        FunctionName = 1000 + 2007,
        /// <summary>
        /// Description: Global
        /// </summary>
        Global = 1000 + 2081,
        /// <summary>
        /// Description: Global-Objects-Modification-Time
        /// </summary>
        GlobalObjectsModificationTime = 1000 + 2029,
        /// <summary>
        /// Description: Global-Objects-Update-Time
        /// </summary>
        GlobalObjectsUpdateTime = 1000 + 2030,
        /// <summary>
        /// Description: Group
        /// </summary>
        Group = 1000 + 2088,
        /// <summary>
        /// Description: Group-Members
        /// </summary>
        GroupMembers = 1000 + 2104,
        /// <summary>
        /// Description: HiearchyList
        /// </summary>
        HiearchyList = 1000 + 2004,
        /// <summary>
        /// Description: High-Value
        /// </summary>
        HighValue = 1000 + 2009,
        /// <summary>
        /// Description: Inactive-Text
        /// </summary>
        InactiveText = 1000 + 2214,
        /// <summary>
        /// Description: Intercept
        /// </summary>
        Intercept = 1000 + 2018,
        /// <summary>
        /// Description: InterfaceList
        /// </summary>
        InterfaceList = 1000 + 2002,
        /// <summary>
        /// Description: Interval
        /// </summary>
        Interval = 1000 + 2102,
        /// <summary>
        /// Description: IO-Statistics
        /// </summary>
        IOStatistics = 1000 + 2109,
        /// <summary>
        /// Description: IPParameters
        /// </summary>
        IPParameters = 1000 + 2119,
        /// <summary>
        /// Description: LastMessage
        /// </summary>
        LastMessage = 1000 + 2103,
        /// <summary>
        /// Description: LastModification
        /// </summary>
        LastModification = 1000 + 2087,
        /// <summary>
        /// Description: ListOfNameReference
        /// </summary>
        ListOfNameReference = 1000 + 2060,
        /// <summary>
        /// Description: LocalList
        /// </summary>
        LocalList = 1000 + 2003,
        /// <summary>
        /// Description: Locked
        /// </summary>
        Locked = 1000 + 2013,
        /// <summary>
        /// Description: LowValue
        /// </summary>
        LowValue = 1000 + 2008,
        /// <summary>
        /// Description: MainParameter
        /// </summary>
        MainParameter = 1000 + 2042,
        /// <summary>
        /// Description: MaxCycleTime
        /// </summary>
        MaxCycleTime = 1000 + 2036,
        /// <summary>
        /// Description: MaxInstrCount
        /// </summary>
        MaxInstrCount = 1000 + 2069,
        /// <summary>
        /// Description: MaxSize
        /// </summary>
        MaxSize = 1000 + 2044,
        /// <summary>
        /// Description: MaxnrCallRepetitions
        /// </summary>
        MaxnrCallRepetitions = 1000 + 2089,
        /// <summary>
        /// Description: MemoryStatistics
        /// </summary>
        MemoryStatistics = 1000 + 2038,
        /// <summary>
        /// Description: MenuLines
        /// </summary>
        MenuLines = 1000 + 2106,
        /// <summary>
        /// Description: MessageText
        /// </summary>
        MessageText = 1000 + 2016,
        /// <summary>
        /// Description: MinCycleTime
        /// </summary>
        MinCycleTime = 1000 + 2035,
        /// <summary>
        /// Description: MinSize
        /// </summary>
        MinSize = 1000 + 2045,
        /// <summary>
        /// Description: ModemSettings
        /// </summary>
        ModemSettings = 1000 + 2095,
        /// <summary>
        /// Description: ModemStatistics
        /// </summary>
        ModemStatistics = 1000 + 2094,
        /// <summary>
        /// Description: ModemStatus
        /// </summary>
        ModemStatus = 1000 + 2096,
        /// <summary>
        /// Description: NameReference
        /// </summary>
        NameReference = 1000 + 2022,
        /// <summary>
        /// Description: NameResolutionInterval
        /// </summary>
        NameResolutionInterval = 1000 + 2076,
        /// <summary>
        /// Description: NetworkNumber
        /// </summary>
        NetworkNumber = 1000 + 2098,
        /// <summary>
        /// Description: NextDate
        /// </summary>
        NextDate = 1000 + 2073,
        /// <summary>
        /// Description: NextTime
        /// </summary>
        NextTime = 1000 + 2058,
        /// <summary>
        /// Description: NextValue
        /// </summary>
        NextValue = 1000 + 2057,
        /// <summary>
        /// Description: NumberOfStates
        /// </summary>
        NumberOfStates = 1000 + 2216,
        /// <summary>
        /// Description: ObjectTag
        /// </summary>
        ObjectTag = 1000 + 2006,
        /// <summary>
        /// Description: Operating-Hours-Message
        /// </summary>
        OperatingHoursMessage = 1000 + 2066,
        /// <summary>
        /// Description: ParameterKind
        /// </summary>
        ParameterKind = 1000 + 2010,
        /// <summary>
        /// Description: ParameterList
        /// </summary>
        ParameterList = 1000 + 2059,
        /// <summary>
        /// Description: PresentPower
        /// </summary>
        PresentPower = 1000 + 2117,
        /// <summary>
        /// Description: PrimaryDevice
        /// </summary>
        PrimaryDevice = 1000 + 2028,
        /// <summary>
        /// Description: Program-Modification-Time
        /// </summary>
        ProgramModificationTime = 1000 + 2034,
        /// <summary>
        /// Description: Reclaim-Time
        /// </summary>
        ReclaimTime = 1000 + 2070,
        /// <summary>
        /// Description: ResetTime
        /// </summary>
        ResetTime = 1000 + 2204,
        /// <summary>
        /// Description: ResetValue
        /// </summary>
        ResetValue = 1000 + 2205,
        /// <summary>
        /// Description: RoomMembers
        /// </summary>
        RoomMembers = 1000 + 2105,
        /// <summary>
        /// Description: ScaleFactor
        /// </summary>
        ScaleFactor = 1000 + 2200,
        /// <summary>
        /// Description: Scopes
        /// </summary>
        Scopes = 1000 + 2086,
        /// <summary>
        /// Description: SerialLineStatistics
        /// </summary>
        SerialLineStatistics = 1000 + 2040,
        /// <summary>
        /// Description: ServerType
        /// </summary>
        ServerType = 1000 + 2075,
        /// <summary>
        /// Description: SiteName
        /// </summary>
        SiteName = 1000 + 2026,
        /// <summary>
        /// Description: Slope
        /// </summary>
        Slope = 1000 + 2017,
        /// <summary>
        /// Description: State-Text
        /// </summary>
        StateText = 1000 + 2217,
        /// <summary>
        /// Description: Startup-Statistics
        /// </summary>
        StartupStatistics = 1000 + 2082,
        /// <summary>
        /// Description: Surround
        /// </summary>
        Surround = 1000 + 2001,
        /// <summary>
        /// Description: SwitchDown
        /// </summary>
        SwitchDown = 1000 + 2116,
        /// <summary>
        /// Description: SwitchUp
        /// </summary>
        SwitchUp = 1000 + 2115,
        /// <summary>
        /// Description: SynchRequestPeriod
        /// </summary>
        SynchRequestPeriod = 1000 + 2033,
        /// <summary>
        /// Description: TerminationTimeValue
        /// </summary>
        TerminationTimeValue = 1000 + 2090,
        /// <summary>
        /// Description: TimeDelay1
        /// </summary>
        TimeDelay1 = 1000 + 2107,
        /// <summary>
        /// Description: TimeDelay2
        /// </summary>
        TimeDelay2 = 1000 + 2108,
        /// <summary>
        /// Description: Time Of Acked
        /// </summary>
        TimeOfAcked = 1000 + 2014,
        /// <summary>
        /// Description: Tomorrow
        /// </summary>
        Tomorrow = 1000 + 2100,
        /// <summary>
        /// Description: TotalActiveTime
        /// </summary>
        TotalActiveTime = 1000 + 2048,
        /// <summary>
        /// Description: TotalCount
        /// </summary>
        TotalCount = 1000 + 2206,
        /// <summary>
        /// Description: UpdateTime
        /// </summary>
        UpdateTime = 1000 + 2207,
        /// <summary>
        /// Description: UserDesignation
        /// </summary>
        UserDesignation = 1000 + 2000,
        /// <summary>
        /// Description: Usergroups
        /// </summary>
        Usergroups = 1000 + 2085,
        /// <summary>
        /// Description: Users
        /// </summary>
        Users = 1000 + 2084,
        /// <summary>
        /// Description: Visibility
        /// </summary>
        Visibility = 1000 + 2074,
        /// <summary>
        /// Description: Yesterday
        /// </summary>
        Yesterday = 1000 + 2072,
    }
}
