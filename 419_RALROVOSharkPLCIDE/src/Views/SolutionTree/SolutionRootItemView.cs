namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using System.Collections.Generic;
    using System.Linq;

    using Bindable.Linq;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;

    /// <summary>
    /// The solution's own node, at the top of the tree (the expand/collapse-all commands skip it).
    /// Its folder views come first among its children, as a project's references view does: each
    /// module exports its folder view keys under "ProjectFolderViewKey" and registers the folder
    /// view under that key for the solution document (312's HmiProjects/HmiLibraries).
    /// </summary>
    public class SolutionRootItemView : SolutionItemView
    {
        public override string AutomationId { get { return "SolutionRootItemView"; } }

        public SolutionRootItemView(Item solution)
            : base(solution, x => GetFolderViews(solution).AsBindable().Concat(x.AsBindable()))
        {
            // Folder views are views already; plain model children get their registered view.
            ChildToViewTransform = child => (child is IViewModel) ? (IViewModel)child : ViewsManager.GetView(ViewName, child);
        }

        /// <summary>
        /// The folder views of every module's "ProjectFolderViewKey" export, for this solution.
        /// </summary>
        private static IEnumerable<object> GetFolderViews(Item solution)
        {
            return GlobalContext.Container.GetExportedValues<string>("ProjectFolderViewKey")
                .Select(key => (object)ViewsManager.GetView(key, solution))
                .ToArray();
        }
    }
}
