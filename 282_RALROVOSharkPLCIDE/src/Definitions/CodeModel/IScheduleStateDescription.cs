namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// A state of a time program schedule as its callers see it without knowing the value type
    /// (written from ScheduleStateDescription&lt;T&gt; and its callers, e.g. 312's HmiStateMappings).
    /// </summary>
    public interface IScheduleStateDescription
    {
        /// <summary>The state's value, boxed.</summary>
        object Value { get; }

        /// <summary>Text describing the state.</summary>
        string Description { get; }

        /// <summary>Colour of the state.</summary>
        string Color { get; }
    }
}
