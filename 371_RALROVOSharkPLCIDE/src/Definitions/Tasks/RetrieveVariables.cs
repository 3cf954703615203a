/*
 * Reads the current values of a controller's public variables and stores them as runtime info.
 * RetrieveVariablesMethod takes the controller's parsed VM image, keeps variables that have a
 * VariableModel and connects through DataAccess. When the remote project is compatible, it reads
 * all variables in one request, falling back to one request per variable if the controller rejects
 * the range. Each value read is written through RuntimeInfoManager and returned in
 * RetrieveVariablesResult with the error code and remote project status. Progress moves through
 * CompletionStatus from 0 to 10, then up to 90 via tcpClient_OperationProgressReadOrWrite.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class RetrieveVariablesResult
    {
        public ErrorCodes ErrorCode { get; set; }
        public Tuple<VariableModel, Value>[] Values { get; set; }
        public RemoteProjectStatus RemoteProjectStatus { get; set; }
    }

    public static class RetrieveVariablesTask
    {
        /// <summary>
        /// Key of definition of command Retrieve Variables task bundle.
        /// </summary>
        /// <remarks>
        /// <para>Bundle phases, controller none, variableCollection none, arg RetrieveVariablesResult</para>
        /// </remarks>
        public const string RetrieveVariablesBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Task.DebugEngine.RetrieveVariables";

        /// <summary>
        /// Retrieve variables bundle definition.
        /// </summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<TaskBundleParameters, RetrieveVariablesResult, Tuple<Item>> Bundle = new TaskBundleDefinition<TaskBundleParameters, RetrieveVariablesResult, Tuple<Item>>(RetrieveVariablesBundleKey, RetrieveVariablesBundleKey);

        //declaration of active chape task method
        [Task(RetrieveVariablesBundleKey)]
        private static RetrieveVariablesResult RetrieveVariablesMethod(Item controller)
        {
            TaskInstance.Current.OperationStatus = "";
            // Any non-zero code ends as Failed; this value survives only when an exception other
            // than SscpErrorException is swallowed by the outer catch.
            ErrorCodes errorCode = (ErrorCodes)0x0FFF; //invalid error code marker (no result arrived)
            // Returned unchanged if Connect is not reached.
            RemoteProjectStatus status = RemoteProjectStatus.VersionNotSpecifiedRuntimeCompatible;
            Tuple<VariableModel, Value>[] result = null;
            TaskInstance.Current.CompletionStatus = 0;
            SharkClient<byte> remoteRessult = null;
            // The outer catch swallows every other exception, such as a failure while filtering
            // the image, so those failures end as a result with the marker code rather than
            // propagating.
            try
            {
                // default calc task
                Image outlist = CompilationProperties.ParsedVmImageProperty.Get(controller);
                // Only public variables are read: they need a module name and must not be
                // internal, local (the compiler places locals in TLS) or marked as not written.
                VariableSection[] vars = outlist.Variables.Where(x => !string.IsNullOrEmpty(NameHelper.GetModuleName(x)) && !x.IsInternal() && !x.Flags.HasFlag(Flags.Tls) &&
                        !x.Flags.HasFlag(Flags.NotWritten)).ToArray();

                // localvars and ranges are parallel: slot k holds a variable's model and its read
                // chunk, filled only for image variables that VariableManager knows, and cnt
                // counts them. With 5 variables of which 3 are known, cnt is 3, ranges is trimmed
                // to 3 entries, and only the first 3 slots of localvars are used.
                VariableModel[] localvars = new VariableModel[vars.Length];
                ReadChunk[] ranges = new ReadChunk[vars.Length];
                int cnt = 0;
                for (int i = 0; i < vars.Length; i++)
                {
                    var v = vars[i];
                    var t = VariableManager.Current.Get(v.GetFullNameIdentifier());
                    if (t != null)
                    {
                        ranges[cnt] = new ReadChunk(v, 0);
                        localvars[cnt] = t;
                        cnt++;
                    }
                }
                if (cnt < ranges.Length)
                {
                    var tmp = new ReadChunk[cnt];
                    Array.Copy(ranges, tmp, cnt);
                    ranges = tmp;
                }

                DataAccess da = new DataAccess(outlist);
                ErrorCodes error = 0;
                try
                {
                    // Connect reports errors through error rather than throwing; a non-zero value
                    // is rethrown as SscpErrorException so the catch below records it.
                    remoteRessult = da.Connect(controller, out status, out error);
                    if (error == 0)
                    {
                        // Status values ordered at or below VersionNotSpecifiedRuntimeCompatible
                        // count as compatible; anything higher aborts with ImageIncompatible.
                        if (status <= RemoteProjectStatus.VersionNotSpecifiedRuntimeCompatible)
                        {
                            TaskInstance.Current.CompletionStatus = 10;
                            remoteRessult.OperationProgressReadOrWrite += tcpClient_OperationProgressReadOrWrite;
                            var res = new Tuple<VariableModel, Value>[cnt];

                            int addcnt = 0;
                            try
                            {
                                // Values missing from the returned dictionary are skipped, so
                                // addcnt counts hits and res stays packed from index 0.
                                var values = da.ReadData(ranges);
                                for (int i = 0; i < cnt; i++)
                                {
                                    Value vv;
                                    if (values.TryGetValue(ranges[i], out vv))
                                    {
                                        res[addcnt++] = Tuple.Create(localvars[i], vv);
                                    }
                                }
                            }
                            catch (SscpErrorException se)
                            {
                                // Only this code triggers the per-variable fallback; any other
                                // SscpErrorException is rethrown to the catch below. ReadData
                                // threw before any value was stored, so addcnt is still 0 here. An
                                // error in a single read ends the fallback, and the values already
                                // read are not stored.
                                if (se.ErrorCode == ErrorCodes.InvalidRangeInParameterAccessMessage)
                                {
                                    // The client's own progress events are detached so that the
                                    // manual progress calls below drive CompletionStatus alone.
                                    remoteRessult.OperationProgressReadOrWrite -=
                                        tcpClient_OperationProgressReadOrWrite;
                                    TaskInstance.Current.CompletionStatus = 10;
                                    var onerangerange = new ReadChunk[1];
                                    for (int i = 0; i < cnt; i++)
                                    {
                                        onerangerange[0] = ranges[i];
                                        Value vv;
                                        var result1 = da.ReadData(onerangerange);
                                        if (result1.TryGetValue(ranges[i], out vv))
                                        {
                                            res[addcnt++] = Tuple.Create(localvars[i], vv);
                                        }
                                        // Reports the share of variables done: with cnt 4, after
                                        // the second read percentCount is 50, giving
                                        // CompletionStatus 10 + 50*80/100 = 50.
                                        tcpClient_OperationProgressReadOrWrite(null, (double)(i + 1) / cnt * 100,
                                            (double)(1) / 1);
                                    }
                                }
                                else
                                    throw;
                            }
                            // Values are stored for this controller before the result is built, so
                            // they are available both through RuntimeInfoManager and in Values.
                            for (int i = 0; i < addcnt; i++)
                                RuntimeInfoManager.Current.Get(controller, res[i].Item1).SetValue(res[i].Item2);
                            // Trims the unused tail slots when some variables returned no value.
                            if (addcnt < res.Length)
                            {
                                result = new Tuple<VariableModel, Value>[addcnt];
                                Array.Copy(res, result, addcnt);
                            }
                            else
                                result = res;

                            errorCode = 0;
                        }
                        else
                        {
                            // No read happens here, so Values stays null.
                            DeployTask.EmitError(controller, new Item[0],
                                GT._("Remote project incompatible with local project. Retrieval aborted"));
                            errorCode = ErrorCodes.ImageIncompatible;
                        }
                    }
                    else
                        throw new SscpErrorException(error);
                }
                catch (SscpErrorException ex)
                {
                    errorCode = ex.ErrorCode;
                }
                finally
                {
                    // remoteRessult is null when Connect threw; removing a handler that is not
                    // attached, as after the fallback, does nothing.
                    if (remoteRessult != null)
                        remoteRessult.OperationProgressReadOrWrite -= tcpClient_OperationProgressReadOrWrite;
                    try
                    {
                        // Disconnect failures are swallowed so they cannot replace the error code
                        // already recorded.
                        da.Disconnect();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            // Only errorCode 0 counts as OK.
            TaskInstance.Current.OperationResult = errorCode == 0 ? TaskOperationResult.OK : TaskOperationResult.Failed;
            return new RetrieveVariablesResult() {ErrorCode = errorCode, RemoteProjectStatus = status, Values = result};
        }

        static void tcpClient_OperationProgressReadOrWrite(object sender, double percentCount, double percentSize)
        {
            // Maps percentCount 0–100 onto 10–90, keeping the first 10 for setup; percentSize is
            // ignored.
            TaskInstance.Current.CompletionStatus = 10 + (percentCount * 80 / 100);
        }
    }

    /// <summary>
    /// Carries the controller, the variable collection and whether to skip starting after an
    /// upload; the constructor only copies its arguments.
    /// </summary>
    public class UploadVariablesParams
    {
        public Item Controller;
        public Item VariableCollection;
        public bool DontStartAfterUpload;

        public UploadVariablesParams(Item controller, Item variableCollection, bool dontStartAfterUpload)
        {
            Controller = controller;
            VariableCollection = variableCollection;
            DontStartAfterUpload = dontStartAfterUpload;
        }
    }
}
