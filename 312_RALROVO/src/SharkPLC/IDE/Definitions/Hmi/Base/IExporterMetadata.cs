namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Used by platform exporter MEF parts. Allows to filter the importing platforms.
    /// </summary>
    public interface IExporterMetadata
    {
        /// <summary>
        /// Exporter platform keys for which this part is relevant.
        /// </summary>
        string[] ExportKeys
        {
            // MEF imports are filtered so that only exporters listing the active platform key are
            // used.
            get;
        }
    }
}
