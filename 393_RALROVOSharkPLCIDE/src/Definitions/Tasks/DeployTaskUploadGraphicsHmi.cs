using System;
using System.IO;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The upload of a graphic HMI's exported files, written from its callers (the web upload to a
    /// controller, the terminal's upload list): the device's memory limits checked over the files, and a
    /// terminal's files queued for its uploader.
    /// </summary>
    public static class DeployTaskUploadGraphicsHmi
    {
        /// <summary>
        /// Checks the files under the directory against the device's limits of the platform (file size, count,
        /// name length, total size); a limit exceeded is an error. True when none is.
        /// </summary>
        public static bool ValidateMemoryUploadConstraints(Item device, string directory, DeployPlatform platform)
        {
            bool valid = true;
            foreach (var result in HmiTemplateValidationHelpers.ValidateMemoryConstraintsForExport(device, GT._("HMI Upload"), platform.CapsKey, platform.MemoryCapsKey, directory, true))
            {
                if (result.Level >= ValidationResult.Levels.Error)
                {
                    DeployTask.EmitError(device, null, "{0}", result.Message);
                    valid = false;
                }
                else if (result.Level >= ValidationResult.Levels.Warning)
                    DeployTask.EmitWarning(device, null, "{0}", result.Message);
            }
            return valid;
        }

        /// <summary>
        /// Queues the files of the device's export directory (the definition directory, else the assigned
        /// template's working directory, beside the device's definition files) for the terminal's uploader,
        /// each under the remote directory with its path relative to the export directory. A missing directory
        /// or a limit exceeded marks the upload erroneous.
        /// </summary>
        public static void PrepareFilesForUpload_Directory(TerminalDeployAndUploadTaskParameters param,
            PropertyDefinitionBase<string> definitionDirectoryProperty,
            PropertyDefinitionBase<HmiGraphicTemplateExportInfo> deviceTemplateProperty,
            string remoteDirectoryName, string platformKey)
        {
            var device = param.Device;
            var relativeDirectory = definitionDirectoryProperty.Get(device)
                ?? deviceTemplateProperty.Get(device)?.TargetTemplate?.CreateRelativeWorkingDirectoryPath(device);
            var directory = string.IsNullOrEmpty(relativeDirectory) ? null
                : new DirectoryInfo(Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device), relativeDirectory));
            if (directory == null || !directory.Exists)
            {
                DeployTask.EmitError(device, null, GT._("Directory '{0}' with the files to upload doesn't exist"), directory?.FullName ?? relativeDirectory);
                param.ContainsError = true;
                return;
            }

            var platform = DeployPlatformsManager.Current.DeployPlatforms.FirstOrDefault(p => p.Key == platformKey);
            if (platform != null && !ValidateMemoryUploadConstraints(device, directory.FullName, platform))
            {
                param.ContainsError = true;
                return;
            }

            var prefix = directory.FullName.TrimEnd('/', '\\');
            var remoteRoot = remoteDirectoryName.TrimEnd('/');
            var files = DeployTaskWeb.RemoveHiddenFiles(prefix, Directory.GetFiles(prefix, "*", SearchOption.AllDirectories))
                .Select(file =>
                {
                    var relativeFolder = Path.GetDirectoryName(file.Substring(prefix.Length)).Replace('\\', '/');
                    return new UploadFile(remoteRoot + relativeFolder.TrimEnd('/'), Path.GetFileName(file), file);
                })
                .ToArray();
            param.UploadFiles.Add(files);
        }
    }
}
