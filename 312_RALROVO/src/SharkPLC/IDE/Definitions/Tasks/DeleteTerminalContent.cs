/*
 * Runs a task that clears one known directory on an HMI terminal. The task reads the terminal's
 * connection type and picks the first protocol uploader whose supported co-protocols share that
 * type's name. It then asks the uploader to clear the directory and restart, reports error codes
 * as deploy errors, and sets the task's outcome. The single bundle key ties together the task
 * method, the bundle and the result translations.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeleteTerminalContent
    {
        public const string DeleteTerminalContentBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.Hmi.DeleteTerminalContent";

        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, KnownDirectoryId>> Bundle =
            new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item, KnownDirectoryId>>(DeleteTerminalContentBundleKey, DeleteTerminalContentBundleKey);

        /// <summary>
        /// This maps each outcome of the bundle to the translated message shown for cancelled,
        /// failed or successful deletion.
        /// </summary>
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition ControlController = MetadataDefinition.Create(typeof(TaskBundle),
            MetadataProperties.ResultStringGenerator,
            new TaskResultTranslations
            {
                { DeleteTerminalContentBundleKey, TaskOperationResult.Cancelled, GT._("Deletion of terminal's template cancelled") },
                { DeleteTerminalContentBundleKey, TaskOperationResult.Failed, GT._("Deletion of terminal's template failed") },
                { DeleteTerminalContentBundleKey, TaskOperationResult.Success, GT._("Deletion of terminal's template succeeded") }
            });

        /// <summary>
        /// Only FailedToConnect, NotImplemented and Unknown produce an error message, each attached
        /// to the terminal with no related items. NoError and any other code emit nothing here.
        /// </summary>
        public static void ProcessResultCode(Item terminal, ErrorCodes errorCode)
        {
            switch (errorCode)
            {
                case ErrorCodes.FailedToConnect:
                    {
                        string message = GT._("Failed to connect to terminal");
                        DeployTask.EmitError(terminal, new Item[0], message);
                        break;
                    }

                case ErrorCodes.NotImplemented:
                    {
                        string message = GT._("Target terminal doesn't support requested feature");
                        DeployTask.EmitError(terminal, new Item[0], message);
                        break;
                    }

                case ErrorCodes.Unknown:
                    {
                        string message = GT._("Unknown error occured while deleting files from terminal");
                        DeployTask.EmitError(terminal, new Item[0], message);
                        break;
                    }
            }
        }

        [Task(DeleteTerminalContentBundleKey)]
        private static bool DeleteTerminalContentMethod(Item param, KnownDirectoryId directoryId)
        {
            // The connection parameters are stored on the terminal item, and the protocol type is
            // read from those parameters.
            TerminalConnectionParameters pageForTerminal = TerminalProperties.ConnectionParameters.Get(param);

            var protocol = TerminalConnectionParameters.ConnectionTypeProperty.Get(pageForTerminal);

            // When there is no protocol, or no uploader matches, nothing is cleared and
            // OperationResult is left untouched.
            if (protocol != null)
            {
                // Matching is by protocol name only. If several uploaders match, their order in
                // ProtocolUploaders decides which one is used.
                var commonProtocols = DevicePrototypeFactory.Current.ProtocolUploaders.Where(xx => xx.SupportedCoProtocols.Any(y => y.Name == protocol.Name));

                var uploader = commonProtocols.FirstOrDefault();

                if (uploader != null)
                {
                    var clearDirectoryParams = new ClearDirectoryParameters();
                    clearDirectoryParams.Device = param;
                    clearDirectoryParams.DirectoryIds = new[] { directoryId };
                    // Only the one requested directory is cleared, and the terminal is asked to
                    // restart afterwards.
                    clearDirectoryParams.RestartAfterDelete = true;

                    var deleteResult = uploader.ClearDirectory(clearDirectoryParams);
                    ProcessResultCode(param, deleteResult);

                    // Only NoError counts as success. For example, FailedToConnect is reported
                    // above and then marks the task Failed.
                    TaskInstance.Current.OperationResult = ((deleteResult == ErrorCodes.NoError) ? TaskOperationResult.Success : TaskOperationResult.Failed);
                }
            }
            // This always returns true. Success or failure reaches callers through
            // OperationResult, not through the return value.
            return true;
        }
    }
}
