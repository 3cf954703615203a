namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public enum PlanningStatValueType
    {
        Index,
        Value
    }

    public enum PlanningEventState
    {
        Enabled,
        Disabled
    }

    /// <summary>
    /// Result of applying calendar changes. Success is the first member, value zero.
    /// </summary>
    public enum PlanningCalendarApplyStatus
    {
        Success,

        /// <summary>
        /// Invalid UUID of event or layer.
        /// </summary>
        InvalidId,

        /// <summary>
        /// Invalid data in the event action or wrapper.
        /// </summary>
        InvalidData,

        /// <summary>
        /// Unresolved collision in the planning calendar
        /// </summary>
        Collision,

        /// <summary>
        /// Internal error (Unknown)
        /// </summary>
        Failed
    }

    public enum StandardVisualPropertyType
    {
        Analog,
        Graph,
        Alarm
    }

    /// <summary>
    /// Explicit values 0 and 1 fix the numeric form of each member.
    /// </summary>
    public enum StateMappingType
    {
        Mask = 0,
        Value = 1
    }

    public enum UnknownMappingStateType
    {
        Text = 0,
        ValToString = 1
    }

    public enum TPGType
    {
        Universal = 0,
        Int = 1,
        Double = 2,
        Bool = 3
    }
}
