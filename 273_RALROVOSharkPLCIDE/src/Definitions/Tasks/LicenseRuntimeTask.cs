/*
 * Runs a licensing task against a controller. It logs in, reads /sys/hwinfo into memory and sends
 * those same bytes to /sys/licinfo, reporting status and an error code through
 * TaskInstance.Current. LicenseRtParams carries the cancellation token and the controller; Bundle
 * and the Task attribute share LicenseRtBundleKey.
 */
using System;
using System.IO;
using System.Threading;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.HwTools;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;

using Void = RALROVO.ApplicationModel.Infrastructure.Void;

using GTSharp = RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    #region Parameters class
    /// <summary>
    /// Parameters class for License Runtime.
    /// </summary>
    public class LicenseRtParams : TaskBundleParameters
    {
        /// <summary>
        /// Controller to be licensed.
        /// </summary>
        public Item Controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseRtParams" /> class.
        /// </summary>
        /// <param name="cancelToken">The cancel token.</param>
        /// <param name="plc">Controller to be licensed.</param>
        public LicenseRtParams(CancellationToken cancelToken, Item plc)
            : base(cancelToken)
        {
            Controller = plc;
        }
    }
    #endregion
    #region Definition class
    /// <summary>
    /// Definition for License runtime task.
    /// </summary>
    public static class LicenseRtTask
    {
        /// <summary>
        /// Definition for License runtime task.
        /// </summary>
        public const string LicenseRtBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Licensing.Hw.LicenseRuntime";

        [Task(LicenseRtBundleKey)]
        private static ErrorCodes LicenseRtImpl(LicenseRtParams param)
        {
            // Progress starts at 0; the code after the try block sets it to 100.
            TaskInstance.Current.OperationStatus = GT._("Licensing");
            TaskInstance.Current.CompletionStatus = 0;

            // Starting error code. The SscpErrorException handler replaces it with the code
            // carried by the exception, and the final evaluation maps only NoError to success.
            ErrorCodes result = ErrorCodes.SynchroLost;
            // Declared outside the try so the finally block can disconnect it; it stays null if
            // login throws, and then no disconnect happens.
            SharkClient<byte> sharkClient = null;
            try
            {
                byte httpPort;
                // Creates and logs in the client from the controller's connection settings, and
                // yields the HTTP port used for both transfers.
                sharkClient = SolutionModel.ConnectionParametersGroup.CreateClientAndLogin(
                    param.Controller, out httpPort);

                using (var encodedHwInfoStream = new MemoryStream())
                {
                    sharkClient.ReceiveData(httpPort, "/sys/hwinfo", encodedHwInfoStream, param.CancellationToken);

                    using (var licInfoStream = new MemoryStream())
                    {
                        var encodedHwInfoBytes = new byte[encodedHwInfoStream.Length];

                        // Rewinds first, so the read starts at byte 0 whatever position the
                        // receive left.
                        encodedHwInfoStream.Position = 0;
                        encodedHwInfoStream.Read(encodedHwInfoBytes, 0, encodedHwInfoBytes.Length);

                        // The same bytes are written unchanged into a second stream, whose length
                        // becomes the size argument of the send.
                        licInfoStream.Write(encodedHwInfoBytes, 0, encodedHwInfoBytes.Length);

                        sharkClient.SendData(httpPort, licInfoStream, "/sys/licinfo",
                            (uint)licInfoStream.Length, DateTime.Now, param.CancellationToken);
                    }
                }
            }
            catch (SscpErrorException e)
            {
                // Error reported by the protocol: marks the task failed and keeps the exception's
                // error code as the result.
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                TaskInstance.Current.CompletionStatus = 100;
                result = e.ErrorCode;
            }
            catch (Exception)
            {
                // Any other exception keeps the starting error code, so the evaluation below also
                // reports failure.
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                TaskInstance.Current.CompletionStatus = 100;
            }
            finally
            {
                // Runs on success and failure alike; the null check covers a failed login.
                if (sharkClient != null)
                {
                    sharkClient.Disconnect();
                }
            }

            // Evaluate result of LicenseRt
            TaskInstance.Current.OperationResult = result == ErrorCodes.NoError ?
                TaskOperationResult.Succeeded : TaskOperationResult.Failed;
            TaskInstance.Current.CompletionStatus = 100;

            return result;
        }

        [TaskBundle]
        public static readonly TaskBundleDefinition<LicenseRtParams, ErrorCodes, Void> Bundle =
            new TaskBundleDefinition<LicenseRtParams, ErrorCodes, Void>(
                LicenseRtBundleKey,
                LicenseRtBundleKey);
    }
    #endregion
}
