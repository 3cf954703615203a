// The contracts of the flat (tree-as-list) views the data point table editor is built on, written from
// their callers: FlatViewRootBase walks its item views through IFlatViewItemBase, and an item view reaches its root's
// selection tracker through ISelectionContextTracker.
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// An item of a flat view: it adds itself (and its expanded children) to the root's flat list, and the root's
    /// filter expands it.
    /// </summary>
    public interface IFlatViewItemBase
    {
        IObservableEnumerable<IViewModel> Children { get; }

        IParentInfo<IViewModel> ParentInfo { get; }

        void AddSelfAndVisibleChildren();

        void RemoveSelfAndVisibleChildren();

        void SetIsExpandedInternal(bool isExpanded);
    }

    /// <summary>
    /// A root view whose selection the item views update when they are selected or deselected.
    /// </summary>
    public interface ISelectionContextTracker
    {
        ContextTracker<KeyedSingletonActivityContext> SelectionContextTracker { get; }
    }
}

namespace RALROVO.ApplicationModel.Lookup
{
    /// <summary>
    /// A view that publishes its own lookup.
    /// </summary>
    public interface ILookup
    {
        LookupBase Lookup { get; }
    }
}
