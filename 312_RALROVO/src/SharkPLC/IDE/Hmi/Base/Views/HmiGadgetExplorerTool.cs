/*
 * Builds the HMI Gadget Explorer tool window, which turns each registered gadget definition into a
 * tree of categories taken from its slash-separated category path. The constructor first creates
 * an empty root category, then sets up the view and commands, and only then files the gadgets,
 * because filing needs the root to exist. Displayed rows live in FlatView, and
 * CollectionViewRefresh re-syncs it; when asked, it first recomputes expansion state from the
 * filter's validity. Filter and sort change handlers postpone that refresh, and the lookup created
 * at construction is attached to the UI context whenever the tool gains focus.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BaseCommands = RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;
namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
    [ToolView("Anchorables")]
    public partial class HmiGadgetExplorerTool: ListViewModelBase<HmiGadgetViewBase>, IFlatListView<HmiGadgetViewBase>, IToolView, IColumnProvider
    {
        /// <summary>
        /// Category views are registered under this key, and HmiGadgetCategoryView passes the same
        /// string to its base, so the two must stay equal.
        /// </summary>
        public const string DefaultViewKey = "HMIGADGETEXPLORER";
        volatile private LookupBase m_Lookup;

        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }

        public IObservableList<HmiGadgetViewBase> FlatView { get; private set; }
        private HmiGadgetCategory m_TreeModelRoot;
        private IDisposable m_ChildrenUpdaterSubscription;

        static HmiGadgetExplorerTool()
        {
            // The static constructor maps category models to HmiGadgetCategoryView once per type,
            // before any instance builds its views.
            ViewsManager.RegisterView<HmiGadgetCategory, HmiGadgetCategoryView>(DefaultViewKey);
        }

        public HmiGadgetExplorerTool()
            : base(true)
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());

            InitializeTreeModel();
            InitializeTreeModelView();
            InitializeCommands();

            IntializeDynamicGadgets();
        }

        /// <summary>
        /// For each gadget, this walks the category path one segment at a time, reusing a category
        /// whose Name matches and creating it otherwise, then adds the gadget under the deepest
        /// category.
        /// </summary>
        private void IntializeDynamicGadgets()
        {
            var gadgetDefinitions = HmiGadgetManager.Current.HmiGadgetDefinitions;
            foreach (var gadget in gadgetDefinitions)
            {
                string[] categorySplit = gadget.Category.Split('/');

                // At the first level, existing categories are looked for among the wrapped items
                // of the tool's current child views, while new categories are added to the root
                // model.
                var curCategories = Children.Select(ch => ((HmiGadgetViewBase)ch).WrappedItem).OfType<HmiGadgetCategory>();
                HmiGadgetCategory curCategory = m_TreeModelRoot;

                for (int i = 0; i < categorySplit.Length; i++)
                {
                    var newCat = curCategories.FirstOrDefault(cat => cat.Name == categorySplit[i]);
                    if (newCat == null)
                    {
                        // For a category "A/B/C" at i = 1, this gives "A/B", the path whose
                        // metadata is looked up.
                        string catPath = string.Join("/", categorySplit.Take(i + 1));
                        HmiGadgetCategoryMetadata catMetadata = HmiGadgetManager.Current.GetMetadataForCategory(catPath);
                        if (catMetadata != null)
                        {
                            newCat = new HmiGadgetCategory(catMetadata);
                        }
                        else
                        {
                            // fallback to use a generic category of the same name
                            newCat = new HmiGadgetCategory(categorySplit[i]);
                        }
                        curCategory.Children.Add(newCat);
                    }

                    curCategory = newCat;
                    // Later segments are matched only among the subcategories of the category just
                    // reached, so equal names at different depths stay separate.
                    curCategories = curCategory.Children.OfType<HmiGadgetCategory>();
                }

                // The gadget sits beside any subcategories of its deepest category; an empty
                // category string still yields one empty segment and so one empty-named category.
                curCategory.Children.Add(gadget);
            }
        }

        private void InitializeTreeModel()
        {
            m_TreeModelRoot = new HmiGadgetCategory(string.Empty);
        }

        /// <summary>
        /// Synchronises the FlatView to the TreeModel.
        /// </summary>
        private void UpdateTreeModel()
        {
            CollectionViewRefresh(false);
        }

        /// <summary>
        /// While the filter is valid, each item is expanded as far as ExpandAllowed permits, and
        /// the user's own expansion flag is saved and restored around that assignment; once the
        /// filter is no longer valid, the user's choice is applied again.
        /// </summary>
        private void SetIsExpandedOnSelfAndChildren(HmiGadgetViewBase itemView, bool filterIsValid, bool filterIsValidChanged)
        {
            if (filterIsValid)
            {
                var isExpandedByUser = itemView.IsExpandedByUser;
                itemView.IsExpanded = itemView.ExpandAllowed;
                itemView.IsExpandedByUser = isExpandedByUser;
            }
            else
            {
                itemView.IsExpanded = itemView.IsExpandedByUser;
            }

            // The children are copied to an array before recursing, so changes to the child list
            // during expansion do not affect the loop.
            foreach (var child in itemView.Children.ToArray())
            {
                SetIsExpandedOnSelfAndChildren((HmiGadgetViewBase)child, filterIsValid, filterIsValidChanged);
            }
        }

        ContainFilter<string> m_ContainFilter;

        public void CollectionViewRefresh(bool modifyIsExpanded)
        {
            try
            {
                if (modifyIsExpanded)
                {
                    var filterIsValid = m_ContainFilter.FilterValue.Value.IsValid;

                    var filterIsValidChanged = !(filterIsValid == m_FilterIsValid_Last);
                    // Notifications from FlatView are deferred until the using block ends, so
                    // expanding many nodes does not raise a change event for each one.
                    using ((FlatView as ObservableCollectionEx<HmiGadgetViewBase>).DeferNotifications())
                    {
                        foreach (var child in Children.ToArray())
                        {
                            SetIsExpandedOnSelfAndChildren(child, filterIsValid, filterIsValidChanged);
                        }
                    }
                    // The validity is stored so the next pass can compare against it.
                    m_FilterIsValid_Last = filterIsValid;
                }

                // Refresh the FlatView.
                CollectionViewSource.GetDefaultView(FlatView).Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This starts false, so a valid filter on the first pass counts as changed.
        /// </summary>
        private bool m_FilterIsValid_Last = false;
        private ResourceColumnDataGridRules[] m_ColumnRules;


        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {

            // Column rules are initialized on first request only.
            if (m_ColumnRules == null)
            {
                InitializeColumns();
            }
            // Each rule creates a column for the given view, with each row passed as the view
            // model and no extra object; only the column itself is kept.
            return m_ColumnRules.Select(c => c.CreateColumn(view, r => Tuple.Create<object, IViewModel>(null, (IViewModel)r)).Item1).ToArray().AsObservable();
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(BaseCommands.Sort, x =>
                {
                    // The chosen sort is merged only when the current sort is tree-structured, and
                    // the command's argument is cast to SortBase.
                    if (CurrentSort is TreeStructureSort ts)
                    {
                        RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(ts.CoreSort as SortUnion, (x as SortBase));
                    }
                    
                }, x => {
                    // The sort command is always enabled.
                    return true;
                })
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // The tool's lookup joins the UI context lookup each time focus arrives, making it
            // part of the active context.
            if (m_Lookup != null)
            {
                GlobalContext.LookupManager.UIContextLookup.AddChild(m_Lookup);
            }
        }

        public ToolViewDock DefaultDock => ToolViewDock.Right;
        public IEnumerable<ModeIdentity> Modes => GlobalContext.ModeManager.Modes;
        public string Name => GT._("HMI Gadget Explorer");

        private BitmapSource m_Icon;
        public BitmapSource Icon
        {
            get {
                // The icon is loaded on first access and then reused.
                if(m_Icon == null)
                {
                    m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/hmiTemplate_16_enabled.png");
                }
                return m_Icon;
            }
        }

        public string Id => "HMI_GADGET_EXPLORER";

        private void AddToFlatView(HmiGadgetViewBase x)
        {
            x.AddSelfAndVisibleChildren(this);
        }

        private void RemoveFromFlatView(HmiGadgetViewBase x)
        {
            x.RemoveSelfAndVisibleChildren(this);
        }

        /// <summary>
        /// The flat list is rebuilt from scratch: it is cleared, then each top-level child adds
        /// itself and its visible descendants in tree order.
        /// </summary>
        private void RebuildFlatView()
        {
            FlatView.Clear();
            foreach (var child in Children)
            {
                child.AddSelfAndVisibleChildren(this);
            }
        }

        private void OnFilterPropertyChanged(object x, PropertyChangedEventArgs y)
        {
            // Filter changes are queued under their own key with a longer delay (300) than sort
            // changes, and they rerun the expansion pass before refreshing.
            DelayedAction.Add("HmiGadgetExplorerTool_FlatView_Refresh_Filter", 300, () => CollectionViewRefresh(true));
        }

        private void OnSortPropertyChanged(object x, PropertyChangedEventArgs y)
        {
            // A sort change only refreshes the view and leaves expansion state as it is.
            DelayedAction.Add("HmiGadgetExplorerTool_FlatView_Refresh_Sort", 100, () => CollectionViewRefresh(false));
        }
        private void ApplySort(object x)
        {
            if (CurrentSort is TreeStructureSort ts)
            {
                RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(ts.CoreSort as SortUnion, (x as SortBase));
            }
        }
    }
}
