using System;
using Microsoft.JScript;
using System.CodeDom.Compiler;
using System.Reflection;

namespace RALROVO.SCADA.Data.LegacyDPCores.Scripting
{
    /// <summary>
    /// Environment that is created only in special script CD, because JavaScript is
    /// delivered by .NET code compiler and AppDomain delivers .NET compiled code only.
    /// </summary>
    internal class RemoteAppDomainEnvironment : MarshalByRefObject
    {
        /// <summary>
        /// Constructor - is here only to be public. 
        /// </summary>
        public RemoteAppDomainEnvironment() 
        { 
        }

        /// <summary>
        /// Compiles the script source and creates the command executor it defines
        /// </summary>
        internal IRCWareCommandExecutor CompileScriptsAndSetup(string source, string[] refAssemblies)
        {
            // Create an instance of the JScript code generator.
            using (CodeDomProvider provider =
                new JScriptCodeProvider())
            {
                // add the executing assembly to assembly dependencies (for object IRCWareCommandExecutor)
                CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
                // The assembly is never written to disk, so each compile loads a new assembly into
                // the current AppDomain for its whole lifetime.
                compilerParameters.GenerateInMemory = true;
                compilerParameters.IncludeDebugInformation = false;
                // The script has to reference this assembly to see IRCWareCommandExecutor and
                // IRCWareExecutor, and without it a script that implements the interface fails to
                // compile.
                compilerParameters.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);

                // add a reference to the compiled assembly if any
                if (refAssemblies != null)
                {
                    // Entries are added as given, so a duplicate of this assembly's own path can
                    // appear in the list.
                    foreach (string refA in refAssemblies)
                        compilerParameters.ReferencedAssemblies.Add(refA);
                }

                // Compile the script
                CompilerResults compilerResults = provider.CompileAssemblyFromSource(
                    compilerParameters, // optional parameters
                    source); // the source code we are compiling. This could be another source file or
                             // any text string containing a source file.

                // The results object contains information about anything
                // that happens during compilation.
                if (compilerResults.Errors.HasErrors)
                {
                    // One message per compiler error or warning, each ending in a newline, so the
                    // exception text lists every error and not only the first.
                    string messages = "";
                    foreach (object o in compilerResults.Errors)
                    {
                        messages += o.ToString();
                        messages += "\n";
                    }

                    // Nothing is returned when compiling fails; the caller gets the exception with
                    // all messages, and never a partly built executor.
                    throw new ArgumentException(string.Format("Errors in the script: {0}", messages));
                }

                // we look for a class that implements IRCWareCommandExecutor interface
                IRCWareCommandExecutor jalmedor_gw_executor = null;
                // Types come in the order GetTypes returns them, so with two executor classes the
                // one that comes first wins and the other is ignored.
                foreach (Type type in compilerResults.CompiledAssembly.GetTypes())
                {
                    Type[] interfaces =
                    type.FindInterfaces(
                        delegate (Type tf, object o) { return tf == typeof(IRCWareCommandExecutor); }, null);
                    // FindInterfaces also covers interfaces inherited from base types, so a
                    // subclass of an executor class matches too.
                    if ((interfaces != null) && (interfaces.Length > 0))
                    {
                        // The type needs a public parameterless constructor, or CreateInstance
                        // throws; with no matching type the method returns null and not an
                        // exception.
                        jalmedor_gw_executor = Activator.CreateInstance(type) as IRCWareCommandExecutor;
                        break;
                    }
                }

                // return the result
                return jalmedor_gw_executor;
            }
        }

        /// <summary>
        /// Overrides the default method - we want infinite object lifetime for this remote methods calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // A null lease makes the proxy live until the AppDomain is unloaded, so remote calls
            // made long after creation do not fail when a lease runs out.
            return null;
        }
    }
}
