namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Keys used in <see cref="ISolutionItemDataProviderArgs"/> instances for hmi text related objects.
    /// </summary>
    public static class SolutionItemKeysHmiText
    {
        /// <summary>
        /// Used for the document objects.
        /// </summary>
        public const string HmiTextTemplate = "hmi_text_template";
    }
}
