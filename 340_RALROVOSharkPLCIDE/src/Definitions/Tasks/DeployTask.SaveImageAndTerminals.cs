/*
 * Saves the compiled executable image to disk, checks whether retained variables fit the
 * controller's NVRAM and whether variable backup fits its flash, fills the image's variable-saving
 * section, and runs terminal deployment. Each step is registered through a Task attribute that
 * names it together with other task names. The steps share state through DeployTaskParameters: a
 * step that sets ContainsError makes later steps return early or skip their main work. RetainSize
 * computes the retained bytes of a type recursively and feeds the NVRAM and flash size checks.
 * Terminal deployment runs one bundle per terminal in turn, then a single save bundle, and reports
 * failure if any of them failed.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ImageParser;
using DataTypeFlag = RALROVO.SharkPLC.ImageParser.Flags;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
        // The terminal task names and DeployTerminalSingleCoreBundle stood here as well;
        // built once, from DeployTask.Check.cs and DeployTask.BundlesAndExtractors.cs (same values, the bundle initialised there).

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.PostSetupImage", true,
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.ConfigureImageForPlatform")]
        private static void SaveImage(DeployTaskParameters param)
        {
            // Output files share the prefix "<compilation dir>/<sanitised name>_<id>", giving
            // "<prefix>.exs" and "<prefix>_stripped.exs".
            var dir = CompilationProperties.CompilationDirectoryProperty.Get(param.Controller);
            // Folds over every character that is invalid in a file name and replaces each
            // occurrence with an underscore, so a controller named "PLC:1" yields "PLC_1" on
            // platforms where ':' is invalid.
            var name = Path.GetInvalidFileNameChars().Aggregate(ItemProperties.NameProperty.Get(param.Controller),
                (current, c) => current.Replace(c.ToString(), "_"));
            var fileprefix = Path.Combine(dir.ToString(), name + "_" + ItemProperties.IdProperty.Get(param.Controller));

            // When an earlier step already failed, nothing is written and the controller's image
            // property is left as it was.
            if (param.ContainsError)
            {
                EmitError(param.Controller, null,
                    GT._("Compilation was not successful. No image will be created."));
                return;
            }

            EmitPhase(param.Controller, GT._("Shark image is being processed"));
            try
            {
                // The document wrapper is stored on the controller before either file is written;
                // if a write throws, the catch below replaces it with Empty.
                var img = SharkExecutableImageDocument.Create(param.Image);
                CompilationProperties.SharkExecutableImageProperty.Set(param.Controller, img);

                //save 
                FileAccessLock.PerformActionSafe(new FileInfo(fileprefix + ".exs"),
                    fs => { if (fs != null) param.Image.WriteToStream(fs, true); },
                    FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable, null,
                    (op, ex) => { if (op == default(ExceptionHandlingOption)) ex.ThrowPreserved(); });
                // Writes the same image a second time, passing false instead of true as the second
                // WriteToStream argument. In both writes a null stream skips the write, and the
                // error callback rethrows with the original stack when the option is the default
                // value, so the catch below handles file errors.
                FileAccessLock.PerformActionSafe(new FileInfo(fileprefix + "_stripped.exs"),
                    fs => { if (fs != null) param.Image.WriteToStream(fs, false); },
                    FileMode.Create, FileAccess.ReadWrite, FileShare.Inheritable, null,
                    (op, ex) => { if (op == default(ExceptionHandlingOption)) ex.ThrowPreserved(); });
            }
            catch (Exception e)
            {
                // Replaces the document set above, so after a failure the controller holds Empty
                // rather than an image whose files were not written.
                CompilationProperties.SharkExecutableImageProperty.Set(param.Controller,
                    SharkExecutableImageDocument.Empty);
                // {0} is a line break and {1} is the full exception text, including its stack
                // trace.
                EmitError(param.Controller, null,
                    GT._("Error during image serialization:{0}Wrong executable image structure. Deleting old shark.exs{0}{1}")
                        , Environment.NewLine, e.ToString());
                // Marking both the parameters and the running task as failed stops later steps,
                // which check ContainsError, and reports failure for this task.
                param.ContainsError = true;
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
            }
        }

        /// <summary>
        /// Returns the number of bytes of a type that are retained. defaultRetain says whether the
        /// enclosing variable or field is retained. Leaf types (primitive, enum, pointer,
        /// reference) count their full Size only when defaultRetain is true. Wrappers (derived,
        /// subrange) pass through to the inner type. Strings and arrays multiply Count by the
        /// element result, and structs sum their fields. Types not matched here give 0. Example: an
        /// array of 10 four-byte primitives gives 40 when retained and 0 otherwise.
        /// </summary>
        private static int RetainSize(bool defaultRetain, DataTypeSection type)
        {
            int ret = 0;
            if (type is PrimitiveTypeSection)
            {
                ret = defaultRetain ? type.Size : 0;
            }
            else if (type is DerivedTypeSection)
            {
                ret = RetainSize(defaultRetain, (type as DerivedTypeSection).Type);
            }
            else if (type is StringSection)
            {
                var ss = type as StringSection;
                // Count times the per-element size, cast to int; a string of 80 one-byte elements
                // under retain gives 80.
                ret = (int)(ss.Count * RetainSize(defaultRetain, ss.Type));
            }
            else if (type is EnumSection)
            {
                ret = defaultRetain ? (type as EnumSection).Size : 0;
            }
            else if (type is ArraySection)
            {
                var arr = type as ArraySection;
                ret = arr.Count * RetainSize(defaultRetain, arr.Type);
            }
            else if (type is StructSection)
            {
                var structSection = type as StructSection;
                for (int j = 0; j < structSection.Fields.Count; j++)
                {
                    ret += RetainSize(defaultRetain, structSection.Fields[j].Type);
                }
            }
            else if (type is FBSection)
            {
                var fb = type as FBSection;
                // Fields inherited from a parent FB are counted with the same defaultRetain as
                // this FB.
                if (fb.ParentFB != null)
                    ret += RetainSize(defaultRetain, fb.ParentFB);

                for (int j = 0; j < fb.Fields.Count; j++)
                {
                    // A field flagged Retain is always counted in full. An unflagged field follows
                    // the caller, so inside a retained FB every field counts. Example: an FB with
                    // a 2-byte Retain field and a 4-byte plain field gives 2 when called with
                    // false and 6 when called with true.
                    if ((fb.Fields[j].Flag & DataTypeFlag.Retain) == DataTypeFlag.Retain)
                    {
                        ret += RetainSize(true, fb.Fields[j].Type);
                    }
                    else
                    {
                        ret += RetainSize(defaultRetain, fb.Fields[j].Type);
                    }
                }
            }
            else if (type is SubrangeSection)
            {
                var sub = type as SubrangeSection;
                ret = RetainSize(defaultRetain, sub.Type);
            }
            else if (type is PointerSection)
            {
                ret = defaultRetain ? type.Size : 0;
            }
            else if (type is ReferenceSection)
            {
                ret = defaultRetain ? type.Size : 0;
            }
            return ret;
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true,
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode",
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection",
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GeneratePersistentGuidMap")]
        private static void CheckForRetainAreaLayoutChangedAndVariableSaving(DeployTaskParameters param,
            IEnumerable<Tuple<object, CompoundTable>> projectsInvolved)
        {
            // Nothing is checked or configured when an earlier step failed.
            if (param.ContainsError)
                return;
            EmitPhase(param.Controller, GT._("Checking for NVRAM changes"));
            var persistentVariableIdMap = CompilationProperties.PersistentVariableIdMapProperty.Get(param.Controller);
            var sectionMap = CompilationProperties.SectionMapProperty.Get(param.Controller);
            var varsParams = ControllerProperties.VariablesBackup.Get(param.Controller);
            var image = CompilationProperties.ParsedVmImageProperty.Get(param.Controller);
            if (image != null)
            {
                // curr sums the retained bytes of all variables for the NVRAM capacity check.
                // sizeAndCount starts at 20 and adds one backup record per variable for the flash
                // capacity check.
                uint curr = 0;
                uint sizeAndCount = 20;
                MemoryLayout ml = new MemoryLayout();

                foreach (var v in image.Variables)
                {
                    // A variable's own Retain flag decides whether its type is counted as
                    // retained; FB fields can still add bytes through their own flags.
                    var currSize = (uint)RetainSize((v.Flags & DataTypeFlag.Retain) == DataTypeFlag.Retain, v.Type);
                    var currUid = v.UID;

                    if (currSize > 0)
                    {
                        try
                        {
                            // Maps the variable UID to its communication UID through its fully
                            // qualified name; if either lookup throws, currUid keeps v.UID.
                            var fqName = param.Image.UidMapper.TryGetFqNameByUid(v.UID);
                            currUid = param.Image.CommunicationUidSection.GetCommunicationUidByFqName(fqName, false);
                        }
                        catch {}

                        // Only variables with retained bytes enter the NVRAM layout, and each
                        // enters with its resolved UID and retained size.
                        ml.NvramLayout.Add(new MemoryNvramLayoutItem(currUid, currSize));
                    }

                    curr += currSize;

                    // Every variable with a non-zero UID adds a record, even when nothing in it is
                    // retained. The record size is 12 header bytes plus the full type size
                    // (RetainSize with true), so a 4-byte variable adds 16.
                    if (currUid > 0)
                    {
                        //record in NVRAM
                        //uint32_t size
                        //uint32_t address
                        //uint32_t UID
                        //size_t data
                        sizeAndCount += (uint)(3*4 + RetainSize(true, v.Type));
                    }
                }

                // The layout string is stored as the flag for the real hardware controller id, and
                // the action read back decides between the warning and the trace below.
                var nvramLayoutString = ml.GetNvramLayoutString();
                // The flags come from the first item returned by Parents("deploy"), or from null
                // if there is none.
                var retainStorage = param.Controller.Parents("deploy").FirstOrDefault();
                var retainFlags = CompilationProperties.RetainPersistenceFlags;
                var flags = retainFlags.Get(retainStorage);

                flags.SetFlag(param.RealHwControllerUniqueId, nvramLayoutString);

                if (flags.GetFlag(param.RealHwControllerUniqueId) ==
                    RetainPersistanceAction.DoClear)
                {
                    EmitWarning(param.Controller, null,
                        GT._("Retain structure has changed, next deploy will erase its content, use online changes to preserve it"));
                }
                else
                {
                    EmitTrace(param.Controller, GT._("No retain changes detected"));
                }

                var hwCapabilities = ControllerProperties.HwCapabilities.Get(param.Controller);
                // A missing capability reads as 0, so any retained byte then exceeds it. Example:
                // 3000 retained bytes against 2048 disables NVRAM and reports about 2.9 kB
                // required and 2 kB available.
                var retainSize = hwCapabilities.TryGetValue("capabilities.memory.retain.size", (int)0);
                if (curr > retainSize)
                {
                    VariablesBackupParameters.DisableNvramProperty.Set(varsParams, true);
                    EmitWarning(param.Controller, null,
                        GT._("Retain variables doesn't fit into available space. Required {0:0.#} kB, available {1:0.#} kB. NVRAM will be disabled"),
                        (curr / 1024.0), (retainSize / 1024.0));
                }
                else
                {
                    VariablesBackupParameters.DisableNvramProperty.Set(varsParams, false);
                    EmitTrace(param.Controller, SH.Format(GT._("Retain variables occupy {0:0.#} kB"), (curr / 1024.0)));
                }

                var flashAllSize = hwCapabilities.TryGetValue("capabilities.memory.flashall.size", (int)0);
                // Exceeding flash is an error only while variable backup is enabled. A missing
                // capability reads as 0, and sizeAndCount is at least 20, so with backup enabled
                // that case always fails.
                if (sizeAndCount > flashAllSize && VariablesBackupParameters.EnabledProperty.Get(varsParams))
                {
                    EmitError(param.Controller, null,
                        GT._("FLASH memory size for variables exceeded. Please uncheck the Enable checkbox for Variable Backup in the PLC Properties. Saving of RETAIN variables is unchanged."));
                    param.ContainsError = true;
                }
            }
            else
            {
                EmitError(param.Controller, null,
                    GT._("No image available to check retain structure. Try to rebuild solution."));
                param.ContainsError = true;
            }
            // The variable-saving section is built only if no error was set, including any error
            // set earlier in this method.
            if (param.ContainsError == false)
            {
                //process variable backup parameters
                EmitTrace(param.Controller, GT._("Configuring variable saving ..."));
                VariableSavingSection vars = new VariableSavingSection(param.Image, 2);
                vars.Enable = VariablesBackupParameters.EnabledProperty.Get(varsParams);
                vars.PeriodicSaveEnable = VariablesBackupParameters.PeriodicSaveEnableProperty.Get(varsParams);
                vars.Period = VariablesBackupParameters.PeriodProperty.Get(varsParams);
                // A period below three hours is reported as an error, e.g. one hour fails, yet the
                // section is still filled and attached below.
                var minperiod = TimeSpan.FromHours(3);
                if (vars.Period < minperiod)
                {
                    EmitError(param.Controller, null,
                        GT._("Variable save period too short. Minimal value is {0}"), minperiod.ToString());
                    param.ContainsError = true;
                }
                // The trigger and last-save-time variables are referenced by escaped full name at
                // offset 0; when none is configured, the property stays unset.
                var trig = VariablesBackupParameters.TriggerVariableProperty.Get(varsParams);
                if (trig != null)
                {
                    vars.TriggerVariable = new FqNameAndOffset(trig.FullNameEscaped, 0);
                }
                trig = VariablesBackupParameters.LastSaveTimeVariableProperty.Get(varsParams);
                if (trig != null)
                {
                    vars.LastSaveTimeVariable = new FqNameAndOffset(trig.FullNameEscaped, 0);
                }
                //heuristic section
                vars.RetainCycleCounter = 0;
                // Both heuristic limits default to zero and keep that value when there is no
                // retain configuration, or when a limit is unavailable for this controller or not
                // selected.
                vars.RetainMinPeriod = TimeSpan.Zero;
                var retIDE = ControllerProperties.RetainConfiguration.Get(param.Controller);
                if (retIDE != null)
                {
                    var errorString = String.Empty;
                    // When validation fails, errorString carries the message, which is emitted
                    // without any item reference.
                    if (retIDE.Validate(param.Controller, null, null, false, out errorString))
                    {
                        if (retIDE.IsCycleLimitAvailable(param.Controller) &&
                            RetainConfigurationParameters.UseCycleLimitProperty.Get(retIDE))
                            vars.RetainCycleCounter = RetainConfigurationParameters.CycleLimitForSaveProperty.Get(retIDE);

                        if (retIDE.IsTimeLimitAvailable(param.Controller) &&
                            RetainConfigurationParameters.UseTimeLimitProperty.Get(retIDE))
                            vars.RetainMinPeriod = RetainConfigurationParameters.TimeLimitForSaveProperty.Get(retIDE);
                    }
                    else
                    {
                        EmitError(param.Controller, new Item[0], errorString);
                        param.ContainsError = true;
                    }
                }
                // RetainEnable is the inverse of the DisableNvram value set by the capacity check
                // above.
                vars.RetainEnable = !VariablesBackupParameters.DisableNvramProperty.Get(varsParams);
                param.Image.VariableSaving = vars;
            }
        }

        #region Terminal

        [Task(DeployTerminalsTask)]
        private static void DeployTerminalsImpl(TaskBundleParameters ct, DeployResultItem[] param)
        {
            // The deploy-started event is published with false before any terminal bundle is
            // built.
            BuildEvents.DeployStartedEvent.Publish(false);
            //initialize and validate devices
            var terminalTasks = param.Select(term => DeployTerminalSingleCoreBundle.Build(
                new TerminalDeployAndUploadTaskParameters(term, ct.CancellationToken))).ToArray();
            // done stays true only if every terminal bundle and the save bundle neither failed nor
            // set ContainsError (ContainsError is checked for terminal bundles only).
            bool done = true;
            foreach (var deployTerminalSingle in terminalTasks)
            {
                TaskInstance.Current.OperationStatus = GT._("Solution build");
                // Each terminal bundle is tracked, started and joined before the next one starts,
                // so terminals deploy one at a time and a failed terminal does not stop the rest.
                TaskInstance.Current.ParentBundle.TrackOtherBundle(deployTerminalSingle);
                deployTerminalSingle.Start();
                deployTerminalSingle.Join();
                done &= deployTerminalSingle.OperationResult != TaskOperationResult.Failed;
                done &= !deployTerminalSingle.Parameters.ContainsError;
            }
            // only save task is done per solution
            var saveTask =
                SaveTask.Bundle.Build(ct, param.Select(x => x.ControllerOrTerminal).ToArray()); 
            TaskInstance.Current.ParentBundle.TrackOtherBundle(saveTask);
            saveTask.Start();
            saveTask.Join();
            done &= saveTask.OperationResult != TaskOperationResult.Failed;
            // Passing null stops tracking the save bundle once it has finished.
            TaskInstance.Current.ParentBundle.TrackOtherBundle(null);
            if (done)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Succeeded;
            }
            else
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
            }
        }
        
        #endregion

        #region Terminal
        [Task(DeployTerminalInitializeTask)]
        private static void TerminalInitialize(TerminalDeployAndUploadTaskParameters param)
        {
            EmitPhase(param.Device, GT._("Initializing terminal deploy"));
        }

        [Task(DeployTerminalCheckTask, DeployTerminalInitializeTask)]
        private static void TerminalCheckTaskImpl(TerminalDeployAndUploadTaskParameters param)
        {
            EmitPhase(param.Device, GT._("Checking terminal's"));
            // Only direct children of the device that are terminalChannel items are checked.
            var telechannels = ((TreeModel)param.Device).Children.Select(x => (Item)x).Where(x =>
                x.IsItem("terminalChannel")).ToArray();
            // Duplicate protocols are found by comparing the channel count with the number of
            // distinct protocol names; channels using A, A and B form two groups against three
            // channels, so deploy stops.
            if (telechannels.Length != telechannels.GroupBy(x =>
                    TerminalChannelProperties.CommunicationProtocol.Get(x).Name).Count())
            {
                EmitError(param.Device, new Item[0],
                    GT._("Terminal has channels with same communication protocol - only one of each is allowed"));
                param.ContainsError = true;
                return;
            }
            var connPar = TerminalProperties.ConnectionParameters.Get(param.Device);
            var connP = TerminalConnectionParameters.ConnectionTypeProperty.Get(connPar);
            
            // When no connection type is set, the protocol support check is skipped.
            if (connP != null)
            {
                var supportedProtocols = TerminalProperties.HwCapabilities.Get(param.Device).TryGetValue<List<string>>("capabilities.communication.server.protocols.protocol.id", null);
                // A device whose capabilities list no protocol ids is treated as not supporting
                // any protocol.
                if (supportedProtocols == null || supportedProtocols.IndexOf(connP.Name) < 0)
                {
                    EmitError(param.Device, new Item[0],
                        SH.Format(GT._("Terminal doesn't support connection protocol {0}"), connP.Name));
                    param.ContainsError = true;
                }
            }
        }
        
        [Task(DeployTerminalTask, DeployTerminalCheckTask)]
        private static void TerminalDeployImpl(TerminalDeployAndUploadTaskParameters param)
        {
        }

        #endregion

        #region Terminals-Upload

        [Task("RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle")]
        private static void UploadTerminalSingleImpl(TerminalDeployAndUploadTaskParameters param)
        {
        }

        [Task(UploadTerminalImage, "RALROVO.SharkPLC.IDE.Definitions.UploadTerminalSingle")]
        private static void UploadTerminalImageImpl(TerminalDeployAndUploadTaskParameters param)
        {
        }

        #endregion
    }
}
