namespace RALROVO.NotificationLibrary.Shared.Data
{
    /// <summary>
    /// For fast tree creation...
    /// </summary>
    public enum GraphItemType
    {
        /// <summary>
        /// PredefinedObject(true)
        /// </summary>
        Start,
        /// <summary>
        /// PredefinedObject(false) , Object
        /// </summary>
        Middle,
        /// <summary>
        /// Action
        /// </summary>
        End,
        /// <summary>
        /// Starts the graph over (its transitions lead back); with none, it ends the graph like End
        /// </summary>
        Repeat
    }
}
