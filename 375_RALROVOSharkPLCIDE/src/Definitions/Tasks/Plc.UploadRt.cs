/*
 * Uploads a new runtime image to a controller, then waits for the controller to report that
 * runtime version, as two tasks tied together by one bundle. UploadRtImpl connects and reads the
 * controller's basic info, gets the runtime stream from the active platform and checks the version
 * rules. It then hands the live client to ProcessUploadForPlatform_CallFromTask, which runs the
 * platform bootstrapper and sends the file, reconnecting once on some errors. UploadRtImpl maps
 * the final ErrorCodes to a message for DeployTask.EmitError and to the task result.
 * WaitForUpdateImpl receives that code and polls through WaitForUpdate until the runtime version
 * equals the UploadedVersion that UploadRtImpl stored in the shared UploadRtParams.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class UploadRtTask
    {
        private const int RetryCount = 2;

        /// <summary>
        /// Handler for the client's OperationProgress event, which mirrors transfer progress into
        /// the current task; "###" rounds and drops zero digits, so 42.6 shows as "43" and 0 as an
        /// empty string.
        /// </summary>
        static void ProgressStatus(object sender, double percent, object userData)
        {
            TaskInstance.Current.CompletionStatus = percent;
            TaskInstance.Current.OperationStatus = SH.Format(GT._("Upload progress: {0} %"), percent.ToString("###"));
        }

        /// <summary>
        /// Sends the runtime file only if the bootstrapper returns NoError; otherwise that
        /// bootstrapper code is returned and the client is left for the caller to close. Once
        /// sending starts, every attempt ends with logout and disconnect, so any client this method
        /// holds is closed on return.
        /// </summary>
        private static ErrorCodes ProcessUploadForPlatform_CallFromTask(
            SharkClient<byte> client, byte slaveAddress, 
            System.IO.Stream rtFile, UploadRtParams param)
        {
            ErrorCodes lastRes = ErrorCodes.Unknown;

            TaskInstance.Current.CompletionStatus = 30.0;
            TaskInstance.Current.OperationStatus = SH.Format(GT._("Uploading bootstrapper for {0}"), param.ActivePlatform.Name);
            // Relies on UploadRtImpl having already set OldVersion and UploadedVersion in param.
            lastRes = param.ActivePlatform.ProceedWithBootstrapper(client, slaveAddress, param.Controller, param.OldVersion, param.UploadedVersion);
            if (lastRes == ErrorCodes.NoError) //if the updater was successful, upload rt and wait for updating
            {
                TaskInstance.Current.CompletionStatus = 35.0;
                TaskInstance.Current.OperationStatus = SH.Format(GT._("Uploading RT for {0}"), param.ActivePlatform.Name);
                for (int retryIx = 0; retryIx < RetryCount; retryIx++)
                {
                    // Set inside the loop because a retry works on a newly created client, which
                    // needs the 8-second timeouts again.
                    client.ChangeTimeouts(TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8));
                    try
                    {
                        // A false return gives Unknown; protocol failures arrive as
                        // SscpErrorException and keep their own code.
                        if (client.SendData(slaveAddress, rtFile, "/sys/rt", (uint)rtFile.Length, DateTime.UtcNow, CommandContext.CurrentToken))
                            lastRes = ErrorCodes.NoError;
                        else
                            lastRes = ErrorCodes.Unknown;
                    }
                    catch (SscpErrorException ex)
                    {
                        lastRes = ex.ErrorCode;
                    }
                    finally
                    {
                        // Each attempt closes its session here, so a retry has to log in again
                        // below.
                        client.OperationProgress -= ProgressStatus;
                        client.Logout(slaveAddress);
                        client.Disconnect();
                    }

                    // Stops unless a retry is warranted: InsufficientRights always reconnects,
                    // while OperationDenied or WrongApplicationType reconnect only after the first
                    // attempt. With RetryCount 2, OperationDenied twice returns OperationDenied,
                    // but InsufficientRights on the second attempt reconnects, resets to Unknown
                    // and leaves the loop, so Unknown is returned.
                    if (lastRes != ErrorCodes.InsufficientRights &&
                        (retryIx != 0 || (lastRes != ErrorCodes.OperationDenied && lastRes != ErrorCodes.WrongApplicationType)))
                    {
                        break;
                    }
                    else
                    {
                        // Replaces both client and slaveAddress and subscribes progress again for
                        // the next attempt.
                        client = ConnectionParametersGroup.CreateClientAndLogin(param.Controller, out slaveAddress);
                        client.OperationProgress += ProgressStatus;
                        // Reset so that a loop ending straight after a reconnect reports Unknown
                        // and not the error that caused the retry.
                        lastRes = ErrorCodes.Unknown;
                    }
                }
            }

            return lastRes;
        }

        [Task(UploadRtBundleKey)]
        /// <summary>
        /// (written from the upload wizard's decision page, as UploadRtImpl judges it): the platform's runtime
        /// suits the controller unless the version rules call it unsupported or the firmware too old; message is the
        /// rule's text.
        /// </summary>
        public static bool ValidateRuntimeVersion(PlcBasicInfo info, IControllerPlatform platform, out string message)
        {
            var result = platform.DefaultRuntimeVersion.ValidateVersion(info, out message);
            // Only these two outcomes fail; every other RtVersionValidationResult counts as
            // suitable, the same split as the switch in UploadRtImpl.
            return result != RtVersionValidationResult.Unsupported && result != RtVersionValidationResult.FirmwareTooOld;
        }

        /// <summary>
        /// Runs the first task of the bundle. Any failure before or during the upload ends as one
        /// ErrorCodes value plus an optional text. The text is sent to DeployTask.EmitError, and
        /// the task is marked Successful only for NoError.
        /// </summary>
        private static ErrorCodes UploadRtImpl(UploadRtParams param)
        {
            TaskInstance.Current.OperationStatus = GT._("Uploading");
            TaskInstance.Current.CompletionStatus = 0.0;

            ErrorCodes lastRes = ErrorCodes.Unknown;

            byte slaveAddress = 0;
            SharkClient<byte> client = null;
            var group = ControllerProperties.ConnectionParamsGroup.Get(param.Controller);
            // The stored credentials are passed again to GetBasicInfoSimple below.
            var username = ConnectionParametersGroup.User.Get(group);
            var password = ConnectionParametersGroup.Password.Get(group);
            var lastError = string.Empty;
            var platform = param.ActivePlatform;

            try
            {
                client = ConnectionParametersGroup.CreateClientAndLogin(param.Controller, out slaveAddress);
                client.OperationProgress += ProgressStatus;

                var basicInfo = client.GetBasicInfoSimple(slaveAddress, -1, username, password);
                bool hasIdentification = false;
                // The platform picks both the runtime stream and its version from the controller's
                // reported info.
                if (platform.TryGetRuntimeStream(basicInfo, out var rtFile, out var upgradeFileVersion))
                {
                    // Recorded before validation so that the bootstrapper step can compare old and
                    // new versions.
                    param.OldVersion = basicInfo.RuntimeVersion;
                    var message = string.Empty;
                    switch (platform.DefaultRuntimeVersion.ValidateVersion(basicInfo, out message))
                    {
                        case RtVersionValidationResult.Unsupported:
                            // The rule's own message wins; the resource text is used only when the
                            // message is null or empty.
                            param.VersionErrorMessage = string.IsNullOrEmpty(message) ? HwTools.Resources.Strings.RuntimeUnsupported : message;
                            hasIdentification = false;
                            lastRes = ErrorCodes.InvalidVersion;
                            lastError = param.VersionErrorMessage;
                            break;

                        case RtVersionValidationResult.FirmwareTooOld:
                            param.VersionErrorMessage = string.IsNullOrEmpty(message) ? HwTools.Resources.Strings.FirmwareOld : message;
                            hasIdentification = false;
                            lastRes = ErrorCodes.InvalidVersion;
                            lastError = param.VersionErrorMessage;
                            break;

                        // Any other validation result allows the upload to go ahead.
                        default:
                            hasIdentification = true;
                            break;
                    }
                }
                else
                {
                    lastError = GT._("Destination platform not consistent with project");
                }
                // Stored even when the upload is skipped, because WaitForUpdateImpl later waits
                // for this version.
                param.UploadedVersion = upgradeFileVersion;
                // A missing stream overrides any earlier message with the "not supported" text and
                // the SizeOverflow code.
                if (rtFile == null)
                {
                    lastError = (platform != null) ? SH.Format(GT._("Runtime update for assigned platform ({0}) is not supported"), platform.Name) : HwTools.Resources.Strings.UnknownPlatform;
                    lastRes = ErrorCodes.SizeOverflow;
                }
                else if (hasIdentification)
                {
                    // The upload runs only when a stream exists and the version check passed.
                    lastRes = ProcessUploadForPlatform_CallFromTask(client, slaveAddress, rtFile, param);
                }
            }
            catch (SscpErrorException ex)
            {
                // Errors from connecting, reading info or the upload helper all end up here as
                // their protocol code.
                lastRes = ex.ErrorCode;
            }
            finally
            {
                // Null when CreateClientAndLogin threw, so there is no session to close.
                if (client != null)
                {
                    client.Logout(slaveAddress);
                    client.Disconnect();
                    client.OperationProgress -= ProgressStatus;
                }
            }

            // Timeout and InsufficientSpace always get fixed texts. Any other failure keeps an
            // earlier, more specific text, such as the version message with InvalidVersion, or
            // falls back to the enum name.
            switch (lastRes)
            {
                case ErrorCodes.Timeout:
                    lastError = GT._("Failed to connect");
                    break;

                case ErrorCodes.InsufficientSpace:
                    lastError = GT._("Target controller doesn't have enough free space to perform RT update");
                    break;

                case ErrorCodes.NoError:
                    break;

                default:
                    if (string.IsNullOrEmpty(lastError))
                    {
                        lastError = lastRes.ToString();
                    }
                    break;
            }

            // Only a NoError result with no earlier text emits nothing.
            if (!string.IsNullOrEmpty(lastError))
            {
                DeployTask.EmitError(param.Controller, null, lastError);
            }

            TaskInstance.Current.OperationResult = lastRes == ErrorCodes.NoError ? TaskOperationResult.Successful : TaskOperationResult.Cancelled;
            TaskInstance.Current.CompletionStatus = 100.0;

            return lastRes;
        }
        public const string UploadRtBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.UploadRt";

        public const string WaitForUpdateBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.WaitForUpdate";

        /// <summary>
        /// Pairs the upload key with the wait key; its type arguments match UploadRtImpl's
        /// parameter and result types.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<UploadRtParams, ErrorCodes, ApplicationModel.Infrastructure.Void> Bundle
                = new TaskBundleDefinition<UploadRtParams, ErrorCodes, ApplicationModel.Infrastructure.Void>(UploadRtBundleKey, WaitForUpdateBundleKey);

        /// <summary>
        /// Returns resultOfUpload unchanged unless it is NoError; in that case it returns NoError
        /// only if the controller reports versionToWait before the timeout ends. A timeout,
        /// cancellation or null client gives WrongApplicationType. taskInstance may be null, and
        /// then no progress is shown.
        /// </summary>
        public static ErrorCodes WaitForUpdate(
            TaskInstance taskInstance,
            ErrorCodes resultOfUpload,
            ApplicationModel.Infrastructure.Document.Item controller,
            System.Threading.CancellationToken cancellationToken,
            PlcBasicInfoVersion versionToWait,
            TimeSpan? timeoutOverride = null)
        {
            var isDone = false;
            if (resultOfUpload == ErrorCodes.NoError)
            {
                var group = ControllerProperties.ConnectionParamsGroup.Get(controller);
                var username = ConnectionParametersGroup.User.Get(group);
                var password = ConnectionParametersGroup.Password.Get(group);

                if (taskInstance != null)
                {
                    taskInstance.OperationStatus = SH.Format(GT._("Waiting for controller"));
                    taskInstance.CompletionStatus = 0;
                }

                byte slaveAddress = 0;

                // Waits two minutes unless the caller gives another limit.
                var maximalTime = timeoutOverride ?? TimeSpan.FromMinutes(2);
                var waitingFor = new System.Diagnostics.Stopwatch();
                waitingFor.Start();

                // Starts as Empty so the status text can show "Unknown" before any info has been
                // read.
                PlcBasicInfo lastGotBasicInfo = PlcBasicInfo.Empty;
                // Cancellation is checked only between polls; a 3-second pause in progress is not
                // interrupted.
                while (waitingFor.Elapsed < maximalTime && !isDone && !cancellationToken.IsCancellationRequested)
                {
                    if (taskInstance != null)
                    {
                        // Elapsed share of the limit, e.g. 30 s of 120 s gives 25.
                        taskInstance.CompletionStatus = (waitingFor.Elapsed.TotalMilliseconds / maximalTime.TotalMilliseconds) * 100;
                    }

                    SharkClient<byte> client = null;
                    try
                    {
                        // Each poll opens and closes its own connection, so a lost connection in
                        // one poll does not carry into the next.
                        client = ConnectionParametersGroup.CreateClientAndLogin(controller, out slaveAddress);
                        if (client != null)
                        {
                            lastGotBasicInfo = client.GetBasicInfoSimple(slaveAddress, -1, username, password);
                            if (lastGotBasicInfo != null)
                            {
                                // A Compare result of 0 means the reported runtime version equals
                                // the awaited one.
                                isDone = lastGotBasicInfo.RuntimeVersion.Compare(versionToWait) == 0;

                                if (!isDone)
                                {
                                    // Pauses only after a successful read with the wrong version;
                                    // an SscpErrorException skips the pause, so the next attempt
                                    // starts at once.
                                    System.Threading.Thread.Sleep(3000);
                                }
                            }
                            else
                            {
                                lastGotBasicInfo = PlcBasicInfo.Empty;
                            }
                        }
                        else
                        {
                            // No client means waiting stops early and the result becomes
                            // WrongApplicationType.
                            break;
                        }
                    }
                    catch (SscpErrorException)
                    {
                        // no catch -> do nothing
                    }
                    finally
                    {
                        if (client != null)
                        {
                            client.Logout(slaveAddress);
                            client.Disconnect();
                        }
                    }

                    if (isDone)
                    {
                        break;
                    }

                    if (taskInstance != null)
                    {
                        // "{2:#}" prints the percentage as a rounded whole number, e.g. 37.4 as
                        // "37".
                        taskInstance.OperationStatus = SH.Format(GT._("Waiting for version {0} (current {1}) - {2:#}%"), versionToWait, lastGotBasicInfo.RuntimeVersion.Empty ? GT._("Unknown") : lastGotBasicInfo.RuntimeVersion.ToString(), (waitingFor.Elapsed.TotalMilliseconds / maximalTime.TotalMilliseconds) * 100);
                    }
                }

                resultOfUpload = isDone ? ErrorCodes.NoError : ErrorCodes.WrongApplicationType;
            }

            return resultOfUpload;
        }

        /// <summary>
        /// Second task of the bundle; it takes the upload task's ErrorCodes and uses the default
        /// two-minute limit.
        /// </summary>
        [Task(WaitForUpdateBundleKey, UploadRtBundleKey)]
        private static ErrorCodes WaitForUpdateImpl(UploadRtParams param, ErrorCodes resultOfUpload)
        {
            TaskInstance.Current.OperationStatus = "";
            TaskInstance.Current.CompletionStatus = 0;

            // Waits for the UploadedVersion that UploadRtImpl stored and honours the token held in
            // param.
            resultOfUpload = WaitForUpdate(TaskInstance.Current, resultOfUpload, param.Controller, param.CancellationToken, param.UploadedVersion);

            TaskInstance.Current.OperationStatus = GT._("Completed");
            TaskInstance.Current.OperationResult = resultOfUpload == ErrorCodes.NoError ? TaskOperationResult.Successful : TaskOperationResult.Cancelled;
            TaskInstance.Current.CompletionStatus = 100;

            return resultOfUpload;
        }
    }
}
