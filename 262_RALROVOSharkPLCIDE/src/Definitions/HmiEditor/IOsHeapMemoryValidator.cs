namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// This interface implements methods to validate the Os heap memory limits.
    /// When there is not enough Os heap memory for the object of interest,
    /// output a warning.
    /// </summary>
    public interface IOsHeapMemoryValidator
    {
        /// <summary>
        /// Gets a value telling if we are showing this portion of the memory (disabled, collapsed, visible)
        /// </summary>
        bool ShowOsHeap { get; }

        /// <summary>
        /// Gets the maximum number of Os heap memory (in bytes)
        /// </summary>
        int OsHeapMax { get; }

        /// <summary>
        /// Gets the current value of Os heap memory (in bytes)
        /// </summary>
        int OsHeap { get; }

        /// <summary>
        /// Gets the percentage of Os heap memory used by this object.
        /// Returns a number between 0 and 1. If more than 1, it means that
        /// there isn't enough room for this object.
        /// </summary>
        double OsHeapPct { get; }
    }
}
