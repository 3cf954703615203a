/*
 * Shows a solution project in the tree with a ProjectReferencesView as its first child, ahead of
 * the item's own children. The two are joined as bindable sequences through Bindable.Linq.
 */
namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
	using System.Linq;

	using Bindable.Linq;

	using RALROVO.ApplicationModel;

	using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Controls.Wpf;

	using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Definitions.Events;


	// View for plc solution project
	public class SolutionProjectView : SolutionItemView
	{
        #region SolutionItemView Overrides

        public override string AutomationId { get { return "SolutionProjectView"; } }

        #endregion

        #region Constructors

        public SolutionProjectView(Item item) : base(item, x => new[] { new ProjectReferencesView(item) }.AsBindable().Concat(x.AsBindable()))
        {
            // Children that are already view models, such as the prepended ProjectReferencesView,
            // pass through unchanged. Every other child gets its view from ViewsManager by
            // ViewName.
            ChildToViewTransform = child => (child is IViewModel) ? (IViewModel)child : ViewsManager.GetView(ViewName, child);
        }

        #endregion

    }
}
