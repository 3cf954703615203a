/*
 * Clears the Web directory on a terminal or a controller, choosing the route by the item's kind.
 * For a terminal, it reads the connection type, picks an uploader that supports that protocol, and
 * sets the task result from the returned error code. For a controller, it hands a clear-directory
 * command to ControllerCommonTasks.ExecuteSystemCommand. The bundle registers the method under
 * DeleteWebTaskBundleKey, and the metadata class maps each outcome for that key to a translated
 * message.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Operation;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.Drivers.SscpParser.Dataitems;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Metadata;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	public static class DeleteWebTask
	{

		public const string DeleteWebTaskBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DeleteWebTask";

		[Task(DeleteWebTaskBundleKey)]
		static bool DeleteWebTaskMethod(Item controllerOtTerminal)
		{
			// Resets the status of the current task instance before any branch runs, so no values
			// from an earlier run carry over.
			TaskInstance.Current.OperationStatus = "";
			TaskInstance.Current.CompletionStatus = 0;
            if (controllerOtTerminal.IsItem("terminal"))
            {
                var terminalParameters = TerminalProperties.ConnectionParameters.Get(controllerOtTerminal);
                var termProtocol = TerminalConnectionParameters.ConnectionTypeProperty.Get(terminalParameters);
                // If the terminal has no connection type, no uploader is tried and this method
                // sets no OperationResult.
                if (termProtocol != null)
                {
                    // Matches protocols by name: the first uploader whose supported co-protocols
                    // include one named like the terminal's protocol is used.
                    var uploader = DevicePrototypeFactory.Current.ProtocolUploaders.FirstOrDefault(xx => xx.SupportedCoProtocols.Any(y => y.Name == termProtocol.Name));
                    if (uploader != null)
                    {
                        // Only the Web directory is cleared, and the device is asked to restart
                        // once the delete is done.
                        var errorcode = uploader.ClearDirectory(new ClearDirectoryParameters { Device = controllerOtTerminal, DirectoryIds = new[] { KnownDirectoryId.Web }, RestartAfterDelete = true});
                        // Any error code other than NoError is reported as a failure.
                        TaskInstance.Current.OperationResult = errorcode == ErrorCodes.NoError ? TaskOperationResult.SuccessCompletion : TaskOperationResult.FailureCompletion;
                    }
                }
            }
            else if (controllerOtTerminal.IsItem("controller"))
            {
                // The lambda gets the client and slave address from ExecuteSystemCommand and
                // issues the same Web-directory clear there.
                ControllerCommonTasks.ExecuteSystemCommand(controllerOtTerminal, null, (sharkClient, slaveAddress) => sharkClient.ClearDirectory(slaveAddress, KnownDirectoryId.Web));
            }
			// Returns true on every path, including for an item that is neither a terminal nor a
			// controller.
			return true;
		}

		[TaskBundle]
		public static readonly TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item>> Bundle = new TaskBundleDefinition<TaskBundleParameters, bool, Tuple<Item>>(DeleteWebTaskBundleKey, DeleteWebTaskBundleKey);
	}

	static class WebEditorTaskMetadata
	{

#pragma warning disable CS0169 // Unused field
		/// <summary>
		/// Each entry pairs the task key and an outcome with the message shown for it.
		/// </summary>
		[ItemDefinition, Definition(typeof(Type))]
		static readonly MetadataDefinition TasksMetadata = MetadataDefinition.Create(typeof(TaskBundle),
			MetadataProperties.ResultStringGenerator,
			new TaskResultTranslations
			{
				{ DeleteWebTask.DeleteWebTaskBundleKey, TaskOperationResult.Cancelled, GT._("Web directory deletion has been cancelled") },
				{ DeleteWebTask.DeleteWebTaskBundleKey, TaskOperationResult.FailureCompletion, GT._("Web directory deletion failed") },
				{ DeleteWebTask.DeleteWebTaskBundleKey, TaskOperationResult.SuccessCompletion, GT._("Web directory deletion successful") },
			});
	}
}
