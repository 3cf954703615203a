/*
 * Runs the value list download as soon as the stage is created and reports its outcome through the
 * parameters object it was given. Completion is handled in a continuation. On failure, that
 * continuation marks the parameters as failed, stores a driver error text and refreshes the
 * derived ErrorMessage. It then marks the stage as having a result, whatever the outcome.
 */
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;
using static RALROVO.SharkPLC.IDE.Definitions.CommandImplCommon;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.DownloadValueListDialog
{
    public sealed class ProgressStage : DialogLogicBase<DriverCommandCommissioningResult>, ApplicationModel.ICanClose
    {
        /// <summary>
        /// Derived from the result's error text, so the view only sees it change when the
        /// continuation raises this name explicitly.
        /// </summary>
        public string ErrorMessage => Result?.ErrorStatusText;

        public ProgressStage(DownloadValueListTask.Parameters context)
        {
            TaskView = new TaskProgressViewHelper();
            // The parameters object is the result from the start, so failure flags written into it
            // later reach whoever reads the result.
            Result = context;
            DownloadTask = DownloadValueListTask.Bundle.Invoke(ApplicationModel.Infrastructure.CommandContext.CurrentToken, context);
            DownloadTask.AsActivity().ContinueInContextPost(taskContext =>
            {
                var taskBundle = taskContext.TaskBundle;
                switch (taskBundle.OperationResult)
                {
                    case ApplicationModel.Infrastructure.TaskOperationResult.Success:
                        break;
                    case ApplicationModel.Infrastructure.TaskOperationResult.Failed:
                        Result.CommandFailed = true;
                        Result.ErrorStatusText = GetErrorMessageDriverCommand(taskBundle.Result);
                        RaisePropertyChanged(nameof(ErrorMessage));
                        break;
                }
                HasResult = true;
            });
        }

        public TaskProgressViewHelper TaskView { get; }

        public ApplicationModel.Infrastructure.TaskBundle<ApplicationModel.Infrastructure.TaskBundleParameters, Drivers.SscpParser.ErrorCodes> DownloadTask { get; }

        /// <summary>
        /// Reports that this stage cannot be closed.
        /// </summary>
        public bool CanClose => false;
    }
}
