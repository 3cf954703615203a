/*
 * Resolves, for controller or terminal items, the assigned web template and the directory that
 * export output goes to, then registers three exporters that share these resolvers. Each exporter
 * pairs its own bundle with the same template, working-directory and result-file delegates. The
 * working directory joins the item's nearest definition stream directory with a relative path
 * stored on the item. When no path is stored yet, one is generated from the template and saved.
 * Items of any other kind get null from every resolver.
 */
using System.ComponentModel.Composition;
using System.IO;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Extensions;

using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

using RALROVO.SharkTerminal.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public static class ExporterDeclarationsWebEditor
    {
        public static FileInfo GetResultFile(Item device)
        {
            return null;
        }

        /// <summary>
        /// Returns null unless the item is a controller or terminal with a resolvable template and
        /// a nearest definition stream directory; reading it may also persist a generated relative
        /// path on the item.
        /// </summary>
        public static DirectoryInfo GetWebWorkingDirectory(Item device)
        {
            string? definitionStreamDirectory = null;
            string? webWorkingDir = null;

            if (device.IsAnyItemOf("controller", "terminal"))
            {
                var assignedTemplate = GetAssignedWebTemplate(device);
                // Leaving before the stored path is read keeps items without a template from
                // getting a generated path saved.
                if (assignedTemplate is null)
                    return null;

                definitionStreamDirectory = NearestDefinitionStreamDirectoryProperty.Get(device);
                webWorkingDir = ControllerPropertiesWebEditor.DefinitionDirectory.Get(device);
                if (webWorkingDir is null)
                {
                    webWorkingDir = assignedTemplate.CreateRelativeWorkingDirectoryPath(device);

                    // The write runs inside a suppression context scoped to this property key and
                    // disposed right after Set, so the generated default is not recorded as an
                    // undoable edit.
                    using (new SuppressUndoRedoContext(ControllerPropertiesWebEditor.DefinitionDirectory.GetPropertyKey(device)))
                        ControllerPropertiesWebEditor.DefinitionDirectory.Set(device, webWorkingDir);
                }
            }

            // For example, a stream directory C:\Proj\Defs and a stored path Web\Dev1 give
            // C:\Proj\Defs\Web\Dev1; a missing stream directory yields null even if a path was
            // just saved.
            if (definitionStreamDirectory is not null && webWorkingDir is not null)
                return new DirectoryInfo(Path.Combine(definitionStreamDirectory, webWorkingDir));

            return null;
        }


        /// <summary>
        /// A missing template group means nothing is assigned and yields null quietly; a group
        /// whose target template does not resolve emits a deploy warning on the item before
        /// returning null.
        /// </summary>
        public static HmiGraphicTemplate GetAssignedWebTemplate(Item device)
        {
            if (device.IsAnyItemOf("controller", "terminal"))
            {
                var templateGroup = ControllerPropertiesWebEditor.DeviceTemplate.Get(device);
                if (templateGroup is null)
                    return null;

                var template = templateGroup.TargetTemplate;
                if (template is null)
                    DeployTask.EmitWarning(device, new[] { device }, HmiTemplateValidationErrors.UnresolvedTemplateReferenceExportSkipped);

                return template;
            }

            return null;
        }

        /// <summary>
        /// Exporters are registered under the web platform with distinct keys and differ only in
        /// the bundle they pass.
        /// </summary>
        [DeployPlatformExporter("web", "plcweb")]
        public static IDeployPlatformExporter PlcWebExporter = new GraphicalTaskBundleExporter(PlcWebTemplateExporter.Bundle,
                                                                                                GetAssignedWebTemplate,
                                                                                                GetWebWorkingDirectory,
                                                                                                GetResultFile);

        [DeployPlatformExporter("web", "uplcweb")]
        public static IDeployPlatformExporter uPlcWebExporter = new GraphicalTaskBundleExporter(uPlcWebTemplateExporter.Bundle,
                                                                                                GetAssignedWebTemplate,
                                                                                                GetWebWorkingDirectory,
                                                                                                GetResultFile);

        [DeployPlatformExporter("web", "terminalweb")]
        public static IDeployPlatformExporter TerminalWebExporter = new GraphicalTaskBundleExporter(TerminalWebTemplateExporter.Bundle,
                                                                                                     GetAssignedWebTemplate,
                                                                                                     GetWebWorkingDirectory,
                                                                                                     GetResultFile);
    }
}
