namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// File extensions for hmi text specific documents.
    /// Offers access to hmi text specific extensions.
    /// </summary>
    public static class FileExtensionsHmiText
    {
        /// <summary>
        /// File extensions of hmi templates files
        /// </summary>
        public const string HmiTemplateExtension = "hmi";
    }
}
