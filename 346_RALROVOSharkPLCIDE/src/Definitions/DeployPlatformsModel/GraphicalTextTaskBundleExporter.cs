using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;
using System.IO;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Export logic for graphical text display devices and
    /// hmi terminal displays.
    /// </summary>
    public class GraphicalTextTaskBundleExporter : GraphicalTaskBundleExporter
    {
        #region [ctor]

        /// <summary>
        /// Creates an instance of <see cref="GraphicalTextTaskBundleExporter"/> class based on the given params.
        /// </summary>
        /// <param name="bundle">Export bundle definition.</param>
        /// <param name="templateResolver">Template resolver function, that returns with the export ready template instance for a given item.</param>
        /// <param name="workingDirectoryResolver">Working directory resolver function, that returns with the export working directory for the general export to a given item.</param>
        /// <param name="resultFileResolver">Function that returns with the final export result for the general export to a given item.</param>
        public GraphicalTextTaskBundleExporter(
            TaskBundleDefinition<BuildHmiGraphicTemplateBundleParameters> bundle,
            Func<Item, HmiGraphicTemplate> templateResolver,
            Func<Item, DirectoryInfo> workingDirectoryResolver,
            Func<Item, FileInfo> resultFileResolver)
            : base(bundle, templateResolver, workingDirectoryResolver, resultFileResolver)
        {
            // Nothing to do here.
        }

        #endregion [ctor]

        #region [overrides]

        /// <summary>
        /// Create the parameters based on the give preconditions.
        /// </summary>
        /// <param name="device">The device for which the task bundle should be generated.</param>
        /// <param name="template">The template for which the task bundle should be generated.</param>
        /// <param name="workingDirectory">The directory in which the export tasks should be executed.</param>
        /// <param name="resultFile">The final export task.</param>
        /// <param name="platform">The platform of the deployment target.</param>
        /// <param name="parentParameters">The parameters of the parent bundle.</param>
        /// <returns>The task parameters for the bundle to export.</returns>
        protected override BuildHmiGraphicTemplateBundleParameters CreateExportParameters(Item device, HmiGraphicTemplate template, DirectoryInfo workingDirectory, FileInfo resultFile, DeployPlatformRegistration platform, RALROVO.ApplicationModel.Infrastructure.TaskBundleParameters parentParameters)
        {
            var result = base.CreateExportParameters(device, template, workingDirectory, resultFile, platform, parentParameters);
            // This flag is the only thing added beyond the base graphical parameters; it marks the
            // bundle as a text export.
            HmiGraphicalTemplateExportTasksText.SetIsExportingText(result);
            return result;
        }
        #endregion [overrides]
    }
}
