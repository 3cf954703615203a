namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// This interface implements methods to validate the app heap memory limits.
    /// When there is not enough app heap memory for the object of interest,
    /// output a warning.
    /// </summary>
    public interface IAppHeapMemoryValidator
    {
        /// <summary>
        /// Gets a value telling if we are showing this portion of the memory (disabled, collapsed, visible)
        /// </summary>
        bool ShowAppHeap { get; }

        /// <summary>
        /// Gets the maximum number of app heap memory (in bytes)
        /// </summary>
        int AppHeapMax { get; }

        /// <summary>
        /// Gets the current value of app heap memory (in bytes)
        /// </summary>
        int AppHeap { get; }

        /// <summary>
        /// Gets the percentage of app heap memory used by this object.
        /// Returns a number between 0 and 1. If more than 1, it means that
        /// there isn't enough room for this object.
        /// </summary>
        double AppHeapPct { get; }
    }
}
