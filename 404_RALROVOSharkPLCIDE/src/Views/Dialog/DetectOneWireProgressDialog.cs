/*
 * Runs 1-Wire sensor detection behind a progress dialog. The constructor starts the detection task
 * bundle with the current command token and the shared DetectOneWireResult. A continuation posted
 * back to the context records success or failure on the result and then sets HasResult. The dialog
 * itself cannot be closed.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Views.Status;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DetectOneWireProgressDialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        string m_ErrorMessage;
        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
            }
        }

        TaskProgressViewHelper m_TaskView;
        public TaskProgressViewHelper TaskView
        {
            get
            {
                return m_TaskView;
            }
        }

        public TaskBundle<RALROVO.ApplicationModel.Infrastructure.TaskBundleParameters, ErrorCodes> DetectionTask
        {
            get;
            private set;
        }

        public DetectOneWireProgressDialog(DetectOneWireResult result)
        {
            // The helper is built with 100 and is exposed through TaskView.
            m_TaskView = new TaskProgressViewHelper(100);

            Result = result;
       
            // The detection task receives the same result object that the dialog exposes, so
            // sensors it detects arrive in the caller's DetectOneWireResult.
            DetectionTask = Definitions.Tasks.DetectOneWireSensors.Bundle.Invoke(CommandContext.CurrentToken, result);

            DetectionTask.AsActivity().ContinueInContextPost(tb =>
           {
               var taskBundle = tb.TaskBundle;

               // A null OperationResult leaves CommandFailed and ErrorStatusText as they were.
               // HasResult is still set below, so the dialog completes either way.
               if (taskBundle.OperationResult != null)
               {
                   switch (taskBundle.OperationResult)
                   {
                       case TaskOperationResult.Success:
                           Result.CommandFailed = false;
                           break;
                       case TaskOperationResult.Fail:
                           Result.CommandFailed = true;
                           // The error text is derived from the bundle's error code.
                           Result.ErrorStatusText = Definitions.CommandImplCommon.GetErrorMessageDriverCommand(taskBundle.Result);
                           break;
                   }
               }

               HasResult = true;
           });

            // Set after the continuation is registered. Because the continuation is posted to the
            // context, this line runs before it, so the dialog starts without a result.
            HasResult = false;
        }

        public bool CanClose => false;
    }
}
