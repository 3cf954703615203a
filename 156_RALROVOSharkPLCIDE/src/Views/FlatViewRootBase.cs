/*
 * Keeps a flat list of item views in step with a tree of children, publishes a lookup for the
 * wrapped root model and the current selection, and offers sort and filter-clearing commands. The
 * constructor creates the flat list and its lock, sets up the lookup and selection tracker, fills
 * the flat list from the existing children, then registers commands. Once children are created, a
 * collection-changed subscription keeps the flat list updated on adds, removes and resets.
 * Focusing attaches the lookup to the UI context lookup, and Dispose detaches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.ViewToViewModelAdapters.Enumerations;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Base;
using RALROVO.Core.Collections;
using RALROVO.Core.DependencyInjection;
using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Extensions.Functional;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace RALROVO.SharkPLC.IDE.Views
{
	public class FlatViewRootBase<TRootModel, TItemModel, TItemView> : TreeModelViewModelSlim<TRootModel, TItemModel>, IFlatListView<TItemView>, ISelectionContextTracker
		where TRootModel : class
		where TItemModel : class
		where TItemView : class, IFlatViewItemBase, RALROVO.ApplicationModel.View.IModelView<TItemModel>
	{
		public FlatViewRootBase(string viewname, TRootModel wrappedItem)
			: base(viewname, wrappedItem)
		{
			// The concrete ObservableCollectionEx is required, since ReFillFlatView and
			// CollectionViewRefresh cast FlatView to it to call DeferNotifications.
			m_FlatView = new ObservableCollectionEx<TItemView>();
			m_SelectionLookupLock = new object();
			InitializeLookupAndSelectionOptimization();
			ReFillFlatView();
			InitializeCommands();
		}

		#region flat view

		/// <summary>
		/// Handle returned by AddCollectionChangedHandler in OnChildrenCreated.
		/// </summary>
		private IDisposable m_Subscription_ChildrenCollectionChanged;

		private IObservableList<TItemView> m_FlatView;

		/// <summary>
		/// helper collection to support a flat item list used for search, sort and so on
		/// </summary>
		public IObservableList<TItemView> FlatView { get { return m_FlatView; } }

		protected override void OnChildrenCreated()
		{
			// An added child puts itself and its visible children into the flat list, a removed
			// child takes them out, and a reset rebuilds the whole list.
			m_Subscription_ChildrenCollectionChanged = base.Children.AddCollectionChangedHandler(
				x => (x as TItemView).AddSelfAndVisibleChildren(),
				x => (x as TItemView).RemoveSelfAndVisibleChildren(),
				() => ReFillFlatView());
		}

		private void ReFillFlatView()
		{
			// The clear happens outside the deferred scope, so it notifies at once; only the
			// re-adds of each top-level child run under DeferNotifications.
			FlatView.Clear();
			using ((FlatView as ObservableCollectionEx<TItemView>).DeferNotifications())
			{
				foreach (TItemView item in base.Children)
				{
					item.AddSelfAndVisibleChildren();
				}
			}
		}

		#endregion

		#region lookup

		protected LookupBase m_Lookup;


		public ContextTracker<KeyedSingletonActivityContext> SelectionContextTracker { get; private set; }

		private CompositeLookup m_SelectionLookup;

		private object m_SelectionLookupLock;

		private void InitializeLookupAndSelectionOptimization()
		{
			// Gets the lookup registered for this view model, supplying a new CompositeLookup as
			// the factory.
			m_Lookup = GlobalContext.LookupManager.GetLookup(
				this,
				_ => new CompositeLookup(),
				true);
			// Exposes the wrapped root model under the "ActiveDocument" key.
			m_Lookup.SetValue("ActiveDocument", base.WrappedItem);

			// On each selection-context change, the old selection lookup is detached immediately
			// and a new one is built through DelayedAction, keyed by the view name with a value of
			// 100.
			SelectionContextTracker = new ContextTracker<KeyedSingletonActivityContext>(
				ViewToViewModelAdapters.SelectableAdapterApplicationToken,
				() =>
				{
					if (m_SelectionLookup != null)
						m_Lookup.RemoveChild(m_SelectionLookup);

					DelayedAction.Add(base.ViewName + "_LookupManipulation", 100,
						() =>
						{
							// An item counts only if it is in the flat list, implements
							// ISelectable with IsSelected true, and also implements ILookup.
							IEnumerable<LookupBase> selectedItemLookups = FlatView.OfType<ISelectable>().Where(itemView => itemView.IsSelected).OfType<ILookup>().Select(itemView => itemView.Lookup);
							var selectedItemsLookup = new CompositeLookup();
							foreach (LookupBase lookupItem in selectedItemLookups)
							{
								selectedItemsLookup.AddChild(lookupItem);
							}
							// The new composite is stored before being attached so the next
							// selection change can find and remove it.
							lock (m_SelectionLookupLock)
							{
								m_SelectionLookup = selectedItemsLookup;
								m_Lookup.AddChild(m_SelectionLookup);
							}
						});
				});

			ContextsList.Add(this);
		}

		#endregion

		#region commands

		private void InitializeCommands()
		{
			// Both sort commands pass the parameter as a SortBase to the sorting helper, together
			// with m_UserSort as a SortUnion, and are always executable.
			CommandList.AddRange(new ICommand[]
			                     	{
			                     		new RoutedCommandModel<object>(
			                     			BaseCommands.Sort,
			                     			x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(m_UserSort as SortUnion, x as SortBase),
			                     			x => true),
				new RoutedCommandModel<object>(
			                     			BaseCommands.SortMultiselect,
			                     			x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(m_UserSort as SortUnion, x as SortBase),
			                     			x => true),
			                     		new RoutedCommandModel<object>(
			                     			BaseCommands.ClearFilterValues,
			                     			async x =>
			                     			{
			                     				// Expects the parameter to be a view of this type
			                     				// whose current filter is a TreeStructureFilterEx
			                     				// wrapping an AndFilter, and clears the value of
			                     				// each child filter.
			                     				foreach (RALROVO.ApplicationModel.View.Filtering.FilterBase filter in ((((x as FlatViewRootBase<TRootModel, TItemModel, TItemView>).m_CurrentFilter as TreeStructureFilterEx).Child as AndFilter).Children))
			                     				{
			                     					await CommandContext.Current.AttachConfigureAwait();
			                     					RALROVO.ApplicationModel.View.Filtering.Helper.ClearFilterValue(filter);
			                     				}
			                     			},
			                     			x =>
			                     			{
			                     				// Enabled only for a DataPointTableEditor whose flat
			                     				// list has items while its default view shows none,
			                     				// for example 12 items with 0 passing the filters.
			                     				if (!(x is DataPointTableEditor))
			                     					return false;
			                     				var flatView = (x as FlatViewRootBase<TRootModel, TItemModel, TItemView>).FlatView;
			                     				var collectionView = CollectionViewSource.GetDefaultView(flatView) as ListCollectionView;
			                     				return flatView.Count > 0 && collectionView.Count == 0;
			                     			}),
			                     	});
		}

		#endregion

		#region DataGrid-Settings

		public bool UseDataGridSettings { get; protected set; }
		public string DataGridSettingsKey { get; protected set; }

		protected void UpdateDataGridSession()
		{
			// Without a session, changed settings are not pushed anywhere.
			if (m_DataGridSession != null)
				m_DataGridSession.ChangeSettings(DataGridSettingsManager.Current.GetSettings(DataGridSettingsKey));
		}

		#endregion

		#region common filter & sort helpers

		protected ContainFilter<string> m_ContainFilter;

		/// <summary>
		/// this function should return null if no contain filter on a column should be used
		/// </summary>
		protected virtual string ContainFilterColumnKey
		{
			// The default of null means no column uses a contain filter.
			get { return null; }
		}

		private static Tuple<object, IViewModel> TranslateIDataItem(object itemView)
		{
			// Pairs the item's wrapped model with the item itself as an IViewModel.
			return new Tuple<object, IViewModel>((itemView as TItemView).WrappedItem, (IViewModel)(itemView as TItemView));
		}

		private void ExpandItem(TItemView item, bool expandByFilter)
		{
			// When filtering, a node is expanded if either the user or the filter flagged it;
			// otherwise only the user flag counts.
			var filterItem = (ITreeStructureFilterItem<object>)item;
			if (expandByFilter)
				item.SetIsExpandedInternal(filterItem.GetFlag_ExpandByUser() || filterItem.GetFlag_ExpandByFilter());
			else
				item.SetIsExpandedInternal(filterItem.GetFlag_ExpandByUser());
			// Recurses over a snapshot of Children, so changes to the collection during expansion
			// do not disturb the loop.
			foreach (var child in item.Children.ToArray())
			{
				var o = (TItemView)child;
				ExpandItem(o, expandByFilter);
			}
		}

		public void CollectionViewRefresh(bool modifyIsExpanded)
		{
			try
			{
				var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(FlatView);
				// A pending edit is cancelled first, because ListCollectionView refuses Refresh
				// while an item is being edited.
				if (collectionView.IsEditingItem && collectionView.CurrentEditItem is IEditableObject)
				{
					collectionView.CancelEdit();
					collectionView.CancelEdit();
				}

				collectionView.Refresh();

				// Expansion is reapplied only when requested and a contain filter exists, and it
				// starts only at items whose parent is not a tree filter item.
				if (modifyIsExpanded && m_ContainFilter != null)
				{
					using ((FlatView as ObservableCollectionEx<TItemView>).DeferNotifications())
					{
						foreach (var item in FlatView.ToArray())
						{
							if (!(item.ParentInfo.Parent is ITreeStructureFilterItem<IViewModel>))
								// expand node because it contains match
								ExpandItem(item, m_ContainFilter.FilterValue.Value.IsValid);
						}
					}
				}
			}
			catch (Exception) { }
		}

		#endregion

		private DataGridSession m_DataGridSession;

		/// <summary>
		/// The session is nulled after disposal so a repeated call skips it.
		/// </summary>
		public virtual void Dispose()
		{
			// we are called multiple times. for intellisense tab-switching
			// and possibly on editor close
			if (m_DataGridSession != null)
			{
				m_DataGridSession.Dispose();
				m_DataGridSession = null;
			}

			GlobalContext.LookupManager.UIContextLookup.RemoveChild(m_Lookup);
			if(m_Subscription_FilterSort_PropertyChanged != null)
				m_Subscription_FilterSort_PropertyChanged.Dispose();
		}

		protected override void OnFocused()
		{
			// Each focus adds the lookup to the UI context lookup; Dispose removes it.
			GlobalContext.LookupManager.UIContextLookup.AddChild(m_Lookup);
		}

		/// <summary>
		/// Read by ClearFilterValues, which expects a TreeStructureFilterEx here.
		/// </summary>
		protected RALROVO.ApplicationModel.View.Filtering.FilterBase m_CurrentFilter;
		protected SortBase m_CurrentSort;
		/// <summary>
		/// Passed as a SortUnion to the sort commands.
		/// </summary>
		protected SortBase m_UserSort;
		private IDisposable m_Subscription_FilterSort_PropertyChanged;

	}
}
