using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Platforms;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// The build of code projects, written from its callers (the build commands, the
    /// recompilation manager, the refactoring and solution commands; the bundle ids of BuildTaskMetadata)
    /// and from the tasks the editors hang on it: "RALROVO.SharkPLC.IDE.Definitions.BuildTask" hands the
    /// project's code units (CompilationUnitDescription) to the editors' pre-compile tasks
    /// (PreCompileCheck1stPass, PreCompileGenerate1stPass: each editor makes the compilation units of its
    /// own documents), "EvalPreGenerate" tells whether a second pass is asked for, and the compile step
    /// hands the units to the compiler's Compile with the build's phases and reports its messages. A
    /// project with an error fails its bundle, and the many-project bundle stops there.
    /// </summary>
    public static partial class BuildTask
    {
        public const string BuildSingleTask = "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Single";
        public const string BuildManyTask = "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Many";
        public const string BuildCodeUnitsTask = "RALROVO.SharkPLC.IDE.Definitions.BuildTask";
        public const string BuildEvalPreGenerateTask = "EvalPreGenerate";
        public const string BuildCompileTask = "RALROVO.SharkPLC.IDE.Definitions.BuildTask.Compile";

        /// <summary>Builds one project (the argument).</summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<BuildTaskParameters, Tuple<Item>> SingleBundle =
            new TaskBundleDefinition<BuildTaskParameters, Tuple<Item>>(BuildSingleTask);

        /// <summary>Builds the projects (the argument) one after another.</summary>
        [TaskBundle]
        public static readonly TaskBundleDefinition<BuildTaskParameters, Tuple<Item[]>> ManyBundle =
            new TaskBundleDefinition<BuildTaskParameters, Tuple<Item[]>>(BuildManyTask);

        [Task(BuildManyTask)]
        static void BuildMany(BuildTaskParameters param, Item[] projects)
        {
            bool success = true;
            foreach (var project in projects)
            {
                if (param.CancellationToken.IsCancellationRequested)
                    break;
                var bundle = SingleBundle.Build(new BuildTaskParameters(project, param), project);
                TaskInstance.Current.ParentBundle.TrackOtherBundle(bundle);
                bundle.Start();
                bundle.Join();
                success &= bundle.OperationResult == TaskOperationResult.Succeeded;
                if (!success)
                    break;
            }
            TaskInstance.Current.ParentBundle.TrackOtherBundle(null);
            TaskInstance.Current.OperationResult = success ? TaskOperationResult.Succeeded : TaskOperationResult.Failed;
        }

        [Task(BuildSingleTask)]
        static Item BuildSingle(BuildTaskParameters param, Item project)
        {
            return project ?? param.Project;
        }

        /// <summary>
        /// The project's code units, each with its document and the compilation unit of its last build.
        /// </summary>
        [Task(BuildCodeUnitsTask, BuildSingleTask)]
        static CompilationUnitDescription[] CollectCodeUnits(BuildTaskParameters param, Item project)
        {
            TaskInstance.Current.OperationStatus = string.Format(GT._("Building {0}"), ItemProperties.NameProperty.Get(project));
            return project.Descendants().WhereIsItem("codeunit").OfType<Item>()
                .Select(cu => new CompilationUnitDescription
                {
                    codeunit = cu,
                    document = cu.GetDocument(),
                    codeunitname = ItemProperties.NameProperty.Get(cu),
                    originalCompunit = CompilationProperties.CompilationUnitProperty.Get(cu)
                })
                .ToArray();
        }

        [Task(BuildEvalPreGenerateTask, "RALROVO.SharkPLC.IDE.Definitions.PreCompileGenerate1stPass", BuildCodeUnitsTask)]
        static EvalPregenerateResults EvalPreGenerate(BuildTaskParameters param, IEnumerable<CompilationUnitDescription> codeunits)
        {
            return new EvalPregenerateResults { Need2ndPass = codeunits.Any(x => x.Need2ndPass) };
        }

        /// <summary>
        /// Compiles the units the editors made (the last built one where an editor made none) as the
        /// project's module, with the build's phases; on errors every message is reported and the build
        /// of this project fails.
        /// </summary>
        [Task(BuildCompileTask, BuildSingleTask, BuildCodeUnitsTask, BuildEvalPreGenerateTask)]
        static void Compile(BuildTaskParameters param, Item project, IEnumerable<CompilationUnitDescription> codeunits, EvalPregenerateResults evalreg)
        {
            var units = codeunits.Where(x => (x.compunit ?? x.originalCompunit) != null).ToArray();
            var pars = new CompilationParameters
            {
                Flags = param.Parameters.Flags,
                DesiredPhases = param.Parameters.DesiredPhases,
                ExcludedPhases = param.Parameters.ExcludedPhases,
                SearchTables = param.Parameters.SearchTables,
                ModuleName = CompilationProperties.ModuleNameProperty.Get(project)
            };
            var results = Compiler.Compiler.Compile(pars, units.Select(x => x.compunit ?? x.originalCompunit).ToArray());
            foreach (var cu in units)
                CompilationProperties.CompilationUnitProperty.Set(cu.codeunit, cu.compunit ?? cu.originalCompunit);
            CompilationProperties.CompilationResultProperty.Set(project, results);
            CompilationProperties.ContainsErrorsProperty.Set(project, results.ErrorCount > 0);

            if (results.ErrorCount > 0)
            {
                foreach (CompilerMessageBase message in results.Messages)
                {
                    CommonTaskHelpers.EmitError(new CommonTraceEntryContent
                    {
                        Item = project,
                        SubItems = units.Where(x => x.compunit != null && x.compunit.Name == message.File).Select(x => x.codeunit).ToArray(),
                        Message = results.GetMessageBody(message),
                        Column = message.Column,
                        Line = message.Line,
                        File = new FileInfo(message.File),
                        Code = (int)message.Code
                    });
                }
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                return;
            }

            // The module the deploy links (ModulePath) is the compiler's sasm.
            FileInfo module = ModulePath(project);
            FileAccessLock.CreateDirectory(module.Directory);
            FileAccessLock.WriteTextSafe(module, string.Concat(results.Gold));
        }

        /// <summary>
        /// A project's module, bin\&lt;name&gt;.sasm beside its project file (as 419's rename
        /// of a project deletes it).
        /// </summary>
        public static FileInfo ModulePath(object project)
        {
            var item = (Item)project;
            return new FileInfo(Path.Combine(ItemProperties.DefinitionStreamDirectoryProperty.Get(item), "bin", ItemProperties.NameProperty.Get(item) + ".sasm"));
        }

        /// <summary>
        /// Links the sasm modules into output (and output + "_stripped") with the linker
        /// PathNames.LinkerPath (Tools\SharkLN.exe), an outside program that doesn't ship. Its command
        /// line is chosen here: [-u] -le|-be -e entryPoints -o output modules..., run in directory.
        /// A missing linker or one that exits other than 0 is reported (with what it wrote) and ends
        /// the running task Failed; a link that succeeds sets no result (the caller reads none as
        /// success, and the task's result is written once).
        /// </summary>
        public static void LinkSASMTask(BuildTaskParameters param, bool allowUndefined, Endianness byteOrder, DirectoryInfo directory, FileInfo[] modules, FileInfo output, FileInfo entryPoints)
        {
            var linker = PathNames.LinkerPath;
            if (!File.Exists(linker.FullName))
            {
                CommonTaskHelpers.EmitError(linker.Name, GT._("Linker {0} not found: the program can't be linked."), linker.FullName);
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                return;
            }
            var arguments = (allowUndefined ? "-u " : "") + (byteOrder == Endianness.LittleEndian ? "-le" : "-be")
                + $" -e \"{entryPoints.FullName}\" -o \"{output.FullName}\" " + string.Join(" ", modules.Select(m => $"\"{m.FullName}\""));
            var start = new ProcessStartInfo(linker.FullName, arguments)
            {
                WorkingDirectory = directory.FullName,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                string messages = process.StandardOutput.ReadToEnd() + errors.Result;
                process.WaitForExit();
                if (process.ExitCode == 0)
                    return;
                foreach (var line in messages.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    CommonTaskHelpers.EmitError(linker.Name, line);
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
            }
        }
    }
}
