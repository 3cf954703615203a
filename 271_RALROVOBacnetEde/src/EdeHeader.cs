namespace RALROVO.Bacnet.Ede
{
    /// <summary>
    /// EDE tags
    /// </summary>
    public static class EdeHeader
    {
        /// <summary>
        /// The PROJECT_NAME
        /// </summary>
        public const string PROJECT_NAME = "PROJECT_NAME";
        /// <summary>
        /// The VERSION_OF_REFERENCEFILE
        /// </summary>
        public const string VERSION_OF_REFERENCEFILE = "VERSION_OF_REFERENCEFILE";
        /// <summary>
        /// The TIMESTAMP_OF_LAST_CHANGE
        /// </summary>
        public const string TIMESTAMP_OF_LAST_CHANGE = "TIMESTAMP_OF_LAST_CHANGE";
        /// <summary>
        /// The AUTHOR_OF_LAST_CHANGE
        /// </summary>
        public const string AUTHOR_OF_LAST_CHANGE = "AUTHOR_OF_LAST_CHANGE";
        /// <summary>
        /// The VERSION_OF_LAYOUT
        /// </summary>
        public const string VERSION_OF_LAYOUT = "VERSION_OF_LAYOUT";
    }
}
