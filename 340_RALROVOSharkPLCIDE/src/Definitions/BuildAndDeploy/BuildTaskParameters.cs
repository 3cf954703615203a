/*
 * Bundles what a build task needs: the cancellation token passed to the base, the project item,
 * the compiler settings and the build flags, all held in readonly fields set at construction. The
 * public constructors leave Project null, and the token-only constructor asks for every
 * compilation phase with no flags. The internal copy constructor reuses another instance's token,
 * settings and flags for a different project.
 */
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler;

namespace RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy
{
    public class BuildTaskParameters : TaskBundleParameters
    {
        public readonly Item Project;
        public readonly CompilationParameters Parameters;
        public readonly BuildTaskFlags Flags;

        internal BuildTaskParameters(Item project, CancellationToken token, CompilationParameters parameters,
            BuildTaskFlags flags) : base(token)
        {
            Project = project;
            Parameters = parameters;
            Flags = flags;
        }

        internal BuildTaskParameters(Item project, BuildTaskParameters parameters)
            : this(project, parameters.CancellationToken, parameters.Parameters, parameters.Flags)
        {
        }

        public BuildTaskParameters(CancellationToken token, CompilationParameters parameters, BuildTaskFlags flags) :
            this((Item)null, token, parameters, flags)
        {
        }

        public BuildTaskParameters(CancellationToken token) :
            this(token, new CompilationParameters() { DesiredPhases = CompilationPhases.All }, BuildTaskFlags.None)
        {
        }
    }
}
