/*
 * Translates the result code of uploading export files to a terminal into a localized error
 * reported through DeployTask.EmitError against the target device, and marks the task parameters
 * as failed for any code other than NoError.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Orders;
using RALROVO.SharkPLC.IDE.Base;
using RALROVO.SharkPLC.IDE.Definitions.BuildModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Descriptors;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Environments;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Exchange;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Services;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeployTaskUploadHmi
    {
        #region Process Result Code

        /// <summary>
        /// Each listed failure code emits its message with an empty item list, so the error is
        /// attached to the device rather than to particular items. A code that is neither listed
        /// nor NoError emits no message but still sets the flag below.
        /// </summary>
        public static void ProcessResultCode(TerminalDeployAndUploadTaskParameters param, ErrorCodes errorCode)
        {
            switch (errorCode)
            {
                case ErrorCodes.FailedToConnect:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Failed to connect to terminal"));
                    break;
                case ErrorCodes.NotImplemented:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Target terminal doesn't support requested feature"));
                    break;
                case ErrorCodes.WriteFailed:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Failed to upload files to terminal"));
                    break;
                case ErrorCodes.TooManyFiles:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Number of export files is greater than terminal limit"));
                    break;
                case ErrorCodes.FileTooBig:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Size of export file is greater than terminal limit"));
                    break;
                case ErrorCodes.ExportTooBig:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Total size of export files is greater than terminal limit"));
                    break;
                case ErrorCodes.InsufficientSpace:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Target terminal doesn't have enough free space for uploaded files"));
                    break;
                case ErrorCodes.Unknown:
                    DeployTask.EmitError(param.Device, new Item[0], GT._("Unknown error occured while uploading files to terminal"));
                    break;
            }

            // Any code except NoError sets ContainsError. NoError never clears it, so a flag set
            // by an earlier step survives a later successful call.
            if (errorCode != ErrorCodes.NoError)
            {
                param.ContainsError = true;
            }
        }

        #endregion
    }
}
