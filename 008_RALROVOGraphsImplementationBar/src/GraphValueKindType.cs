namespace RALROVO.Graphs.Implementation.Bar
{
    /// <summary>
    /// Defines how to draw new added graph value
    /// </summary>
    public enum GraphValueKindType
    {
        /// <summary>
        /// Sets how values added later are drawn.
        /// </summary>
        Bar, /// <summary>All new values will be drawn as bar</summary>
        Function /// <summary>All new values will be drawn as function point</summary>
    }
}
