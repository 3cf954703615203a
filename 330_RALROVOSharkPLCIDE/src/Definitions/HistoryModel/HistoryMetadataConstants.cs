namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    /// <summary>
    /// Constants for storing Metadata for HST Files
    /// </summary>
    public static class HistoryMetadataConstants
    {
        /// <summary>
        /// Keys written to HST file metadata; renaming one breaks the reading of existing files.
        /// </summary>
        public const string HistoryIdKey = "GUID";
        public const string VariableNameKey = "VariableName";
        public const string CommUidKey = "CommUid";
        public const string DecimalPlacesKey = "DP";

        /// <summary>
        /// Used when a file has no "DP" entry.
        /// </summary>
        public const int DefaultDecimalPlaces = 2;
    }
}
