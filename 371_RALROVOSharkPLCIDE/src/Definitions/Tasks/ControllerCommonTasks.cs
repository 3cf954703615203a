/*
 * Starts or stops a PLC application on a controller over an SSCP client, then polls the controller
 * until its evaluator reaches an expected state. Progress, status text and result are reported
 * through TaskInstance.Current. The start/stop step builds a second task from
 * WaitForEvaluatorStateBundle, starts it, joins it and takes the first state it yields. Each step
 * method either uses the client passed in its parameters or creates and logs in its own, and only
 * closes a client it created itself. SSCP error codes are turned into localized messages and sent
 * to the trace through EmitError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using DefLib = RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class ControllerCommonTasks
    {
        /// <summary>
        /// Each key is passed to its bundle definition below and to the Task attribute of that
        /// bundle's step methods.
        /// </summary>
        public const string StartPlcApplicationBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.StartPlcApplication";
        public const string WaitForEvaluatorStateBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.WaitForEvaluatorState";

        #region StartStopBundle step methods
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, CombinedEvaluatorState, Tuple<StartStopPlcParams>>
            StartStopBundle = new TaskBundleDefinition<TaskBundleParameters, CombinedEvaluatorState, Tuple<StartStopPlcParams>>(
                StartPlcApplicationBundleKey,
                StartPlcApplicationBundleKey
            );

        private static readonly string EmitPrefixText = GT._("Control of {0}");
        /// <summary>
        /// Shared zero-length array that EmitError and EmitWarning use when the caller passes null
        /// items, so SubItems is never null.
        /// </summary>
        private static readonly Item[] m_Empty = new Item[0];
        
        /// <summary>
        /// Sends a start or stop command and waits for the resulting evaluator state. The return
        /// value stays Unknown/Local unless the wait succeeds. Status starts empty at 0%, and those
        /// values remain if the command returns false or the wait does not succeed, because only
        /// the success path overwrites them.
        /// </summary>
        [Task(StartPlcApplicationBundleKey)]
        private static CombinedEvaluatorState StartStopPlcApplicationMethod(StartStopPlcParams startStopParams)
        {
            var tmpCombState = CombinedEvaluatorState.Create(DefLib.EvaluatorState.Unknown, DefLib.RunMode.Local);

            TaskInstance.Current.OperationStatus = "";
            TaskInstance.Current.CompletionStatus = 0;

            try
            {
                // A null ClientInstance means this method opens its own connection, and
                // CreateClientAndLogin supplies the slave address through its out parameter. A
                // supplied client only needs the address looked up.
                var workingClient = startStopParams.ClientInstance;
                byte slaveAddress = 0;

                if (workingClient == null)
                {
                    workingClient = ConnectionParametersGroup.CreateClientAndLogin(startStopParams.Controller, out slaveAddress);
                }
                else
                {
                    slaveAddress = ConnectionParametersGroup.GetSlaveAddress(startStopParams.Controller);
                }

                // The lambda's true/false result is not read here. SSCP errors thrown inside it
                // are reported to the trace by ExecuteSystemCommandSimple.
                ExecuteSystemCommandSimple(startStopParams.Controller, () =>
                {
                    if (startStopParams.Start ? workingClient.StartPlcApplication(slaveAddress,
                            startStopParams.RequestedRunMode, startStopParams.ClearFlashVariables, startStopParams.RunAsColdStart)
                                              : workingClient.StopPlcApplication(slaveAddress))
                    {
                        TaskBundle<TaskBundleParameters, IEnumerable<CombinedEvaluatorState>> waitTask = null;
                        // Set by the callback when the controller lands in a state that ends the
                        // wait but is not the requested one. The task then still finishes, but
                        // with an Error result.
                        bool transitToWrongState = false;

                        // complete by waiting for a response
                        if (startStopParams.Start)
                        {
                            bool commisisoning = startStopParams.RequestedRunMode == DefLib.RunMode.M_COMMISIONING;
                            bool prepareOnly = startStopParams.RequestedRunMode == DefLib.RunMode.M_PREPARE_ONLY;

                            // Decides, for each polled state, whether waiting is over. With
                            // RequestedRunMode M_COMMISIONING, RUN returns false and polling
                            // continues, while COMM returns true. With M_PREPARE_ONLY only
                            // POST_LOAD matches. With any other mode, RUN, DROP or LOAD match.
                            Func<DefLib.EvaluatorState, DefLib.RunMode, bool> checkCallback = (DefLib.EvaluatorState evalState, DefLib.RunMode runMode) =>
                            {
                                switch (evalState)
                                {
                                    case DefLib.EvaluatorState.RUN:
                                    case DefLib.EvaluatorState.DROP:
                                    case DefLib.EvaluatorState.LOAD:
                                        return !(commisisoning || prepareOnly);

                                    // PAUSE or Unknown ends the wait at once, flagged as the wrong
                                    // state.
                                    case DefLib.EvaluatorState.PAUSE:
                                    case DefLib.EvaluatorState.Unknown:
                                        // wrong evaluator state
                                        transitToWrongState = true;
                                        return true;

                                    case DefLib.EvaluatorState.COMM:
                                        return commisisoning;

                                    case DefLib.EvaluatorState.POST_LOAD:
                                        return prepareOnly;

                                    // STOP ends the wait only when the run mode is one of the
                                    // three error modes, and then it is flagged as wrong. A STOP
                                    // in any other mode keeps polling.
                                    case DefLib.EvaluatorState.STOP:
                                        if (runMode == DefLib.RunMode.M_ERROR ||
                                            runMode == DefLib.RunMode.M_ERROR_COMMISIONING ||
                                            runMode == DefLib.RunMode.M_ERROR_PREPARE_ONLY)
                                        {
                                            // wrong evaluator state
                                            transitToWrongState = true;
                                            return true;
                                        }

                                        return false;

                                    default:
                                        return false;
                                }
                            };

                            // The wait reuses workingClient, so it polls over this method's
                            // connection rather than opening its own.
                            waitTask = TaskExtensions.Build(WaitForEvaluatorStateBundle, CommandContext.CurrentToken, new WaitForEvaluatorStateParams(
                                startStopParams.Controller, checkCallback, workingClient));
                        }

                        // complete immediately over evaluator_state change
                        else
                        {
                            // A stop is complete as soon as the evaluator reports STOP, whatever
                            // the run mode.
                            waitTask = TaskExtensions.Build(WaitForEvaluatorStateBundle, CommandContext.CurrentToken, new WaitForEvaluatorStateParams(
                                startStopParams.Controller, new[] { DefLib.EvaluatorState.STOP }, workingClient));
                        }

                        waitTask.Start();

                        // Join blocks this task until the wait finishes, so the status written
                        // below reflects the wait's final outcome.
                        waitTask.Join();

                        if (waitTask.OperationResult == TaskOperationResult.Success)
                        {
                            // The bundle yields an enumerable of states. Only the first is kept,
                            // and FirstOrDefault gives the default value if it is empty.
                            tmpCombState = waitTask.Result.FirstOrDefault();

                            TaskInstance.Current.OperationStatus = RALROVO.Core.Gettext.GT._("Completed");
                            TaskInstance.Current.CompletionStatus = 100;
                            // The wait itself succeeded, but a state flagged by the callback still
                            // makes this task an Error.
                            TaskInstance.Current.OperationResult = transitToWrongState ?
                                  TaskOperationResult.Error
                                : TaskOperationResult.Success;

                            return true;
                        }
                    }

                    return false;
                });

                // Logout and Disconnect run only for a client created above. A caller-supplied
                // client is left connected for the caller.
                if (startStopParams.ClientInstance == null)
                {
                    workingClient.Logout(slaveAddress);
                    workingClient.Disconnect();
                }
            }
            catch (SscpErrorException e)
            {
                // SSCP_STATUS_WRONG_STATE is reported as the controller already being in the
                // requested state, worded by whether a start or a stop was asked for. Other codes
                // show the raw code in the status.
                switch (e.ErrorCode)
                {
                    case ErrorCodes.SSCP_STATUS_WRONG_STATE:
                        TaskInstance.Current.OperationStatus = startStopParams.Start
                            ? GT._("Controller already in run state")
                            : GT._("Controller already in stop state");

                        TaskInstance.Current.OperationResult = TaskOperationResult.Error;
                        TaskInstance.Current.CompletionStatus = 100;
                        break;

                    default:
                        TaskInstance.Current.OperationStatus =
                            SH.Format(GT._("Communication exception - {0}"), e.ErrorCode.ToString());

                        TaskInstance.Current.OperationResult = TaskOperationResult.Error;
                        TaskInstance.Current.CompletionStatus = 100;
                        break;
                }
            }

            return tmpCombState;
        }

        /// <summary>
        /// Runs one system command through systemCommandImplementation, which receives the client
        /// and slave address and returns true on success. It owns the client only when
        /// clientInstance is null, and disconnects it in finally. CompletionStatus ends at 100
        /// unless an exception other than SscpErrorException escapes.
        /// </summary>
        public static void ExecuteSystemCommand(Item controller, SharkClient<byte> clientInstance, Func<SharkClient<byte>, byte, bool> systemCommandImplementation)
        {
            // Starts as true, so running out of retries without a completed call counts as a
            // failure.
            bool failed = true;

            TaskInstance.Current.OperationStatus = RALROVO.Core.Gettext.GT._("Executing");
            TaskInstance.Current.CompletionStatus = 0;

            var usedClient = clientInstance;
            
            try
            {
                byte slaveAddress = 0;

                if (usedClient == null)
                {
                    usedClient = ConnectionParametersGroup.CreateClientAndLogin(controller, out slaveAddress);
                }
                else
                {
                    slaveAddress = ConnectionParametersGroup.GetSlaveAddress(controller);
                }

                TaskInstance.Current.CompletionStatus = 10;
                // Up to 10 attempts are made. Only the yield-mastership error is retried, after a
                // 1 s pause, so the worst case waits about 10 s. A normal return, true or false,
                // ends the loop.
                for (int i = 0; i < 10; i++)
                {
                    TaskInstance.Current.CompletionStatus = 10 + i / 90;

                    try
                    {
                        failed = !systemCommandImplementation(usedClient, slaveAddress);
                        break;
                    }
                    catch (SscpErrorException e)
                    {
                        if (e.ErrorCode == ErrorCodes.SSCP_COMM_ERROR_SERVER_CSB_YIELD_MASTERSHIP_ALREADY_SERVER_STATE)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        // Rethrowing sends any other SSCP error to the outer catch, which reports
                        // it on the trace and marks the task Error.
                        throw e;
                    }
                }

                if (!failed)
                {
                    TaskInstance.Current.OperationStatus = RALROVO.Core.Gettext.GT._("Completed");
                    TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                }
                else
                {
                    TaskInstance.Current.OperationStatus = RALROVO.Core.Gettext.GT._("Failed");
                    TaskInstance.Current.OperationResult = TaskOperationResult.Error;
                }
            }
            catch (SscpErrorException e)
            {
                // Same code-to-message mapping as in ExecuteSystemCommandSimple and
                // WaitForEvaluatorStateMethod: wrong state, response timeout, or the raw code.
                string error_str = "";

                switch (e.ErrorCode)
                {
                    case ErrorCodes.SSCP_STATUS_WRONG_STATE:
                        error_str = SH.Format(GT._("Controller is already in this or similar state."));
                        break;

                    case ErrorCodes.SSCP_COMM_ERROR_RESPONSE_TIMEOUT:
                        error_str = SH.Format(GT._("Timeout while waiting for command complete."));
                        break;

                    default:
                        error_str = SH.Format(GT._("Error({0}) while executing system command."), e.ErrorCode.ToString());
                        break;
                }

                EmitError(controller, new Item[] { controller }, error_str);
                TaskInstance.Current.OperationStatus = error_str;
                TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            }
            finally
            {
                // The null check covers CreateClientAndLogin throwing before a client existed. A
                // caller's client is never disconnected here.
                if (usedClient != null && clientInstance == null)
                {
                    usedClient.Disconnect();
                }
            }

            TaskInstance.Current.CompletionStatus = 100;
        }

        /// <summary>
        /// Lighter variant for callers that manage the client and status themselves. It only runs
        /// the delegate and reports SSCP errors to the trace. It ignores the delegate's result,
        /// sets no task status, and lets other exception types propagate.
        /// </summary>
        public static void ExecuteSystemCommandSimple(Item controller, Func<bool> systemCommandImplementation)
        {
            try
            {
                systemCommandImplementation();
            }
            catch (SscpErrorException e)
            {
                string error_str = "";

                switch (e.ErrorCode)
                {
                    case ErrorCodes.SSCP_STATUS_WRONG_STATE:
                        error_str = SH.Format(GT._("Controller is already in this or similar state."));
                        break;

                    case ErrorCodes.SSCP_COMM_ERROR_RESPONSE_TIMEOUT:
                        error_str = SH.Format(GT._("Timeout while waiting for command complete."));
                        break;

                    default:
                        error_str = SH.Format(GT._("Error({0}) while executing system command."), e.ErrorCode.ToString());
                        break;
                }

                DeployTask.EmitError(controller, new Item[] { controller }, error_str);
            }
        }

        /// <summary>
        /// Builds a trace entry in the category "Control of" plus the controller name, and hands it
        /// to CommonTaskHelpers. msg is a composite format string filled from parameters, so
        /// literal braces in it must be doubled or string.Format throws.
        /// </summary>
        public static void EmitError(Item controller, Item[] items, string msg, params object[] parameters)
        {
            var entry = new CommonTraceEntryContent { Item = controller };
            entry.SubItems = items ?? m_Empty;
            entry.Category = string.Format(EmitPrefixText, ItemPropertyExtensions.GetName(controller));
            entry.Message = string.Format(msg, parameters);

            CommonTaskHelpers.EmitError(entry);
        }

        /// <summary>
        /// Same entry layout as EmitError, sent as a warning instead.
        /// </summary>
        public static void EmitWarning(Item controller, Item[] items, string msg, params object[] parameters)
        {
            var entry = new CommonTraceEntryContent { Item = controller };
            entry.SubItems = items ?? m_Empty;
            entry.Category = string.Format(EmitPrefixText, ItemPropertyExtensions.GetName(controller));
            entry.Message = string.Format(msg, parameters);

            CommonTaskHelpers.EmitWarning(entry);
        }
        #endregion

        #region WaitForEvaluatorStateBundle step methods
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, IEnumerable<CombinedEvaluatorState>, Tuple<WaitForEvaluatorStateParams>>
            WaitForEvaluatorStateBundle = new TaskBundleDefinition<TaskBundleParameters, IEnumerable<CombinedEvaluatorState>, Tuple<WaitForEvaluatorStateParams>>(
                WaitForEvaluatorStateBundleKey,
                WaitForEvaluatorStateBundleKey
            );

        /// <summary>
        /// Polls the controller's statistics every 100 ms until the evaluator reaches an accepted
        /// state, the task is canceled, or one minute's worth of iterations runs out. A non-null
        /// States list takes precedence over CheckCallback. With neither set, no state matches and
        /// the wait always runs to the limit. Returns the matched state, or Unknown/Local
        /// otherwise.
        /// </summary>
        [Task(WaitForEvaluatorStateBundleKey)]
        private static CombinedEvaluatorState WaitForEvaluatorStateMethod(WaitForEvaluatorStateParams param)
        {
            var tmpCombState = CombinedEvaluatorState.Create(DefLib.EvaluatorState.Unknown, DefLib.RunMode.Local);

            TaskInstance.Current.OperationStatus = SH.Format(GT._("Waiting for controller"));
            TaskInstance.Current.CompletionStatus = 0;
            SharkClient<byte> usedClient = param.ClientInstance;

            try
            {
                byte slaveAddress = 0;

                if (usedClient == null)
                {
                    usedClient = ConnectionParametersGroup.CreateClientAndLogin(param.Controller, out slaveAddress);
                }
                else
                {
                    slaveAddress = ConnectionParametersGroup.GetSlaveAddress(param.Controller);
                }

                PlcStatistics controller_stat;
                var timeout = TimeSpan.FromMinutes(1);
                // One minute at 100 ms per poll gives 60000 / 100 = 600 iterations. An iteration
                // where GetPlcStatistics returns false skips the sleep, so the real time can be
                // shorter than a minute.
                int maxIterations = (int)(timeout.TotalMilliseconds / 100.0);
                int iter = 0;
                bool dontWait = false;

                // The outer loop lets a reconnect after an SSCP error resume the inner for loop.
                // iter is not reset, so reconnects share the same 600-iteration budget. The
                // iteration that threw is retried, because its increment was skipped.
                while (iter < maxIterations)
                {
                    try
                    {
                        for (; iter < maxIterations; iter++)
                        {
                            // Cancellation forces iter to the limit so both loops end. dontWait
                            // stays false, so the result is Error.
                            if (TaskInstance.Current.Task.IsCanceled)
                            {
                                iter = maxIterations;
                                break;
                            }

                            if (usedClient.GetPlcStatistics(slaveAddress, out controller_stat))
                            {
                                // with states set directly
                                if(param.States != null) 
                                { 
                                    if(param.States.Any(x => x == controller_stat.EvalState))
                                    {
                                        tmpCombState = CombinedEvaluatorState.Create(controller_stat.EvalState, controller_stat.RunMode);

                                        // wanted state, ending
                                        dontWait = true;
                                        break;
                                    }
                                }

                                // with states set from callback
                                else if(param.CheckCallback != null) 
                                { 
                                    if(param.CheckCallback(controller_stat.EvalState, controller_stat.RunMode))
                                    {
                                        tmpCombState = CombinedEvaluatorState.Create(controller_stat.EvalState, controller_stat.RunMode);
                                    
                                        // wanted state, ending
                                        dontWait = true;
                                        break;
                                    }
                                }

                                TaskInstance.Current.OperationStatus = SH.Format(GT._("Waiting for controller ({0})"), controller_stat.EvalState.ToString());
                                // Progress grows with the iteration count, e.g. iter 300 of 600
                                // gives 100 * 300 / 600 = 50.
                                TaskInstance.Current.CompletionStatus = 100 * iter / maxIterations;

                                Thread.Sleep(100);
                            }
                        }
                    }
                    catch (SscpErrorException e)
                    {
                        // These two codes are treated as a lost session: the client is
                        // disconnected and replaced by a newly logged-in one, and polling resumes.
                        // If the new login throws, the error goes to the outer catch. Any other
                        // SSCP code leaves the while loop without a match.
                        if (e.ErrorCode == DefLib.ErrorCodes.SSCP_STATUS_NOT_LOGGED_IN ||
                            e.ErrorCode == DefLib.ErrorCodes.SSCP_STATUS_WRONG_STATE)
                        {
                            usedClient.Disconnect();
                            usedClient = ConnectionParametersGroup.CreateClientAndLogin(param.Controller, out slaveAddress);
                        }
                        else
                        { 
                            break;
                        }
                    }

                    if (dontWait)
                        break;
                }

                TaskInstance.Current.OperationStatus = GT._("Completed");
                // Status text reads Completed even when the limit, a cancel or another SSCP error
                // ended the wait. Only the result tells them apart.
                TaskInstance.Current.OperationResult = dontWait ? TaskOperationResult.Success : TaskOperationResult.Error;
            }
            catch (SscpErrorException e)
            {
                string error_str = "";

                switch (e.ErrorCode)
                {
                    case ErrorCodes.SSCP_STATUS_WRONG_STATE:
                        error_str = SH.Format(GT._("Controller is already in this or similar state."));
                        break;

                    case ErrorCodes.SSCP_COMM_ERROR_RESPONSE_TIMEOUT:
                        error_str = SH.Format(GT._("Timeout while waiting for command complete."));
                        break;

                    default:
                        error_str = SH.Format(GT._("Error({0}) while executing system command."), e.ErrorCode.ToString());
                        break;
                }

                EmitError(param.Controller, new Item[]{}, error_str);
                TaskInstance.Current.OperationStatus = error_str;
                TaskInstance.Current.OperationResult = TaskOperationResult.Error;
            }
            finally
            {
                // Only when no client was supplied is the client disconnected. Any exception from
                // doing so is swallowed, so it cannot replace the result already set.
                try
                {
                    if (param.ClientInstance == null)
                    {
                        usedClient.Disconnect();
                    }
                }
                catch(Exception) { } // ignore
            }


            TaskInstance.Current.CompletionStatus = 100;
            return tmpCombState;
        }

        /// <summary>
        /// Waits on the controller's communication state property instead of polling the device. It
        /// loops while the debug channel stays Connected, re-reading StateProperty on each pass
        /// with no delay. Without a debug channel it returns Unknown/Local with Success at once. If
        /// the channel leaves Connected before a match, it returns Unknown/Local with Error. It
        /// carries the same task key as WaitForEvaluatorStateMethod.
        /// </summary>
        [Task(WaitForEvaluatorStateBundleKey)]
        private static CombinedEvaluatorState WaitForUIStateUpdated(WaitForEvaluatorStateParams param)
        {
            var commState = ControllerProperties_Communication.StateProperty.Get(param.Controller);
            // Timestamp at entry. In the States branch a match also needs a newer PlcUtcTime, so a
            // matching state already present at entry is ignored until the property is refreshed.
            // The callback branch has no such check.
            var oldDate = commState.PlcUtcTime;

            // if channel is debug channel, wait for change
            var debugChannel = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(param.Controller);
            if (debugChannel != null)
            {
                while (debugChannel.State == ChannelState.Connected)
                {
                    commState = ControllerProperties_Communication.StateProperty.Get(param.Controller);

                    if (param.States != null)
                    {
                        if (param.States.Any(x => x == commState.EvalState) && commState.PlcUtcTime > oldDate)
                        {
                            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                            return CombinedEvaluatorState.Create(commState.EvalState, commState.RunMode);
                        }
                    }
                    else if (param.CheckCallback != null)
                    {
                        if (param.CheckCallback(commState.EvalState, commState.RunMode))
                        {
                            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
                            return CombinedEvaluatorState.Create(commState.EvalState, commState.RunMode);
                        }
                    }
                }

                TaskInstance.Current.OperationResult = TaskOperationResult.Error;

                return CombinedEvaluatorState.Create(DefLib.EvaluatorState.Unknown, DefLib.RunMode.Local);
            }

            TaskInstance.Current.OperationResult = TaskOperationResult.Success;

            return CombinedEvaluatorState.Create(DefLib.EvaluatorState.Unknown, DefLib.RunMode.Local);
        }
        #endregion
    }
}
