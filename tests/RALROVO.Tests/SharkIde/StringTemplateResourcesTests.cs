/*
 * Renders two string-template groups that live in IDE modules, with attributes built as anonymous
 * objects, then compiles the rendered code with the project compiler and checks both the
 * diagnostics and the generated listing. The templates are reached only through reflection, inside
 * an application domain based in the shell's build folder, and the domain is unloaded after every
 * test. A job method returns a string array, so nothing but strings travels back. Deploy renders
 * the transformation code for two data points of a compiled plant project plus a statistics block.
 * Fbd renders a function block diagram's code unit and returns the ids of its two nodes, so the
 * test can find each node's statement.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The string-template resources of the build and deploy paths, read from the modules the shell loads (they refer
    /// to WPF, so in a domain based in the shell's folder): the deploy's transformation group (340's DeployTemplates,
    /// the code RecompileCode compiles with the run projects) and the FBD pre-compile step's group (369's FbdTemplates,
    /// a diagram's code unit), each rendered over attributes shaped as their callers add them and compiled by 390.
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class StringTemplateResourcesTests
    {
        static readonly string ShellDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../301_RALROVO/bin/Debug/net48"));

        /// <summary>
        /// Every test gets a fresh domain, so the modules loaded for one template group never carry
        /// over into the next test.
        /// </summary>
        static T InShellDomain<T>(Func<TemplateResourcesJob, T> run)
        {
            var domain = AppDomain.CreateDomain("SharkPLC IDE templates", null, new AppDomainSetup { ApplicationBase = ShellDir });
            try
            {
                return run((TemplateResourcesJob)domain.CreateInstanceFromAndUnwrap(typeof(TemplateResourcesJob).Assembly.Location, typeof(TemplateResourcesJob).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void DeployTransformRendersToCodeThatCompiles()
        {
            var result = InShellDomain(job => job.Deploy(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.BuildEngine.dll")));

            // Outcome appends every compiler message to this string, so an exact "errors 0" also
            // fails when warnings alone are reported.
            Assert.Equal("errors 0", result[0]);
            // the forward program reads the hardware variable through the transformation into the mapped variable
            Assert.Contains("CALL address($Main$.$Scale$.$Forward$)", result[1]);
            // Carriage returns are removed first, so the expected sequence of instructions matches
            // whichever line ending the template emits.
            Assert.Contains("LA address($deploy$.$HW_hidden$.$tmp_real$)\n\tRDF\n\tLA address($Main$.$temp$)\n\tWRF", result[1].Replace("\r", ""));
            Assert.Contains("CALL address($Main$.$Scale$.$Reverse$)", result[1]);
            Assert.Contains("LUD meth_ofs($init$, $Main$.$Scale$)", result[1]);
            Assert.Equal("Recompiled VM image statistics:\n\tSize: 12 bytes", result[2].Replace("\r", ""));
        }

        [Fact]
        public void FbdTransformRendersToCodeThatCompiles()
        {
            var result = InShellDomain(job => job.Fbd(Path.Combine(ShellDir, "RALROVO.SharkPLC.IDE.FbdEditor.dll")));

            Assert.Equal("errors 0", result[0]);
            // each node's statement follows the "//<node id>" line the task maps back to the node
            var lines = result[1].Replace("\r", "").Split('\n').Select(l => l.Trim()).ToList();
            // IndexOf gives the marker line of each node id, and the line right after it must hold
            // that node's statement, here the call of twice with x bound to a, assigned to the
            // temporary.
            Assert.Equal("$tmparg_1$ := $twice$($x$ := $a$);", lines[lines.IndexOf("//" + result[2]) + 1]);
            Assert.Equal("$q$ := $tmparg_1$;", lines[lines.IndexOf("//" + result[3]) + 1]);
            Assert.Contains("var_input", lines);
        }
    }

    public class TemplateResourcesJob : MarshalByRefObject
    {
        /// <summary>
        /// The plant project gives the deploy code something to resolve: Scale with an input k that
        /// its INIT sets to 2.0, a Forward method from INT to REAL, a Reverse method from REAL to
        /// INT, and the global REAL temp that the forward item maps to.
        /// </summary>
        const string Plant =
            "FUNCTION_BLOCK Scale\n" +
            "VAR_INPUT k : REAL; END_VAR\n" +
            "METHOD Forward : REAL\nVAR_INPUT in : INT; END_VAR\n  Forward := in * k;\nEND_METHOD\n" +
            "METHOD Reverse : INT\nVAR_INPUT in : REAL; END_VAR\n  Reverse := 0;\nEND_METHOD\n" +
            "INIT\n  k := 2.0;\nEND_INIT\n" +
            "END_FUNCTION_BLOCK\n" +
            "VAR_GLOBAL temp : REAL; END_VAR\n";

        /// <summary>
        /// TransformationTemplate is read as a static property, so each call hands back whatever
        /// template object that property returns, and Add and Render then act on it.
        /// </summary>
        static object Template(string modulePath, string typeName) =>
            Assembly.LoadFrom(modulePath).GetType(typeName).GetProperty("TransformationTemplate").GetValue(null);

        /// <summary>
        /// Add and Render are found by exact parameter types, because the template object's type is
        /// known only at run time.
        /// </summary>
        static object Add(object template, string name, object value) =>
            template.GetType().GetMethod("Add", new[] { typeof(string), typeof(object) }).Invoke(template, new[] { name, value });

        /// <summary>
        /// Rendering with the invariant culture keeps numbers in the generated code free of the
        /// current culture's separators.
        /// </summary>
        static string Render(object template) =>
            (string)template.GetType().GetMethod("Render", new[] { typeof(CultureInfo) }).Invoke(template, new object[] { CultureInfo.InvariantCulture });

        /// <summary>
        /// EscapedValue is the dollar-delimited form, such as $Main$.$temp$, that the expected
        /// listing lines use.
        /// </summary>
        static string Escaped(LibraryElement element) => ((IIdentifier)element.FullNameIdentifier.CanonicalForm).EscapedValue;

        /// <summary>
        /// The first string is "errors N" followed by "; line: body" for each message, and the
        /// second string joins the Gold output lines into one text.
        /// </summary>
        static string[] Outcome(CompilationResults results) =>
            new[] { "errors " + results.ErrorCount + string.Concat(results.Messages.Select(m => "; " + m.Line + ": " + results.GetMessageBody(m))), string.Concat(results.Gold) };

        /// <summary>
        /// Two data points of channel ch1, device dev1 (INT) through the project's transformation Scale: dp1 mapped
        /// forward to the global temp, dp2 in reverse; as GenerateTransforms names, types and groups them.
        /// </summary>
        public string[] Deploy(string buildEnginePath)
        {
            // The plant is compiled as module Main, and that is why its symbols show up in the
            // listing as $Main$.$Scale$ and $Main$.$temp$.
            var project = Compiler.Compile(new CompilationParameters { DesiredPhases = CompilationPhases.All, ModuleName = "Main" }, new CompilationUnit("plant.st", Plant, "plant"));
            var scale = project.LocalTable.FindAny<FunctionBlockType>(SymbolTable.DefaultScopes, CanonicalIdentifier.Create("Scale"));
            var temp = project.LocalTable.FindAny<Variable>(SymbolTable.DefaultScopes, CanonicalIdentifier.Create("temp"));
            // The anonymous object's property names are the attribute names the deploy template
            // reads for an item: the transformation type and instance, the temporary, the output
            // type, the software variables and the mapping conversions.
            object Item(string dataPoint, string tmp, Tuple<string, string>[] swvar, Tuple<string, string>[] revswvar) => new
            {
                t = (LibraryElement)scale, tinit = (object)null, tinstanceName = Instance(dataPoint), tmp, outtype = (LibraryElement)temp.Type,
                conv = (string)null, invconv = (string)null, swvar, revswvar,
                mapconv = Tuple.Create("$ch1.dev1." + dataPoint + "$", (string)null), revmapconv = Tuple.Create("$ch1.dev1." + dataPoint + "$", (string)null),
            };
            // For dp1 this gives $ch1.dev1.dp1.transformation$, which is the name used for the
            // declarations, the initializations and the items.
            string Instance(string dataPoint) => "$ch1.dev1." + dataPoint + ".transformation$";
            var none = new Tuple<string, string>[0];
            // Temp's escaped name, paired with a null conversion, goes into swvar for the forward
            // item and into revswvar for the backward item, and the other list stays empty.
            var mapped = new[] { Tuple.Create(Escaped(temp), (string)null) };
            object Declaration(string type, params string[] names) => new { decls = names, type, init = (object)null };

            var template = Template(buildEnginePath, "RALROVO.SharkPLC.IDE.Definitions.StringTemplates.DeployTemplates");
            Add(template, "name", "transform");
            Add(template, "namespace", "HW_hidden");
            Add(template, "typedecls", new ArrayType[0]);
            // These declarations give the rendered code everything it names: both data points and
            // the INT temporary, the REAL temporary, and one Scale instance for each data point.
            Add(template, "decls", new[] { Declaration("$int$", "$ch1.dev1.dp1$", "$ch1.dev1.dp2$", "$tmp_int$"), Declaration("$real$", "$tmp_real$"),
                Declaration(Escaped(scale), Instance("dp1"), Instance("dp2")) });
            Add(template, "inits", new[] { "dp1", "dp2" }.Select(dp => new { name = Instance(dp), type = Escaped(scale), outtype = (LibraryElement)scale, init = (object)null }).ToArray());
            // dp1 runs forward through the REAL temporary into temp, and dp2 runs in reverse
            // through the INT temporary, and that is where the Forward and Reverse calls come
            // from.
            Add(template, "forwarditems", new[] { Item("dp1", "$tmp_real$", mapped, none) });
            Add(template, "backwarditems", new[] { Item("dp2", "$tmp_int$", none, mapped) });
            var code = Render(template);

            // as RecompileCode compiles the transformations with the run projects' tables
            var outcome = Outcome(Compiler.Compile("deploy", new[] { new CompilationUnit("0", code) }, project.LocalTable));
            // The statistics block comes from a second static property of the same template group
            // and is rendered with one key and value pair.
            var stats = Assembly.LoadFrom(buildEnginePath).GetType("RALROVO.SharkPLC.IDE.Definitions.StringTemplates.DeployTemplates").GetProperty("StatsTemplate").GetValue(null);
            Add(stats, "statsname", "Recompiled VM image statistics:");
            Add(stats, "stats", new { Key = "Size", Value = "12 bytes" });
            return new[] { outcome[0], outcome[1], Render(stats) };
        }

        /// <summary>
        /// A function block diagram Blk (input a, output q, local cnt := 3, the temporaries) with two nodes: a call
        /// of the project's function Twice on a into a temporary, and the output q written from it; as
        /// _PreGenerate's sections and statements hold them.
        /// </summary>
        public string[] Fbd(string fbdEditorPath)
        {
            var template = Template(fbdEditorPath, "RALROVO.SharkPLC.IDE.Definitions.StringTemplates.FbdTemplates");
            var fieldType = Assembly.LoadFrom(fbdEditorPath).GetType("RALROVO.SharkPLC.IDE.Definitions.FbdModel.FieldDefinition");
            var kindType = fieldType.Assembly.GetType("RALROVO.SharkPLC.IDE.Definitions.FbdModel.LocalDefinitionKind");
            // The constructor is picked by its parameter count of six; the arguments are the
            // field's identifier, two nulls, local-definition kind 0, no modifiers and automatic
            // persistency.
            var ctor = fieldType.GetConstructors().Single(c => c.GetParameters().Length == 6);
            object Field(string name) => ctor.Invoke(new[] { name.AsIdentifier(false), null, Enum.ToObject(kindType, 0), null, Variable.Modifiers.None, Variable.Persistency.Auto });
            object a = Field("a"), q = Field("q"), cnt = Field("cnt"), tmp = Field("tmparg_1"), twice = Field("Twice"), x = Field("x");
            // In order, the four sections built below are inputs, outputs, a local with the
            // initial value 3, and the temporaries marked with the keep attribute.
            object Section(bool inputs, bool outputs, bool keep, params object[] declarations) =>
                new { kind = 0, isInputs = inputs, isOutputs = outputs, hasKeepAttribute = keep, hasPersistentAttribute = false, declarations };
            // Every declaration gets a fresh Guid string as its id.
            object Declaration(object field, string type, string value = null) => new { node = (object)null, id = Guid.NewGuid().ToString(), field, type, value, attinit = (object)null };
            object Argument(object port, object arginst) => new { port, index = (string)null, isnegated = false, arginst, argport = (object)null, argindex = (string)null, argconst = (string)null };
            // Retval is wrapped in a Lazy because the template reads the return value through it;
            // each statement passes exactly one argument and has no temporaries or last values.
            object Statement(Guid nodeId, bool iscall, object instance, object arg, object retval) => new
            {
                node = (object)null, nodeId, iscall, ismethodcall = false, isfbcall = false, isretvalinstance = false, instance,
                args = new[] { arg }, retval = new Lazy<object>(() => retval), temps = new object[0], lastvals = new object[0],
            };
            Guid call = Guid.NewGuid(), write = Guid.NewGuid();

            Add(template, "isfun", false);
            Add(template, "poukind", "function_block");
            Add(template, "name", "Blk");
            Add(template, "namespace", null);
            // The sections declare a as input, q as output, cnt := 3 as a local and tmparg_1 as a
            // temporary, all of them INT.
            Add(template, "declarations", new[] { Section(true, false, false, Declaration(a, "int")), Section(false, true, false, Declaration(q, "int")),
                Section(false, false, false, Declaration(cnt, "int", "3")), Section(false, false, true, Declaration(tmp, "int")) });
            Add(template, "rettype", "unresolved");
            Add(template, "statements", new[] { Statement(call, true, twice, Argument(new { Variable = x }, a), tmp), Statement(write, false, q, Argument(null, tmp), null) });
            var code = Render(template);

            // the project's build: its units compiled together
            var outcome = Outcome(Compiler.Compile(new CompilationParameters { DesiredPhases = CompilationPhases.All, ModuleName = "Main" },
                new CompilationUnit("twice.st", "FUNCTION Twice : INT\nVAR_INPUT x : INT; END_VAR\n  Twice := x * 2;\nEND_FUNCTION\n", "twice"), new CompilationUnit("Blk_7.generated.st", code, "blk")));
            // The node ids are returned as strings, because the test looks for the "//<id>" marker
            // lines in the code.
            return new[] { outcome[0], code, call.ToString(), write.ToString() };
        }
    }
}
