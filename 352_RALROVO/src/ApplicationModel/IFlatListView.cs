/*
 * Exposes an observable flat list of item views built from a tree.
 */
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel
{
    public interface IFlatListView<TItemView>
    {
        IObservableList<TItemView> FlatView { get; }
    }
}
