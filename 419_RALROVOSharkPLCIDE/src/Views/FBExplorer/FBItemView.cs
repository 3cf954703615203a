namespace RALROVO.SharkPLC.IDE.Views.FBExplorer
{
    /// <summary>
    /// The function-block explorer's item view, named by the solution's drop adapter (drops are taken
    /// only by such items). The explorer came with its categories (<see cref="FBCategory"/>) alone: no part holds
    /// its items or tool, so no view derives from this and the adapter adds no drop handling.
    /// </summary>
    public abstract class FBItemView
    {
    }
}
