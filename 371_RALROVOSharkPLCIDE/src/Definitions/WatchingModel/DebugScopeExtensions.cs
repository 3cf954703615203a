using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel
{
    /// <summary>
    /// issue 27, written from its callers (371's watch and property grid, 369's FBD editor): a code unit's
    /// debug scope, the stop position its DebugScopeProperty holds, and whether it names a controller there is.
    /// </summary>
    public static class DebugScopeExtensions
    {
        public static DebugScope GetDebugScope(this ICodeUnitDocument document)
        {
            return WatchingProperties.DebugScopeProperty.Get(document);
        }

        public static bool GetIsValid(this DebugScope scope)
        {
            return scope != null && scope.ControllerRef != null && scope.ControllerRef.IsResolved;
        }
    }
}
