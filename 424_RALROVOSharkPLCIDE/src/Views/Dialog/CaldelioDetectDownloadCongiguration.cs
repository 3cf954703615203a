/*
 * Runs the configuration download for modules found by a Caldelio detection and shows its progress
 * in a dialog that cannot be closed. The constructor stores the detection result as the dialog
 * Result. It then starts the download task bundle with the devices that were added. Last, it
 * attaches a continuation that records success or failure on Result and then sets HasResult.
 * ErrorMessage and TaskView raise change notifications through ChangeProperty for binding.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;
using RALROVO.SharkPLC.IDE.Views.Status;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public sealed class CaldelioDetectDownloadCongiguration : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        private string m_ErrorMessage;

        private TaskProgressViewHelper m_TaskView;

        public string ErrorMessage { get { return m_ErrorMessage; } set { ChangeProperty(ref m_ErrorMessage, value); } }
        
        public TaskProgressViewHelper TaskView { get { return m_TaskView; } set { ChangeProperty(ref m_TaskView, value); } }

        /// <summary>
        /// Null if Result is not a DetectCaldelioModulesResult. The constructor always assigns one.
        /// </summary>
        public DetectCaldelioModulesResult DetectResult { get { return Result as DetectCaldelioModulesResult; } }

        /// <summary>
        /// Handle to the running download bundle, assigned once in the constructor; its result
        /// carries the driver error codes used to build the failure text.
        /// </summary>
        public TaskBundle<TaskBundleParameters, Drivers.SscpParser.ErrorCodes> Task { get; private set; }

        public CaldelioDetectDownloadCongiguration(DetectCaldelioModulesResult result, List<Item> addedDevices)
        {
            TaskView = new TaskProgressViewHelper(0);

            // Result
            Result = result;

            // Start task
            Task = ModbusModuleConfigurationDownloadTask.DownloadConfigurationForDetectedBundle.Invoke(CommandContext.CurrentToken,
                DetectResult, new DownloadDeviceConfigurationResult(addedDevices));

            // Runs when the bundle finishes. Only Ok and Failure change CommandFailed. Any other
            // outcome, or a null OperationResult, leaves Result as it was but still sets
            // HasResult.
            Task.AsActivity().ContinueInContextPost(tb => 
            {
                var task = tb.TaskBundle;
                if (task.OperationResult != null)
                {
                    switch (task.OperationResult.Value)
                    {
                        case TaskOperationResult.Ok:
                            {
                                Result.CommandFailed = false;
                                break;
                            }
                        case TaskOperationResult.Failure:
                            {
                                Result.CommandFailed = true;
                                Result.ErrorStatusText = Definitions.CommandImplCommon.GetErrorMessageDriverCommand(task.Result);
                                break;
                            }
                    }
                }
                
                HasResult = true;
            });
            HasResult = false;
        }

        /// <summary>
        /// Always false whatever the task outcome, so even a failed download does not make the
        /// dialog closable through this property.
        /// </summary>
        public bool CanClose { get { return false; } }
    }
}
