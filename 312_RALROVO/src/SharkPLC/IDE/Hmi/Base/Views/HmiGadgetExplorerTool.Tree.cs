using System;
using Bindable.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    public partial class HmiGadgetExplorerTool
    {
        /// <summary>
        /// (the tool's tree-view half never came; written from its members, as the variable dialogs' trees of
        /// the same base keep theirs): one view a root entry of the gadget tree, the flat view kept in step with them,
        /// the name filter and the tree sort whose changes refresh it.
        /// </summary>
        private void InitializeTreeModelView()
        {
            FlatView = new ObservableCollectionEx<HmiGadgetViewBase>();
            Children = m_TreeModelRoot.Children.AsBindable().OfType<IHmiGadgetExplorerItem>()
                .Select(item => ViewsManager.GetView<HmiGadgetViewBase>(DefaultViewKey, item)).AsObservableList();
            m_ChildrenUpdaterSubscription = Children.AddCollectionChangedHandler(AddToFlatView, RemoveFromFlatView, RebuildFlatView);
            RebuildFlatView();

            m_ContainFilter = new ContainFilter<string>(x => x is HmiGadgetViewBase view ? (view.Name, true) : (null, false), new FilterValue<string>());
            CurrentFilter = m_ContainFilter;
            CurrentFilter.PropertyChanged += OnFilterPropertyChanged;
            CurrentSort = new TreeStructureSort(new SortUnion(new ObservableCollectionImpl<SortBase>()));
            CurrentSort.PropertyChanged += OnSortPropertyChanged;
        }

        /// <summary>The tool's one column, the entry's name (its image and tree lines come with the row).</summary>
        private void InitializeColumns()
        {
            m_ColumnRules = new[] { new ResourceColumnDataGridRules("HmiGadgetExplorer_Name") { ComparisonKey = Tuple.Create(nameof(HmiGadgetViewBase.Name)) } };
        }
    }
}
