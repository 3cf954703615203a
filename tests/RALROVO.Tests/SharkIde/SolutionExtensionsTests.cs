/*
 * Calls extension methods of the IDE's solution module by reflection, from a second application
 * domain whose base folder is the launcher's build output. Each test hands a lambda to Run, which
 * creates the domain, builds a SolutionExtensionsJob inside it through a marshalled proxy, and
 * unloads the domain in every case. Only strings cross the domain boundary, so none of the
 * module's types have to load in the test domain.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace RALROVO.Tests.SharkIde
{
    /// <summary>
    /// The solution module's (419) code-model and type extensions. Run in a domain based in the launcher's folder
    /// (419 refers to WPF, which Mono lacks, so it is not loaded into the tests' domain).
    /// </summary>
    [Collection(OtherFoldersLast.Collection)]
    public class SolutionExtensionsTests
    {
        /// <summary>
        /// Five levels up from the test's own output folder leads to the launcher project's Debug
        /// net48 output, so the path holds only when both projects build into their usual bin
        /// folders.
        /// </summary>
        static readonly string LauncherDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../252_RALROVOSharkPLCIDELauncher/bin/Debug/net48"));

        static string Run(Func<SolutionExtensionsJob, string> call)
        {
            // ApplicationBase sets the job domain's BaseDirectory, and the job resolves both
            // module paths from it.
            var domain = AppDomain.CreateDomain("SharkPLC IDE solution extensions", null, new AppDomainSetup { ApplicationBase = LauncherDir });
            try
            {
                // The job derives from MarshalByRefObject, so the cast yields a proxy and every
                // call on it runs inside the new domain.
                return call((SolutionExtensionsJob)domain.CreateInstanceFromAndUnwrap(typeof(SolutionExtensionsJob).Assembly.Location, typeof(SolutionExtensionsJob).FullName));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void A_top_level_element_has_an_empty_namespace()
        {
            Assert.Equal("", Run(job => job.NamespaceNoVersionOfTopLevel("A")));
        }

        [Fact]
        public void Real_and_Lreal_ranges_are_not_integer()
        {
            Assert.Equal("Real False, Lreal False, Dint True", Run(job => job.IsInteger("Real", "Lreal", "Dint")));
        }
    }

    public class SolutionExtensionsJob : MarshalByRefObject
    {
        /// <summary>
        /// The type is only instantiated in the launcher domain, so this initializer runs there and
        /// loads the module from that domain's base folder.
        /// </summary>
        static readonly Assembly Solution = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.IDE.Solution.dll"));

        /// <summary>GetNamespaceNoVersion of a namespace element with no parent.</summary>
        public string NamespaceNoVersionOfTopLevel(string name)
        {
            var compiler = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROVO.SharkPLC.Compiler.dll"));
            var element = Activator.CreateInstance(compiler.GetType("RALROVO.SharkPLC.Compiler.STLib.Namespace", true), name);
            // GetNamespaceNoVersion has more than one overload, and the one taken is the overload
            // whose first parameter type is named LibraryElement; the call is static, so the
            // target is null.
            return (string)Solution.GetType("RALROVO.Core.Extensions.CodeModelExtensions", true).GetMethods()
                .First(m => m.Name == "GetNamespaceNoVersion" && m.GetParameters()[0].ParameterType.Name == "LibraryElement")
                .Invoke(null, new[] { element });
        }

        /// <summary>The isInteger that TryGetVariableNumberRange gives for each elementary kind.</summary>
        public string IsInteger(params string[] kinds)
        {
            // Of the TryGetVariableNumberRange overloads, the one taken has an enum as its first
            // parameter, and each kind name is parsed into that enum.
            var method = Solution.GetType("RALROVO.Core.Extensions.TypeExtensions", true).GetMethods()
                .First(m => m.Name == "TryGetVariableNumberRange" && m.GetParameters()[0].ParameterType.IsEnum);
            return string.Join(", ", kinds.Select(kind =>
            {
                // Reflection copies by-ref and out results back into the argument array, which is
                // why args[2] can be read once Invoke returns.
                var args = new object[] { Enum.Parse(method.GetParameters()[0].ParameterType, kind), null, null };
                method.Invoke(null, args);
                // The flag is boxed as a bool, so it prints as True or False; Real, Lreal and Dint
                // give "Real False, Lreal False, Dint True".
                return kind + " " + args[2];
            }));
        }
    }
}
