namespace RALROVO.SharkPLC.ExecutableImage.Net.SollaRix
{
    /// <summary>
    /// Defines static and constant values accessible by an user application.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Defines a factory id for the driver specialized section.
        /// </summary>
        public const uint Marker_Net_SollaRix = 0x4E495649;
    }

    /// <summary>
    /// Stored as a single byte; the numbers are part of the binary layout and must not change.
    /// ErrorList is 20, not 2.
    /// </summary>
    public enum GroupContent : byte
    {
        FloatValue = 0,
        StringValue = 1,
        ErrorList = 20
    }

    /// <summary>
    /// Same byte encoding and values as GroupContent, with ErrorListItem at 20 matching ErrorList.
    /// </summary>
    public enum ValueType : byte
    {
        FloatValue = 0,
        StringValue = 1,
        ErrorListItem = 20
    }
}
