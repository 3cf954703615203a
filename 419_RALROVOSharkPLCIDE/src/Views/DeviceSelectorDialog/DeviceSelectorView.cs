/*
 * Builds the view model for a dialog where the user picks devices for a communication protocol.
 * DeviceSelector turns the device and compound prototypes that the factory reports for the
 * protocol into a category tree, which it then filters and sorts. Its Add and Remove commands move
 * chosen items into SelectedDevices. DeviceSelectorDialog wraps a DeviceSelector, listens to that
 * same SelectedDevices collection and mirrors the wrapped devices into its Result list. It allows
 * a result only while at most 30 devices are chosen. DeviceSelectorMetadata attaches a default
 * filter and sort to the DeviceSelector type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;

using CoreCommands = RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;
using DeviceCommands = RALROVO.SharkPLC.IDE.Definitions.Commands.DeviceSelectorCommands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Controls.Wpf;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using MetadataProperties = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using RALROVO.ApplicationModel.Lookup;
using System.ComponentModel;
using System.Threading;

using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.DeviceSelectorDialog
{
  #region MetadataProperties

  internal static class DeviceSelectorMetadata
  {
    /// <summary>
    /// The filter admits only item views that cannot be expanded. The sort scores each item 1 or 0
    /// by CanBeExpanded and orders descending, so expandable entries come before plain devices.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition m_DeviceSelectorMetadata = MetadataDefinition.Create(typeof(DeviceSelector), 
      MetadataProperties.Filter, new PredicateFilter[] { new PredicateFilter(x => (x is DeviceSelectorItemView) && !(x as DeviceSelectorItemView).IsExpandable) },
      MetadataProperties.Sort, new SortBase[] { new Sort<int>(i => ((i as DeviceSelectorItemView).WrappedItem.CanBeExpanded ? 1 : 0, true)) { SortDirection = System.ComponentModel.ListSortDirection.Descending, SortOrder = 1 } }
    );
  }

  #endregion MetadataProperties

  #region ViewModel

  public partial class DeviceSelector : ListViewModelBase<DeviceSelectorItemView>, IFlatListView<DeviceSelectorItemView>, IColumnProvider, ILocallyCommandable
  {
    /// <summary>
    /// Key under which the static constructor registers DeviceSelectorItemView as the view for
    /// DeviceItemModelBase models.
    /// </summary>
    public const string DefaultViewKey = "DEVICESELECTOR";

    #region Private variables
    private ResourceColumnDataGridRules[] m_ColumnRules;
    /// <summary>
    /// CollectionViewRefresh reads the IsValid flag of this filter's current value to choose
    /// between auto-expanding the tree and restoring the user's own expansion.
    /// </summary>
    private ContainFilter<string> m_ContainFilter;
    #endregion Private variables

    #region Private fields
    private Item m_Channel;
    private LookupBase m_Lookup;
    private Protocol m_Protocol;
    #endregion Private fields

    #region Properties  
    /// <summary>
    /// After storing the value, the setter asks the predicate filter to re-evaluate, but only when
    /// that predicate exists.
    /// </summary>
    public bool SelectReleasedDevices { get => m_SelectReleasedDevices; set { DoPropertyChange(ref m_SelectReleasedDevices, nameof(SelectReleasedDevices), value); m_SelectReleasedDevicesPredicate?.Update(); } }
    #endregion Properties

    #region IViewModel/Properties
    public FilterBase CurrentFilter { get; private set; }
    public SortBase CurrentSort { get; private set; }
    #endregion IViewModel/Properties

    private PredicateFilter m_SelectReleasedDevicesPredicate;
    private bool m_SelectReleasedDevices;

    #region Constructors

    /// <summary>
    /// Runs once, before the first instance is built, so the view registration is already in place
    /// when InitModel creates device models.
    /// </summary>
    static DeviceSelector()
    {
      ViewsManager.RegisterView<DeviceItemModelBase, DeviceSelectorItemView>(DefaultViewKey);
    }

    public DeviceSelector(Item channel, Protocol comProtocol) : base(true)
    {
      m_Lookup = GlobalContext.LookupManager.GetLookup(this, (DeviceSelector x) => new CompositeLookup(), true);
      // Seeding the empty root category gives GetCreateCategoryModel's recursion a stopping point,
      // and it places top-level categories under m_TreeModelRoot.
      m_CategoriesDictionary.Add(m_RootCategory, m_TreeModelRoot);

      m_Channel = channel;
      m_Protocol = comProtocol;

      SelectedDevices = new ObservableCollectionImpl<SelectedDeviceItemView>();

      SelectedDevices.CollectionChanged += SelectedDevices_CollectionChanged;

      // Starts with the released-only filter on, so FilterPredicate initially lets through only
      // categories and devices whose status is Release.
      SelectReleasedDevices = true;

      CommandList.AddRange(new ICommand[] 
      {
        new RoutedCommandModel<object>(CoreCommands.Sort, x => ((CurrentSort as TreeStructureSort).CoreSort as SortUnion).SetSort(x as SortBase), x => true ),
        new RoutedCommandModel<object>(DeviceCommands.AddDevice, x =>
        {
          // A single item view parameter adds just that device. Any other parameter adds every
          // selected non-dummy item in FlatView, using a ToList snapshot taken before
          // SelectedDevices changes. The command is enabled for a non-dummy item, or for a
          // DeviceSelector with at least one selected non-dummy item; otherwise it is disabled.
          if (x is DeviceSelectorItemView c)
            SelectedDevices.Add(new SelectedDeviceItemView(c.Name, c.VersionPrototype, c.WrappedItem.WrappedItem));
          else
            foreach (DeviceSelectorItemView i in FlatView.Where(a => a.IsSelected && !a.WrappedItem.IsDummy).ToList())
              SelectedDevices.Add(new SelectedDeviceItemView(i.Name, i.VersionPrototype, i.WrappedItem.WrappedItem));
        }, x => (x is DeviceSelectorItemView) ? !(x as DeviceSelectorItemView).WrappedItem.IsDummy : (
                (x is DeviceSelector) ? (x as DeviceSelector).FlatView.Where(a => a.IsSelected).Any(b => !b.WrappedItem.IsDummy) : false)),
        new RoutedCommandModel<object>(DeviceCommands.RemoveDevice, x =>
        {
          // The parameter is copied into a list before anything is removed, so the loop never
          // enumerates a list that the removals might change. The command is enabled only for a
          // non-null list with at least one element.
          IList items = (IList)x;
          List<SelectedDeviceItemView> coll = items.Cast<SelectedDeviceItemView>().ToList();
          if (items != null)
            foreach (SelectedDeviceItemView i in coll)
              SelectedDevices.Remove(i);
        }, x => (x != null) ? (((IList)x).Cast<SelectedDeviceItemView>().ToList())?.Count() > 0 : false )
      });

      // Fills the category tree after the root has been seeded in m_CategoriesDictionary.
      InitModel();

      InitializeTreeView();
    }
    #endregion Constructors
    
    #region Tree data generators
    /// <summary>
    /// Maps each category to its single tree node, so devices sharing a category path end up under
    /// one node.
    /// </summary>
    private Dictionary<DeviceCategory, DeviceCategoryModel> m_CategoriesDictionary = new Dictionary<DeviceCategory, DeviceCategoryModel>();
    private DeviceCategory m_RootCategory = DeviceCategory.Create(string.Empty);
    private DeviceCategoryModel m_TreeModelRoot = new DeviceCategoryModel(string.Empty, string.Empty);

    public ObservableCollectionImpl<SelectedDeviceItemView> SelectedDevices { get; set; }

    public IObservableList<DeviceSelectorItemView> FlatView { get; private set; }
    #region IColumnProvider Members

    public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
    {
      
      // Column rules are built lazily on the first request and reused afterwards.
      if (m_ColumnRules == null)
        InitializeColumns();

      // Each rule must be a SimpleDataGridColumnRules. Only the column in Item1 of the tuple that
      // CreateColumn returns is kept.
      return m_ColumnRules.Select(c => ((SimpleDataGridColumnRules)c).CreateColumn(view, r => Tuple.Create((object)(null), (IViewModel)r)).Item1).ToArray().AsObservable();
    }
    #endregion
    /// <summary>
    /// With a valid filter, every item is expanded where ExpandAllowed permits. Without one, each
    /// item goes back to the expansion the user chose. The walk recurses through the whole subtree.
    /// </summary>
    private void SetIsExpandedOnSelfAndChildren(DeviceSelectorItemView itemView, bool filterIsValid, bool filterIsValidChanged)
    {
      if (filterIsValid)
      {
        // IsExpandedByUser is saved and restored around the automatic IsExpanded change, so the
        // user's choice survives for when the filter becomes invalid again.
        bool isExpandedByUser = itemView.IsExpandedByUser;
        itemView.IsExpanded = itemView.ExpandAllowed;
        itemView.IsExpandedByUser = isExpandedByUser;
      }
      else
        itemView.IsExpanded = itemView.IsExpandedByUser;

      // Iterates over a copy of Children because expanding can change the child list.
      foreach (DeviceSelectorItemView i in itemView.Children.ToArray())
        SetIsExpandedOnSelfAndChildren(i, filterIsValid, filterIsValidChanged);
    }

    /// <summary>
    /// Each prototype becomes a model placed under its category node. Category nodes are created on
    /// demand, and models with an empty CategoryPath go directly under the root.
    /// </summary>
    private void InitModel()
    {
      // Creation of categories and list of devices
      foreach (var item in DevicePrototypeFactory.Current.GetDevicesByProtocol(m_Protocol))
      {
        DeviceItemModel model = new DeviceItemModel(item);

        if (!string.IsNullOrEmpty(model.CategoryPath))
        {
          DeviceCategory category = DeviceCategory.Create(model.CategoryPath);
          ((IObservableList<object>)GetCreateCategoryModel(category).Children).Add(model);
        }
        else
          ((IObservableList<object>)m_TreeModelRoot.Children).Add(model);
      }

      // Creation of categories and list of compound devices
      foreach (var item in DevicePrototypeFactory.Current.GetCompoundPrototypesByProtocol(m_Protocol))
      {
        DeviceCompoundModel model = new DeviceCompoundModel(item);
        if (!string.IsNullOrEmpty(model.CategoryPath))
        {
          DeviceCategory category = DeviceCategory.Create(model.CategoryPath);
          ((IObservableList<object>)GetCreateCategoryModel(category).Children).Add(model);
        }
        else
          ((IObservableList<object>)m_TreeModelRoot.Children).Add(model);
      }
    }

    /// <summary>
    /// Returns the existing node for a category, or creates it: first its parent node is obtained
    /// recursively, then the new node is registered and appended to the parent's children. For a
    /// two-level category with neither level known yet, the recursion reaches a known ancestor such
    /// as the root, creates the parent node, then the child. This relies on the ParentCategory
    /// chain reaching a category already in the dictionary.
    /// </summary>
    private DeviceCategoryModel GetCreateCategoryModel(DeviceCategory category)
    {
      if (!m_CategoriesDictionary.TryGetValue(category, out DeviceCategoryModel itemCategoryModel))
      {
        DeviceCategoryModel parentCatagoryModel = GetCreateCategoryModel(category.ParentCategory);

        itemCategoryModel = new DeviceCategoryModel(category.ShortName, category.Category);
        m_CategoriesDictionary.Add(category, itemCategoryModel);
        ((IObservableList<object>)parentCatagoryModel.Children).Add(itemCategoryModel);
      }

      return itemCategoryModel;
    }

    #endregion Tree data generators 

    #region Filtering
    private bool m_FilterIsValid_Last;
    /// <summary>
    /// Refreshes the default collection view of FlatView asynchronously, passing a 100 ms timespan.
    /// A cancelled refresh is silently ignored.
    /// </summary>
    public async void CollectionViewRefresh(bool modifyIsExpanded)
    {
      try
      {
        await ((ListCollectionView)CollectionViewSource.GetDefaultView(FlatView)).RefreshAsync(TimeSpan.FromMilliseconds(100), CancellationToken.None);
        
        // Awaits the UI context before any item expansion state is changed.
        await GlobalContext.UIContext.MoveInto();

        if (modifyIsExpanded)
        {
          // m_FilterIsValid_Last keeps the previous validity, so filterIsValidChanged is true only
          // when validity flips between calls.
          var filterIsValid = m_ContainFilter.FilterValue.Value.IsValid;
          var filterIsValidChanged = filterIsValid != m_FilterIsValid_Last;

          // Need to expand/collapse all the tree for proper updates of items filter status
          foreach (var item in FlatView.ToList())
            SetIsExpandedOnSelfAndChildren(item, filterIsValid, filterIsValidChanged);

          m_FilterIsValid_Last = filterIsValid;
        }
      }
      catch (OperationCanceledException) { }
    }
    #endregion Filtering

    private void SelectedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      RaisePropertyChanged(nameof(SelectedDevices));
    }

    /// <summary>
    /// While SelectReleasedDevices is on, only expandable entries and items whose Status string
    /// equals the name of LibraryElementStatus.Release pass. With it off, every item passes.
    /// </summary>
    private bool FilterPredicate(object x)
    {
      if (SelectReleasedDevices)
      {
        DeviceSelectorItemView item = x as DeviceSelectorItemView;
        return item.IsExpandable || item.Status == LibraryElementStatus.Release.ToString();
      }
      return true;
    }

    /// <summary>
    /// Selection changes refresh the view and recompute expansion; expansion changes refresh it
    /// without touching expansion.
    /// </summary>
    private void OnSelectedDevices_CollectionChanged(object x, PropertyChangedEventArgs y)
    {
      CollectionViewRefresh(true);
    }

    private void OnExpanded_CollectionChanged(object x, PropertyChangedEventArgs y)
    {
      CollectionViewRefresh(false);
    }

    
  }

  /// <summary>
  /// The dialog result is the list of wrapped device objects behind the chosen entries.
  /// </summary>
  public class DeviceSelectorDialog : DialogLogicBase<List<object>>
  {
    #region Constructors
    public DeviceSelectorDialog(Item channel, Protocol comProtocol)
    {
      m_Channel = channel;
      m_Protocol = comProtocol;

      DeviceSelector = new DeviceSelector(channel, comProtocol);

      // The new collection is assigned through the protected setter, but the subscription on the
      // next line goes through the getter. The getter returns DeviceSelector.SelectedDevices, so
      // the handler ends up on the collection that the Add and Remove commands change.
      SelectedDevices = new ObservableCollectionImpl<SelectedDeviceItemView>();
      SelectedDevices.CollectionChanged += SelectedDevices_CollectionChanged;

      Result = new List<object>();
    }

    #endregion Constructors

    private Item m_Channel;
    private Protocol m_Protocol;
    private ObservableCollection<SelectedDeviceItemView> m_SelectedDevices;
    public DeviceSelector DeviceSelector { get; protected set; }
    public ObservableCollection<SelectedDeviceItemView> SelectedDevices { get => m_SelectedDevices = DeviceSelector.SelectedDevices; protected set => m_SelectedDevices = value; }
    private int m_SelectedItemsCount;
    /// <summary>
    /// Every read reloads the field from SelectedDevices.Count, so the limit check below compares
    /// the collection's real size. The increments and decrements in the handler mainly raise
    /// PropertyChanged.
    /// </summary>
    public int SelectedItemsCount { get => m_SelectedItemsCount = SelectedDevices.Count; set => DoPropertyChange(ref m_SelectedItemsCount, nameof(SelectedItemsCount), value); }
    private bool m_HasErrors;
    public bool HasErrors { get => m_HasErrors; set => DoPropertyChange(ref m_HasErrors, nameof(HasErrors), value); }
    private string m_ErrorMessage;
    public string ErrorMessage { get => m_ErrorMessage; set => DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }

    private void SelectedDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        // Add and Remove keep Result in step with the wrapped devices. Other actions fall through
        // to the limit check without changing Result.
        case NotifyCollectionChangedAction.Add:
          foreach (object i in e.NewItems)
          {
            Result.Add((i as SelectedDeviceItemView).WrappedDevice);
            SelectedItemsCount++;
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (object i in e.OldItems)
          {
            Result.Remove((i as SelectedDeviceItemView).WrappedDevice);
            SelectedItemsCount--;
          }
          break;
      }

      const int MaximumNumberOfDevices = 30;

      // The limit is inclusive: 30 devices still give a result, and adding a 31st sets HasResult
      // false with an error message naming 30. An empty selection also counts as valid.
      if (SelectedItemsCount <= MaximumNumberOfDevices)
      {
        HasResult = true;
        HasErrors = false;
        ErrorMessage = string.Empty;
      }
      else
      {
        HasResult = false;
        HasErrors = true;
        ErrorMessage = SH.Format(GT._("Maximum number of selected devices is {0}."), MaximumNumberOfDevices);
      }
    }
  }
  #endregion ViewModel
}
