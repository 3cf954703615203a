/*
 * Resolves, for each terminal device, its assigned graphic template and the working directory and
 * result file that follow from it, and registers a terminal exporter for the display platform
 * built from these resolvers. GetAssignedTemplate acts as the gate: non-terminal devices, a
 * missing declaration or an unresolved template give null. A null template makes the other two
 * resolvers return null and makes the exporter skip the device. Both paths are combined onto the
 * device's nearest definition stream directory.
 */
using System.IO;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public static class ExporterDeclarationsHmiGraphicEditor
    {
        public static DirectoryInfo GetWorkingDirectory(Item device)
        {
            var template = GetAssignedTemplate(device);
            if (template == null)
                return null;

            return new DirectoryInfo(Path.Combine(
                device.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty),
                template.CreateRelativeWorkingDirectoryPath(device)));
        }

        /// <summary>
        /// Unlike GetWorkingDirectory, this checks the terminal kind itself before resolving the
        /// template.
        /// </summary>
        public static FileInfo GetResultFile(Item device)
        {
            if (device.IsItem("terminal"))
            {
                var template = GetAssignedTemplate(device);
                if (template == null)
                    return null;

                var path = GraphicProperties.DefinitionPath.Get(device);
                // On the first call for a device no path is stored, so the template's relative
                // export path is generated and saved on the device inside a
                // SuppressUndoRedoContext for that property key. Later calls reuse the stored
                // value.
                if (path == null)
                {
                    path = template.CreateRelativeExportPath(device);
                    using (new SuppressUndoRedoContext(GraphicProperties.DefinitionPath.GetPropertyKey(device)))
                        GraphicProperties.DefinitionPath.Set(device, path);
                }

                return new FileInfo(Path.Combine(
                device.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty),
                path));
            }
            else return null;
        }

        public static HmiGraphicTemplate GetAssignedTemplate(Item device)
        {
            if (device.IsItem("terminal"))
            {
                var declaration = GraphicProperties.DeviceTemplate.Get(device);
                if (declaration == null)
                    return null;

                var resolved = declaration.TargetTemplate;

                // An unresolved reference is raised only as a warning, and null is still returned,
                // so the exporter skips this device.
                if (resolved == null)
                    DeployTask.EmitWarning(device, new[] { device }, HmiTemplateValidationErrors.UnresolvedTemplateReferenceExportSkipped);

                return resolved;
            }
            else return null;
        }

		/// <summary>
		/// Binds this exporter to the display platform key and the "terminaldisplay" string; the
		/// lambdas call the resolvers above, so the values are recomputed on each export.
		/// </summary>
		[DeployPlatformExporter(DeployPlatformsHmiGraphicEditor.DisplayPlatformKey, "terminaldisplay")]
        public static IDeployPlatformExporter TerminalExporter = new GraphicalTaskBundleExporter
        (
            TerminalDisplayTemplateExporter.Bundle
            , x => GetAssignedTemplate(x)
            , x => GetWorkingDirectory(x),
            x => GetResultFile(x)
        );
    }
}
