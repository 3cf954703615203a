using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Defines the exporters of all definitions contained in this assembly.
    /// </summary>
    public static class ExporterDeclarationsHmiGraphicEditorText
    {
        /// <summary>
        /// The terminal display exporter.
        /// </summary>
        [DeployPlatformExporter("display", "terminaldisplay_withtext")]
        public static IDeployPlatformExporter TerminalExporter =
            new GraphicalTextTaskBundleExporter(
                TerminalDisplayTemplateExporter.Bundle,
                ExporterDeclarationsHmiGraphicEditor.GetAssignedTemplate,
                ExporterDeclarationsHmiGraphicEditor.GetWorkingDirectory,
                ExporterDeclarationsHmiGraphicEditor.GetResultFile);
    }
}
