/*
 * A view model for a dialog that lists HMI resources as a tree and lets the user pick one or more
 * of them. Root items are wrapped in HmiResourceItemView and added to Children. A
 * collection-changed subscription copies each added root and its visible children into FlatView,
 * and removes them again when the root goes. After building the tree, the constructor preselects a
 * previously chosen item by walking down its ancestor chain. Selection callbacks from child views
 * raise an event and rebuild an image preview from the selected image item. Dispose tears down the
 * subscriptions, filter, sort, items and lookup.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public partial class SelectHmiResourceDialogTreeView : ListViewModelBase<HmiResourceItemView>, IActivable, IColumnProvider, IFocusable, IFlatListView<HmiResourceItemView>
	{
		/// <summary>
		/// Key under which the static constructor registers the ItemReference to
		/// HmiResourceItemView view mapping.
		/// </summary>
		public const string DefaultViewKey = "HMI_RESOURCE_TREE_VIEW";
		static readonly DefinitionManager m_Definition = DefinitionManager.Current;
		protected volatile LookupBase m_Lookup;
		IDisposable m_ChildrenUpdaterSubscription;
		PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;
		PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;
		string[] m_ValidItems;
		static string[] m_FolderItems = new string[]
{
	"hmi_resources_default_directory",
	"hmi_resources_directory",
	"hmi_resources_root_directory",
};

		public FilterBase CurrentFilter { get; private set; }

		public SortBase CurrentSort { get; private set; }

		public SortUnion UserSort { get; private set; }

		/// <summary>
		/// Returns false unconditionally, so the dialog never reports pending changes.
		/// </summary>
		public bool HasChange
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Runs once per type before the first instance, so the view mapping exists before any item
		/// view is created.
		/// </summary>
		static SelectHmiResourceDialogTreeView()
		{
			ViewsManager.RegisterView<ItemReference, HmiResourceItemView>(DefaultViewKey, null, false);
		}
		/// <summary>
		/// The order matters here: FlatView must exist before the Children handler is attached, the
		/// handler must be attached before roots are added so that they reach FlatView, and
		/// preselection runs last because it searches the populated Children.
		/// </summary>
		public SelectHmiResourceDialogTreeView(IEnumerable<ItemReference> rootItems,
											   ItemReference oldItem,
												DataGridSelectionMode selectionMode,
											   string[] validItems)
			: base(true)
		{
			m_ValidItems = validItems;

			this.ParentInfo = new ParentInfo();
			this.FlatView = new ObservableCollectionImpl<HmiResourceItemView>();

			// The lookup is created on demand as a CompositeLookup; the field is volatile because
			// Dispose swaps it out atomically.
			this.m_Lookup = GlobalContext.LookupManager.GetLookup(this, (x) => new CompositeLookup(), true);
			m_DataSelectionMode = selectionMode;

			// Attach Global command handlers.
			this.ContextsList.AddRange(new object[] { this });
			// Sort commands act on UserSort, while Expand and Collapse take the command parameter
			// as an enumerable of items.
			this.CommandList.AddRange(new ICommand[]
			{
				new RoutedCommandModel<object>
				(
					BaseCommands.Sort, (x) => RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(UserSort, x as SortBase), (x) => true
				),

				new RoutedCommandModel<object>
				(
					BaseCommands.SortMultiselect, (x) => RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(UserSort, x as SortBase), (x) => true
				),

				new RoutedCommandModel<object>
				(
					BaseCommands.Expand, (x) => ExpandCommandsImplementation.ExpandImpl(x as IEnumerable, true), (x) => ExpandCommandsImplementation.CanExpandImpl(x as IEnumerable, true)
				),

				new RoutedCommandModel<object>
				(
					BaseCommands.Collapse, (x) => ExpandCommandsImplementation.ExpandImpl(x as IEnumerable, false), (x) => ExpandCommandsImplementation.CanExpandImpl(x as IEnumerable, false)
				),
			});

			this.Children = new ObservableCollectionImpl<HmiResourceItemView>();
			// The three callbacks handle an added root, a removed root and a reset; the reset
			// rebuilds FlatView from scratch out of the current roots.
			m_ChildrenUpdaterSubscription =
				Children.AddCollectionChangedHandler
				(
					(x) => x.AddSelfAndVisibleChildren(this),
					(x) => x.RemoveSelfAndVisibleChildren(this),
					() =>
					{
						this.FlatView.Clear();
						foreach (var view in this.Children)
						{
							view.AddSelfAndVisibleChildren(this);
						}
					}
				);

			// A null rootItems simply leaves the tree empty.
			if (rootItems != null)
				foreach (var item in rootItems)
					this.Children.Add(new HmiResourceItemView(item));

			DoPreselection(oldItem);
		}

		/// <summary>
		/// Walks the tree from root to item. For an item C under B under root A, parents is [A, B,
		/// C]: A is found in Children and expanded, then B among A's children, then C is selected
		/// and focused. If an ancestor is not found, the same level is searched for the next one.
		/// </summary>
		private void DoPreselection(ItemReference oldRef)
		{
			if (oldRef == null)
				return;

			var oldItem = oldRef.Element;
			if (oldItem == null)
				return;

			var parents = oldItem
						.ParentsAndSelf()
						.Reverse()
						.ToList();

			IEnumerable<HmiResourceItemView> list = this.Children;
			for (int i = 0; i < parents.Count; ++i)
			{
				if (list == null)
					break;

				var view = list.FirstOrDefault(v => ReferenceEquals(v.Element, parents[i]));

				if (view != null)
				{ // found the given item in the tree
					if (ReferenceEquals(oldItem, view.Element))
					{ // found exact item => select
						this.SetSelectOnLoad = view;
						this.SetFocusOnLoad = view;
						return;
					}
					else
					{ // the item is a parent of the given item => expand and prepare next iteration 
						if (view.IsExpandable)
							view.IsExpanded = true;
						// Only children that are HmiResourceItemView take part in the next level's
						// search.
						var x = view.Children.OfType<HmiResourceItemView>();
						list = x;
					}
				}
			}
		}

		private object m_SetFocusOnLoad;
		/// <summary>
		/// Held through a WeakReference so a pending focus target does not keep the item view
		/// alive; once it has been collected the getter returns null.
		/// </summary>
		public object SetFocusOnLoad
		{
			get
			{
				var a = m_SetFocusOnLoad as WeakReference;
				if (a == null)
					return null;
				if (a.IsAlive)
					return a.Target;
				return null;
			}
			set
			{
				if (value != null)
					m_SetFocusOnLoad = new WeakReference(value);
				else
					m_SetFocusOnLoad = null;

				RaisePropertyChanged("SetFocusOnLoad");
			}
		}

		private object m_SetSelectOnLoad;

		/// <summary>
		/// Same weak-reference scheme as SetFocusOnLoad, for the item to select once loaded.
		/// </summary>
		public object SetSelectOnLoad
		{
			get
			{
				var a = m_SetSelectOnLoad as WeakReference;
				if (a == null)
					return null;
				if (a.IsAlive)
					return a.Target;
				return null;
			}
			set
			{
				if (value != null)
					m_SetSelectOnLoad = new WeakReference(value);
				else
					m_SetSelectOnLoad = null;

				RaisePropertyChanged("SetSelectOnLoad");
			}
		}




		#region HMI image preview logic

		ImageSource m_ImagePreview;

		public ImageSource ImagePreview
		{
			get
			{
				return m_ImagePreview;
			}
			set
			{
				this.DoPropertyChange(ref m_ImagePreview, "ImagePreview", value);
			}
		}


		/// <summary>
		/// Derived from the preview's type; the ImagePreview setter does not raise a change for it,
		/// so UpdateImage raises it by hand.
		/// </summary>
		public bool IsSvg
		{
			get { return ImagePreview is DrawingImage; }
		}

		IDisposable m_ImageSubscription;
		/// <summary>
		/// Only a different instance has any effect. The old "Image" subscription is disposed
		/// before the swap, and a new one is added so that the preview follows content changes of
		/// the new resource.
		/// </summary>
		public HmiImageResource ImageResource
		{
			get
			{
				return m_ImageResource;
			}
			set
			{
				if (!ReferenceEquals(m_ImageResource, value))
				{
					if (m_ImageSubscription != null)
					{
						m_ImageSubscription.Dispose();
						m_ImageSubscription = null;
					}

					m_ImageResource = value;

					UpdateImage();

					if (m_ImageResource != null)
						m_ImageSubscription = m_ImageResource.AddPropertyChangedHandler((res) => UpdateImage(), "Image");
				}
			}
		}
		HmiImageResource m_ImageResource;

		/// <summary>
		/// IsSvg is captured before the preview is cleared so that a change can be detected
		/// afterwards. Content that is neither SVG nor bitmap leaves the preview null.
		/// </summary>
		private void UpdateImage()
		{
			bool svg = IsSvg;
			ImagePreview = null;

			var resInfo = ImageResource;
			if (resInfo != null)
			{
				var imageResource = resInfo.Content;
				if (imageResource is SvgHmiResource)
				{
					this.ImagePreview = (imageResource as SvgHmiResource).Image as ImageSource;
				}
				if (imageResource is BitmapHmiResource)
				{
					ImagePreview = (imageResource as BitmapHmiResource).Image as ImageSource;
				}
			}

			if (svg != IsSvg)
				RaisePropertyChanged("IsSvg");
		}

		/// <summary>
		/// Takes the first selected item, in FlatView order, whose wrapped item is an image kind;
		/// when nothing matches, null is passed on.
		/// </summary>
		private void UpdateImageSource()
		{
			var selected =
						this.FlatView
						.Where(view => view.IsSelected)
						.Select(view => view.WrappedItem)
						.WhereIsAnyItemOf("hmi_resources_default_image", "hmi_resources_image")
						.FirstOrDefault();

			ImageResource = HmiResourcesManager.Current.GetImageResource(selected);
		}

		#endregion

		#region Visibility and Expansion

		bool m_FilterIsValid_Last;
		ContainFilter<String> m_ContainFilter;

		/// <summary>
		/// With a valid filter every expandable node is opened, but IsExpandedByUser is saved and
		/// restored so that the user's own choice survives. Otherwise that choice is applied again.
		/// The method recurses over a snapshot of the children.
		/// </summary>
		private void SetIsExpandedOnSelfAndChildren(HmiResourceItemView itemView, bool filterIsValid, bool filterIsValidChanged)
		{
			if (filterIsValid)
			{
				bool origExpansion = itemView.IsExpandedByUser;
				itemView.IsExpanded = itemView.IsExpandable;
				itemView.IsExpandedByUser = origExpansion;

			}
			else
			{
				itemView.IsExpanded = itemView.IsExpandedByUser;
			}

			foreach (HmiResourceItemView item in itemView.Children.ToArray())
			{
				SetIsExpandedOnSelfAndChildren(item, filterIsValid, filterIsValidChanged);
			}
		}

		/// <summary>
		/// Being async void, callers cannot await it; cancellation is swallowed. After a debounced
		/// refresh it moves onto the UI context, then re-expands the nodes. Only when the filter
		/// has just become valid does it refresh a second time, because the expansion has added
		/// rows.
		/// </summary>
		public async void CollectionViewRefresh(bool modifyIsExpanded)
		{
			try
			{
				ListCollectionView collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.FlatView);

				await collectionView.RefreshAsync(TimeSpan.FromMilliseconds(100), CancellationToken.None);
				await GlobalContext.UIContext.MoveInto();

				if (modifyIsExpanded)
				{
					var filterIsValid = m_ContainFilter.FilterValue.Value.IsValid;
					var filterIsValidChanged = filterIsValid != m_FilterIsValid_Last;
					foreach (var item in this.FlatView.ToList())
					{
						SetIsExpandedOnSelfAndChildren(item, filterIsValid, filterIsValidChanged);
					}

					if (filterIsValidChanged && filterIsValid)
					{
						await collectionView.RefreshAsync(TimeSpan.FromMilliseconds(100), CancellationToken.None);
					}

					m_FilterIsValid_Last = filterIsValid;
				}
			}
			catch (OperationCanceledException)
			{ }
		}

		/// <summary>
		/// Pairs a row's wrapped data item with the row itself; any row that is not an
		/// HmiResourceItemView throws on the cast.
		/// </summary>
		private Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
		{
			return Tuple.Create<object, IViewModel>(((HmiResourceItemView)dataitem).WrappedItem, (IViewModel)dataitem);
		}

		#endregion



		#region IParentInfo<object> Members

		public IParentInfo<object> ParentInfo { get; private set; }

		#endregion

		#region FlatView

		public IObservableList<HmiResourceItemView> FlatView { get; private set; }

		#endregion

		/// <summary>The columns of the rules registered for the dialog's tree (DataGridRulesSelectHmiResourceDialog).</summary>
		public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view) => ColumnProviderHelpers.GetColumnsFromRules(this, view);

		#region IDisposable Members

		/// <summary>
		/// Collects rows first and removes them afterwards, because removing while enumerating
		/// would change FlatView. Every row is removed except those whose parent view has a null
		/// Element but still has children.
		/// </summary>
		public void RemoveZombies()
		{
			List<HmiResourceItemView> todelete = new List<HmiResourceItemView>(100);
			foreach (var view in this.FlatView)
			{
				IParentInfo<object> info = view.ParentInfo;

				// don't remove zombies attached to zombies
				if (info != null)
				{
					var y = info.Parent as HmiResourceItemView;
					if (y != null)
					{
						var x = y.Element;
						if (
							x == null
							&& y.Children.Any()
						)
						{
							continue;
						}
					}
				}
				todelete.Add(view);
			}

			foreach (var view in todelete)
			{
				view.RemoveSelfAndVisibleChildren(this);
			}
		}

		/// <summary>
		/// Handlers are detached before the filter and sort are disposed, and roots are unhooked
		/// before the items are disposed.
		/// </summary>
		public void Dispose()
		{
			if (m_ChildrenUpdaterSubscription != null)
			{
				m_ChildrenUpdaterSubscription.Dispose();
				m_ChildrenUpdaterSubscription = null;
			}

			if (m_ImageSubscription != null)
			{
				m_ImageSubscription.Dispose();
				m_ImageSubscription = null;
			}

			if (this.CurrentFilter != null)
			{
				if (this.m_CurrentFilterPropertyChangedHandler != null)
				{
					this.CurrentFilter.PropertyChanged -= m_CurrentFilterPropertyChangedHandler;
					m_CurrentFilterPropertyChangedHandler = null;
				}
				if (this.CurrentFilter as IDisposable != null)
					(this.CurrentFilter as IDisposable).Dispose();
				this.CurrentFilter = null;
			}

			if (this.CurrentSort != null)
			{
				if (this.m_CurrentSortPropertyChangedHandler != null)
				{
					this.CurrentSort.PropertyChanged -= m_CurrentSortPropertyChangedHandler;
					m_CurrentSortPropertyChangedHandler = null;
				}
				if (this.CurrentSort as IDisposable != null)
					(this.CurrentSort as IDisposable).Dispose();
				this.CurrentSort = null;
			}

			if (this.UserSort != null)
			{
				if (this.UserSort as IDisposable != null)
					(this.UserSort as IDisposable).Dispose();
				this.UserSort = null;
			}

			// Unhook root items.
			foreach (var child in this.Children)
			{
				child.RemoveSelfAndVisibleChildren(this);
			}

			// Dispose of each item to make sure they are all removed from the tree.
			foreach (var item in this.FlatChildren.ToList())
			{
				item.Dispose();
			}

			this.Children.Clear();
			this.FlatView.Clear();
			this.SelectedItem = null;

			// When the lookups are refreshed the this.m_Lookup will become null.
			var tmp = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
			// CompareExchange nulls the field atomically, so only a caller that received a
			// non-null lookup removes it from the UI context lookup.
			if (tmp != null)
			{
				ApplicationModel.Infrastructure.GlobalContext.LookupManager.UIContextLookup.RemoveChild(tmp);
			}
		}

		#endregion

		#region SelectedItem

		public HmiResourceItemView SelectedItem
		{
			get
			{
				return m_SelectedItem;
			}
			set
			{
				this.DoPropertyChange(ref m_SelectedItem, "SelectedItem", value);
			}
		}
		HmiResourceItemView m_SelectedItem;

		#endregion

		#region FlatChildren

		/// <summary>
		/// Pre-order walk: each root is yielded, then its own FlatChildren.
		/// </summary>
		public IEnumerable<HmiResourceItemView> FlatChildren
		{
			get
			{
				foreach (var child in this.Children)
				{
					// Yield the child and its children.
					yield return child;
					foreach (var grandchild in child.FlatChildren)
						yield return grandchild;
				}
			}
		}

		#endregion



		public delegate void ChildrenSelectionChanged(object sender, ChildrenSelectionEventArgs e);
		public event ChildrenSelectionChanged OnChildrenSelectionChanged;

		/// <summary>
		/// The child is passed as the event sender. Both callbacks recompute the preview, because
		/// it depends on every selected row, not just the one that changed.
		/// </summary>
		public void OnChildrenSelected(HmiResourceItemView childView)
		{
			if (OnChildrenSelectionChanged != null)
				OnChildrenSelectionChanged(childView, new ChildrenSelectionEventArgs(isSelected: true));
			UpdateImageSource();
		}

		public void OnChildrenDeselected(HmiResourceItemView childView)
		{
			if (OnChildrenSelectionChanged != null)
				OnChildrenSelectionChanged(childView, new ChildrenSelectionEventArgs(isSelected: false));
			UpdateImageSource();
		}

		DataGridSelectionMode m_DataSelectionMode;
		/// <summary>
		/// Read-only; fixed by the constructor's selectionMode argument.
		/// </summary>
		public DataGridSelectionMode DataSelectionMode
		{
			get
			{
				return m_DataSelectionMode;
			}
		}
	}
}
