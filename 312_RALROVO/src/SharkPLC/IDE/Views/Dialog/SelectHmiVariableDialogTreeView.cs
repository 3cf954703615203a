/*
 * A variable-selection dialog tree built on SelectVariableDialogBaseTreeView. On construction it
 * either expands the ancestors of a preselected item or replays a name path saved from an earlier
 * dialog that shared the same save key, and marks the final item to be focused and selected once
 * loaded. Filter and sort property changes schedule delayed refreshes of the flat collection view;
 * a filter refresh also recomputes each node's expansion from its user and filter flags. Item
 * visibility combines an optional caller predicate, whose results are cached on each wrapper, with
 * rules for global variables nested under programs. Disposal releases the column session,
 * subscriptions and handlers.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.SelectVariableDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using RALROVO.SharkPLC.Compiler.STLib;
using DialogVariableView = RALROVO.SharkPLC.IDE.Views.SelectVariableDialog.DialogVariableView;
using RALROVO.ApplicationModel.View.Sorting;
using System.Windows;
using System.ComponentModel;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public partial class SelectHmiVariableDialogTreeView : SelectVariableDialogBaseTreeView
	{
		#region Constants

		private const string DataGridSessionKey = "SelectHmiVariableDialog";
		/// <summary>
		/// Keys for DelayedAction, so filter refreshes and sort refreshes are scheduled under
		/// separate names.
		/// </summary>
		private const string FilterDelayedActionKey = "SelectHmiVariableDialog_FlatView_Refresh_Filter";
		private const string SortDelayedActionKey = "SelectHmiVariableDialog_FlatView_Refresh_Sort";

		#endregion

		#region Fields

		/// <summary>
		/// Static, so saved paths outlive each dialog and are shared by every instance. Each value
		/// holds the item names from the first level below the root down to the chosen item, as
		/// written by SavePath and replayed by DoPreselection.
		/// </summary>
		private static Dictionary<ItemReference, string[]> m_SavePaths = new Dictionary<ItemReference, string[]>();

		private IObservableEnumerable<SimpleDataGridColumnRules> m_CurrentRules = null;

		private FilterBase m_TreeFilter = null;
		private bool m_IsUserFiltering = false;
		/// <summary>
		/// Static: the last InsertIn choice carries over to later dialogs. It is written only by
		/// dialogs constructed with canInsertIn set.
		/// </summary>
		private static bool? m_LastInsertInState = null;
		private ItemReference m_SaveItem = null;
		private bool m_CanInsertIn = false;
		private bool m_InsertIn = false;
		/// <summary>
		/// Held weakly so this view does not keep the target item alive; the getters return null
		/// once it has been collected.
		/// </summary>
		private WeakReference<object> m_SetFocusOnLoad = null;
		private WeakReference<object> m_SetSelectOnLoad = null;
		private Func<IDialogItemWrapper, bool> m_VisibilityFilter = null;

		private DataGridSession m_DataGridSession = null;
		private IDisposable m_ColumnsSubscription = null;
		private IDisposable m_ColumnsDisposable = null;

		private bool m_IsInDevice = false;

		#endregion

		#region Properties

		public FilterBase CurrentFilter { get; protected set; } = null;
		public SortBase CurrentSort { get; protected set; } = null;
		public SortUnion UserSort { get; protected set; } = null;

		public bool CanInsertIn => m_CanInsertIn;
		public bool InsertIn
		{
			get { return m_InsertIn; }
			set
			{
				DoPropertyChange(ref m_InsertIn, nameof(InsertIn), value);
				// The choice is remembered only when insert-in is allowed, so a dialog without
				// that option never overwrites the stored state.
				if (m_CanInsertIn)
				{
					m_LastInsertInState = value;
				}
			}
		}

		public object SetFocusOnLoad
		{
			get
			{
				if (m_SetFocusOnLoad != null && m_SetFocusOnLoad.TryGetTarget(out object result))
				{
					return result;
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					m_SetFocusOnLoad = new WeakReference<object>(value);
				}
				else
				{
					m_SetFocusOnLoad = null;
				}
				RaisePropertyChanged(nameof(SetFocusOnLoad));
			}
		}

		public object SetSelectOnLoad
		{
			get
			{
				if (m_SetSelectOnLoad != null && m_SetSelectOnLoad.TryGetTarget(out object result))
				{
					return result;
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					m_SetSelectOnLoad = new WeakReference<object>(value);
				}
				else
				{
					m_SetSelectOnLoad = null;
				}
				RaisePropertyChanged(nameof(SetSelectOnLoad));
			}
		}

		#endregion

		#region Contruction

		public SelectHmiVariableDialogTreeView
		(
			IEnumerable<IDialogItemWrapper> rootVariables,
			IDialogItemWrapper preselectedVariable,
			DataGridSelectionMode selectionMode,
			ItemReference saveRefer = null,
			bool canInsertIn = false,
			Func<IDialogItemWrapper, bool> visibilityFilter = null
		)
		: base(rootVariables, preselectedVariable, selectionMode)
		{
			m_SaveItem = saveRefer;
			m_VisibilityFilter = visibilityFilter;

			m_CanInsertIn = canInsertIn;
			if (m_CanInsertIn)
			{
				// Restores the previous dialog's choice; with no earlier choice it defaults to
				// false.
				InsertIn = m_LastInsertInState ?? false;
			}

			// Runs after the base constructor has built Children, which both preselection branches
			// search.
			DoPreselection(preselectedVariable);
		}

		/// <summary>
		/// With no preselection, the path saved under m_SaveItem is replayed by name, and the walk
		/// stops silently at the first missing name. For example, ["P1","X"] expands P1 found in
		/// Children and marks X among P1's children. With no saved entry, nothing is selected.
		/// </summary>
		private void DoPreselection(IDialogItemWrapper preselectedVariable)
		{
			if (preselectedVariable == null)
			{
				if (m_SaveItem == null)
				{
					return;
				}

				if (m_SavePaths.TryGetValue(m_SaveItem, out string[] path))
				{
					IEnumerable<DialogVariableView> children = Children;

					for (int i = 0; i < path.Length; i++)
					{
						string part = path[i];
						DialogVariableView child = children.FirstOrDefault(searched => searched.Name == part);

						if (child == null)
						{
							return;
						}

						if (i < path.Length - 1)
						{
							if (!child.IsExpanded)
							{
								child.SetIsExpandedInternal(true);
							}
							children = child.Children.OfType<DialogVariableView>();
						}
						else
						{
							SetFocusOnLoad = child;
							SetSelectOnLoad = child;
						}
					}
					return;
				}
			}
            else
            {
				// Collects only the ancestors, nearest first. For X under P2 under P1 under Root,
				// this gives [P2,P1,Root], reversed to [Root,P1,P2].
				List<IDialogItemWrapper> path = new List<IDialogItemWrapper>();
				for (IDialogItemWrapper toAdd = preselectedVariable; toAdd.Parent != null; toAdd = toAdd.Parent)
				{
					path.Add(toAdd.Parent);
				}
				path.Reverse();

				IEnumerable<DialogVariableView> children = Children;
				// Skip(1) drops the topmost ancestor, so Children is searched for the second
				// level. In the example, P1 is found in Children, then P2 in P1's children, then X
				// in P2's children. An item with at most one ancestor is searched directly in
				// Children.
				foreach (IDialogItemWrapper toExpand in path.Skip(1))
				{
					DialogVariableView child = children.FirstOrDefault(searched => searched.WrappedItem == toExpand);
					if (child == null)
					{
						return;
					}
					if (!child.IsExpanded)
					{
						child.SetIsExpandedInternal(true);
					}
					children = child.Children.OfType<DialogVariableView>();
				}

				DialogVariableView selectedChild = children.FirstOrDefault(searched => searched.WrappedItem == preselectedVariable);
				if (selectedChild != null)
				{
					SetFocusOnLoad = selectedChild;
					SetSelectOnLoad = selectedChild;
				}
			}
		}

		#endregion

		#region InitializeCommands

		protected override void InitializeCommands()
		{
			base.InitializeCommands();

			// Both commands are always executable and apply the passed SortBase, if any, to
			// UserSort.
			CommandList.AddRange(
				new RoutedCommandModel<object>(
					BaseCommands.Sort,
					x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(this.UserSort, x as SortBase),
					x => true),
				new RoutedCommandModel<object>(
					BaseCommands.SortMultiselect,
					x => RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(this.UserSort, x as SortBase),
					x => true)
			);
		}

		#endregion

		#region Vytvaření

		/// <summary>
		/// Handlers are detached before CurrentFilter and CurrentSort are cleared, so the old
		/// instances can no longer schedule refreshes.
		/// </summary>
		private void CleanupColumnData()
		{
			if (m_DataGridSession != null)
			{
				m_DataGridSession.Dispose();
				m_DataGridSession = null;
			}

			if (m_ColumnsDisposable != null)
			{
				m_ColumnsDisposable.Dispose();
				m_ColumnsDisposable = null;
			}

			if (m_ColumnsSubscription != null)
			{
				m_ColumnsSubscription.Dispose();
				m_ColumnsSubscription = null;
			}

			if (CurrentFilter != null)
			{
				CurrentFilter.PropertyChanged -= OnCurrentFilterPropertyChanged;
			}
			if (CurrentSort != null)
			{
				CurrentSort.PropertyChanged -= OnCurrentSortPropertyChanged;
			}

			FilterBase composed = m_TreeFilter;
			// Clears m_TreeFilter only if it still holds the instance read just above.
			Interlocked.CompareExchange(ref m_TreeFilter, null, composed);

			CurrentFilter = null;
			CurrentSort = null;
			UserSort = null;
		}

		#region SortCommands

		private void OnCurrentSortPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A sort change refreshes the view without changing expansion state.
			DelayedAction.Add(SortDelayedActionKey, 300, () =>
				CollectionViewRefresh(false));
		}

		#endregion

		#region FilterCommands

		private void OnCurrentFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			FilterBase composed = m_TreeFilter;
			if (composed == null)
			{
				return;
			}

			// The flag is stored in m_IsUserFiltering for FilterViews and also captured by value
			// for the delayed refresh.
			var isFiltering = m_IsUserFiltering = RALROVO.ApplicationModel.View.Filtering.Helper.AnyChildIsFiletring(composed);

			DelayedAction.Add(FilterDelayedActionKey, 300, () =>
				CollectionViewRefresh(true, isFiltering));
		}
		#endregion

		#endregion

		/// <summary>
		/// Re-checks m_IsDisposed after Refresh, so the expansion pass is skipped on a view
		/// disposed in the meantime. An OperationCanceledException from the refresh is ignored.
		/// </summary>
		private void CollectionViewRefresh(bool modifyIsExpanded, bool isUserFiltering = false)
		{
			if (m_IsDisposed)
			{
				return;
			}

			try
			{
				// Assumes the default view of FlatView is a ListCollectionView; any other view
				// type makes this cast throw.
				ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(FlatView);

				view.Refresh();

				if (m_IsDisposed)
				{
					return;
				}

				if (modifyIsExpanded)
				{
					    // Notifications are deferred while every node's expansion is reset, and
					    // flushed once the using block ends.
					    using (FlatView.DeferNotifications())
					    {
						    // Iterates a snapshot, so expansion changes to the collection cannot
						    // break the enumeration.
						    foreach (DialogVariableView child in Children.ToArray())
						    {
							    SetIsExpandedOnSelfAndChildren(child, isUserFiltering);
						    }
					    }
				}

				if (isUserFiltering && view.Count == 0)
				{
					// An active user filter that leaves the view empty makes WPF re-query command
					// availability.
					System.Windows.Input.CommandManager.InvalidateRequerySuggested();
				}
			}
			catch (OperationCanceledException)
			{

			}
		}

		/// <summary>
		/// Under a user filter, a node is expanded if either the user or the filter flagged it.
		/// Otherwise, only the user flag counts. The rule is applied recursively to the whole
		/// subtree.
		/// </summary>
		private void SetIsExpandedOnSelfAndChildren(DialogVariableView itemView, bool isUserFilter)
		{
			if (isUserFilter)
			{
				itemView.SetIsExpandedInternal(
					(itemView.GetFlag_ExpandByUser() || itemView.GetFlag_ExpandByFilter()));
			}
			else
			{
				itemView.SetIsExpandedInternal(
					itemView.GetFlag_ExpandByUser());
			}

			foreach (DialogVariableView child in itemView.Children.ToArray())
			{
				SetIsExpandedOnSelfAndChildren(child, isUserFilter);
			}
		}

		#region Filter

		/// <summary>
		/// Non-view objects are rejected. Dummy wrappers pass only when autoAcceptDummy is set,
		/// ahead of the predicate.
		/// </summary>
		private bool FilterViews(object x, bool autoAcceptDummy)
		{
			if (!(x is DialogVariableView view))
			{
				return false;
			}

			if (autoAcceptDummy && view.WrappedItem is DummyWrapper)
			{
				return true;
			}

			if (m_VisibilityFilter != null && !GetCreateIsVisibleFromFilter(view.WrappedItem, m_VisibilityFilter))
			{
				return false;
			}

			// A global library element or global data-source variable with no program ancestor
			// (the item itself included) is always visible. Under a program it counts as
			// program-only.
			if (m_IsInDevice)
			{
				bool isProgramOnly = false;

				if (view.WrappedItem is IDialogItemWrapperWithLibraryElement libitem &&
					libitem.Element.IsGlobVar())
				{
					IDialogItemWrapper parent = view.WrappedItem;
					while (parent != null)
					{
						if (parent is ProgramWrapper)
						{
							break;
						}
						parent = parent.Parent;
					}
					if (parent == null)
					{
						return true;
					}
					isProgramOnly = true;
				}

				if (view.WrappedItem is IDialogItemWrapperWithDataSourceVariable wrapper &&
					wrapper.Kind == Variable.Kind.Global)
				{
					IDialogItemWrapper parent = view.WrappedItem;
					while (parent != null)
					{
						if (parent is DataSourceProgramWrapper)
						{
							break;
						}
						parent = parent.Parent;
					}
					if (parent == null)
					{
						return true;
					}
					isProgramOnly = true;
				}

				// Program-only items are hidden only while a user filter is active. All other
				// items that reach this point are shown.
				return !isProgramOnly || !m_IsUserFiltering;
			}
			return true;
		}

		/// <summary>
		/// Memoized in item.VisibilityFilterCache. Once set, the cached value is returned whatever
		/// predicate is passed later. A structured item that fails the predicate is still visible
		/// if any descendant passes, and the descendant scan stops at the first match.
		/// </summary>
		private bool GetCreateIsVisibleFromFilter(IDialogItemWrapper item, Func<IDialogItemWrapper, bool> predicate)
		{
			bool? childrenResult = item.VisibilityFilterCache;

			if (childrenResult == null)
			{
				childrenResult = predicate(item);
				if (childrenResult == false && item is IDialogItemWrapperWithChildren itemWithChildren && itemWithChildren.IsStructured)
				{
					foreach (IDialogItemWrapper child in itemWithChildren.Children)
					{
						if (GetCreateIsVisibleFromFilter(child, predicate))
						{
							childrenResult = true;
							break;
						}
					}
				}
				item.VisibilityFilterCache = childrenResult;
			}

			return childrenResult.Value;
		}

		#endregion

		#region Create Views

		protected override DialogVariableView TransformToView(IDialogItemWrapper model)
		{
			// Views come from ViewsManager under the "DialogVariableView" key rather than being
			// constructed here.
			return ViewsManager.GetView<DialogVariableView>("DialogVariableView", model);
		}

		#endregion

		#region Save Path
		internal void SavePath(IDialogItemWrapper result)
		{
			if (m_SaveItem == null || result == null)
			{
				return;
			}
			List<IDialogItemWrapper> path = new List<IDialogItemWrapper>();
			// Collects the item and all its ancestors, nearest first.
			for (IDialogItemWrapper parent = result; parent != null; parent = parent.Parent)
			{
				path.Add(parent);
			}
			// Drops the topmost ancestor, matching DoPreselection, which starts at Children. For X
			// under P1 under Root: [X,P1,Root] becomes [P1,X], stored as names.
			path.RemoveAt(path.Count - 1);
			path.Reverse();
			m_SavePaths[m_SaveItem] = path.Select(way => way.Name).ToArray();
		}
		#endregion

		#region Dispose

		protected override void DisposeInternal()
		{
			// Base disposal runs first, then column data, filters and sorts are released and the
			// remaining references are cleared.
			base.DisposeInternal();
			this.CleanupColumnData();
			this.m_VisibilityFilter = null;
			this.m_CurrentRules = null;
			this.m_SetFocusOnLoad = null;
			this.m_SetSelectOnLoad = null;
		}

		#endregion
	}
}
