/*
 * Tree view for a single HMI project item in the solution, built on SolutionItemView with copying
 * disabled.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public class SolutionHmiProjectView : SolutionItemView,ICopyPaste
	{
        public SolutionHmiProjectView(Item item)
        : base(item, x => x)
        {
            // Children that are already view models are used as they are; any other child is
            // turned into a view by ViewsManager using this view's ViewName.
            ChildToViewTransform = child =>
                child is IViewModel ? (IViewModel)child : ViewsManager.GetView(ViewName, child);
        }

        public override bool CanCopy() { return false; }
    }
}
