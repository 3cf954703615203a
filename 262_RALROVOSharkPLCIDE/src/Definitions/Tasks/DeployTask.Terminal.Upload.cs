/*
 * Upload task that queues a device's exported text template file for transfer to the terminal. It
 * does so only when the LCD platform is selected, a template is assigned, the file exists and a
 * connection type is configured. Queuing the file also requests a restart and deletion of the
 * permanent logger data directory.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System.ComponentModel.Composition;
using System.IO;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeployTaskUploadTextHmi
    {
        /// <summary>
        /// UploadTerminalImage - Uploads the text menu file to the terminal device.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.UploadTerminalImage", "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle")]
        private static void UploadTerminalImageImpl(TerminalDeployAndUploadTaskParameters param)
        {
            // Unlike the other checks, prior errors are reported here before returning.
            if (param.ContainsError)
            {
                DeployTask.EmitError(param.Device, null, GT._("Upload of terminal interrupted due to errors."));
                return;
            }

            var assignedTemplateInfo = TextMenuProperties.GetAssignedTemplate(param.Device);
            // Není vybraná šablona pro terminál
            if (!param.DeployPlatforms.TryGetValue(DeployPlatformsHmiEditor.LCDPlatformKey, false) || assignedTemplateInfo == null)
                return;

            if (File.Exists(assignedTemplateInfo.ExportPath))
            {
                var connection = TerminalProperties.ConnectionParameters.Get(param.Device);
                // With no connection type, the method returns silently without queuing anything.
                if (TerminalConnectionParameters.ConnectionTypeProperty.Get(connection) == null) return;

                var hwCapabilities = TerminalProperties.HwCapabilities.Get(param.Device);
                // With no capabilities the path is "/"; with capabilities that lack the key, it is
                // the empty string.
                string uploadpath = hwCapabilities != null ? hwCapabilities.TryGetValue("capabilities.hmi.chardisplay.uploadpath", "") : "/";
                // The remote file name is J.txt, whatever the local export file is called.
                var transferFiles = new UploadFile(uploadpath, "J.txt", assignedTemplateInfo.ExportPath);
                param.UploadFiles.Add(new[] { transferFiles });
                param.RestartRequired = true;
                param.DeleteRemoteDirectories.Add(KnownDirectoryId.PermanentLoggerData);
                // Only this path sets OperationResult to Ok; every early return leaves it
                // unchanged.
                TaskInstance.Current.OperationResult = TaskOperationResult.Ok;
            }
        }
    }
}
