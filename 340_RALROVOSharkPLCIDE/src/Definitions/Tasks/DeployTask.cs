/*
 * Recompiles a controller's generated transformation code, links it with the run projects into a
 * VM binary, loads that binary into the deploy image and records its RAM and variable-count usage.
 * The Task attributes set the order of these steps. Entry-point collection runs after transform
 * generation and project serialization, recompilation runs after both, and image setup follows.
 * State passes through DeployTaskParameters (Controller, Image, Bindings, ContainsError) and
 * through controller properties in CompilationProperties and ControllerProperties. A separate
 * controllers-level task runs one deploy bundle per controller in turn and combines their results
 * into a single outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.StringTemplates;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using static RALROVO.Core.Gettext.GT;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static partial class DeployTask
    {
		/// <summary>
		/// The after list includes DeployGenerateEntryPoints, whose task CreateEntryPoints below
		/// returns the same LibraryElement sequence this method receives as entryPoints.
		/// </summary>
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", after: new [] { "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection", DeployGenerateEntryPoints }, order: 202)]
		public static void RecompileCode(DeployTaskParameters param, IEnumerable<string> transformations, IEnumerable<Tuple<object, CompoundTable>> runProjects, IEnumerable<LibraryElement> entryPoints)
		{
			EmitTrace(param.Controller, GT._("Recompiling code..."));
            
			// The trace is emitted before this check, so a step that is skipped because of earlier
			// errors still appears in the log.
			if (param.ContainsError)
                return;

			// Where runs before Select, so indexes count only the non-blank transformations; three
			// inputs with the second blank give units named "0" and "1", not "0" and "2".
			var compilationUnits = transformations.Where(x => !string.IsNullOrWhiteSpace(x)).Select((x, idx) => new CompilationUnit(idx.ToString(), x)).ToArray();

            var directory = CompilationProperties.CompilationDirectoryProperty.Get(param.Controller);
			FileAccessLock.CreateDirectory(directory);

            // Each unit's source is written to the compilation directory as "<index>.st", so the
            // files on disk match the units handed to the compiler.
            foreach (var cu in compilationUnits)
                FileAccessLock.WriteTextSafe(directory.GetFileInfo($"{cu.Name}.st"), cu.Code);

            var moduleName = CompilationProperties.ModuleNameProperty.Get(param.Controller);
            var results = Compiler.Compiler.Compile(moduleName, compilationUnits, runProjects.Select(x => x.Item2).ToArray());
            CompilationProperties.CompilationResultProperty.Set(param.Controller, results);
            CompilationProperties.ContainsErrorsProperty.Set(param.Controller, results.ErrorCount > 0);
            // The compiled image is reset to empty before the error check, so a failed compile
            // leaves no image from an earlier run in the property; the real binary replaces it
            // only on the success path.
            CompilationProperties.CompiledVmImageProperty.Set(param.Controller, BinaryDocument.CreateEmpty());

			if (results.ErrorCount > 0)
			{
				// Every message in the result is reported, warnings included, once the error count
				// is above zero; each keeps its file, line, column and numeric code for
				// navigation.
				foreach (CompilerMessageBase message in results.Messages)
				{
                    CommonTaskHelpers.EmitError(new CommonTraceEntryContent
                    {
                        Item = param.Controller,
                        SubItems = new Item[] { param.Controller },
                        Message = GT._("Transform compilation: {0}").Format(results.GetMessageBody(message)),
                        Column = message.Column,
                        Line = message.Line,
                        File = new FileInfo(message.File),
                        Code = (int)message.Code
                    });
				}
				param.ContainsError = true;
				return;
			}

			FileInfo transformOutputFile = directory.GetFileInfo("transformations.sasm");
			// The Gold entries are written back to back with no separator; if no stream is
			// supplied, fs is null and the file is left unwritten.
			FileAccessLock.PerformActionSafe(transformOutputFile, fs =>
			{
				if (fs != null)
				{
					using (var writer = new StreamWriter(fs))
					{
						for (int i = 0; i < results.Gold.Count; i++)
							writer.Write(results.Gold[i].ToString());
					}
				}
			}, FileMode.Create, FileAccess.Write, FileShare.None);

			// The entry-points file is built before linking because the linker takes it as an
			// input; if writing it fails, ContainsError is set but linking still proceeds with
			// that path.
			FileInfo entryPointsFile = CreateEntryPointsFile(param, directory, entryPoints);

			// The link inputs are every run project's module path followed by
			// transformations.sasm, and the output is result.bin in the same directory.
			// allowUndefined is true, the byte order comes from the controller, and a default
			// CancellationToken never cancels.
			BuildTask.LinkSASMTask(new BuildTaskParameters(new CancellationToken()), allowUndefined: true, ControllerProperties.ByteOrder.Get(param.Controller), directory, runProjects.Select(x=> BuildTask.ModulePath(x.Item1)).Concat(new [] { transformOutputFile }).ToArray(), directory.GetFileInfo("result.bin"), entryPointsFile);

            // 66 marks progress once linking ends; it becomes 100 at the end of the method on both
            // branches.
            TaskInstance.Current.CompletionStatus = 66;
            
			// A null OperationResult counts as success here, so only an explicit non-success
			// result from the link step sends control to the error branch.
			if (TaskInstance.Current.OperationResult == TaskOperationResult.Succeeded || TaskInstance.Current.OperationResult == null)
			{
				bool enableExceptions = ControllerProperties.EnableExecExceptions.Get(param.Controller);
				param.Image.ExecParamsSection = new ExecutionParamsSection(param.Image, 3, 25, 75, enableExceptions);
				// Both the full and the stripped binary are read from the compilation directory
				// and stored together in the image's VM section.
				var buffer = FileAccessLock.ReadDataSafe(directory.GetFileInfo("result.bin"));
				var stripped = FileAccessLock.ReadDataSafe(directory.GetFileInfo("result.bin_stripped"));
				param.Image.VmImageSection = new VmImageSection(param.Image, 5, buffer, stripped);
                CompilationProperties.CompiledVmImageProperty.Set(param.Controller, BinaryDocument.Create(buffer));
                CompilationProperties.ParsedVmImageProperty.Get(param.Controller);
                CompilationProperties.ModuleProperty.Set(param.Controller, results.GetLibraries());
                
            
                // This must follow the assignment of VmImageSection above, because the resource
                // count walks that section's parsed variables.
                CalculateHwResources(param);

                var recompileStats = DeployTemplates.StatsTemplate;
                recompileStats.Add("statsname", "Recompiled VM image statistics:");
                recompileStats
                    .Add("stats", new { Key = "Size", Value = buffer.Length.ToString() + " bytes" })
                    .Add("stats", new { Key = "some other stat", Value = "... todo ..." });

                EmitTrace(param.Controller, recompileStats.Render());
            }
			else
			{
				param.ContainsError = true;
			}
            TaskInstance.Current.CompletionStatus = 100;
		}
		
		[Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployGenerateEntryPoints", after: new [] { "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SerializeProjectCollection" }, order: 368)]
		static IEnumerable<LibraryElement> CreateEntryPoints(DeployTaskParameters param, IEnumerable<string> transformations, IEnumerable<Tuple<object, CompoundTable>> runProjects)
		{
			// Collects every element the linker must keep as an entry point: task programs,
			// elementary data types, user-mapped binding variables and the backup trigger
			// variable. Duplicates are allowed here and are removed when the file is written.
			var result = new List<LibraryElement>();

			IEnumerable<ControllerTaskDefinition> taskDefinitions = ControllerProperties.TaskDefinition.Get(param.Controller);
			if (taskDefinitions != null)
			{
				foreach (ControllerTaskDefinition taskDefinition in taskDefinitions)
				{
                    foreach (var programRef in taskDefinition.ProgramsToRun)
                    {
                        // Unresolved program references have a null Element and are skipped
                        // silently.
                        if (programRef.Element != null)
                            result.Add(programRef.Element);
                    }
				}
			}

			#region entryPoints for data types

			var dataTypes = new[] {
				IdentifierHelpers.Parse("$usint$"),
				IdentifierHelpers.Parse("$uint$"),
				IdentifierHelpers.Parse("$udint$"),
				IdentifierHelpers.Parse("$ulint$"),

				IdentifierHelpers.Parse("$sint$"),
				IdentifierHelpers.Parse("$int$"),
				IdentifierHelpers.Parse("$dint$"),
				IdentifierHelpers.Parse("$lint$"),

				IdentifierHelpers.Parse("$real$"),
				IdentifierHelpers.Parse("$lreal$"),

				IdentifierHelpers.Parse("$string$")
			};

			foreach (IIdentifier dataType in dataTypes)
			{
				// Only data types that resolve in the loaded libraries are added; an unresolved
				// identifier adds nothing.
				var dataTypeRef = LibraryElementReference.Create(dataType as ICompoundIdentifier, string.Empty);
				if (dataTypeRef.IsResolved)
					result.Add(dataTypeRef.Element);
			}

			#endregion

            #region entryPoints for fwd mapping

            if (param.Bindings != null)
            {
                // Any exception while reading the bindings is discarded, and elements added before
                // it stay in the list.
                try
                {
                    foreach (var kvp in param.Bindings)
                    {
                        if (kvp.Value.FwdUserMappedVariables != null)
                        {
                            result.AddRange(kvp.Value.FwdUserMappedVariables);
                        }
                        if (kvp.Value.RevUserMappedVariables != null)
                        {
                            result.AddRange(kvp.Value.RevUserMappedVariables);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            #endregion

            #region entryPoints for variable backup

            // Only the trigger variable of the backup settings is added, and only if both the
            // settings and its resolved element exist.
            var varBackup = ControllerProperties.VariablesBackup.Get(param.Controller);
            if (varBackup != null)
            {
                var triggerVar = VariablesBackupParameters.TriggerVariableProperty.Get(varBackup);
                if (triggerVar != null)
                {
                    if (triggerVar.Element != null)
                        result.Add(triggerVar.Element);
                }
            }
            #endregion

            return result;
		}

        private static string GetStringOfArgument(object arg)
        {
            // The invariant culture keeps number formatting independent of the machine locale, for
            // example 1.5 rather than 1,5.
            return string.Format(CultureInfo.InvariantCulture, "{0}", arg);
        }

        private static void CalculateHwResources(DeployTaskParameters param)
        {
            // Usage is added to the controller's HwResources object, which Initialize clears at
            // the start of each deploy.
            ControllerHwResources hwRes = ControllerProperties.HwResources.Get(param.Controller);
            CalculateVmImageResources(param, hwRes);
        }

        private static void CalculateVmImageResources(DeployTaskParameters param, ControllerHwResources hwRes)
        {
            int variableRam = 0;
            int variableCount = 0;
            // Null entries are skipped. Each other variable counts once, and its padded size plus
            // header is added to the RAM total.
            foreach (VariableSection variable in param.Image.VmImageSection.ParsedImage.Variables)
            {
                if (variable != null)
                {
                    ++variableCount;
                    variableRam += GetVariableSize(variable.Type.Size);
                }
            }
            hwRes.AddResourceUsage(HwResourceType.Ram, HwResource_GeneralRamUsage, variableRam);
            // The same byte total is recorded under both the general RAM category and the variable
            // RAM category.
            hwRes.AddResourceUsage(HwResourceType.Ram, HwResource_VariableRamUsage, variableRam);
            hwRes.AddResourceUsage(HwResourceType.SystemResources, HwResource_VariableCount, variableCount);
        }

        private static int GetVariableSize(int typeSize)
        {
            // Every variable costs a fixed 56 bytes plus its value. Values of 1 byte stay 1, 2
            // stays 2, 3–4 round to 4, and above 4 round to a multiple of 8. For example, a 3-byte
            // type gives 4 + 56 = 60, a 10-byte type gives 16 + 56 = 72, and a 0-byte type gives
            // 56.
            const int headerSize = 56;
            int valueSize = typeSize;
            if (valueSize > 4)
            {
                valueSize = GetAlignedSize(valueSize, 8);
            }
            else if (valueSize > 2)
            {
                valueSize = GetAlignedSize(valueSize, 4);
            }
            else if (valueSize > 1)
            {
                valueSize = GetAlignedSize(valueSize, 2);
            }
            return valueSize + headerSize;
        }

        private static int GetAlignedSize(int alignedSize, int alignBytes)
        {
            // Rounds up to the next multiple of alignBytes. With a zero remainder, the remainder
            // is set to alignBytes so nothing is added: 8 with 8 stays 8, and 5 with 8 becomes 5 +
            // 3 = 8.
            int remainder = alignedSize % alignBytes;
            if (remainder == 0)
            {
                remainder = alignBytes;
            }
            return alignedSize + (alignBytes - remainder);
        }

        private static FileInfo CreateEntryPointsFile(DeployTaskParameters param, DirectoryInfo bindir, IEnumerable<LibraryElement> elements)
        {
            // Entries are comma-separated across lines. The first line has no leading comma and
            // every later line starts with one, so the file reads as one list.
            FileInfo entryPointsFile = bindir.GetFileInfo("entryPoints.txt");
            try
            {
                using (var sw = new StreamWriter(entryPointsFile.Create()))
                {
                    string module = param.Controller.GetName();
                    // The three transform functions (f_, r_ and init_) in HW_hidden under the
                    // controller's own name are always listed first, whatever the collected
                    // elements are.
                    sw.WriteLine(string.Format("${0}$.${1}$.$f_{2}$", module, "HW_hidden", "transform"));
                    sw.WriteLine(string.Format(",${0}$.${1}$.$r_{2}$", module, "HW_hidden", "transform"));
                    sw.WriteLine(string.Format(",${0}$.${1}$.$init_{2}$", module, "HW_hidden", "transform"));

					// Distinct removes elements collected more than once, for example a program
					// run by two tasks.
					foreach (LibraryElement element in elements.Distinct())
					{
						if (element != null)
						{
							sw.WriteLine(string.Format(",${0}$.{1}", element.Library.Name, element.FullNameIdentifier.EscapedValue));
							// A program is listed together with its INIT and FINISH methods, if
							// present; other children are not listed.
							if (element is Program)
							{
								foreach (LibraryElement method in element.Children)
								{
									if (method is Method)
									{
										if (method.NameIdentifier.Equals(CommonStIdentifiers.INIT) || method.NameIdentifier.Equals(CommonStIdentifiers.FINISH))
											sw.WriteLine(string.Format(",${0}$.{1}", element.Library.Name, method.FullNameIdentifier.EscapedValue));
									}
								}
							}
						}
					}

                    // Variables of event-triggered tasks are appended after the collected elements
                    // without deduplication, and unresolved ones are skipped.
                    foreach (ControllerTaskDefinition taskDefinition in ControllerProperties.TaskDefinition.Get(param.Controller).ToArray())
                    {
                        var eventDefinition = taskDefinition.Parameters as TaskEventParameters;
                        if (eventDefinition != null)
                        {
                            var variables = eventDefinition.Variables;
                            foreach (var variable in variables)
                            {
                                if (variable.IsResolved)
                                {
                                    string moduleName = variable.Element.GetModuleName();
                                    string elemName = variable.Element.FullNameIdentifier.EscapedValue;
                                    sw.WriteLine(",${0}$.{1}", moduleName, elemName);
                                }
                            }
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // A failure is reported and flagged on param, but the path is still returned, so
                // the caller receives the FileInfo either way.
                param.ContainsError = true;
                EmitError(param.Controller, new Item[] { }, GT._("Failed to create entry points file"));
                EmitTrace(param.Controller, GT._("Entry points exception: {0}").Format(ex.Message));
            }
            return entryPointsFile;
        }

        [Task(DeployControllersTask, order:96)]
        static void DeployControllersImpl(DeployControllersParameters param)
        {
            // Published with false before any controller bundle is built.
            Events.BuildEvents.DeployStartedEvent.Publish(false);
            var bundles = param.DeployParams.Select(cnt=> DeployControllerBundle.Build(cnt)).ToArray();



            bool success = true;
            // Bundles run one at a time: Join waits for each before the next starts, and the
            // parent bundle tracks the one currently running.
            foreach (var bundle in bundles)
            {
                TaskInstance.Current.OperationStatus = GT._("Solution build");
                TaskInstance.Current.ParentBundle.TrackOtherBundle(bundle);
                bundle.Start();
                bundle.Join();
                // success is combined with &= so any failed bundle, or any bundle flagging
                // ContainsError, makes the whole deploy fail while the remaining controllers still
                // run.
                success &= bundle.OperationResult != TaskOperationResult.Failed;
                success &= !bundle.Parameters.ContainsError;
            }
            param.ContainsError = !success;
            // Tracking is cleared once all bundles finish so the parent no longer points at the
            // last controller's bundle.
            TaskInstance.Current.ParentBundle.TrackOtherBundle(null);

            TaskInstance.Current.OperationResult = success ? TaskOperationResult.Succeeded : TaskOperationResult.Failed;
        }

        [Task(DeployControllerTask, order: 135)]
        static void Initialize(DeployTaskParameters param)
        {
            EmitPhase(param.Controller, SH.Format(_("Initializing deploy for {0}"), ItemProperties.NameProperty.Get(param.Controller)));
            // The property is reset and then the returned object is cleared, so resource usage
            // from a previous deploy does not add to this one.
            ControllerProperties.HwResources.Set(param.Controller, null);

            var hwResources = ControllerProperties.HwResources.Get(param.Controller);
            hwResources.Clear();
        }

        #region SetupImage
        /// <summary>
        /// Ordered after RecompileCode; it only emits the phase heading for the image preparation
        /// steps.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", after: new[] { "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode" }, order: 158)]
        static void SetupImage1(DeployTaskParameters param)
        {
            EmitPhase(param.Controller, GT._("Preparing Image"));
        }


        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage2", after: new[] { "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage" }, order: 166)]
        static void SetupImage2(DeployTaskParameters param)
        {
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask.SetupImage", after: new[] { DeployControllersTask }, order: 172)]
        static void DeployManySetupImageImpl(DeployControllersParameters param)
        {
            // Clears bundle tracking again in the controllers-level chain after
            // DeployControllersTask.
            TaskInstance.Current.ParentBundle.TrackOtherBundle(null);
        }


        #endregion
    }
}
