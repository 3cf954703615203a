/*
 * Two progress dialogs each run a Modbus module configuration task bundle on a shared
 * ModbusModuleConfigurationDownloadResult and report how it ended. Each constructor stores the
 * passed result, starts its bundle with the current command token and that result, and registers a
 * continuation on the dialog's context. The continuation writes CommandFailed into the result,
 * adds the driver error text on failure, and then sets HasResult to true. The ID-check dialog also
 * shows a mismatch warning and offers a skip command, while the download dialog only records
 * success or failure. Both report CanClose as false.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Checks the module identifier before the download; the continuation reads the detected
    /// identifier, the declared identifier and the mismatch flag back from the same result object
    /// that was handed to the task.
    /// </summary>
    internal class ModbusModuleConfigurationDownloadCheckIdProgressDialog : DialogLogicBase<DriverCommandCommissioningResult>, IGuiContextProvider, ILocallyCommandable, ICanClose
    {
        /// <summary>
        /// Warning message
        /// </summary>
        private string m_WarningMessage;

        /// <summary>Error message</summary>
        private string m_ErrorMessage;

        /// <summary>View model for configuration download progress</summary>
        private TaskProgressViewHelper m_TaskView;
        /// <summary>Should the assigned identifier be overwritten</summary>
        private bool m_UpdateModuleIdentifier;
        /// <summary>Does the detected identifier differ from the assigned one</summary>
        private bool m_ModuleIdentifierDifferent;

        /// <summary>
        /// Task that reads all module IDs
        /// </summary>
        public TaskBundle<TaskBundleParameters, ErrorCodes> Task { get; private set; }

        /// <summary>
        /// Dialog cannot be closed
        /// </summary>
        public bool CanClose => false;

        /// <summary>
        /// Get the download progress result
        /// </summary>
        public ModbusModuleConfigurationDownloadResult DownloadResult => Result as ModbusModuleConfigurationDownloadResult;

        /// <summary>
        ///  Warning message
        /// </summary>
        public string WarningMessage
        {
            get => m_WarningMessage;
            set => ChangeProperty(ref m_WarningMessage, value, nameof(WarningMessage));
        }

        /// <summary>Error message</summary>
        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => ChangeProperty(ref m_ErrorMessage, value, nameof(ErrorMessage));
        }

        /// <summary>View model for configuration download progress</summary>
        public TaskProgressViewHelper TaskView
        {
            get => m_TaskView;
            set => ChangeProperty(ref m_TaskView, value, nameof(TaskView));
        }

        /// <summary>Should the assigned identifier be overwritten</summary>
        public bool UpdateModuleIdentifier
        {
            get => m_UpdateModuleIdentifier;
            set
            {
                ChangeProperty(ref m_UpdateModuleIdentifier, value, nameof(UpdateModuleIdentifier));
                // DownloadResult is Result cast to ModbusModuleConfigurationDownloadResult, so the
                // user's choice goes straight into the shared result; if Result were not that type
                // the cast would yield null and this line would throw.
                DownloadResult.UpdateModuleIdentifier = m_UpdateModuleIdentifier;
            }
        }

        /// <summary>Does the detected identifier differ from the assigned one</summary>
        public bool ModuleIdentifierDifferent
        {
            get => m_ModuleIdentifierDifferent;
            set => ChangeProperty(ref m_ModuleIdentifierDifferent, value, nameof(ModuleIdentifierDifferent));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ModbusModuleConfigurationDownloadCheckIdProgressDialog(ModbusModuleConfigurationDownloadResult result)
        {
            m_TaskView = new TaskProgressViewHelper(default);
            Result = result;
            // Result must be assigned before this call because the bundle receives it as its
            // parameter, and the continuation later reads the same instance.
            Task = ModbusModuleConfigurationDownloadTask.CheckModuleIdBundle.Invoke(CommandContext.CurrentToken, Result as ModbusModuleConfigurationDownloadResult);

            Task.AsActivity().ContinueInContextPost((tb) =>
            {
                var bundle = tb.TaskBundle;
                // A null OperationResult skips both branches and leaves CommandFailed and the
                // messages unchanged, yet HasResult is still set below; any enum value other than
                // Success or Failure behaves the same way.
                if (bundle.OperationResult != null)
                {
                    switch (bundle.OperationResult)
                    {
                        case TaskOperationResult.Success:
                            {
                                var extResult = Result as ModbusModuleConfigurationDownloadResult;

                                // With detected ID 5 and declared ID 7 the warning reads "Detected
                                // Module ID '5' does not match assigned Module ID '7'", but the
                                // check still counts as a success.
                                if (extResult.IsModuleIdentifierDifferent)
                                {
                                    WarningMessage = SH.Format(GT._("Detected Module ID '{0}' does not match assigned Module ID '{1}'"),
                                        extResult.DetectedIdentifier,
                                        extResult.DeclaredIdentifier);
                                }

                                Result.CommandFailed = false;
                                // Copying the flag into this notifying property lets the view
                                // react to a mismatch.
                                ModuleIdentifierDifferent = extResult.IsModuleIdentifierDifferent;
                            }
                            break;

                        case TaskOperationResult.Failure:
                            {
                                Result.CommandFailed = true;
                                // The same text goes to ErrorMessage for display in the dialog and
                                // to ErrorStatusText for whoever reads the result.
                                var text = CommandImplCommon.GetErrorMessageDriverCommand(bundle.Result);
                                ErrorMessage = text;
                                Result.ErrorStatusText = text;
                            }
                            break;
                    }
                }

                // Set for every outcome, and it also satisfies the first half of the skip
                // command's can-execute check.
                HasResult = true;
            });

            // Until the continuation sets HasResult, the skip command stays disabled.
            this.HasResult = false;

            // Registers the dialog itself as a GUI context, matching its IGuiContextProvider
            // implementation.
            ContextsList.Add(this);

            // Add command handlers
            CommandList.Add(new RoutedCommandModel<object>(Definitions.Commands.ModbusCommands.CommissioningSkipStage, _ =>
            {
                // Only available once a result exists and the IDs differ; the skip flag is set on
                // the shared result before Next is invoked with this dialog, so the Next handler
                // can see the request.
                DownloadResult.IsSkipRequested = true;
                ApplicationModel.Definitions.Commands.BaseCommands.Next.Invoke(this);
            }, _ => HasResult && DownloadResult.IsModuleIdentifierDifferent));
        }
    }

    /// <summary>
    /// Runs the configuration download itself; unlike the ID check it has no warning and never sets
    /// its own ErrorMessage, so the failure text is written only to Result.ErrorStatusText.
    /// </summary>
    public class ModbusModuleConfigurationDownloadProgressDialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        /// <summary>Error message</summary>
        private string m_ErrorMessage;

        /// <summary>View model for configuration download progress</summary>
        private TaskProgressViewHelper m_TaskView;

        /// <summary>Error message</summary>
        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set => ChangeProperty(ref m_ErrorMessage, value, nameof(ErrorMessage));
        }

        /// <summary>View model for configuration download progress</summary>
        public TaskProgressViewHelper TaskView
        {
            get => m_TaskView;
            set => ChangeProperty(ref m_TaskView, value, nameof(TaskView));
        }

        /// <summary>
        /// The download task
        /// </summary>
        public TaskBundle<TaskBundleParameters, ErrorCodes> Task { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ModbusModuleConfigurationDownloadProgressDialog(ModbusModuleConfigurationDownloadResult result)
        {
            m_TaskView = new TaskProgressViewHelper(default);

            Result = result;

            // As in the ID check, Result is assigned first and then handed to the download bundle
            // together with the current command token.
            Task = ModbusModuleConfigurationDownloadTask.DownloadConfigurationBundle.Invoke(CommandContext.CurrentToken, Result as ModbusModuleConfigurationDownloadResult);
            Task.AsActivity().ContinueInContextPost((tb) =>
              {
                  var bundle = tb.TaskBundle;
                  if (bundle.OperationResult != null)
                  {
                      switch (bundle.OperationResult)
                      {
                          case TaskOperationResult.Success:
                              Result.CommandFailed = false;
                              break;

                          case TaskOperationResult.Failure:
                              Result.CommandFailed = true;
                              Result.ErrorStatusText = CommandImplCommon.GetErrorMessageDriverCommand(bundle.Result);
                              break;
                      }
                  }

                  // Set whatever the outcome, including a null OperationResult that leaves
                  // CommandFailed at its previous value.
                  HasResult = true;
              });
            HasResult = false;
        }

        /// <summary>
        /// Dialog cannot be closed
        /// </summary>
        public bool CanClose => false;
    }
}
