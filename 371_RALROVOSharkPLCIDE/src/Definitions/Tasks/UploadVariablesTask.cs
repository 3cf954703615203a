/*
 * Restores the values of a saved-variables document into a live controller. The task reads the
 * controller's parsed image and persistent-variable id map, connects and logs in with the
 * controller's connection settings, and queries the remote project state. It then brings the PLC
 * to an initialized state through the shared start/stop bundle, turns each saved value into a raw
 * little-endian write keyed by variable id, sends them in one WriteVariables call, and can then
 * start the PLC in Run mode. Progress goes to TaskInstance.Current.CompletionStatus, the outcome
 * is returned as ErrorCodes, and Disconnect is attempted in a finally block.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class UploadVariablesTask
    {
        /// <summary>
        /// Shared key that ties the Task-attributed method below to the Bundle definition at the
        /// end of the class; the same string is passed to both.
        /// </summary>
        public const string UploadVariablesBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.UploadVariables";

        /// <summary>
        /// The early validation exit and the final outcome both set OperationResult, and only a
        /// NoErrors result maps to Success.
        /// </summary>
        [Task(UploadVariablesBundleKey)]
        static ErrorCodes UploadVariablesMethod(UploadVariablesParams uploadVariablesParams)
        {
            TaskInstance.Current.OperationStatus = "";
            TaskInstance.Current.CompletionStatus = 000;

            // 0xFFF marks that no outcome has been recorded yet; later branches compare against
            // it, and if an exception or a missing document leaves it unchanged, the task ends as
            // Cancel and returns this value.
            var result = (ErrorCodes)0xFFF;
            try
            {
                var image = CompilationProperties.ParsedVmImageProperty.Get(uploadVariablesParams.Controller);
                var idMap = CompilationProperties.PersistentVariableIdMapProperty.Get(uploadVariablesParams.Controller);
                // The as-cast yields null when the collection's document is not a
                // SavedVariablesDocument, and the whole upload is then skipped without a message.
                var variableDocument = ItemProperties.DocumentProperty.Get(uploadVariablesParams.VariableCollection) as SavedVariablesDocument;
                if (variableDocument != null)
                {
                    var connectionParamsGroup = ControllerProperties.ConnectionParamsGroup.Get(uploadVariablesParams.Controller);

                    // Validation errors and warnings are reported against the controller; on
                    // failure the method returns at once, before any connection is opened.
                    if (!ConnectionParametersGroup.ValidateConnectionParameters(connectionParamsGroup,
                        msg => ControllerCommonTasks.EmitError(uploadVariablesParams.Controller, null, msg), 
                        msg => ControllerCommonTasks.EmitWarning(uploadVariablesParams.Controller, null, msg)))
                    {
                        TaskInstance.Current.OperationResult = TaskOperationResult.Cancel;
                        return ErrorCodes.TaskParameterMissing;
                    }

                    var login = ConnectionParametersGroup.User.Get(connectionParamsGroup);
                    var pwd = ConnectionParametersGroup.Password.Get(connectionParamsGroup);
                    var slaveAddr = ConnectionParametersGroup.SlaveAddress.Get(connectionParamsGroup);
                    ConnectionParameters connectionParameters = ConnectionParametersGroup.ConnectionParametersDefinition.Get(connectionParamsGroup);
                    // A proxy id is read only for connections whose TypeId is "Proxy"; other
                    // connection types log in with an empty proxy id.
                    var proxyId = connectionParameters.TypeId == "Proxy" ? ConnectionProperties.ProxyId.Get(connectionParameters) : "";


                    TaskInstance.Current.OperationStatus = GT._("Executing");
                    TaskInstance.Current.CompletionStatus = 0;

                    // Connect and LoginExtended sit inside the try/finally below, so Disconnect is
                    // attempted even when connecting or logging in throws.
                    var tcpClient = ConnectionParametersGroup.ClientInstance.Get(connectionParamsGroup);

                    try//finally
                    {
                        // send request to controller
                        try
                        {
                            tcpClient.Connect(ConnectionParametersGroup.ConnectionParameters.Get(connectionParamsGroup));
                            tcpClient.LoginExtended(slaveAddr, login, pwd, proxyId);

                            // check image uid and runningstate
                            var imageDoc = CompilationProperties.SharkExecutableImageProperty.Get(uploadVariablesParams.Controller);
                            // The local executable image's Guid and unique id are sent for
                            // comparison; without a local image, Guid.Empty and 0 are sent
                            // instead.
                            RemoteProjectStatus prjstate = tcpClient.GetRemoteProjectStatus(slaveAddr,
                                imageDoc?.ExecutableImage != null ? imageDoc.ExecutableImage.ImageGuid : Guid.Empty,
                                (uint)(imageDoc?.ExecutableImage != null ? imageDoc.ExecutableImage.ImageUniqueId : 0));
                            // The upload proceeds when DontStartAfterUpload is set or the remote
                            // status compares at or below Empty; otherwise it aborts with
                            // CommandNotSupported.
                            bool doStop = uploadVariablesParams.DontStartAfterUpload;
                            if (!doStop && prjstate <= RemoteProjectStatus.Empty)
                                doStop = true;

                            if (doStop)
                            {
                                bool success = false;
                                StartStopPlcParams startStopParams;
                                // Progress reported by the client during the value transfer is
                                // forwarded to CompletionStatus through this handler.
                                tcpClient.OperationProgressReadOrWrite += new OperationProgressReadOrWriteDelegate(tcpClient_OperationProgressReadOrWrite);
                                PlcStatistics plcStat;

                                // If the statistics cannot be read, success stays false and the
                                // task reports CpuNotStopped.
                                if (tcpClient.GetPlcStatistics(slaveAddr, out plcStat))
                                {
                                    // A PLC that is already stopped needs no transition; in any
                                    // other state it is taken into Init mode before the values are
                                    // written.
                                    if (plcStat.EvalState != EvaluatorState.Stopped)
                                    {
                                        // A running PLC goes straight to the Init start; in any
                                        // other state it is stopped first, and Init is attempted
                                        // only if that stop bundle ends with Success.
                                        bool readyToInit = plcStat.EvalState == EvaluatorState.Running;

                                        if (!readyToInit)
                                        {
                                            startStopParams = StartStopPlcParams.CreateStop(uploadVariablesParams.Controller, tcpClient);

                                            var stopBundle = ControllerCommonTasks.StartStopBundle
                                                .Build(CommandContext.CurrentToken,
                                                       startStopParams);
                                            stopBundle.Start();
                                            stopBundle.Join();

                                            // Progress is set to 10 (0x00A) after the stop step
                                            // and to 20 (0x014) after the Init step.
                                            TaskInstance.Current.CompletionStatus = 0x00A;
                                            readyToInit = stopBundle.OperationResult == TaskOperationResult.Success;
                                        }

                                        if (readyToInit)
                                        {
                                            startStopParams = StartStopPlcParams.CreateStart(uploadVariablesParams.Controller, tcpClient, RunMode.Init);

                                            var initBundle = ControllerCommonTasks.StartStopBundle
                                                .Build(CommandContext.CurrentToken,
                                                       startStopParams);
                                            initBundle.Start();
                                            initBundle.Join();
                                            TaskInstance.Current.CompletionStatus = 0x014;
                                            success = initBundle.OperationResult == TaskOperationResult.Success;
                                        }
                                    }
                                    else
                                        success = true;
                                }
                                // Each saved entry is resolved by its key through VariableManager;
                                // entries without a model only produce a warning, and entries
                                // whose section is not found in the image are skipped without a
                                // message.
                                if (success)
                                {
                                    // vytvorim plne rozvetvene struktury 
                                    var valuesToRestore = new List<RawHiLoValue>();

                                    foreach (var val in variableDocument)
                                    {
                                        var variableModel = VariableManager.Current.Get(val.Key);

                                        if (variableModel != null)
                                        {

                                            try
                                            {
                                                // The lookup path is the variable's module name
                                                // followed by the saved key, so module Main and key
                                                // Counter give the two-part identifier [Main,
                                                // Counter].
                                                var resolvedIdentifier = CasePreservingCompoundIdentifier.Create(
                                                new IIdentifier[]{
                                                                    CasePreservingIdentifier.Create(variableModel.ModuleName),
                                                                    val.Key,
                                                                    }, false);

                                                var sec = image.GetSectionByPath(null, resolvedIdentifier);
                                                if (sec != null)
                                                {
                                                    // The section's initial value is merged with the
                                                    // saved value before serialization; any exception
                                                    // from this merge, the cast to VariableSection, the
                                                    // idMap lookup or byte generation skips just this
                                                    // variable with an error message.
                                                    Value value = InitValHelpers.MergeValues(((VariableSection)sec).Initval, val.Value);
                                                    var variableId = idMap[variableModel.GetIdKey()];
                                                    // The VariableDefinition is built from the variable
                                                    // id, 0 and the byte count, so a 4-byte value yields
                                                    // VariableDefinition(id, 0, 4).
                                                    byte[] bytes = value.GenerateData(RALROVO.Core.Platforms.Endianness.Little);
                                                    valuesToRestore.Add(
                                                        new RawHiLoValue(
                                                            new VariableDefinition(variableId, 0, (uint)bytes.Length),
                                                            bytes
                                                            )
                                                        );
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                ControllerCommonTasks.EmitError(uploadVariablesParams.Controller, null,
                                                    SH.Format(GT._("Variable '{0}' cannot be serialized - skipped"), val.Key.Value));
                                            }
                                        }
                                        else
                                        {
                                            ControllerCommonTasks.EmitWarning(uploadVariablesParams.Controller, null,
                                                SH.Format(GT._("Variable '{0}' cannot be found"), val.Key.Value));
                                        }
                                    }

                                    // prenasim hodnoty

                                    try
                                    {
                                        // All collected values go out in a single call with the
                                        // Step0 and Step1 flags, even when the list is empty; an
                                        // SSCP error here is stored in result but does not stop
                                        // the optional Run start below.
                                        tcpClient.WriteVariables(slaveAddr, ValueTransferFlags.Step0 | ValueTransferFlags.Step1, 0, valuesToRestore);
                                    }
                                    catch (SscpErrorException sscpex)
                                    {
                                        // v pripade chyby pokracujem ..
                                        result = sscpex.ErrorCode;
                                    }

                                    // Progress is set to 90 (0x05A) after writing and to 100
                                    // (0x064) once the Run start finishes.
                                    TaskInstance.Current.CompletionStatus = 0x05A;

                                    // Without a restart request, NoErrors is set whenever the
                                    // write raised no SSCP error, and the PLC is left in whatever
                                    // state the steps above produced.
                                    if (!uploadVariablesParams.DontStartAfterUpload)
                                    {
                                        startStopParams = StartStopPlcParams.CreateStart(uploadVariablesParams.Controller, tcpClient, RunMode.Run);

                                        var startBundle = ControllerCommonTasks.StartStopBundle
                                            .Build(CommandContext.CurrentToken,
                                                   startStopParams);
                                        startBundle.Start();
                                        startBundle.Join();

                                        TaskInstance.Current.CompletionStatus = 0x064;

                                        // When a restart is requested, NoErrors is set only if the
                                        // write and the Run start succeed. Otherwise the earlier
                                        // result stays, including any write error code.
                                        if (startBundle.OperationResult ==
                                                TaskOperationResult.Success && result == (ErrorCodes)0xFFF)

                                            result = ErrorCodes.NoErrors;
                                    }
                                    else if (result == (ErrorCodes)0xFFF)
                                        result = ErrorCodes.NoErrors;
                                }
                                else
                                    result = ErrorCodes.CpuNotStopped;
                            }
                            else
                            {
                                // Reached only when no skip-start was requested and the remote
                                // status compares above Empty.
                                DeployTask.EmitError(uploadVariablesParams.Controller, new Item[0], GT._("Remote project incompatible with local project. Upload aborted"));
                                result = ErrorCodes.CommandNotSupported;
                            }
                        }
                        catch (SscpErrorException sscpex1)
                        {
                            // v pripade chyby pokracujem ..
                            result = sscpex1.ErrorCode;
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Disconnect errors are swallowed so they cannot replace the result
                            // already computed.
                            tcpClient.Disconnect();
                        }
                        catch
                        {
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            // Only NoErrors counts as Success; SSCP error codes, CpuNotStopped,
            // CommandNotSupported and the 0xFFF marker all end as Cancel.
            TaskInstance.Current.OperationResult = result == ErrorCodes.NoErrors ? TaskOperationResult.Success : TaskOperationResult.Cancel;
            return result;
        }

        /// <summary>
        /// Maps transfer progress onto status values from 10 upward: a percentCount of 50 gives 10
        /// + 50 × 0.8 = 50, and 100 gives 90, the value set once writing is done.
        /// </summary>
        private static void tcpClient_OperationProgressReadOrWrite(object sender, double percentCount, double percentSize)
        {
            TaskInstance.Current.CompletionStatus = 0x00A + percentCount * 0.8;
        }

        /// <summary>
        /// Public bundle definition through which callers build and run this task with a single
        /// UploadVariablesParams; the same key is given as both constructor arguments.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<UploadVariablesParams>> Bundle =
                            new TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<UploadVariablesParams>>(UploadVariablesBundleKey, UploadVariablesBundleKey);

    }
}
