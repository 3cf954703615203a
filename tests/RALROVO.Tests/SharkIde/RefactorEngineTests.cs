using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The refactoring module 283 (the Refactor command's logic is its refactoring bundle; Make Initial Value
    /// and the FBD editor write values through its initial-value rule). Run in a domain based in the shell's folder,
    /// where the IDE loads the module from (it and AppCore refer to WPF, which Mono lacks; what runs here needs none
    /// of it): AppCore's task manager gets the module's tasks and bundle as the base module registers its exports.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class RefactorEngineTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        static T InShellDomain<T>(Func<RefactorEngineJob, T> run)
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE refactoring", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                return run((RefactorEngineJob)domain.CreateInstanceFromAndUnwrap(typeof(RefactorEngineJob).Assembly.Location, typeof(RefactorEngineJob).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Refactor_bundle_links_the_request_and_fails_a_unit_without_a_project()
        {
            // a using added to a new code unit of a project that does not exist (the form the global variable dialog
            // and simple mode's generated variables take): the steps link the using to its code unit and project;
            // creating the unit fails the bundle, so nothing is changed and the command builds nothing
            Assert.Equal(new[] { "Failed", "linked", "no items" }, InShellDomain(job => job.RunCreateUnitWithoutProject()));
        }

        [Fact]
        public void Solution_validator_finds_reserved_global_names()
        {
            // the validator the module exports for solution loading compiles the executable projects' code units
            // and reports the declarations named as the image's primitive types (the rename dialogs then offer them)
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "reserved-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                const string ns = "http://dev.jalmedor.eu/shark-ide-2";
                File.WriteAllText(Path.Combine(dir, "s.ssn"), $"<solution xmlns='{ns}'><SubItemsPathsProperty><item value='p.spr'/></SubItemsPathsProperty></solution>");
                File.WriteAllText(Path.Combine(dir, "p.spr"), $"<project xmlns='{ns}'><Name>Main</Name><items><codeunit type='codeunit'><Name>Globals</Name>" +
                    "<DocumentStreamPath>g.st</DocumentStreamPath><LanguageType>st</LanguageType></codeunit></items></project>");
                File.WriteAllText(Path.Combine(dir, "g.st"), "VAR_GLOBAL\n  uint16 : INT;\n  speed : INT;\nEND_VAR\n");
                var report = InShellDomain(job => job.DetectReservedNames(Path.Combine(dir, "s.ssn")));
                Assert.StartsWith("True", report);
                Assert.Contains("Globals", report);
                Assert.Contains("uint16", report);
                Assert.DoesNotContain("speed", report);

                // a solution that lists no projects (no SubItemsPathsProperty) has no issue, the validator doesn't throw
                File.WriteAllText(Path.Combine(dir, "empty.ssn"), $"<solution xmlns='{ns}'/>");
                Assert.Equal("False ", InShellDomain(job => job.DetectReservedNames(Path.Combine(dir, "empty.ssn"))));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Initial_values_become_literals_of_their_type()
        {
            var values = InShellDomain(job => job.RefactorInitialValues());
            Assert.Equal(new[]
            {
                "TRUE", "FALSE", "'it$'s'", "'kept'", "Green", "7", "T#1s500ms", "T#2m", "2.5", "42"
            }, values);
        }
    }

    public class RefactorEngineJob : MarshalByRefObject
    {
        const string AppCore = "RALROVO.ApplicationModel.";
        const string Refactor = "RALROVO.SharkPLC.IDE.Definitions.";

        readonly Assembly m_AppCore = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.AppCore.dll"));
        readonly Assembly m_Refactor = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.Refactor.dll"));

        public string[] RunCreateUnitWithoutProject()
        {
            object usingChunk = Chunk("UsingRefactorChunk", ("RefactoredUsing", "lib"));
            object unit = Chunk("CodeUnitRefactorChunk", ("FullName", "Globals/generated"));
            object project = Chunk("ProjectRefactorChunk");
            ((IList)Get(unit, "Children")).Add(usingChunk);
            ((IList)Get(project, "Children")).Add(unit);

            var taskManager = StartTaskManager(m_AppCore, new[] { "Tasks.RefactorTask", "Tasks.MappingEditorRefactorTask" }.Select(x => m_Refactor.GetType(Refactor + x)));
            var bundle = taskManager.GetType().GetMethod("BuildInvocation", new[] { typeof(string), m_AppCore.GetType(AppCore + "Infrastructure.TaskBundleParameters"), typeof(object[]) })
                .Invoke(taskManager, new object[] { Refactor + "Tasks.RefactorPrePrepareTask", Activator.CreateInstance(m_AppCore.GetType(AppCore + "Infrastructure.TaskBundleParameters")), new[] { project } });
            bundle.GetType().GetMethod("Start").Invoke(bundle, null);
            bundle.GetType().GetMethod("Join").Invoke(bundle, null);

            var result = (IEnumerable)Get(bundle, "Result");
            return new[]
            {
                Get(bundle, "OperationResult").ToString(),
                Get(usingChunk, "CodeUnitChunk") == unit && Get(usingChunk, "ProjectChunk") == project && Get(unit, "ProjectChunk") == project ? "linked" : "not linked",
                result.Cast<object>().Any() ? "items" : "no items"
            };
        }

        public string DetectReservedNames(string solutionFile)
        {
            var validator = m_Refactor.GetType("RALROVO.SharkPLC.IDE.Infrastructure.ReservedGlobalNameFix").GetMethod("Create").Invoke(null, null);
            validator.GetType().GetMethod("DetectIssue").Invoke(validator, new object[] { System.Xml.Linq.XDocument.Load(solutionFile), solutionFile });
            return Get(validator, "IssueDetected") + " " + Get(validator, "Message");
        }

        public string[] RefactorInitialValues()
        {
            var refactor = m_Refactor.GetType(Refactor + "Tasks.RefactorTask").GetMethod("RefactorInitialValue");
            Func<RALROVO.SharkPLC.Compiler.STLib.Type, string, string> literal = (type, value) => (string)refactor.Invoke(null, new object[] { type, value });
            var colour = new EnumeratedType { Values = new[] { "Red", "Green" }.Select(CasePreservingIdentifier.Create).ToArray() };
            return new[]
            {
                literal(ElementaryType.GetType(ElementaryType.Kind.BOOL), "1"),
                literal(ElementaryType.GetType(ElementaryType.Kind.BOOL), "False"),
                literal(new StringType(), "it's"),
                literal(new StringType(), "'kept'"),
                literal(colour, "1"),
                literal(colour, "7"),
                literal(ElementaryType.GetType(ElementaryType.Kind.TIME), (TimeSpan.TicksPerSecond * 3 / 2).ToString()),
                literal(ElementaryType.GetType(ElementaryType.Kind.TIME), "T#2m"),
                literal(ElementaryType.GetType(ElementaryType.Kind.REAL), 2.5.ToString(System.Globalization.CultureInfo.CurrentCulture)),
                literal(ElementaryType.GetType(ElementaryType.Kind.DINT), " 42 ")
            };
        }

        /// <summary>
        /// AppCore's task manager in its global context (UI context, lookups, events, factory) with the module's tasks
        /// and bundles registered as the base module registers the exports of its parts, then initialised. Not the
        /// metadata task: it reads 419's metadata properties, whose class holds WPF-typed fields and doesn't load here.
        /// (Also the HMI text export's page steps, HmiTextExportTests.)
        /// </summary>
        internal static object StartTaskManager(Assembly m_AppCore, IEnumerable<System.Type> taskTypes)
        {
            var global = m_AppCore.GetType(AppCore + "Infrastructure.GlobalContext");
            global.GetProperty("UIContext").SetValue(null, new SynchronizationContext());
            var parts = new[] { "Infrastructure.TaskManager", "Infrastructure.LookupManager", "Infrastructure.EventAggregator", "Infrastructure.Document.Factory" }.Select(x => m_AppCore.GetType(AppCore + x))
                .Concat(taskTypes);
            var container = new CompositionContainer(new TypeCatalog(parts));
            global.GetProperty("Container").SetValue(null, container);

            var taskManager = global.GetProperty("TaskManager").GetValue(null);
            var attribute = m_AppCore.GetType(AppCore + "Definitions.CompositionAttributes.TaskAttribute");
            var definition = m_AppCore.GetType(AppCore + "Infrastructure.TaskDefinition");
            foreach (var method in parts.Skip(4).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)))
            {
                var task = method.GetCustomAttributes(attribute, false).SingleOrDefault();
                if (task == null)
                    continue;
                var body = method.CreateDelegate(Expression.GetDelegateType(method.GetParameters().Select(p => p.ParameterType).Concat(new[] { method.ReturnType }).ToArray()));
                taskManager.GetType().GetMethod("RegisterTask").Invoke(taskManager, new[]
                {
                    Activator.CreateInstance(definition, body, Get(task, "Id"), Get(task, "Serialized"), Get(task, "DependsOn"), Get(task, "File"), Get(task, "Line"))
                });
            }
            var bundles = m_AppCore.GetType(AppCore + "Infrastructure.TaskBundleDefinition");
            foreach (var bundle in container.GetExports(new ContractBasedImportDefinition(AttributedModelServices.GetContractName(bundles), AttributedModelServices.GetTypeIdentity(bundles), null, ImportCardinality.ZeroOrMore, false, false, CreationPolicy.Any)))
                taskManager.GetType().GetMethod("RegisterBundle").Invoke(taskManager, new[] { bundle.Value });
            taskManager.GetType().GetMethod("Initialize").Invoke(taskManager, null);
            return taskManager;
        }

        object Chunk(string type, params (string Name, object Value)[] values)
        {
            var chunk = Activator.CreateInstance(m_Refactor.GetType(Refactor + "RefactorModel." + type));
            foreach (var value in values)
                chunk.GetType().GetProperty(value.Name).SetValue(chunk, value.Value);
            return chunk;
        }

        static object Get(object target, string name) => target.GetType().GetProperty(name).GetValue(target);
    }
}
