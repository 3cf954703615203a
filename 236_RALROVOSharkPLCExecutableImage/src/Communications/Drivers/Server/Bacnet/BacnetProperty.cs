/*
 * Numeric property identifiers, listed by name rather than by value: NotificationClass (0x11) and
 * EventParameters (0x53) sit out of numeric order, so code must not assume that member order
 * follows value order. Every value is written out, so each one stays fixed if members are added or
 * moved.
 */
namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
    public enum BacnetProperty
    {
        AckedTransitions = 0x0000,
        ActiveText = 0x0004,
        AlarmValue = 0x0006,
        AlarmValues = 0x0007,
        CovIncrement = 0x0016,
        Deadband = 0x0019,
        Description = 0x001C,
        EffectivePeriod = 0x0020,
        EventEnable = 0x0023,
        EventParameters = 0x0053,
        EventType = 0x0025,
        ExceptionSchedule = 0x0026,
        FeedbackValue = 0x0028,
        HighLimit = 0x002D,
        InactiveText = 0x002E,
        LimitEnable = 0x0034,
        LowLimit = 0x003B,
        MaxPresValue = 0x0041,
        MinPresValue = 0x0045,
        NotificationClass = 0x0011,
        NotifyType = 0x0048,
        NumberOfStates = 0x004A,
        ObjectPropertyReference = 0x004E,
        ObjectIdentifier = 0x004B,
        ObjectName = 0x004D,
        ObjectType = 0x004F,
        OutOfService = 0x0051,
        Polarity = 0x0054,
        PresentValue = 0x0055,
        PriorityForWriting = 0x0058,
        Reliability = 0x0067,
        RelinquishDefault = 0x0068,
        StateText = 0x006E,
        TimeDelay = 0x0071,
        Units = 0x0075,
        WeeklySchedule = 0x007B,
        EventTimeStamps = 0x0082,
        ScheduleDefault = 0x00AE,
        EventDetectionEnable = 0x0161,
        CurrentCommandPriority = 0x01AF,
        /// <summary>
        /// 0x1388 is 5000, far above every other identifier here, so a table indexed directly by
        /// value would need to span that whole range.
        /// </summary>
        AlarmPoint = 0x1388,
    }
}
