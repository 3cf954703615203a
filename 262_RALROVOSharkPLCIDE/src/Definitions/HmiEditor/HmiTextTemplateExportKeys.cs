namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    /// <summary>
    /// Provides keys for all available HmiTemplateExporters.
    /// </summary>
    public static class HmiTextTemplateExportKeys
    {
        /// <summary>
        /// Key of the exporter converting a HmiText Template to a DEvice Specific Export Format
        /// (similar to the Compile-Step in a conventional Programming Language).
        /// </summary>
        public const string HmiText_LcdMenuExportKey = "HmiEditor.TextTemplate.XmlExporter";

        /// <summary>
        /// Key of the exporter writing the terminal text export format.
        /// </summary>
        public const string HmiText_TerminalExportKey = "HmiEditor.TextTemplate.TerminalExporter";
    }
}
