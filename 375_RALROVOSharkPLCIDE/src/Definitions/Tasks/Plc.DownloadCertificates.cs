/*
 * Downloads a PLC's certificate store into memory as a registered task bundle.
 * DownloadCertificatesResult carries the target controller and a fixed table of six known
 * certificate slots, and the task fills that table in place. The task logs in, reads the store
 * listing, and splits it into names. It then fetches each listed entry and keeps the bytes only
 * for names already in the table. Progress and status text go to the running task instance, and
 * the finally block closes the session and sets the task outcome.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class DownloadCertificatesResult
    {
        public DownloadCertificatesResult(Item controller)
        {
            Controller = controller;
        }

        public Item Controller { get; set; }

        /// <summary>
        /// Every slot starts as null, so a slot that exists but was never filled reads as absent;
        /// names outside this table are never added.
        /// </summary>
        public Dictionary<string, byte[]> RawData { get; } = new Dictionary<string, byte[]>()
        {
            { "def_ca", null },
            { "usr_ca", null },
            { "srv_cert", null },
            { "srv_key", null },
            { "web", null },
            { "web_key", null },
        };

        /// <summary>
        /// Returns false both for an unknown identifier and for a known slot that was not
        /// downloaded.
        /// </summary>
        public bool IsDataPresent(string identifier) => RawData.ContainsKey(identifier) && RawData[identifier] != null;
    }

    /// <summary>
    /// Task provides retrieval of certificates from PLC
    /// </summary>
    public static class DownloadCertificatesTask
    {
        public const string DownloadCertificatesBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DownloadCertificates";

        /// <summary>
        /// The bundle key matches the Task attribute below, which ties that method to this bundle.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DownloadCertificatesResult>> Bundle = new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<DownloadCertificatesResult>>(DownloadCertificatesBundleKey, DownloadCertificatesBundleKey);

        [Task(DownloadCertificatesBundleKey)]
        private static ErrorCodes DownloadCertificates(DownloadCertificatesResult parameter)
        {
            var result = ErrorCodes.NoError;
            SharkClient<byte> client = null;
            byte? sessionId = 0;
            var ct = TaskInstance.CurrentBundle.Parameters.CancellationToken;

            TaskInstance.Current.OperationStatus = GT._("Connecting");
            TaskInstance.Current.CompletionStatus = 0.0;
            // The initial total assumes all six slots: one step for login, one for the listing,
            // and six for downloads.
            double completionSteps = 8.0; // 1 step login and data recognition, 1 step certificates list, 6 steps certificate download
            double completionProgress = 0.0;

            try
            {
                (client, sessionId) = ClientHelpers.CreateClientAndLogin(parameter.Controller, ct);
                completionProgress += 1.0;

                TaskInstance.Current.OperationStatus = GT._("Checking certificates");
                TaskInstance.Current.CompletionStatus = (completionProgress / completionSteps) * 100.0;

                using (var reversalStorage = new MemoryStream())
                {
                    // The listing comes back as one UTF-8 string of tab-separated names. For
                    // example, "/def_ca\t/web\t" becomes ["def_ca", "web"] after the leading
                    // slashes are stripped and the empty entries are dropped.
                    if (client.ReceiveData(sessionId.Value, "/certstore/~~~list", reversalStorage, ct, 0))
                    {
                        var certificateNames = Encoding.UTF8.GetString(reversalStorage.ToArray()).Split('\t').Select(key => key.StartsWith(@"/") ? key.Substring(1) : key).Where(identifier => !string.IsNullOrEmpty(identifier)).ToArray();
                        var noCertificates = certificateNames.Length;
                        // An empty store counts as success, and the finally block still runs, so
                        // the task is marked Successful.
                        if (noCertificates == 0)
                        {
                            result = ErrorCodes.NoError;
                            return result;
                        }

                        // Shrinks the total to the actual count so progress ends at 100%. With 3
                        // certificates, 8-(6-3)=5 steps; progress is 2 after the listing and
                        // reaches 5/5 after three downloads.
                        completionSteps = completionSteps - (6 - noCertificates);
                        completionProgress += 1.0;

                        TaskInstance.Current.OperationStatus = GT._("Downloading certificates");
                        TaskInstance.Current.CompletionStatus = (completionProgress / completionSteps) * 100.0;

                        foreach (var certificate in certificateNames)
                        {
                            using (var rawCertificate = new MemoryStream())
                            {
                                try
                                {
                                    if (client.ReceiveData(sessionId.Value, $@"/certstore/{certificate}", rawCertificate, ct, 0))
                                    {
                                        // Entries not preset in the table are downloaded but
                                        // discarded.
                                        if (parameter.RawData.ContainsKey(certificate))
                                            parameter.RawData[certificate] = rawCertificate.ToArray();
                                    }
                                }
                                catch (SscpErrorException exc) when (exc.ErrorCode == ErrorCodes.NoSuchFile)
                                {
                                    // Error expected in several cases
                                }
                            }
                            // Progress advances even when the file was missing, so the bar still
                            // reaches its total.
                            completionProgress += 1.0;
                            TaskInstance.Current.CompletionStatus = (completionProgress / completionSteps) * 100.0;
                        }
                    }
                    else
                    {
                        // A listing that cannot be read ends as NotImplemented, which
                        // SetTaskResult reports as Failed.
                        TaskInstance.Current.OperationStatus = GT._("Unable to retrieve certificates");
                        result = ErrorCodes.NotImplemented;
                    }
                }
            }
            catch (SscpErrorException exc)
            {
                // SSCP errors from login, the listing or any download other than a missing file
                // end the whole task with that error code.
                result = exc.ErrorCode;
            }
            catch (OperationCanceledException)
            {
                result = ErrorCodes.Cancelled;
            }
            finally
            {
                // The client is null only if login threw, in which case there is nothing to log
                // out of or disconnect.
                if (client != null)
                {
                    if (sessionId != null)
                        client.Logout(sessionId.Value);
                    client.Disconnect();
                }
                // Runs in finally, so the early return for an empty store also gets an outcome.
                SetTaskResult(result);
            }

            return result;
        }

        /// <summary>
        /// Maps an error code to a task outcome: NoError means Successful, Cancelled means
        /// Cancelled, and anything else means Failed. It then forces completion to 100%.
        /// </summary>
        private static void SetTaskResult(ErrorCodes result)
        {
            switch (result)
            {
                case ErrorCodes.NoError:
                    TaskInstance.Current.OperationResult = TaskOperationResult.Successful;
                    break;
                case ErrorCodes.Cancelled:
                    TaskInstance.Current.OperationResult = TaskOperationResult.Cancelled;
                    break;
                default:
                    TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                    break;
            }
            TaskInstance.Current.CompletionStatus = 100.0;
        }
    }
}
