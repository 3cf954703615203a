namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Reports row usage against the row limit so the editor can warn when an item needs more rows
    /// than fit; a RowCountPct above 1 means the item does not fit.
    /// </summary>
    public interface IRowCountMemoryValidator
    {
        /// <summary>
        /// Gets a value telling if we are showing this portion of the memory (disabled, collapsed, visible)
        /// </summary>
        bool ShowRowCount { get; }

        /// <summary>
        /// Gets the maximum number of rows
        /// </summary>
        int RowCountMax { get; }

        /// <summary>
        /// Gets the current number of rows
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// Gets the percentage of rows used by this object.
        /// Returns a number between 0 and 1. If more than 1, it means that
        /// there isn't enough room for this object.
        /// </summary>
        double RowCountPct { get; }
    }
}
