/*
 * Drives a dialog that puts a controller into commissioning mode, runs a driver command and then
 * restores the controller's earlier mode. Without a SimpleTask, each instance handles one stage,
 * chosen by restoreStage: false switches to commissioning, while true shows any command error and
 * restores the saved mode. With a SimpleTask, a single instance switches, awaits the task and
 * restores. Each mode change runs as a StartStopBundle. Its continuation either calls a success
 * callback that sets HasResult or, on failure, sets m_CanClose so the user can close the dialog.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Views.Status;
using System;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class DriverCommandCommissioning2Dialog : DialogLogicBase<DriverCommandCommissioningResult>, ICanClose
    {
        /// <summary>
        /// Stays false while a mode change is pending or has succeeded; only a failed start/stop
        /// bundle sets it, which lets the dialog be closed after a failure.
        /// </summary>
        private bool m_CanClose = false;
        private string m_RunningAction = "";
        private string m_ErrorMessage;
        private TaskProgressViewHelper m_TaskView;

        public bool CanClose { get { return m_CanClose; } }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public string RunningAction
        {
            get { return m_RunningAction; }
            set { DoPropertyChange(ref m_RunningAction, nameof(RunningAction), value); }
        }

        public TaskProgressViewHelper TaskView
        {
            get { return m_TaskView; }
        }

        /// <summary>
        /// Task for switching to commissioning or restoring state.
        /// </summary>
        public TaskBundle<TaskBundleParameters, CombinedEvaluatorState> StartStopTask { get; private set; }

        public DriverCommandCommissioning2Dialog(DriverCommandCommissioningResult result, bool restoreStage)
        {
            m_TaskView = new TaskProgressViewHelper(100);

            Result = result;
            if (result.SimpleTask == null)
            {
                // Command execution - two stage dialog (commissioning and execution).
                if (!restoreStage)
                {
                    
                    // First stage - execute command.
                    RunningAction = GT.@_("Waiting for transit to commissioning mode");
                    TransitToCommissioningMode(() => { // Success callback
                        HasResult = true;                    
                    });
                }
                else
                {
                    // Restore required state - optional
                    if (result.CommandFailed)
                    {
                        ErrorMessage = result.ErrorStatusText;
                    }

                    RunningAction = GT.@_("Restoring previous mode");
                    TransitToSavedModeIfRequired(() => { // Success callback
                        HasResult = true;
                    });                    
                }
            }
            else
            {
                // Simple command with commissioning only
                TransitToCommissioningMode(async () => { // Success callback
                    // The callback is an async lambda passed as an Action, so it returns to its
                    // caller at the first await; the restore step still waits for the command to
                    // finish.
                    RunningAction = GT.@_("Executing command.");
                    try
                    {
                        await result.SimpleTask(result);
                    }
                    catch (Exception ex)
                    {
                        // An exception shows its message, but if the task also set CommandFailed
                        // the next check replaces it with ErrorStatusText. The restore step runs
                        // in both cases.
                        ErrorMessage = ex.Message;
                    }
                    if (result.CommandFailed)
                    {
                        ErrorMessage = result.ErrorStatusText;
                    }
                    TransitToSavedModeIfRequired(() => { // Success callback
                        HasResult = true;
                    });                    
                });
            }
        }

        private void TransitToCommissioningMode(Action onSuccess)
        {
            // Switches only when the controller allows it and is not already in commissioning
            // mode; the start uses CommissioningSkipRunCycle with both trailing flags false.
            if (Result.CanBeSwitchedToCommissioningMode && !Result.IsInCommissioningMode)
            {
                var startParams = StartStopPlcParams.CreateStart(Result.ItemController, Result.ClientInstance,
                    Drivers.SscpParser.RunMode.CommissioningSkipRunCycle, false, false);
                StartStopTask = ControllerCommonTasks.StartStopBundle.Invoke(
                    CommandContext.CurrentToken, startParams);
                
                StartStopTask.AsActivity().ContinueInContextPost(tb =>
                {
                    if (tb.TaskBundle.OperationResult == TaskOperationResult.Ok)
                    {
                        onSuccess?.Invoke();
                    }
                    else
                    {
                        // Switching was not successful, re-enable closing of the dialog to not block estudio
                        m_CanClose = true;
                    }
                });
            }
            else
            {
                // We are already in commissioning mode => continue with command execution.
                if (Result.IsInCommissioningMode) {
                    // When switching is not allowed and the controller is not in commissioning
                    // mode, no callback runs and m_CanClose is left unchanged.
                    onSuccess();
                }
            }
        }

        private void TransitToSavedModeIfRequired(Action onSuccess)
        {
            // Restores only when a saved state is flagged and switching was possible. A saved
            // evaluator state of Stopped is restored with a stop; any other state is restored with
            // a start in SavedRunMode.
            if (Result.RestoreSavedState && Result.CanBeSwitchedToCommissioningMode)
            {
                StartStopPlcParams startParams=null;
                if(Result.SavedEvalState == Drivers.SscpParser.EvaluatorState.Stopped)
                {
                    // Stop
                    startParams = StartStopPlcParams.CreateStop(Result.ItemController, Result.ClientInstance);
                }
                else
                {
                    // Start
                    startParams = StartStopPlcParams.CreateStart(Result.ItemController, Result.ClientInstance,
                    Result.SavedRunMode, false, false);
                }
                
                // Replaces the StartStopTask property, so from here on the view sees the restore
                // bundle rather than the earlier switch bundle.
                StartStopTask = ControllerCommonTasks.StartStopBundle.Invoke(
                    CommandContext.CurrentToken, startParams);

                StartStopTask.AsActivity().ContinueInContextPost(tb =>
                {
                    if (tb.TaskBundle.OperationResult == TaskOperationResult.Ok)
                    {
                        onSuccess?.Invoke();
                    }
                    if(tb.TaskBundle.OperationResult != TaskOperationResult.Ok)
                    {
                        // Restarting was not successful, re-enable closing of the dialog to not block estudio
                        m_CanClose = true;
                    }
                });

            }            
            else
            {
                // Switching state to commissioning mode is not required (e.g. wasn't done).
                onSuccess();
            }
        }
    }
}
