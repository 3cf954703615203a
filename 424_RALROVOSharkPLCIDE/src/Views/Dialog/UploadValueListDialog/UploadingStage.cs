/*
 * Second dialog stage of a value-list upload: constructing it immediately starts
 * UploadValueListTask.UploadBundle on the given parameters, which also become the stage's Result.
 * When the task ends, a Fail outcome sets Result.CommandFailed and turns the driver error code
 * into ErrorMessage. HasResult is set whatever the outcome.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;
using SscpDriverCommands = RALROVO.Drivers.SscpParser.ErrorCodes;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.UploadValueListDialog
{
    /// <summary>
    ///     Second stage: actual upload.
    /// </summary>
    public sealed class UploadingStage : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        string m_ErrorMessage;


        public UploadingStage( UploadValueListTask.Parameters parameters )
        {
            TaskView   = new TaskProgressViewHelper();
            Result     = parameters;

            UploadTask = TaskExtensions.Invoke<TaskBundleParameters, SscpDriverCommands, UploadValueListTask.Parameters>( UploadValueListTask.UploadBundle, CommandContext.CurrentToken, parameters );


            // Posted back to the context after completion. Only Fail is treated as an error; any
            // other outcome leaves ErrorMessage null.
            UploadTask.AsActivity().ContinueInContextPost( tc =>
            {
                var ownTaskBundle = tc.TaskBundle;

                if( ownTaskBundle.OperationResult == TaskOperationResult.Fail )
                {
                    Result.CommandFailed = true;
                    ErrorMessage         = CommandImplCommon.GetErrorMessageDriverCommand( ownTaskBundle.Result );
                }

                HasResult = true;
            } );
        }

        
        public TaskProgressViewHelper TaskView
        {
            get;
        }

        public TaskBundle<TaskBundleParameters, SscpDriverCommands>                                 UploadTask
        {
            get;
        }

        public string                                                                               ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { ChangeProperty(ref m_ErrorMessage, value,       "ErrorMessage"); }
        }

        /// <summary>
        /// Always reports false, whether or not the upload has finished.
        /// </summary>
        public bool                                                                                 CanClose
        {
            get { return false; }
        }
    }
}
