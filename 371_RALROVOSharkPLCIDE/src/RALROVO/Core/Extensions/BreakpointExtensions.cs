using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel.Service;

namespace RALROVO.Core.Extensions
{
    /// <summary>
    /// issue 31, written from its callers (369's FBD editor and breakpoint commands, 337's code editor): the
    /// breakpoints set in a code unit's document, on any controller.
    /// </summary>
    public static class BreakpointExtensions
    {
        public static IEnumerable<Breakpoint> GetCurrentBreakpoints(this ICodeUnitDocument document)
        {
            var codeUnit = document.Parent;
            return BreakpointManager.Current.Breakpoints.Select(b => b.Item1)
                .Where(b => b.CodeUnitRef.IsResolved && b.CodeUnitRef.Element == codeUnit).ToArray();
        }
    }
}
