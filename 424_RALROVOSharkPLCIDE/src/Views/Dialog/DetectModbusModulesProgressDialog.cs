/*
 * Dialog that starts Modbus module detection as soon as it is built and reports completion through
 * HasResult. The constructor invokes DetectModbusModulesTask with the shared
 * DetectModbusModulesResult and attaches a continuation that runs in the UI context. The
 * continuation copies the task's error code into DetectionTaskResult, sets CommandFailed and, on
 * failure, ErrorStatusText. It then sets HasResult to true.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;
using Gettext = RALROVO.Core.Gettext.GT;
using SscpParser = RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectModbusModulesProgressDialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        private string m_ErrorMessage;

        /// <summary>
        /// Created once with the dialog and exposed read-only through TaskView.
        /// </summary>
        private TaskProgressViewHelper m_TaskView = new TaskProgressViewHelper();

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public TaskProgressViewHelper TaskView
        {
            get { return m_TaskView; }
        }

        /// <summary>
        /// Kept public so the view can observe the running detection bundle.
        /// </summary>
        public TaskBundle<TaskBundleParameters, SscpParser.ErrorCodes> DetectionTask { get; private set; }

        public DetectModbusModulesProgressDialog(DetectModbusModulesResult result)
        {
            Result = result;
            DetectionTask = DetectModbusModulesTask.Bundle.Invoke(CommandContext.CurrentToken, ((DetectModbusModulesResult)Result));
            DetectionTask.AsActivity().ContinueInContextPost(tb =>
            {
                var task = tb.TaskBundle;
                ((DetectModbusModulesResult)Result).DetectionTaskResult = task.Result; // return back task error code if needed
                // Outcomes other than Succeeded and Failed leave CommandFailed and ErrorStatusText
                // untouched, but HasResult still becomes true below.
                switch (task.OperationResult)
                {
                    case TaskOperationResult.Succeeded:
                        Result.CommandFailed = false;
                        break;

                    case TaskOperationResult.Failed:
                        Result.CommandFailed = true;
                        // Converts the driver's SSCP error code into the status text shown by the
                        // caller.
                        Result.ErrorStatusText = CommandImplCommon.GetErrorMessageDriverCommand(task.Result);
                        break;
                }
                HasResult = true;
            }
            );
            // Keeps the dialog from offering a result while detection runs. Only the continuation
            // sets it back to true.
            HasResult = false;
        }
        public bool CanClose
        {
            get
            {
                return false;
            }
        }
    }
}
