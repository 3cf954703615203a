namespace RALROVO.SharkPLC.IDE.Views.SolutionTree
{
    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;
    using RALROVO.Core.Collections;

    /// <summary>
    /// The solution explorer's document view (an editor's view model over the solution document):
    /// the tree's items shown as one flat list (the members its callers use; how the
    /// editor builds it and fills the list first shows in no caller).
    /// </summary>
    public class SolutionDocumentView : ModelViewModel<Item>, IFlatListView<ISolutionItemView>
    {
        /// <summary>Indent a tree level adds to its parent's depth (312's folder views add 22).</summary>
        public const int DEPTH_STEP = 22;

        /// <summary>Each tree item view takes the next value at creation as its AbsoluteOrder.</summary>
        public static int ABSOLUTE_ORDER_COUNTER;

        private readonly ObservableCollectionImpl<ISolutionItemView> m_FlatView = new ObservableCollectionImpl<ISolutionItemView>();

        public IObservableList<ISolutionItemView> FlatView { get { return m_FlatView; } }

        public SolutionDocumentView(Item solutionDocument)
            : base("default", solutionDocument)
        {
        }

        /// <summary>
        /// (written from 375's tree items, which call it after their children change): the flat list's
        /// default view is refreshed, so its sort and filter apply again.
        /// </summary>
        public void CollectionViewRefresh()
        {
            System.Windows.Data.CollectionViewSource.GetDefaultView(m_FlatView)?.Refresh();
        }
    }
}
