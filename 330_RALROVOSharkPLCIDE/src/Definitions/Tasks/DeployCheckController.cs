/*
 * Adds the history-log steps to controller deployment. The main step finds the solution's history
 * item, checks the runtime identification and parses the compiled VM image. It then turns each PLC
 * history log into a synchronous or asynchronous history object with sized, identified and
 * annotated variables, and adds it to the deployed image. History ids are shared state: the
 * persistent map and a running maximum are read and updated for every probe. A second step writes
 * the runtime identification into the image metadata. A third exports the id map as a list
 * extension. Every step reports problems through `DeployTask` and `param.ContainsError`, and later
 * steps stop once that flag is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.History;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using RALROVO.SharkPLC.IDE.Definitions.ItemModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Implements a History extensions for IDE.
    /// </summary>
    public static class DeployCheckController
    {
        /// <summary>
        /// Exports the controller's persistent history id map as a list extension with a single
        /// "HistoryId" column. Each map entry becomes one row, keyed by the parsed identifier of
        /// the variable's full path, whose single value is the id as text.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployPreGenerateRcExportFile", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PostSetupImage", 12, "C:\\agent\\_work\\186\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.HistoryEngine\\Definitions\\Tasks\\DeployTask.Exports.cs")]
        private static VlistExtension GeneratePreRCExportFile(RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters param)
        {
            RALROVO.SharkPLC.IDE.Definitions.CompilationModel.HistoryIdMap historyIdMap = RALROVO.SharkPLC.IDE.Definitions.CompilationModel.HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(param.Controller);
            VlistExtension result = new VlistExtension(0);
            result.Keys.Add("HistoryId");
            foreach (KeyValuePair<string, uint> kvp in historyIdMap)
            {
                // The map key is the escaped full path stored by `GetHistoryIdForVariable`, so
                // `IdentifierHelpers.Parse` turns it back into an identifier for the row key.
                result.Values.Add(RALROVO.SharkPLC.Compiler.Utilities.IdentifierHelpers.Parse(kvp.Key), new string[] { kvp.Value.ToString() });
            }

            return result;
        }

        /// <summary>
        /// Chooses the history id for one probe variable and records it in `idMap`, raising
        /// `maxHistoryId` whenever a larger id is used. The order of precedence is: a fixture
        /// value, then an id already in the map, then the variable's communication UID if no other
        /// variable uses it as an id, and finally the next free number. `commUid` is also returned
        /// so the caller can write it into the default metadata.
        /// </summary>
        private static UInt32 GetHistoryIdForVariable(
            RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters param,
            RALROVO.SharkPLC.IDE.Definitions.HistoryModel.VariableProbe variable,
            string assignedVariableName,
            RALROVO.SharkPLC.IDE.Definitions.CompilationModel.HistoryIdMap idMap,
            RALROVO.SharkPLC.IDE.Definitions.CompilationModel.IdFixture historyIdFixture,
            ref uint commUid,
            ref uint maxHistoryId)
        {
            // Zero is returned when the image has no communication UID section; the caller then
            // skips the probe because `ContainsError` is set.
            UInt32 historyId = 0;
            if (param.Image.CommunicationUidSection != null)
            {
                commUid = param.Image.CommunicationUidSection.GetCommunicationUidByFqName(variable.VariableFullNameEscaped, false);
                // A fixture value always wins and overwrites any mapped id, so fixtures can
                // renumber variables between deployments.
                if (historyIdFixture.ExtractValue(assignedVariableName, "HistoryId", out historyId))
                {
                    idMap.AddOrReplaceHistoryId(assignedVariableName, historyId);
                    if (historyId > maxHistoryId)
                    {
                        maxHistoryId = historyId;
                    }
                }
                else if (!idMap.GetHistoryId(assignedVariableName, out historyId))
                {
                    // Reuses the communication UID as the id when it is free. Example: the map
                    // holds {A: 5} with max 5. A new variable B with UID 9 gets id 9 and max
                    // becomes 9. A later variable C whose UID is also 5 finds 5 taken, so it gets
                    // ++max = 10.
                    if (!idMap.HistoryIdExists(commUid))
                    {
                        idMap.AddHistoryId(assignedVariableName, commUid);
                        if (commUid > maxHistoryId)
                        {
                            maxHistoryId = commUid;
                        }

                        historyId = commUid;
                    }
                    else
                    {
                        // Increments before assigning, so the new id is always one above every id
                        // seen so far in this deployment.
                        historyId = ++maxHistoryId;
                        idMap.AddHistoryId(assignedVariableName, historyId);
                    }
                }
            }
            else
            {
                param.ContainsError = true;
            }

            return historyId;
        }

        /// <summary>
        /// Totals collected across all history logs of one deployment, for the statistics trace and
        /// the cache-size check in `SetupImage1`.
        /// </summary>
        private class HistoryStatistics
        {
            /// <summary>
            /// Sum of record bytes per second over synchronous histories only; dividing the local
            /// history memory size by it gives the maximal history length.
            /// </summary>
            public double TotalSize;
            /// <summary>
            /// Sum of the computed memory buffer sizes of all histories, compared against the
            /// controller's local history cache.
            /// </summary>
            public double TotalMemoryBufferSize;

            /// <summary>
            /// One "variables/records/buffer" line per history log item, filled by
            /// `ProcessHistoryLog`.
            /// </summary>
            public Dictionary<Item, string> Stats = new Dictionary<Item, string>();
        }

        /// <summary>
        /// Builds the image history for one log item and adds it to `param.Image.History`. It
        /// checks the log's configuration, then resolves each probe aimed at this controller, gives
        /// it an id, metadata, a state map and a size, and adds it as a history variable. Finally
        /// it sizes the memory buffer and records statistics. `img` is the parsed compiled image
        /// used only to look up variable sections. Logs not saved on the PLC, or of a history type
        /// other than synchronous or asynchronous, are skipped entirely.
        /// </summary>
        private static void ProcessHistoryLog(RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters param, Item historyLog, HistoryIdMap idMap, IdFixture historyIdFixture, Image img, ref uint maxHistoryId, ref HistoryStatistics historyStats)
        {
            if (HistoryLogProperties.PlcHistoryProperty.Get(historyLog))
            {
                {
                    var doGenerateDefaults = HistoryLogProperties.GenerateDefaultKeysProperty.Get(historyLog);
                    var enableVar = HistoryLogProperties.EnableVariableFqNameProperty.Get(historyLog);
                    // Unassigned enable, trigger or timestamp variables become an empty name with
                    // offset 0 rather than null.
                    var enableVarFqName = new FqNameAndOffset(enableVar != null ? enableVar.FullNameEscaped : "", 0);
                    var triggerVar = HistoryLogProperties.TriggerVariableFqNameProperty.Get(historyLog);
                    var triggerVarFqName = new FqNameAndOffset(triggerVar != null ? triggerVar.FullNameEscaped : "", 0);
                    var timestampVar = HistoryLogProperties.TimestampVariableFqNameProperty.Get(historyLog);
                    var timestampVarFqName = new FqNameAndOffset(timestampVar != null ? timestampVar.FullNameEscaped : "", 0);

                    RALROVO.SharkPLC.ExecutableImage.History.History history = null;
                    switch (HistoryLogProperties.HistoryTypeProperty.Get(historyLog))
                    {
                        case HistoryType.Synchronous:
                            {
                                var period = HistoryLogProperties.SavePeriodProperty.Get(historyLog);
                                history = new SynchronousHistory(param.Image, 4, period, enableVarFqName, triggerVarFqName, timestampVarFqName)
                                {
                                    MemoryBufferSize = HistoryLogProperties.MemoryBufferSizeProperty.Get(historyLog)
                                };
                                // Synchronous logs record on their save period, so an assigned
                                // timestamp variable is rejected as an error.
                                if (timestampVar != null)
                                {
                                    DeployTask.EmitError(param.Controller, new Item[] { historyLog }, GT._("Synchronous history cannot have assigned timestamp variable"));
                                    param.ContainsError = true;
                                }
                            }
                            break;
                        case HistoryType.Asynchronous:
                            {
                                history = new AsynchronousHistory(param.Image, 4, enableVarFqName, triggerVarFqName, timestampVarFqName)
                                {
                                    MemoryBufferSize = HistoryLogProperties.MemoryBufferSizeProperty.Get(historyLog)
                                };
                                // A missing trigger on an asynchronous log is only a warning; the
                                // history is still built and added.
                                if (triggerVar == null)
                                {
                                    DeployTask.EmitWarning(param.Controller, new Item[] { historyLog }, GT._("Asynchronous history doesn't have assigned trigger variable. No history would be recorded in current runtime versions."));
                                }
                            }
                            break;
                    }

                    if (history != null)
                    {
                        IEnumerable<VariableProbe> probes = HistoryLogProperties.Probes.Get(historyLog);

                        int vari = 0;
                        foreach (VariableProbe probe in probes)
                        {
                            // Probes for other controllers are ignored, so one log can feed
                            // several PLCs, each deployment taking only its own variables.
                            if (probe.TargetPlc == param.Controller)
                            {
                                VariableModel var = probe.Variable;
                                // Falls back to the variable manager when the probe's cached
                                // variable is missing or detached; the probe is reported as
                                // unknown only if that lookup also fails.
                                if (var == null || var.VariableParentOrSelf == null)
                                {
                                    var = VariableManager.Current.Get(probe.VariableRef);
                                }

                                if (var == null || var.VariableParentOrSelf == null)
                                {
                                    DeployTask.EmitError(param.Controller, new Item[] { historyLog }, GT._("Unknown variable {0} in history"),
                                        probe.VariableFullNameEscaped + (probe.FieldPath != "" ? probe.FieldPath : ""));
                                    param.ContainsError = true;
                                }
                                else
                                {
                                    var assignedVrName = var.GetFullPathIdent().EscapedValue;
                                    var assignedVrNameUnescaped = var.GetFullPathIdent().Value;
                                    var commUid = (uint)0;
                                    // Ids are assigned even when the deployment already has
                                    // errors, so the id map stays complete for every resolved
                                    // probe.
                                    var historyId = GetHistoryIdForVariable(param, probe, assignedVrName, idMap, historyIdFixture, ref commUid, ref maxHistoryId);
                                    // This checks the flag for the whole deployment, not just this
                                    // probe. After any earlier error, in this log or a previous
                                    // one, the remaining probes get ids but are not added to the
                                    // history.
                                    if (param.ContainsError == false)
                                    {
                                        bool isKey = false;
                                        VariableProbeMetadata[] probeMetadata = VariableProbeProperties.MetadataProperty.Get(probe);
                                        List<Tuple<string, MetadataType, string>> metadata = new List<Tuple<string, MetadataType, string>>();

                                        // Default metadata uses the history id as the key "GUID",
                                        // plus the escaped variable name and communication UID as
                                        // non-key entries. This alone satisfies the key
                                        // requirement checked below.
                                        if (doGenerateDefaults)
                                        {
                                            isKey = true;
                                            metadata.Add(new Tuple<string, MetadataType, string>("GUID", MetadataType.Key, historyId.ToString(CultureInfo.InvariantCulture)));
                                            metadata.Add(new Tuple<string, MetadataType, string>("VariableName", MetadataType.NonKey, assignedVrName));
                                            metadata.Add(new Tuple<string, MetadataType, string>("CommUid", MetadataType.NonKey, commUid.ToString(CultureInfo.InvariantCulture)));
                                        }

                                        int dp = VariableProbeProperties.DecimalPlacesProperty.Get(probe);
                                        // Two decimal places is treated as the default and emits
                                        // nothing. Any other count is written as system metadata
                                        // using `XmlConvert`, which formats independently of
                                        // culture.
                                        if (dp != 2)
                                        {
                                            metadata.Add(new Tuple<string, MetadataType, string>("DP", MetadataType.System, XmlConvert.ToString(dp)));
                                        }

                                        if (probeMetadata != null)
                                        {
                                            for (int m = 0; m < probeMetadata.Length; m++)
                                            {
                                                // Any user metadata entry marked as key also
                                                // satisfies the requirement that each variable has
                                                // at least one key.
                                                isKey |= probeMetadata[m].IsKey;
                                                metadata.Add(new Tuple<string, MetadataType, string>(probeMetadata[m].Key, probeMetadata[m].IsKey ? MetadataType.Key : MetadataType.NonKey, probeMetadata[m].Value));
                                            }
                                        }

                                        if (!isKey)
                                        {
                                            DeployTask.EmitError(param.Controller, new Item[] { historyLog }, SH.Format(GT._("Missing key metadata for {0}."), probe.VariableFullNameEscaped, historyLog.GetName()));
                                            param.ContainsError = true;
                                        }

                                        VariableProbeStateMap[] stateMap = VariableProbeProperties.StateMapProperty.Get(probe);
                                        // User state texts are keyed by their numeric value. A
                                        // duplicate value makes `Dictionary.Add` throw, which ends
                                        // the whole history deploy through the catch in
                                        // `SetupImage1`.
                                        var stateMapDict = new Dictionary<ulong, string>();

                                        if (stateMap != null)
                                        {
                                            foreach (var el in stateMap)
                                            {
                                                stateMapDict.Add(el.Value, el.StateText);
                                            }
                                        }

                                        EnumeratedType varType = var.Type as EnumeratedType;
                                        // A default state map for enumerations is produced only
                                        // when defaults are generated, the log enables it, the
                                        // type is enumerated and the user gave no state map. Texts
                                        // are keyed by position: an enum with values Off, On
                                        // yields {0: "Off", 1: "On"}.
                                        if (doGenerateDefaults && HistoryLogProperties.GenerateDefaultEnumStatemapProperty.Get(historyLog) && varType != null && stateMapDict.Count == 0)
                                        {
                                            for (int i = 0; i < varType.Values.Length; i++)
                                            {
                                                stateMapDict.Add((ulong)i, varType.Values[i].Value);
                                            }
                                        }

                                        UInt32 ralrovoAddress = 0;
                                        UInt32 ralrovoSize = 0;
                                        // The variable must exist as a section in the compiled
                                        // image of this controller; otherwise it cannot be sized
                                        // and an error is raised.
                                        var variableSection = img.GetSectionByPath(null, var.GetFullNameWithModuleIdent()) as VariableSection;
                                        if (variableSection != null)
                                        {
                                            // The field path selects a member inside the
                                            // variable's type; the returned value is the byte size
                                            // of that member and the offset is written to
                                            // ralrovoAddress.
                                            ralrovoSize = Image.CalculateOffsetByPath(probe.FieldPath.AsSpan(), variableSection.Type, 0, out ralrovoAddress);
                                            var historyType = var.Type.GetStTargetType(true);
                                            // Only types with an ST target type can be recorded;
                                            // structured or other non-elementary types give
                                            // `NotAvailable` and an error.
                                            if (historyType != StTargetType.NotAvailable)
                                            {
                                                // String variables are accepted with a warning
                                                // because history stores at most 15 characters of
                                                // them.
                                                if (historyType == StTargetType.String)
                                                {
                                                    DeployTask.EmitWarning(param.Controller, new Item[] { historyLog }, SH.Format(GT._("Variable {0} will be truncated to 15 characters"), assignedVrNameUnescaped));
                                                }

                                                try
                                                {
                                                    history.AddVariable(probe.VariableFullNameEscaped, ralrovoSize, historyType, historyId, metadata, stateMapDict);
                                                    vari++;
                                                }
                                                catch (HistoryVariableAlredyExistsException)
                                                {
                                                    DeployTask.EmitError(param.Controller, new Item[] { historyLog }, SH.Format(GT._("Variable {0} already exists in the history for target controller"), assignedVrNameUnescaped));
                                                    param.ContainsError = true;
                                                }
                                            }
                                            else
                                            {
                                                param.ContainsError = true;
                                                DeployTask.EmitError(param.Controller, new Item[] { historyLog }, SH.Format(GT._("Variable {0} is of invalid data type, history can contain only elementary data types"), assignedVrNameUnescaped));
                                            }
                                        }
                                        else
                                        {
                                            param.ContainsError = true;
                                            DeployTask.EmitError(param.Controller, new Item[] { historyLog }, SH.Format(GT._("Variable {0} does not exist on target controller"), assignedVrNameUnescaped));
                                        }
                                    }
                                }
                            }
                        }
                        // Buffer sizing and statistics run even if every probe failed, using
                        // whatever variables were actually added.
                        uint historyRecSize = history.CalculateHistoryRecordsSize();
                        if (history is SynchronousHistory)
                        {
                            var syncHistory = history as SynchronousHistory;
                            // Bytes per second for this log, for example 64 record bytes over a 10
                            // s period gives 6.4.
                            var secondsPeriod = historyRecSize / (double)syncHistory.Period.TotalSeconds;
                            historyStats.TotalSize += (double)secondsPeriod;
                        }

                        // Rounds the record size up to a power of two: 100 bytes gives log2 ≈
                        // 6.64, rounded up to 7, so 128. A size of 0 gives a logarithm of negative
                        // infinity and a buffer of 0.
                        var histBufferSize = (uint)Math.Pow(2, Math.Ceiling(Math.Log(historyRecSize, 2)));
                        if (history is SynchronousHistory)
                        {
                            // Periods of two seconds or less reserve room for five record sets
                            // before rounding, so 100 bytes becomes 500 and then 512.
                            if ((history as SynchronousHistory).Period.TotalSeconds <= 2) // is "short" period
                            {
                                histBufferSize = (uint)Math.Pow(2, Math.Ceiling(Math.Log(historyRecSize * 5, 2))); // Makes it larger for small values
                            }
                        }

                        // Replaces the memory buffer size read from the log's property when the
                        // history object was created.
                        history.MemoryBufferSize = histBufferSize;
                        historyStats.TotalMemoryBufferSize += history.MemoryBufferSize;

                        // The middle figure is the number of fixed-size records the variables
                        // occupy, rounded up.
                        string historyStat = SH.Format(GT._("{0}/{1}/{2}"), history.VariablesCount, Math.Ceiling((double)historyRecSize / RALROVO.SharkPLC.ExecutableImage.History.History.CalculateRecordSize()), history.MemoryBufferSize);

                        // Keyed by the log item, so each log must be processed only once per
                        // deployment.
                        historyStats.Stats.Add(historyLog, historyStat);
                        param.Image.History.AddHistories(new[] { history });
                    }
                }
            }
        }

        /// <summary>
        /// Validates the controller's runtime identification, trimmed and with null treated as
        /// empty. It must be non-empty when any PLC-saved log has a probe resolved to this
        /// controller. It must also be pure ASCII, and over 31 characters only gives a warning. The
        /// trimmed value is returned in every case, including after an error.
        /// </summary>
        private static string GetAndCheckRuntimeId(RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters param, Item historyLogs)
        {
            var runtimeId = (HistoryLogProperties.RuntimeId.Get(param.Controller) ?? "").Trim();

            // True if any child log saved on the PLC has at least one probe whose resolved target
            // is this controller; unresolved target references do not count.
            var containsPlcL = historyLogs.Children.Where(x => HistoryLogProperties.PlcHistoryProperty.Get(x)).Select(x => x as Item).ToArray().Select(x => HistoryLogProperties.Probes.Get(x)).Where(x => x.Any(y => y.TargetPlcRef.IsResolved && y.TargetPlcRef.Element.Equals(param.Controller))).Any();
            if (containsPlcL && string.IsNullOrEmpty(runtimeId))
            {
                DeployTask.EmitError(param.Controller, new[] { param.Controller }, GT._("Runtime identification cannot be empty when using history saved on PLC"));
                param.ContainsError = true;
                return runtimeId;
            }

            byte[] rm = Encoding.ASCII.GetBytes(runtimeId);

            // ASCII encoding replaces each non-ASCII character with '?', so a round trip that
            // changes the text, such as "Línea" becoming "L?nea", detects them.
            if (Encoding.ASCII.GetString(rm) != runtimeId)
            {
                DeployTask.EmitError(param.Controller, new[] { param.Controller }, GT._("Runtime identification may contain only ASCII characters"));
                param.ContainsError = true;
            }

            if (runtimeId.Length > 31)
            {
                DeployTask.EmitWarning(param.Controller, new[] { param.Controller }, GT._("Runtime identification length should not exceed 31 characters"));
            }

            if (param.ContainsError == false)
            {
                // Registers "RuntimeId" as a string parameter of the controller only when no error
                // has been flagged so far in the deployment.
                param.GetParameterFileId(param.Controller, "RuntimeId", OemKeyDataType.String);
            }

            return runtimeId;
        }

        /// <summary>
        /// Main history deployment step. It reads the local history memory size and cache from the
        /// hardware capabilities, using 0 when absent. It then validates the runtime id, parses the
        /// compiled image and sets up the id state, processes every history log, traces statistics
        /// and checks the total buffer size against the cache. Any exception is reported as a
        /// failed history deploy, and the flag is set.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GeneratePersistentGuidMap", 344, "C:\\agent\\_work\\186\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.HistoryEngine\\Definitions\\Tasks\\DeployTask.SetupImage.cs")]
        private static void SetupImage1(RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters param)
        {
            var hwCaps = ControllerProperties.HwCapabilities.Get(param.Controller);
            int memoryHistorySize = (int)(hwCaps?.TryGetValue("capabilities.memory.localhistory.size", 0) ?? 0);
            int memoryHistoryCache = (int)(hwCaps?.TryGetValue("capabilities.memory.localhistory.cache", 0) ?? 0);

            try
            {
                // The history item is looked up under the controller's solution ancestor; without
                // one nothing is deployed and no phase is emitted.
                var solitem = param.Controller.Parents("solution").FirstOrDefault();
                var historyItem = (solitem?.Children.WhereIsItem("history").FirstOrDefault()) as Item;
                if (historyItem != null)
                {
                    DeployTask.EmitPhase(param.Controller, GT._("Deploying history"));
                    // Stops after announcing the phase when earlier deploy steps already failed.
                    if (param.ContainsError == true)
                    {
                        return;
                    }

                    HistoryStatistics historyStats = new HistoryStatistics();

                    // Get Id of history (if not defined: stop)
                    GetAndCheckRuntimeId(param, historyItem);

                    if (param.ContainsError == true)
                    {
                        return;
                    }

                    // Variable sections are looked up in this image parsed from the compiled VM
                    // data, while histories are added to `param.Image`.
                    Image img = Image.Parse(CompilationProperties.CompiledVmImageProperty.Get(param.Controller).Data);
                    if (img == null)
                    {
                        DeployTask.EmitError(param.Controller, new Item[0], GT._("Image for controller not available - history deploy cannot continue"));
                        param.ContainsError = true;
                        return;
                    }

                    uint maxHistoryId = 0;
                    HistoryIdMap idMap = HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(param.Controller);
                    IdFixture historyIdFixture = HistoryCompilationProperties.VolatileHistoryIdFixtureProperty.Get(param.Controller);
                    // A missing fixture is replaced by an empty one, so the lookups in
                    // `GetHistoryIdForVariable` find no values.
                    if (historyIdFixture == null)
                    {
                        historyIdFixture = new IdFixture();
                    }

                    // In fully-defining mode every fixture id must lie below `MinAutomaticId`;
                    // otherwise the exception raised here is reported by the catch below.
                    if (historyIdFixture.Influence == IdFixture.Behavior.FullyDefine)
                    {
                        if (historyIdFixture.ExtractIds("HistoryId").Max() >= historyIdFixture.MinAutomaticId)
                        {
                            throw new ArgumentOutOfRangeException("fixtures");
                        }

                        // The map is cleared and the maximum starts at `MinAutomaticId`, so ids
                        // allocated by incrementing begin at `MinAutomaticId` + 1.
                        idMap.Clear(); // All ID will be taken from fixtures - persistent ID map no longer used
                        maxHistoryId = historyIdFixture.MinAutomaticId;
                    }

                    // Raises the running maximum to the largest persisted id, so newly allocated
                    // ids never reuse an existing one.
                    foreach (var kvp in idMap)
                    {
                        if (kvp.Value > maxHistoryId)
                        {
                            maxHistoryId = kvp.Value;
                        }
                    }

                    // Reuses a history section already in the image, so histories are appended to
                    // it rather than replacing it.
                    if (param.Image.History == null)
                    {
                        param.Image.History = new RALROVO.SharkPLC.ExecutableImage.History.HistorySection(param.Image, 4);
                    }


                    foreach (Item historyLog in historyItem.Children)
                    {
                        ProcessHistoryLog(param, historyLog, idMap, historyIdFixture, img, ref maxHistoryId, ref historyStats);
                    }

                    if (historyStats.Stats.Count > 0)
                    {
                        // Each following line reads "name/variables/records/buffer" with the name
                        // taken from the log item.
                        string historyStatStr = GT._("History statistics:") + "\n" + GT._("History profile name/Variable count/Occupied records/Memory buffer size") + "\n";

                        foreach (KeyValuePair<Item, string> kvp in historyStats.Stats)
                        {
                            historyStatStr += SH.Format("\t{0}/{1}\n", ItemProperties.NameProperty.Get(kvp.Key), kvp.Value);
                        }

                        if (historyStats.TotalSize > 0)
                        {
                            // The length is the memory size divided by the synchronous bytes per
                            // second. For example, 1048576 bytes at 6.4 B/s gives 163840 s, shown
                            // as "1.21:30:40".
                            var histSpan = TimeSpan.FromSeconds((uint)(memoryHistorySize / historyStats.TotalSize));
                            historyStatStr += SH.Format(GT._("History maximal length: {0}"), histSpan.ToString("d\\.hh\\:mm\\:ss"));
                        }

                        DeployTask.EmitTrace(param.Controller, historyStatStr);
                    }

                    // A cache size of 0, as when capabilities are unknown, disables this check.
                    if (historyStats.TotalMemoryBufferSize > memoryHistoryCache && memoryHistoryCache > 0)
                    {
                        param.ContainsError = true;
                        DeployTask.EmitError(param.Controller, new Item[] { solitem }, GT._("History logs are larger than available for attached controller, please remove some of the  variables or increase the save period"));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any exception from the steps above, including the fixture range check
                // and duplicate state values, so the deployment continues with the error flag set.
                DeployTask.EmitError(param.Controller, null, GT._("Failed to deploy history {0}"), ex.Message);
                param.ContainsError = true;
            }
        }

        /// <summary>
        /// Writes the trimmed runtime identification into the image metadata, using whichever of
        /// the two metadata section versions the image carries. It does nothing when earlier steps
        /// failed, and marks the task complete otherwise.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata", 448, "C:\\agent\\_work\\186\\s\\CaldelioIDE\\RALROVO.SharkPLC.IDE.HistoryEngine\\Definitions\\Tasks\\DeployTask.SetupImage.cs")]
        private static void SetupHistoryMetadata(RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy.DeployTaskParameters param)
        {
            if (param.ContainsError == true)
            {
                return;
            }

            var runtimeId = (HistoryLogProperties.RuntimeId.Get(param.Controller) ?? "").Trim();
            MetadataSectionV1 msv = param.Image.Metadata as MetadataSectionV1;
            MetadataSectionV2 msv2 = param.Image.Metadata as MetadataSectionV2;
            // Version 2 metadata is an XML document, so the id becomes a "runtimeId" attribute on
            // the device node. It is added only when the id is non-empty and the node exists.
            if (msv2 != null)
            {
                if (runtimeId != "")
                {
                    var doc = msv2.MetadataDocument;
                    var dev = doc.SelectSingleNode("/metadata/device");
                    if (dev != null)
                    {
                        // The attribute name is registered as a token of the binary XML document
                        // before the attribute is appended.
                        doc.AddNewToken(WBXmlDocument.TokenKind.Attribute, 0, (byte)0x3f, "runtimeId");
                        dev.Attributes.Append(doc.CreateAttribute("", "runtimeId", "", runtimeId));
                    }
                }
            }
            else if (msv != null)
            {
                // Version 1 metadata stores the value under the "RuntimeId" key, even when it is
                // empty.
                msv.ReplaceMeta("RuntimeId", runtimeId, true);
            }

            // Reached whenever no earlier error stopped the step, even if the image has neither
            // metadata section version.
            TaskInstance.Current.CompletionStatus = 100.0;
        }
    }
}
