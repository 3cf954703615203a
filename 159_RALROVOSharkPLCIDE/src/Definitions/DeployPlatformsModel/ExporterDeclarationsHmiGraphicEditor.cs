/*
 * Declares the EwMk display exporter for the "display" platform under id "exporter_display_ew_mk",
 * built from EwMkDisplayTemplateExporter.Bundle.
 */
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    internal static class ExporterDeclarationsHmiGraphicEditor
    {
        [DeployPlatformExporter("display", "exporter_display_ew_mk")]
        private static IDeployPlatformExporter m_Exporter = new EwMkDisplayTaskBundleExporter(EwMkDisplayTemplateExporter.Bundle);
    }
}
