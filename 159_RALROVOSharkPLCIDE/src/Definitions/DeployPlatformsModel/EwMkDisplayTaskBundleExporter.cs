/*
 * Exports the HMI graphic template assigned to a device by running a task bundle built from
 * per-device export parameters. Export resolves the template from the device's stored export info,
 * derives a working directory under the device's nearest definition stream directory and a result
 * .bin path inside it, then builds, starts and joins the bundle and reads back its error flag.
 * Reported or thrown failures are copied onto Deploy or Upload parameters, and the export
 * parameters are disposed in every case. Each static helper re-resolves the template, so each
 * returns null when none is assigned.
 */
using System;
using System.IO;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using GT = RALROVO.Core.Gettext.GT;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Hmi Graphic Template export for MK platform (Embedded Wizard binary).
    /// </summary>
    public class EwMkDisplayTaskBundleExporter : IDeployPlatformExporter
    {
        /// <summary>
        /// Task bundle definition which is used for the export execution
        /// </summary>
        private TaskBundleDefinition<EwMkDisplayTemplateExportParameters> m_ExportTaskBundle;

        /// <summary>
        /// Initializes a new instance of the <see cref="EwMkDisplayTaskBundleExporter"/> class.
        /// </summary>
        /// <param name="exportTaskBundle">The export task bundle.</param>
        public EwMkDisplayTaskBundleExporter(TaskBundleDefinition<EwMkDisplayTemplateExportParameters> exportTaskBundle)
        {
            m_ExportTaskBundle = exportTaskBundle;
        }

        public void Export(DeployPlatformRegistration platform, Item device, TaskBundleParameters parentParameters)
        {
            // A device without an assigned template is skipped silently, without setting any error
            // flag.
            HmiGraphicTemplate assignedTemplate = GetAssignedTemplate(device);
            // If no assigned template -> skip
            if (assignedTemplate == null)
            {
                return;
            }

            DirectoryInfo workingDirectory = GetWorkingDirectory(device);
            string resultFilePath = GetResultFilePath(device);
            // Past the template check the path is non-null, so the null branch only guards the
            // helper's own contract.
            FileInfo resultFile = resultFilePath != null ? new FileInfo(resultFilePath) : null;

            bool containsError = false;
            // Declared outside the try so the finally block can dispose it, and left null if
            // creating the parameters throws.
            EwMkDisplayTemplateExportParameters toolParameters = null;

            try
            {
                toolParameters = CreateExportParameters(device, assignedTemplate, workingDirectory, resultFile, platform, parentParameters);

                var bundle = m_ExportTaskBundle.Build(toolParameters);
                // Links the new bundle to the bundle of the task currently running, when there is
                // one.
                if (TaskInstance.CurrentBundle != null)
                {
                    TaskInstance.CurrentBundle.TrackOtherBundle(bundle);
                }
                bundle.Start();
                // Join blocks until the bundle finishes, so the error flag read next reflects the
                // completed export.
                bundle.Join();

                containsError = toolParameters.ContainsError;
            }
            catch (Exception ex)
            {
                // Handle unexpected errors as build issues, not crash.
                DeployTask.EmitError(device, new[] { assignedTemplate.ParentItem }, SH.Format(GT._("Unhandled exception during HMI Graphic export: {0}"), ex));
                // The exception is turned into an emitted error plus the error flag instead of
                // escaping the deploy.
                containsError = true;
            }
            finally
            {
                if (containsError)
                {
                    // Propagate error to Deploy/Upload task parameters
                    if (parentParameters is DeployTaskParameters dep) dep.ContainsError = true;
                    // Parent parameters of any other type do not receive the error.
                    if (parentParameters is UploadTaskParameters up) up.ContainsError = true;
                }

                // Null here means parameter creation threw before the bundle existed.
                if (toolParameters != null)
                {
                    toolParameters.Dispose();
                }
            }
        }

        private EwMkDisplayTemplateExportParameters CreateExportParameters(Item device, HmiGraphicTemplate template, DirectoryInfo workingDirectory, FileInfo resultFile, DeployPlatformRegistration platform, TaskBundleParameters parentParameters)
        {
            var parameters = new EwMkDisplayTemplateExportParameters(device, template, platform, parentParameters)
            {
                WorkingDirectory = workingDirectory,
                ResultFile = resultFile,
            };
            return parameters;
        }

        internal static HmiGraphicTemplate GetAssignedTemplate(Item device)
        {
            // Prefer stored export info
            var info = GraphicProperties.DeviceTemplate.Get(device) as HmiGraphicTemplateExportInfo;
            // Yields null when no value is stored or the stored value is not export info.
            return info?.TargetTemplate;
        }

        internal static DirectoryInfo GetWorkingDirectory(Item device)
        {
            var template = GetAssignedTemplate(device);
            if (template == null) return null;

            string defStreamDir = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device);
            // The template supplies a path relative to the definition stream directory, specific
            // to this device.
            return new DirectoryInfo(Path.Combine(defStreamDir, template.CreateRelativeWorkingDirectoryPath(device)));
        }

        internal static string GetResultFilePath(Item device)
        {
            var template = GetAssignedTemplate(device);
            if (template == null) return null;

            // Non-null here because the same template lookup just succeeded.
            var workingDirectory = GetWorkingDirectory(device);
            var deviceId = ItemProperties.IdProperty.Get(device).ToString();
            // For example, device id 42 and template name Main give "42_Main.bin".
            var fileName = $"{deviceId}_{template.TemplateName}.bin";
            return Path.Combine(workingDirectory.FullName, fileName);
        }
    }
}
