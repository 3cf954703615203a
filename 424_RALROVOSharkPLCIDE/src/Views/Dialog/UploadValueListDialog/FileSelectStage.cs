/*
 * First dialog stage of a value-list upload: the user picks a .drl file, and each change of Path
 * schedules UpdateResult. UpdateResult checks that the file exists, then runs
 * UploadValueListTask.ProcessBundle on the parameters object. While that task runs, CanClose is
 * false, which also disables the Browse command and makes further UpdateResult calls return early.
 * On success, the function code and element range that the task fills in are copied into the bound
 * properties and HasResult is set. On failure, the task's status text becomes ErrorMessage.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Status;
using Microsoft.Win32;
using uScm = RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.UploadValueListDialog
{
    /// <summary>
    ///     First stage: select file to upload.
    /// </summary>
    public class FileSelectStage : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        /// <summary>
        /// Exchanged with the processing task: Path is written into it before the task starts, and
        /// Function, StartingElement, LastElement and ErrorStatusText are read back from it
        /// afterwards.
        /// </summary>
        readonly UploadValueListTask.Parameters m_Parameters;

        TaskBundle<TaskBundleParameters, bool> m_ProcessingTask;
        bool m_CanClose;
        string m_Path;
        string m_ErrorMessage;
        int m_StartingElement;
        int m_LastElement;
        ModbusFunctionCodeEnum m_Function;
        string m_HintMessage;

        public FileSelectStage( UploadValueListTask.Parameters parameters )
        {
            m_Parameters = parameters;
            m_CanClose   = true;

            TaskView = new TaskProgressViewHelper();

            // Browse is enabled only while CanClose is true, so no new file can be chosen during
            // processing. The chosen name is written to Path, which triggers validation.
            CommandList.Add( new RoutedCommandModel<object>( uScm.Browse, async _ =>
                             {
                                 OpenFileDialog ofd = new OpenFileDialog();

                                 ofd.Title           = GT._( "Select Value List" );
                                 ofd.Filter          = GT._( "Value List|*.drl" );
                                 ofd.Multiselect     = false;
                                 ofd.CheckFileExists = true;
                                 ofd.CheckPathExists = true;

                                 await ofd.ShowAsync().OnResult();

                                 Path = ofd.FileName;
                             }, _ => CanClose )
                           );
        }

        

        public TaskProgressViewHelper                                                               TaskView
        {
            get;
        }

        public TaskBundle<TaskBundleParameters, bool>                                               ProcessingTask
        {
            get { return m_ProcessingTask; }
            set { ChangeProperty(ref m_ProcessingTask, value,     "ProcessingTask"); }
        }

        public string                                                                               Path
        {
            get { return m_Path; }
            set { ChangeProperty(ref m_Path, value,               "Path"); }
        }

        public string                                                                               HintMessage
        {
            get { return m_HintMessage; }
            set { ChangeProperty(ref m_HintMessage, value,        "HintMessage"); }
        }


        public string                                                                               ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { ChangeProperty(ref m_ErrorMessage, value,       "ErrorMessage"); }
        }

        public bool                                                                                 CanClose
        {
            get { return m_CanClose; }
            set { ChangeProperty(ref m_CanClose, value,           "CanClose"); }
        }

        public int                                                                                  StartingElement
        {
            get { return m_StartingElement; }
            set { ChangeProperty(ref m_StartingElement, value,    "StartingElement"); }
        }

        public int                                                                                  LastElement
        {
            get { return m_LastElement; }
            set { ChangeProperty(ref m_LastElement, value,        "LastElement"); }
        }

        public ModbusFunctionCodeEnum                                                               Function
        {
            get { return m_Function; }
            set { ChangeProperty(ref m_Function, value,           "Function"); }
        }

        protected void                                                                              UpdateResult()
        {
            // Skips the call while a previous processing task is still running.
            if(!CanClose)
                return;

            ErrorMessage = null;

            // File.Exists also returns false for a null or empty path, so an unset Path reports
            // "File not found." as well.
            if(!System.IO.File.Exists( m_Path ))
            {
                ErrorMessage = GT._( "File not found." );
                HasResult    = false;
                return;
            }

            // Cleared before the task starts so that the Browse command and any re-entrant
            // UpdateResult call are blocked until the continuation restores it.
            CanClose                            = false;
            m_Parameters.Path                   = Path;
            ProcessingTask                      = TaskExtensions.Invoke<TaskBundleParameters, bool, UploadValueListTask.Parameters>( UploadValueListTask.ProcessBundle, CommandContext.CurrentToken, m_Parameters );

            // Runs in the captured context after the task ends. Outcomes other than Success and
            // Fail leave HasResult and ErrorMessage unchanged, but every outcome clears
            // ProcessingTask and restores CanClose.
            ProcessingTask.AsActivity().ContinueInContext( tc =>
            {
                if( tc.TaskBundle.OperationResult == TaskOperationResult.Success )
                {
                    Function         = m_Parameters.Function;
                    StartingElement  = m_Parameters.StartingElement;
                    LastElement      = m_Parameters.LastElement;

                    HasResult        = true;
                }
                else if(tc.TaskBundle.OperationResult == TaskOperationResult.Fail)
                {
                    ErrorMessage = m_Parameters.ErrorStatusText;
                    HasResult    = false;
                }

                ProcessingTask       = null;
                CanClose             = true;
            } );
        }



        protected override void                                                                     OnPropertyChanged( string propertyName )
        {
            switch( propertyName )
            {
            case "Path":
                // Path changes are routed through DelayedAction under one fixed key with a delay
                // of 50, rather than calling UpdateResult directly.
                DelayedAction.Add( "FileSelectStage_UpdateResult", 50, UpdateResult );
                break;
            }
        }
    }
}
