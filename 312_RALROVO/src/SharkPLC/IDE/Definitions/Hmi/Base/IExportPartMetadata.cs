namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Configuration of part as is imported by parent template exporter.
    /// </summary>
    public interface IExportPartMetadata
    {
        /// <summary>
        /// Exporters for which this part is relevant.
        /// </summary>
        string[] ExportKey
        {
            // A part is offered only to exporters whose key appears in this list.
            get;
        }

        /// <summary>
        /// Custom keys for part - e.g. placement. Will be passed to exporter on import.
        /// </summary>
        object[] PartKey
        {
            // Passed to IHmiTemplateExporter.AddPart as partKey, which orders and selects parts.
            get;
        }
    }
}
