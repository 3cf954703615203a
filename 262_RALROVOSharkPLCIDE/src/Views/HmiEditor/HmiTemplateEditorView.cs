/*
 * Edits an HMI text template as a tree of menu entries, shown through a flat list view model with
 * four filterable, sortable columns. The constructor builds the column rules, the root and flat
 * view collections, the commands, a composite lookup and two floodgates, then registers the editor
 * with the deploy-platform manager. Selection changes published under the lookup's "ISelectable"
 * key pass through LookupUpdateHelper to LookupUpdateHelperDelegate. Preview requests pass through
 * HmiPreviewHelper to _UpdateHmiPreview, which feeds an HmiEditorPreviewView found in the global
 * lookup. Paste, drop and move operations hand off to the root entry view or to a sibling view
 * found in FlatView, and Dispose undoes the lookup, registration and subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Core;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
	public partial class HmiTemplateEditorView : ListViewModelBase<HmiTextMenuEntryView>, IFlatListView<HmiTextMenuEntryView>, IDeployPlatformSensitiveEditor, IActivable, IColumnProvider, ILocallyCommandable, ISelectable, ICopyPaste, IDragAndDropScrollable, ICommandable, IHmiDropTarget, IDisposable
	{
		/// <summary>
		/// Each rule pairs a contains-filter on one string property of HmiTextMenuEntryView with a
		/// comparison key named after that property and a display priority.
		/// </summary>
		private ResourceColumnDataGridRules ColumnRules_FormatForLcd;
		private ResourceColumnDataGridRules ColumnRules_Variable;
		private ResourceColumnDataGridRules ColumnRules_TextGadgetType;
		private ResourceColumnDataGridRules ColumnRules_Plc;
		/// <summary>
		/// Array order here is the order in which GetColumns returns the columns.
		/// </summary>
		private ResourceColumnDataGridRules[] m_ColumnRules;

		public const string DefaultViewKey = "HMI_TEMPLATE_EDITOR_VIEW";
        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }
		/// <summary>
		/// Builds new DataGridColumn objects on every call. The row mapper hands the row itself
		/// back as the view model with a null first item, and only Item1 of each CreateColumn
		/// result is kept.
		/// </summary>
		public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
		{
			return m_ColumnRules.Select(c => c.CreateColumn(view, r => Tuple.Create<object, IViewModel>(null, (IViewModel)r)).Item1).ToArray().AsObservable(false);
		}

		/// <summary>
		/// The default view over FlatView must be a ListCollectionView, as the cast requires; the
		/// refresh is requested with a delay of 200.
		/// </summary>
		public void IssueViewCollRefresh()
		{
			((ListCollectionView)CollectionViewSource.GetDefaultView(this.FlatView)).DelayedRefresh(200);
		}

		public IObservableList<HmiTextMenuEntryView> FlatView { get; private set; }

		/// <summary>
		/// The constructor sets up the column rules itself; no part adds more columns.
		/// </summary>
		partial void InitializeColumns();

		/// <summary>
		/// Runs once, before the first instance, so entry views can be resolved for
		/// HmiTextMenuEntry models under the given key.
		/// </summary>
		static HmiTemplateEditorView()
		{
			ViewsManager.RegisterView<HmiTextMenuEntry, HmiTextMenuEntryView>("HMI_TEMPLATE_EDITOR_TEXT_ENTRY_VIEW", null, true);
		}

		/// <summary>
		/// Order matters: m_LookupLock must exist before anything that locks it, m_Template before
		/// InitChildren reads its root entry, and the floodgates before the lookup subscription
		/// forwards selections into LookupUpdateHelper.
		/// </summary>
		public HmiTemplateEditorView(HmiTextTemplate template) : base(true)
		{
			// Priorities fall in array order: 600, 400, 300, 200.
			ColumnRules_FormatForLcd = new ResourceColumnDataGridRules("HmiTemplateEditorView_FormatForLcd")
			{
				Filter = ContainFilter.Create<string>(entry => ((entry as HmiTextMenuEntryView).FormatForLcd, true), null),
				ComparisonKey = Tuple.Create<string>("FormatForLcd"),
				Priority = 600
			};
			ColumnRules_Variable = new ResourceColumnDataGridRules("HmiTemplateEditorView_Variable")
			{
				Filter = ContainFilter.Create<string>(entry => ((entry as HmiTextMenuEntryView).Variable, true), null),
				ComparisonKey = Tuple.Create<string>("Variable"),
				Priority = 400
			};
			ColumnRules_TextGadgetType = new ResourceColumnDataGridRules("HmiTemplateEditorView_TextGadgetType")
			{
				Filter = ContainFilter.Create<string>(entry => ((entry as HmiTextMenuEntryView).TextGadgetType, true), null),
				ComparisonKey = Tuple.Create<string>("TextGadgetType"),
				Priority = 300
			};
			ColumnRules_Plc = new ResourceColumnDataGridRules("HmiTemplateEditorView_Plc")
			{
				Filter = ContainFilter.Create<string>(entry => ((entry as HmiTextMenuEntryView).Plc, true), null),
				ComparisonKey = Tuple.Create<string>("Plc"),
				Priority = 200
			};
			m_ColumnRules = new ResourceColumnDataGridRules[] { ColumnRules_FormatForLcd, ColumnRules_Variable, ColumnRules_TextGadgetType, ColumnRules_Plc };
			m_LookupLock = new object();
			m_Template = template;
			// Enumerates the root entry's children once before any view is built; the result is
			// discarded.
			m_Template.RootMenuEntry.Children.Any();
			ParentInfo = new ParentInfo();
			InitializeFloodgates();
			InitializeTreeModelView();
			InitializeCommands();
			InitializeLookup();
            InitializeColumns();

			// Re-raises Name whenever the template's parent item changes its name; the
			// subscription is held so Dispose can release it.
			m_NameSubscription = template.ParentItem.AddPropertyChangedHandler((Action<Item>)(item => { RaisePropertyChanged("Name"); })
					, ItemProperties.NameProperty.Name);

			RegisterDeployPlatformEditor();
		}

		private ContextFloodgateForSingleItem<IEnumerable<object>> LookupUpdateHelper;

        /// <summary>
        /// Both floodgates track the same two contexts: DragAndDropContext, and the
        /// KeyedSingletonActivityContext keyed by the selectable-adapter token. The delegates
        /// passed here are what run when a value proceeds.
        /// </summary>
        private void InitializeFloodgates()
		{
			LookupUpdateHelper = new ContextFloodgateForSingleItem<IEnumerable<object>>(new Action<IEnumerable<object>>(LookupUpdateHelperDelegate));
			LookupUpdateHelper.TrackContext<DragAndDropContext>(null, null);
			LookupUpdateHelper.TrackContext<KeyedSingletonActivityContext>(ViewToViewModelAdapters.SelectableAdapterApplicationToken, null);
			HmiPreviewHelper = new ContextFloodgateForSingleItem<WeakReferenceKey<HmiTextMenuEntryView>>(new Action<WeakReferenceKey<HmiTextMenuEntryView>>(HmiPreviewHelperDelegate));
			HmiPreviewHelper.TrackContext<DragAndDropContext>(null, null);
			HmiPreviewHelper.TrackContext<KeyedSingletonActivityContext>(ViewToViewModelAdapters.SelectableAdapterApplicationToken, null);
		}

		/// <summary>
		/// The entry view is held by a weak key, so it may be gone by the time the floodgate
		/// proceeds. In that case the preview is updated as if nothing were selected.
		/// </summary>
		private void HmiPreviewHelperDelegate(WeakReferenceKey<HmiTextMenuEntryView> obj)
		{
			if (obj.IsAlive)
				_UpdateHmiPreview(obj.Target, true);
			else
				_UpdateHmiPreview(null, false);
		}

		/// <summary>
		/// Maps a selection to the lookup, inside one transaction. With no non-root entry and no
		/// Item, the template's item and this view are restored as selection and context. With a
		/// non-root entry plus an Item, both keys are emptied; any other mix leaves them as they
		/// are. Example: an empty selection restores them, while a selection of one Item changes
		/// nothing. Errors from SetValue are swallowed.
		/// </summary>
		private void LookupUpdateHelperDelegate(IEnumerable<object> selected)
		{
			// Read once into a local, because Dispose can set m_Lookup to null.
			var lkp = m_Lookup;
			if (selected == null || lkp == null)
				return;
			using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
			{
				var implicitSelected = selected.OfType<HmiTextMenuEntry>().Where(entry => !(entry is HmiTextRootMenuEntry)).FirstOrDefault();
				if (implicitSelected == null)
				{
					var selectedDocument = selected.OfType<Item>().FirstOrDefault();
					if (selectedDocument == null)
					{
						try { lkp.SetValue("ISelectable", new object[] { m_Template.ParentItem, this }); lkp.SetValue("IContext", new object[] { this }); }
						catch { }
					}
				}
				else if (selected.OfType<Item>().FirstOrDefault() != null)
				{
					try { lkp.SetValue("ISelectable", new object[] { }); lkp.SetValue("IContext", new object[] { }); }
					catch { }
				}
			}

			// Requests focus back whenever the selection holds no menu entry at all, root entries
			// included.
			if (!selected.OfType<HmiTextMenuEntry>().Any())
				ReclaimFocus = true;
		}

		/// <summary>
		/// Both collections are created before InitChildren adds to Children.
		/// </summary>
		private void InitializeTreeModelView()
		{
			FlatView = new ObservableCollectionImpl<HmiTextMenuEntryView>();
			Children = new ObservableCollectionImpl<HmiTextMenuEntryView>();
			InitChildren();
		}

		/// <summary>
		/// Children holds only the root view, so the loop runs once, for it.
		/// </summary>
		private void InitChildren()
		{
			var root = HmiTextMenuEntryView.GetView(m_Template.RootMenuEntry, this);
			Children.Add(root);
			foreach (var child in Children)
				child.AddSelfAndVisibleChildren(this);
		}

		/// <summary>
		/// ChangeSelectedVariableFromResults accepts only a Tuple&lt;int, int&gt;, whose first item
		/// is an index in GetFlattenedChildren order. ClearFilterValues clears every node of the
		/// current filter tree.
		/// </summary>
		private void InitializeCommands()
		{
			CommandList.AddRange(new ICommand[]
			{
				new RoutedCommandModel<object>(HmiEditorCommands.ChangeSelectedVariableFromResults,
					obj =>
					{
						var position = obj as Tuple<int, int>;
						ChangeSelectedEntry(position.Item1, position.Item2);
					},
					obj => obj != null && obj is Tuple<int, int>),
				new RoutedCommandModel<object>(BaseCommands.Expand,
					x => ExpandCommandsImplementation.ExpandImpl(x as IEnumerable, true),
					x => ExpandCommandsImplementation.CanExpandImpl(x as IEnumerable, true)),
				new RoutedCommandModel<object>(BaseCommands.Collapse,
					x => ExpandCommandsImplementation.ExpandImpl(x as IEnumerable, false),
					x => ExpandCommandsImplementation.CanExpandImpl(x as IEnumerable, false)),
				new RoutedCommandModel<object>(BaseCommands.ClearFilterValues,
					async x =>
					{
						var filter = CurrentFilter;
						if (filter == null)
							return;
						// Walks the filter tree, root included, and awaits each returned
						// CommandContext in turn, so the clears finish one after another.
						foreach (var child in RALROVO.ApplicationModel.View.Filtering.Helper.DescendantsAndSelf(filter))
						{
							var context = RALROVO.ApplicationModel.View.Filtering.Helper.ClearFilterValue(child) as CommandContext;
							if (context != null)
								await context.AttachConfigureAwait();
						}
					},
					x =>
					{
						// Enabled only when some filter is active and the filtered view shows no
						// rows at all.
						var filter = CurrentFilter;
						var isFiltering = filter != null && RALROVO.ApplicationModel.View.Filtering.Helper.AnyChildIsFiletring(filter);
						var collectionView = CollectionViewSource.GetDefaultView(FlatView) as ListCollectionView;
						return isFiltering && collectionView != null && !(collectionView.Count > 0);
					})
			});
		}

		/// <summary>
		/// Null when Children is empty, as after Dispose, or when its first item is not a root
		/// view; Paste and Drop check for this.
		/// </summary>
		public HmiTextRootMenuEntryView Root { get { return Children.FirstOrDefault() as HmiTextRootMenuEntryView; } }

		private bool m_ReclaimFocus;
		public bool ReclaimFocus { get { return m_ReclaimFocus; } set { DoPropertyChange<bool>(ref m_ReclaimFocus, "ReclaimFocus", value); } }


		/// <summary>
		/// Read from the template on first use and cached, so later changes to
		/// Template.TemplateType are not seen here.
		/// </summary>
		private HmiTemplateType? m_TemplateType;
		private HmiTemplateType TemplateType
		{
			get
			{
				if (m_TemplateType.HasValue)
					return m_TemplateType.Value;
				return (m_TemplateType = Template.TemplateType).Value;
			}
		}

		/// <summary>
		/// Kept current for bindings by the name subscription set up in the constructor.
		/// </summary>
		public string Name { get { return Definitions.ItemProperties.NameProperty.Get(m_Template.ParentItem); } }


		private BitmapSource m_Icon;
		/// <summary>
		/// Loaded from the pack URI on first read and cached in m_Icon afterwards.
		/// </summary>
		public BitmapSource Icon { get { if (m_Icon == null) m_Icon = RALROVO.Controls.Wpf.BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmiLcdMenuTemplate_16_enabled.png", BitmapCachingOptions.CommonAcrossModules, true); return m_Icon; } }

		#region ILocallyModifiable

		/// <summary>
		/// Locked whenever the default editing mode is not current; HasChange is always false.
		/// </summary>
		public bool IsLocked { get { return !EditingModes.Default.IsCurrent(); } }
		public bool HasChange { get { return false; } }

		#endregion
		HmiTextTemplate m_Template;
		public HmiTextTemplate Template { get { return m_Template; } }
		
		private bool m_ClearSelection;
		public bool ClearSelection { get { return m_ClearSelection; } set { DoPropertyChange(ref m_ClearSelection, "ClearSelection", value); } }

		object m_ScrollIntoView;
		/// <summary>
		/// Works as a one-shot request: a non-null value is set and announced, then reset to null
		/// and announced again. Reads therefore return null afterwards, and setting null only
		/// performs the reset.
		/// </summary>
		public object ScrollIntoView { get { return m_ScrollIntoView; } set { if (value != null) DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", value); DoPropertyChange(ref m_ScrollIntoView, "ScrollIntoView", null); } }

		#region OnFocused
		/// <summary>
		/// Attaching the lookup under the lock keeps it from racing with Dispose; after disposal it
		/// is not attached. The preview is then refreshed with no specific entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnFocused()
		{
			lock (m_LookupLock)
			{
				var lkp = m_Lookup;
				if (!m_IsDisposed && lkp != null)
					GlobalContext.LookupManager.UIContextLookup.AddChild(lkp);
			}
			UpdateHmiPreview(null, false);
		}

		private readonly object m_LookupLock;
		private LookupBase m_Lookup;
		private bool m_IsDisposed;
		/// <summary>
		/// Adds the commands assigned to the template's definition, then seeds ActiveDocument and
		/// ISelectable. Every later ISelectable change is forwarded to LookupUpdateHelper, which is
		/// checked for null because Dispose clears it.
		/// </summary>
		private void InitializeLookup()
		{
			CommandList.AddRange(
				from cmd in DefinitionManager.Current.GetDefinition(m_Template).AssignedCommands
				select cmd.GetCommandInstance(m_Template)
			);
			m_Lookup = GlobalContext.LookupManager.GetLookup<HmiTemplateEditorView, CompositeLookup>(this, x => new CompositeLookup(), true);
			m_Lookup.SetValue("ActiveDocument", m_Template);
			m_Lookup.SetValue("ISelectable", new object[] { m_Template.ParentItem, this });
			m_LookupSubscription = m_Lookup.Subscribe<object>("ISelectable", (selected, args) => { if (LookupUpdateHelper != null) LookupUpdateHelper.ProceedWhenPossible(selected); });
			ContextsList.Add(this);
		}

		public IParentInfo<object> ParentInfo { get; private set; }
		public object ViewManager { get; private set; }

		private IDisposable m_LookupSubscription;
		private IDisposable m_NameSubscription;

		#endregion

		#region Finalization and disposal

		/// <summary>
		/// Safe to call twice: the flag set under the lock makes a second call return early. The
		/// subscription goes first, so no selection update runs during teardown. The floodgates are
		/// nulled before the collections are cleared, and UpdateHmiPreview and the lookup handler
		/// both check for null.
		/// </summary>
		public void Dispose()
		{
			if (m_LookupSubscription != null)
			{
				m_LookupSubscription.Dispose();
				m_LookupSubscription = null;
			}

			lock (m_LookupLock)
			{
				if (m_IsDisposed)
					return;
				m_IsDisposed = true;
                var lkp = m_Lookup;
				if (lkp != null)
				{
					GlobalContext.LookupManager.UIContextLookup.RemoveChild(lkp);
					m_Lookup = null;
				}
			}
            UnregisterDeployPlatformEditor();

			foreach (var child in Children)
				child.ReleaseViews();
			HmiPreviewHelper = null;
			LookupUpdateHelper = null;

			Children.Clear();
			FlatView.Clear();

			// Clears whatever this editor last showed in the preview tool.
			var orgPrev = GetHmiPreviewView();
			if (orgPrev != null)
				orgPrev.UpdatePreview(null);
			if (m_NameSubscription != null)
			{
				m_NameSubscription.Dispose();
				m_NameSubscription = null;
			}
        }

		#endregion

		#region ICopyPaste

		/// <summary>
		/// Copying is not supported; CanCopy returns false, so callers that check first never reach
		/// this.
		/// </summary>
		public IRalrovoSerializable Copy()
		{
			throw new NotSupportedException();
		}

		public bool CanCopy()
		{
			return false;
		}

		/// <summary>
		/// Pasting always goes to the root view, which decides where the content lands.
		/// </summary>
		public void Paste(IRalrovoSerializable o)
		{
			var theRoot = Root;
			if (theRoot == null)
				return;

			theRoot.Paste(o);
		}

		public bool CanPaste(IRalrovoSerializable o)
		{
			var theRoot = Root;
			if (theRoot == null)
				return false;

			return theRoot.CanPaste(o);
		}

		#endregion

		#region IHmiDropTarget members

		/// <summary>
		/// Before targets the first top-level entry and After targets the last, read from the root
		/// model's Children; any other mode, or an empty template, drops Into the root. Example:
		/// with children [A, B], a Before drop calls A.Drop(Before), and with no children it calls
		/// root.Drop(Into).
		/// </summary>
		public void Drop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects, bool selectOnDrop)
		{
			var theRoot = Root;
			if (theRoot == null)
				return;
			HmiTextMenuEntry ttarget = null;

			if (dropMode == HmiDragAndDropMode.Before)
			{
				ttarget = theRoot.WrappedItem.Children.FirstOrDefault() as HmiTextMenuEntry;
			}
			else if (dropMode == HmiDragAndDropMode.After)
			{
				ttarget = theRoot.WrappedItem.Children.LastOrDefault() as HmiTextMenuEntry;
			}

			if (ttarget != null)
			{
				// Looks up the existing view for the model entry; no parent view is supplied.
				var target = HmiTextMenuEntryView.GetView(ttarget, null);
				if (target != null)
					target.Drop(dragged, dropMode, effects, selectOnDrop);
			}
			else
			{
				theRoot.Drop(dragged, HmiDragAndDropMode.Into, effects, selectOnDrop);
			}
		}

		/// <summary>
		/// Mirrors Drop, but picks the first or last candidate from the root view's FlatChildren.
		/// </summary>
		public bool CanDrop(IHmiDragSource[] dragged, HmiDragAndDropMode dropMode, DragDropEffects effects)
		{
			var theRoot = Root;
			if (theRoot == null)
				return false;
			HmiTextMenuEntryView target = null;

			if (dropMode == HmiDragAndDropMode.Before)
			{
				target = theRoot.FlatChildren.FirstOrDefault();
			}
			else if (dropMode == HmiDragAndDropMode.After)
			{
				target = theRoot.FlatChildren.LastOrDefault();
			}

			if (target != null)
				return target.CanDrop(dragged, dropMode, effects);
			else
				return theRoot.CanDrop(dragged, HmiDragAndDropMode.Into, effects);
		}

		#endregion

		#region GetFlattenedChildren

		/// <summary>
		/// Depth-first, pre-order, skipping the root itself. Example: root → [A → [A1], B] yields
		/// A, A1, B, so index 1 is A1.
		/// </summary>
		public static IEnumerable<HmiTextMenuEntry> GetFlattenedChildren(HmiTextMenuEntry sauce)
		{
			if (!(sauce is HmiTextRootMenuEntry))
				yield return sauce;

			foreach (var child in sauce.ChildrenEx)
				foreach (var entry in GetFlattenedChildren(child))
					yield return entry;
		}

		#endregion

		#region Change selected entry

		/// <summary>
		/// Builds the chain of ancestors from the target up through ParentEntry and reverses it,
		/// then matches each level against the views one level down. Only the last level is
		/// expanded, scrolled to and selected. An index out of range gives an empty chain, so only
		/// the deselection happens.
		/// </summary>
		private void ChangeSelectedEntry(int line, int column = -1)
		{
			DeselectAll();
			IEnumerable<IViewModel> parent = Children;
			var target = GetFlattenedChildren(Template.RootMenuEntry).ElementAtOrDefault(line);
			var parents = new List<HmiTextMenuEntry>();
			while (target != null)
			{
				parents.Add(target);
				target = target.ParentEntry;
			}
			parents.Reverse();

			HmiTextMenuEntryView furthestParent = null;
			for (int i = 0; i < parents.Count; i++)
			{
				var child = parent.OfType<HmiTextMenuEntryView>().Where(entry => Object.ReferenceEquals(entry.WrappedItem, parents[i])).FirstOrDefault();
				if (child != null)
				{
					// The last chain element is the target itself.
					if (i + 1 == parents.Count)
					{
						ExtendParentEntries(child, furthestParent);
						ScrollIntoView = child;
						if (child.IsActive)
							child.IsSelected = true;
						else
							child.SelectOnLoad = true;
					}

					// The outermost matched view bounds ExtendParentEntries, so expansion stops
					// there.
					if (furthestParent == null)
						furthestParent = child;
					// Descends one level for the next chain element.
					parent = child.SnapshotChildren();
				}
			}
		}
		#endregion

		#region Move (skip expanded children)
		/// <summary>
		/// Entries are sorted into template order first. The last entry's next same-depth sibling
		/// becomes the drop point. If that sibling lies under one of the selected entries, the drop
		/// goes after the next sibling of that selected ancestor instead.
		/// </summary>
		public void MoveDown(IEnumerable<HmiTextMenuEntryView> entries)
		{
			if (entries == null || !entries.Any())
				return;
			entries = entries.OrderBy(entry => entry.WrappedItem.GetIndexInTemplate()).ToList();

			//try to move them to the next entry with the same depth
			var _target = FindNextEntryInSameDepth(entries.Last(), false);

			if (_target != null)
			{
				//check if the found element is inside the selected entries
				HmiTextMenuEntryView target_parent = null;
				foreach (var parent in _target.Parents())
					if (entries.Contains(parent))
						target_parent = parent as HmiTextMenuEntryView;

				//if is not inside then just drop the entries on its position
				if (target_parent == null)
				{
					_target.Drop(entries.ToArray(), HmiDragAndDropMode.After, DragDropEffects.Move, true);
				}
				else
				{
					//find the next entry with the same depth
					_target = FindNextEntryInSameDepth(target_parent, false);
					//and drop them on its position if is possible
					if (_target != null)
						_target.Drop(entries.ToArray(), HmiDragAndDropMode.After, DragDropEffects.Move, true);
				}
			}
			else
			{
				//if there is not any next entry then just move the last group of selected entries except the first member
				//of this group one position back and drop the entries to its position
				var skipped = new List<HmiTextMenuEntryView>(entries.Reverse().Take(1));
				// Walks upward over siblings that are themselves selected, collecting them in
				// skipped; the first unselected one becomes the target. Example: siblings [A, B,
				// C] with A and C selected: skipped = [C], B is unselected, so A is dropped after
				// B, giving B, A, C.
				while (true)
				{
					var target = FindNextEntryInSameDepth(skipped.Last(), true);
					if (entries.Contains(target))
					{
						skipped.Add(target);
						continue;
					}
					// Kept in document order so the dropped block keeps its original
					// order after the target.
					var rescueEntries = entries.Except(skipped).ToArray();
					if (rescueEntries.Any() && target != null)
						target.Drop(rescueEntries, HmiDragAndDropMode.After, DragDropEffects.Move, true);
					break;
				}
			}
		}

		/// <summary>
		/// Mirror of MoveDown: the first entry's previous same-depth sibling is the target, and the
		/// whole block drops before it.
		/// </summary>
		public void MoveUp(IEnumerable<HmiTextMenuEntryView> entries)
		{
			entries = entries.OrderBy(entry => entry.WrappedItem.GetIndexInTemplate()).ToList();
			var _target = FindNextEntryInSameDepth(entries.First(), true);
			if (_target != null)
			{
				_target.Drop(entries.ToArray(), HmiDragAndDropMode.Before, DragDropEffects.Move, true);
				return;
			}

			//see MoveDown
			var skipped = new List<HmiTextMenuEntryView>(entries.Take(1));
			// Example: siblings [A, B, C] with A and C selected: skipped = [A], B is unselected,
			// so C is dropped before B, giving A, C, B.
			while (true)
			{
				var target = FindNextEntryInSameDepth(skipped.Last(), false);
				if (entries.Contains(target))
				{
					skipped.Add(target);
					continue;
				}
				var rescueEntries = entries.Except(skipped).ToArray();
				if (rescueEntries.Any() && target != null)
					target.Drop(rescueEntries, HmiDragAndDropMode.Before, DragDropEffects.Move, true);
				break;
			}
		}

		/// <summary>
		/// The entry above the first selected one is its previous sibling, or its parent if it has
		/// none. If that entry accepts children, every selected entry not already its child is
		/// dropped into it. Example: with [A, B] and B selected, B becomes a child of A.
		/// </summary>
		public void MoveIn(IEnumerable<HmiTextMenuEntryView> entries)
		{
			entries = entries.OrderBy(entry => entry.WrappedItem.GetIndexInTemplate()).ToList();
			var upperEntry = FindNextEntry(entries.First(), true);
			if (upperEntry != null && upperEntry.WrappedItem.CanAddChildren)
			{
				entries = entries.Where(view => !Object.ReferenceEquals(view.WrappedItem.ParentEntry, upperEntry.WrappedItem));
				if (entries.Any())
					upperEntry.Drop(entries.ToArray(), HmiDragAndDropMode.Into, DragDropEffects.Move, true);
			}
		}

		/// <summary>
		/// With onlyHigher the target is the first entry's parent. Entries that are already
		/// siblings of that parent are left alone, and the rest are placed right after it. Example:
		/// P → [C] with C selected moves C to follow P.
		/// </summary>
		public void MoveOut(IEnumerable<HmiTextMenuEntryView> entries)
		{
			entries = entries.OrderBy(entry => entry.WrappedItem.GetIndexInTemplate()).ToList();
			var upperEntry = FindNextEntry(entries.First(), true, true);
			if (upperEntry != null)
			{
				entries = entries.Where(view => !Object.ReferenceEquals(view.WrappedItem.ParentEntry, upperEntry.WrappedItem.ParentEntry));
				if (entries.Any())
					upperEntry.Drop(entries.ToArray(), HmiDragAndDropMode.After, DragDropEffects.Move, true);
			}
		}

		/// <summary>
		/// Recurses up to the top before expanding, so outer ancestors expand first. Recursion
		/// stops at furthestAncestor or at an entry with no parent view.
		/// </summary>
		private void ExtendParentEntries(HmiTextMenuEntryView target, HmiTextMenuEntryView furthestAncestor)
		{
			if (Object.ReferenceEquals(target, furthestAncestor) || target.ParentEntryView == null)
				return;
			ExtendParentEntries(target.ParentEntryView, furthestAncestor);
			if (target.ParentEntryView.IsExpandable && !target.ParentEntryView.IsExpanded)
			{
				ScrollIntoView = target.ParentEntryView;
				target.ParentEntryView.IsExpanded = true;
			}
		}
		#endregion

		#region Move support functions
		/// <summary>
		/// Navigates the model's Parent and Children lists, then maps the result back to a view in
		/// FlatView; it returns null if that view is not in FlatView. Going up, it takes the
		/// previous sibling, or the parent when none exists or onlyHigher is set. Going down, it
		/// takes the next sibling, or steps to the parent's list.
		/// </summary>
		private HmiTextMenuEntryView FindNextEntry(HmiTextMenuEntryView current, bool dirUp, bool onlyHigher = false)
		{
			var item = current.WrappedItem as HmiTextMenuEntry;
			HmiTextMenuEntry target = null;
            var parent = item.Parent as HmiTextMenuEntry;
			if (item != null && parent != null)
			{
				var index = parent.Children.IndexOf(item);
				if (dirUp)
				{
					target = parent.Children.ElementAtOrDefault(index - 1) as HmiTextMenuEntry;
					if (target == null || onlyHigher)
						target = item.Parent as HmiTextMenuEntry;
				}
				else
				{
					target = parent.Children.ElementAtOrDefault(index + 1) as HmiTextMenuEntry;
					if ((target == null || onlyHigher) && parent.Parent is HmiTextMenuEntry)
					{
						parent = parent.Parent as HmiTextMenuEntry;
						index = parent.Children.IndexOf(target.Parent) + 1;
						target = parent.Children.ElementAtOrDefault(index) as HmiTextMenuEntry;
					}
				}
				if (target != null)
					return FlatView.FirstOrDefault(view => Object.ReferenceEquals(view.WrappedItem, target));
			}
			return null;
		}

		/// <summary>
		/// Candidates share VisualDepth and ParentEntryView with current, and the nearest one by
		/// AbsoluteOrder in the given direction wins. Example: current at order 5 with siblings at
		/// 2 and 4, moving up, returns the one at 4.
		/// </summary>
		private HmiTextMenuEntryView FindNextEntryInSameDepth(HmiTextMenuEntryView current, bool dirUp)
		{
			var targets = FlatView.Where(vif => !Object.ReferenceEquals(vif, current) && vif.VisualDepth == current.VisualDepth);
			targets = targets.Where(vif => Object.ReferenceEquals(vif.ParentEntryView, current.ParentEntryView));
			if (dirUp)
				targets = targets.Where(vif => vif.AbsoluteOrder < current.AbsoluteOrder).OrderBy(vif => current.AbsoluteOrder - vif.AbsoluteOrder);
			else
				targets = targets.Where(vif => vif.AbsoluteOrder > current.AbsoluteOrder).OrderBy(vif => vif.AbsoluteOrder - current.AbsoluteOrder);
			return targets.FirstOrDefault();
		}

		#endregion

		#region DeselectAll
		/// <summary>
		/// Only sets the flag for the view to act on; nothing here resets it.
		/// </summary>
		public void DeselectAll()
		{
			ClearSelection = true;
		}
		#endregion

		#region Other functions

		/// <summary>
		/// The preview tool is found in the global lookup under "CoolToolView"; null when none is
		/// open.
		/// </summary>
		private HmiEditorPreviewView GetHmiPreviewView()
		{
			return (GlobalContext.LookupManager.GlobalLookup["CoolToolView"] as IEnumerable<object>).OfType<HmiEditorPreviewView>().FirstOrDefault();
		}
		#endregion

		#region UpdateHmiPreview
		ContextFloodgateForSingleItem<WeakReferenceKey<HmiTextMenuEntryView>> HmiPreviewHelper;

		/// <summary>
		/// A no-op after Dispose. With state true the view is queued as a weak key; otherwise the
		/// parameterless ProceedWhenPossible is called.
		/// </summary>
		public void UpdateHmiPreview(HmiTextMenuEntryView view, bool state)
		{
			if (HmiPreviewHelper == null)
				return;
			if (state)
				HmiPreviewHelper.ProceedWhenPossible(WeakExtensions.AsWeakKey(view));
			else
				HmiPreviewHelper.ProceedWhenPossible();
		}

		/// <summary>
		/// Only PlcText and TerminalText templates get preview data; other types clear the preview.
		/// Null data leaves the preview as it was.
		/// </summary>
		private void _UpdateHmiPreview(HmiTextMenuEntryView view, bool wasSelected)
		{
			var preview = GetHmiPreviewView();
			if (preview != null)
			{
				if (TemplateType == HmiTemplateType.PlcText || TemplateType == HmiTemplateType.TerminalText)
				{
					var data = CreatePreviewData(view, wasSelected, TemplateType == HmiTemplateType.PlcText ? Template.AssociatedPlc : Template.AssociatedTerminal);
					if (data != null)
						preview.UpdatePreview(data);
				}
				else
				{
					preview.UpdatePreview(null);
				}
			}
		}

		/// <summary>
		/// Uses the given view when it is selected. Otherwise it uses the last other selected view
		/// in FlatView order, and returns null if there is none.
		/// </summary>
		private HmiTextPreviewUpdateData CreatePreviewData(HmiTextMenuEntryView view, bool isSelected, ItemReference target)
		{
			HmiTextMenuEntryView wanted = null;
			if (view != null & isSelected)
				wanted = view;
			else
				wanted = FlatView.LastOrDefault(vif => !Object.ReferenceEquals(vif, view) && vif.IsSelected);
			if (wanted != null)
				return HmiTextPreviewUpdateData.Create(wanted.WrappedItem, this);
			return null;
		}
		#endregion

		#region ASCII editor
		/// <summary>
		/// The associated element is taken only when AssociatedReference is an ItemReference;
		/// otherwise null is registered.
		/// </summary>
		private void RegisterDeployPlatformEditor()
		{
			var associatedItem = (Template.AssociatedReference is ItemReference tref) ? tref.Element : null;
			EditorRegistrationParameters parms = new EditorRegistrationParameters(this, 
				ResolutionBehaviour.RedrivePointerRelatedStuff, true, true, associatedItem, null);
			DeployPlatformsManager.Current.RegisterEditor(parms);
		}

		/// <summary>
		/// Called from Dispose to match the registration made in the constructor.
		/// </summary>
		void UnregisterDeployPlatformEditor()
		{
			DeployPlatformsManager.Current.DeregisterEditor(this);
		}
		#endregion
	}
}
