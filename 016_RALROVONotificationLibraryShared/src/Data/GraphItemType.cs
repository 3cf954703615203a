namespace RALROVO.NotificationLibrary.Shared.Data
{
    /// <summary>
    /// Position of an item within a graph.
    /// </summary>
    public enum GraphItemType
    {
        /// <summary>
        /// Outputs true if true, next is all conditions
        /// </summary>
        Start,
        /// <summary>
        /// Outputs input if true, next condition.
        /// </summary>
        Middle,
        /// <summary>
        /// Outputs input if true, next is actions
        /// </summary>
        End
    }
}
