/*
 * Deploys a device's HL HMI bundle to the controller. The registered task logs in to the device
 * and clears its HMI GUI directory. It then sends the definition file as gui.bin, followed by each
 * file of the working directory's img folder, stopping at the first failed transfer. The helpers
 * find the definition file through the exporter's result path when the device has an assigned
 * template, and otherwise through the stored definition path. The outcome is reported as a phase
 * message and stored on the current task instance.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.HmiData.EmbeddedWizard.MK;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Resources;
using GT = RALROVO.Core.Gettext.GT;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks {
    /// <summary>
    /// The EW x HL Hmi Deploy Task.
    /// </summary>
    public static class DeployTaskHlCustom {
        /// <summary>
        /// The upload image finished task implementation.
        /// </summary>
        /// <param name="param">The upload image finished task parameters.</param>
        [Task("DeployUploadHlCustom", "RALROVO.SharkPLC.IDE.Definitions.UploadControllerNonImage")]
        private static void UploadImageFinishedImpl(UploadTaskParameters param) {
            DeployTask.EmitTrace(param.Device, GT._("Deploy HL Hmi to PLC"));
            var operationResult = false;
            var targetDevice = param?.Device;
            if (targetDevice == null) {
                return;
            }
            SharkClient<byte> tcpClient = null;
            try {
                tcpClient = ConnectionParametersGroup.CreateClientAndLogin(targetDevice, out byte iSlaveAddress);

                bool clearResult;
                // The result is true only when a client was created and the clear succeeded; a
                // null client makes the comparison false, so nothing is sent.
                operationResult = (clearResult = tcpClient?.ClearDirectory(iSlaveAddress, KnownDirectoryId.HmiGui) == true);
                if (clearResult) {
                    var hmiDefinitionFileInfo = GetHlHmiDefinitionFileInfo(targetDevice);
                    // A missing definition file leaves operationResult at the clear's value, so
                    // the image upload below still runs.
                    if (hmiDefinitionFileInfo?.Exists == true) {
                        FileAccessLock.PerformActionSafe(hmiDefinitionFileInfo, fileStream => {
                            // The lambda writes the captured operationResult, so this transfer's
                            // outcome decides whether images follow.
                            operationResult = tcpClient.SendData(iSlaveAddress, fileStream,
                                "/d/hmi/gui/gui.bin", (uint)fileStream.Length,
                                DateTime.UtcNow, CommandContext.CurrentToken);
                        }, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    }
                }

                var imgDirectoryInfo = GetImgDirectoryInfo(targetDevice);
                // Images are sent only after the clear and the definition transfer have both
                // succeeded.
                if (operationResult && imgDirectoryInfo?.Exists == true) {
                    var imgFileInfos = imgDirectoryInfo.GetFiles();
                    foreach (var imgFileInfo in imgFileInfos) {
                        bool imgUploadResult = false;
                        FileAccessLock.PerformActionSafe(imgFileInfo, fileStream => {
                            imgUploadResult = tcpClient.SendData(iSlaveAddress, fileStream, $"/d/hmi/gui/img/{imgFileInfo.Name}", (uint)fileStream.Length,
                                    DateTime.UtcNow, CommandContext.CurrentToken);
                        }, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        // The &= keeps a failure sticky: with files a, b and c where b fails, a is
                        // sent, b fails and the loop breaks before c.
                        operationResult &= imgUploadResult;
                        if (!operationResult) {
                            break;
                        }
                    }
                }
            }   catch (Exception x) {
                // Any exception, including one from login, turns the whole deploy into a failure.
                DeployTask.EmitError(param.Device, null, x.Message);
                operationResult = false;
            }   finally {
                // tcpClient is still null when login threw, hence the null-conditional call.
                tcpClient?.Disconnect();
            }

            // Both branches set completion to 100, so the task ends as finished whether it
            // succeeded or failed.
            if (operationResult) {
                DeployTask.EmitPhase(param.Device, GT._("HL Hmi deploy succeeded"));
                TaskInstance.Current.OperationStatus = GT._("HL Hmi deploy succeeded");
                TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                TaskInstance.Current.CompletionStatus = 100.0;
            }
            else {
                DeployTask.EmitPhase(param.Device, GT._("HL Hmi deploy failed"));
                TaskInstance.Current.OperationStatus = GT._("HL Hmi deploy failed");
                TaskInstance.Current.OperationResult = TaskOperationResult.Error;
                TaskInstance.Current.CompletionStatus = 100.0;
            }
        }

        private static System.IO.FileInfo GetHlHmiDefinitionFileInfo(Document.Item device) {
            if (device == null) {
                return null;
            }
            var assignedTemplate = EwMkDisplayTaskBundleExporter.GetAssignedTemplate(device);
            // An assigned template means the exporter produced the file; otherwise the user-set
            // definition path property is used.
            var hmiResultFilePath = assignedTemplate != null
                ? EwMkDisplayTaskBundleExporter.GetResultFilePath(device)
                : TryGetRootedDefinitionPath(device);
            if (string.IsNullOrWhiteSpace(hmiResultFilePath)) {
                return null;
            }
            return new System.IO.FileInfo(hmiResultFilePath);
        }

        private static System.IO.DirectoryInfo GetImgDirectoryInfo(Document.Item device) {
            if (device == null) {
                return null;
            }
            var workingDirectory = EwMkDisplayTaskBundleExporter.GetWorkingDirectory(device);
            if (workingDirectory == null) {
                return null;
            }
            // The img path is built even when the folder does not exist; the caller checks Exists
            // before listing files.
            return new System.IO.DirectoryInfo(System.IO.Path.Combine(workingDirectory.FullName, "img"));
        }

        private static string TryGetRootedDefinitionPath(Document.Item device) {
            var storedPath = GraphicProperties.DefinitionPath.Get(device);
            if (string.IsNullOrWhiteSpace(storedPath)) {
                return null;
            }
            // A rooted path is used as is. A relative one such as hmi\gui.bin is combined with the
            // nearest definition stream directory, so C:\proj gives C:\proj\hmi\gui.bin.
            if (System.IO.Path.IsPathRooted(storedPath)) {
                return storedPath;
            }

            return System.IO.Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device), storedPath);
        }

    }
}
