using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
    /// <summary>
    /// Written from its callers (371's watch and property grid, 369's FBD editor): a code unit's
    /// debug scope, the stop position its DebugScopeProperty holds, and whether it names a controller there is.
    /// </summary>
    public static class DebugScopeExtensions
    {
        public static DebugScope GetDebugScope(this ICodeUnitDocument document)
        {
            return WatchingProperties.DebugScopeProperty.Get(document);
        }

        /// <summary>
        /// (337's ST editor, 369's FBD editor): the breakpoints set in the document's code unit. While
        /// debugging remotely with a valid scope, those on the scope's controller only (where the editors set
        /// them then); else those on every controller (the editors set one on each).
        /// </summary>
        public static IEnumerable<Breakpoint> GetCurrentBreakpoints(this ICodeUnitDocument document)
        {
            var codeUnit = document.Parent.GetRef();
            var scope = document.GetDebugScope();
            bool onScope = EditingModes.RemoteDebug.IsCurrent() && scope.GetIsValid();
            return BreakpointManager.Current.Breakpoints.Select(x => x.Item1)
                .Where(b => b.CodeUnitRef.Equals(codeUnit) && (!onScope || b.ControllerRef.Equals(scope.ControllerRef)))
                .ToArray();
        }

        public static bool GetIsValid(this DebugScope scope)
        {
            return scope != null && scope.ControllerRef != null && scope.ControllerRef.IsResolved;
        }
    }
}
