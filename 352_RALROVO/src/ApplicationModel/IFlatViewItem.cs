/*
 * Item that adds or removes itself and its visible children in a flat root list.
 */
namespace RALROVO.ApplicationModel
{
    public interface IFlatViewItem<TItemView, TFlatView> where TFlatView : IFlatListView<TItemView>
    {
        void AddSelfAndVisibleChildren(TFlatView root);

        void RemoveSelfAndVisibleChildren(TFlatView root);
    }
}
