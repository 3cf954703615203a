/*
 * Keeps a list of gadget views in step with the HMI page model's gadget collection, exposes page
 * settings as properties, and links the page to lookups and property-grid selection contexts. The
 * constructor mostly prepares collections and subscriptions. The real setup runs in
 * OnAddedToParent once ParentInfo.Parent becomes an HmiGraphicTemplateEditorView: it builds views
 * for existing gadgets and then mirrors later model adds and removes through
 * OnGadgetCollectionChanged. Z-order and delete operations edit the model's gadget list under
 * DeferZIndexUpdate and let the collection handler update the views. CreateExportPage walks
 * background elements and then gadgets in ZIndex order to build an HmiData page.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Utility;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.Model;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.ApplicationModel;
using RALROVO.Core.Collections;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Lookup;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	public partial class GraphicEditorPageView : ModelViewModel<GraphicEditorPage>, IGraphicEditorPageView, IHmiPageView
	{
		#region Z-order routines

		/// <summary>
		/// Moves the selected top-level gadgets and their group children above the others. It
		/// removes their models and re-adds them at the end of the model list in the comparer's
		/// sorted order. It returns early when nothing is selected, or when no unselected gadget
		/// has a ZIndex above the first sorted target's.
		/// </summary>
		public void BringToFront()
		{
			var targets = GetZIndexCommandTargets();
			if (targets.Count == 0)
				return;

			int zIndex = targets[0].ZIndex;
			bool hasGadgetAbove = false;

			for (int i = 0; i < Gadgets.Count && !hasGadgetAbove; i++)
			{
				if (Gadgets[i].ZIndex > zIndex && !targets.Contains(Gadgets[i]))
					hasGadgetAbove = true;
			}

			if (!hasGadgetAbove)
				return;

			// SupressViewUpdate makes OnGadgetCollectionChanged return early. Without it, the
			// Remove would dispose the existing views and the Add would rebuild them.
			using (SupressViewUpdate())
			{
				using (WrappedItem.DeferZIndexUpdate())
				{
					WrappedItem.Gadgets.RemoveRange(targets.Select(g => g.WrappedItem));

					foreach (var gadget in targets.Select(g => g.WrappedItem))
						WrappedItem.Gadgets.Add(gadget);
				}
			}
		}

		/// <summary>
		/// Only selected gadgets with an empty ParentGroupId are taken directly. Children come in
		/// through their group via GetGroupChildGadgets, so a whole group moves as one. The result
		/// is sorted with m_ZIndexComparer, which BringToFront relies on when it reads the first
		/// element.
		/// </summary>
		private IReadOnlyList<IGraphicGadgetView> GetZIndexCommandTargets()
		{
			var targets = new List<IGraphicGadgetView>();

			for (int i = 0; i < Gadgets.Count; i++)
			{
				var gadget = Gadgets[i];
				if (gadget.IsSelected && gadget.ParentGroupId == Guid.Empty)
					targets.Add(gadget);
			}

			foreach (var child in GetGroupChildGadgets(targets))
				targets.Add(child);

			targets.Sort(m_ZIndexComparer);
			return targets;
		}

		#endregion Z-order routines

		#region Public properties

		/// <summary>
		/// Reads through Editor, so this requires OnAddedToParent to have set m_Editor first.
		/// </summary>
		public bool IsLocked
		{
			get { return Editor.IsLocked; }
		}

		public HmiGraphicTemplateEditorView Editor
		{
			get { return m_Editor; }
		}

		private HmiGraphicTemplate Template
		{
			get { return Editor != null ? Editor.WrappedItem : null; }
		}

		public IParentInfo<object> ParentInfo { get; private set; }

		public IObservableList<IGraphicGadgetView> Gadgets
		{
            get => m_Gadgets;
			private set { DoPropertyChange(ref m_Gadgets, nameof (Gadgets), value); }
		}

		public IObservableList<IGraphicGadgetView> BackgroundElements
		{
            get => m_BackgroundElements;
			private set { DoPropertyChange(ref m_BackgroundElements, nameof(BackgroundElements), value); }
		}

		/// <summary>
		/// Copies GetAllGadgets into a list, so callers get a snapshot that later changes to the
		/// collection won't affect.
		/// </summary>
		public IEnumerable<IGraphicGadgetView> AllGadgets
		{
			get { return GetAllGadgets().ToList(); }
		}

		/// <summary>
		/// Evaluated lazily on each enumeration, which is why DeleteSelectedGadgets copies it into
		/// a list before it changes selection and membership.
		/// </summary>
		public IEnumerable<IGraphicGadgetView> SelectedGadgets
		{
			get { return Gadgets.OfType<IGraphicGadgetView>().Where(g => g.IsSelected); }
		}

		/// <summary>
		/// Stored on the model instead of a backing field, so change notification is raised by hand
		/// after Set.
		/// </summary>
		public double Zoom
		{
			get { return WrappedItem.Get(GraphicEditorPageProperties.ZoomLevel); }
			set
			{
				WrappedItem.Set(GraphicEditorPageProperties.ZoomLevel, value);
				RaisePropertyChanged(nameof(Zoom));
			}
		}

		public double HorizontalOffset
		{
			get { return WrappedItem.Get(GraphicEditorPageProperties.HorizontalOffset); }
			set
			{
				WrappedItem.Set(GraphicEditorPageProperties.HorizontalOffset, value);
				RaisePropertyChanged(nameof(HorizontalOffset));
			}
		}

		public double VerticalOffset
		{
			get { return WrappedItem.Get(GraphicEditorPageProperties.VerticalOffset); }
			set
			{
				WrappedItem.Set(GraphicEditorPageProperties.VerticalOffset, value);
				RaisePropertyChanged(nameof(VerticalOffset));
			}
		}

		public double ViewportWidth
		{
			get { return m_ViewportWidth; }
			set { DoPropertyChange(ref m_ViewportWidth, nameof(ViewportWidth), value); }
		}

		public DirectoryInfo ImageDirectory
		{
			// Builds a new DirectoryInfo on every read, pointing at the "imgs" subfolder of the
			// nearest definition stream directory of the page's parent item.
			get { return new DirectoryInfo(Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(WrappedItem.ParentItem), "imgs")); }
		}
		
		/// <summary>
		/// Held through a weak reference so the view doesn't keep the canvas alive. The getter
		/// yields null once the target is collected or isn't an HmiEditorCanvas, and assigning null
		/// drops the reference.
		/// </summary>
		public HmiEditorCanvas Canvas
        {
			get
            {
				return m_CanvasWeak?.Target as HmiEditorCanvas;
            }
			set
            {
				m_CanvasWeak = value == null ? null : RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(value);
            }
        }

		public Point CanvasCursorPosition
		{
			// Cursor position relative to the canvas, or (0,0) when no canvas is attached.
			get { return (Canvas == null) ? new Point(0, 0) : Mouse.GetPosition(Canvas); }
		}

		public bool IsMouseOver
		{
			get { return Canvas != null && Canvas.IsMouseOver; }
		}

		public string Title
		{
			get { return WrappedItem.Title; }
			set { WrappedItem.Title = value; }
		}

		public int? UserGroup
		{
			get
			{
				// Resolves the stored group id to a group. Yields null when no matching group is
				// found.
				var g = GroupsEditorHelpers.GetGroupById(GraphicEditorPageBaseProperties.UserGroupProperty.Get(WrappedItem));
				return g != null ? (int?)g.ID : null;
			}
		}

		public Guid Id
		{
			get { return WrappedItem.Id; }
		}

		public string PageName
		{
			get { return WrappedItem.ParentItem.GetName(); }
		}

		public int Width
		{
			// The cast truncates fractional model sizes, for example 799.9 becomes 799; Height and
			// HeaderHeight do the same.
			get { return (int) WrappedItem.Width; }
		}

		public int Height
		{
			get { return (int) WrappedItem.Height; }
		}

		public int HeaderHeight
		{
			get { return (int) WrappedItem.HeaderHeight; }
		}

		public GadgetImageStretch BackgroundImageStretch
		{
			get {  return GraphicEditorPageProperties.BackgroundImageStretchProperty.Get(WrappedItem); }
		}

		public int GridSize
		{
			get { return GraphicEditorPageProperties.GridSizeProperty.Get(WrappedItem); }
		}

		public Brush Background
		{
			get { return GadgetBaseView.GetBrush(GraphicEditorPageProperties.BackgroundProperty.Get(WrappedItem)); }
		}

		public ItemReference BackgroundImageSource
		{
			get { return GraphicEditorPageProperties.BackgroundImageSourceProperty.Get(WrappedItem); }
		}

		public bool Visible
		{
			get { return GraphicEditorPageBaseProperties.VisibleProperty.Get(WrappedItem); }
		}

		#endregion Public properties

		#region Initializing routines

		public GraphicEditorPageView(GraphicEditorPage page, IHmiGadgetViewFactory<IGraphicGadgetView> factory)
			: base(HmiGraphicTemplateEditorView.DefaultViewKey, page)
		{
			m_GadgetViewFactory = factory;

			ParentInfo = new ParentInfo();
			// Gets or creates this view's lookup, and creates a CompositeLookup the first time.
			m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());

			ContextsList.AddRange(new object[] { this, WrappedItem });

			m_Gadgets = new ObservableCollectionImpl<IGraphicGadgetView>();
			m_BackgroundElements = new ObservableCollectionImpl<IGraphicGadgetView>();

			// Any parent that isn't an HmiGraphicTemplateEditorView is ignored. Editor and the
			// gadget views stay unset until such a parent arrives.
			m_ParentInfoSubscription = ParentInfo.AddPropertyChangedHandler(
				parInfo =>
				{
					if (parInfo.Parent is HmiGraphicTemplateEditorView editor)
						OnAddedToParent(editor);
				},
				nameof(ParentInfo.Parent));

			m_ParentItemSubscription = page.ParentItem.AddPropertyChangedHandler(OnParentItemPropertyChanged, string.Empty);
		}

		void OnAddedToParent(HmiGraphicTemplateEditorView editor)
		{
			m_Editor = editor;
			/* Obtain IsExporting from owner editor rather than from application setting,
			   so that Graphic Editors within Symbols won't be affected. */
			m_IsExporting = editor.IsExporting;

			// The default selection is the page view, its model and the editor's multi-tool.
			// UpdateLookup restores this set when the selection holds neither gadgets nor pages.
			m_Lookup.SetValue("ISelectable", new object[] { this, WrappedItem, Editor.EditorMultiTool });

			// Initialize a floodgate between selection context and GE lookups.
			InitializeFloodgate();

			// Deferred GE lookup updates.
			m_LookupSubscription = m_Lookup.Subscribe<object>("ISelectable", (selected, args) => m_LookupUpdateHelper.ProceedWhenPossible(selected));

			// Only editors that support editing publish the template as ActiveDocument.
			if (editor.SupportsEditing)
				m_Lookup.SetValue("ActiveDocument", Editor.WrappedItem);

			UpdateBackground();

			// Null gadgets, and gadgets for which the factory returns no view, are skipped.
			if(WrappedItem.Gadgets != null && WrappedItem.Gadgets.Count > 0)
            {
				foreach(var gadget in WrappedItem.Gadgets)
                {
					if(gadget != null)
                    {
						var view = m_GadgetViewFactory.CreateGadgetView(gadget, this);

						if(view != null)
							Gadgets.Add(view);
                    }
                }
            }

			// Subscribes after the initial fill. The Add branch of the handler also checks for an
			// existing view, so a gadget never gets two views.
			m_GadgetCollectionSubscription = WrappedItem.Gadgets.AddCollectionChangedHandler(OnGadgetCollectionChanged);

			// Provide data for listing page gadgets
			if (!m_IsExporting)
			{
				// Editors that are exporting get no object list provider.
				m_ObjectListProvider = new GraphicEditorPageObjectListProvider(this);
				m_Lookup.SetValue("IObjectListProvider", new[] { m_ObjectListProvider });
			}

			OnFocused();
		}

		//handle add/remove gadget
		void OnGadgetCollectionChanged(INotifyCollectionChanged col, NotifyCollectionChangedEventArgs args)
        {
			// While a suppression is active, changes are ignored, and the caller must keep views
			// consistent. Only Add and Remove are handled; Reset, Replace and Move leave Gadgets
			// untouched.
			if (m_SupressViewUpdate != null)
				return;

			if(args.Action == NotifyCollectionChangedAction.Add)
            {
				if (args.NewItems != null)
                {
                    foreach (var gadget in args.NewItems.OfType<GadgetBase>())
                    {
						bool alreadyPresent = false;

						for(int i = 0; i < m_Gadgets.Count; i++)
                        {
							if (m_Gadgets[i].WrappedItem == gadget)
                            {
								alreadyPresent = true;
								break;
                            }
                        }

						if(!alreadyPresent)
						{
							// A view is created only for GadgetBase items that no current view
							// wraps, found by a linear search over m_Gadgets.
							var view = m_GadgetViewFactory.CreateGadgetView(gadget, this);
							if (view != null)
								Gadgets.Add(view);
						}
					}
                }
            }else if(args.Action == NotifyCollectionChangedAction.Remove)
            {
				if (args.OldItems != null)
				{

					foreach (var item in args.OldItems)
					{
						if (item is GadgetBase)
						{
							for (int i = 0; i < m_Gadgets.Count; i++)
							{
								if (m_Gadgets[i].WrappedItem == item)
								{
									// The matching view is disposed before it leaves the list.
									// Only the first view wrapping the removed model is handled.
									IDisposable disposable = m_Gadgets[i];
									disposable?.Dispose();

									m_Gadgets.RemoveAt(i);
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates the floodgate that delivers selections to UpdateLookup, and tracks the
		/// selectable-adapter activity, command and rubberband-selection contexts.
		/// </summary>
		private void InitializeFloodgate()
		{
			m_LookupUpdateHelper =
				new ContextFloodgateForSingleItem<IEnumerable<object>>(
					UpdateLookup
				);

			m_LookupUpdateHelper.TrackContext<KeyedSingletonActivityContext>(ViewToViewModelAdapters.SelectableAdapterApplicationToken);
			m_LookupUpdateHelper.TrackContext<CommandContext>(activityObject: null);
			m_LookupUpdateHelper.TrackContext<RubberbandSelectionContext>(activityObject: null);
		}

		/// <summary>
		/// Traced by case: with no GadgetBase and no GraphicEditorPageBase selected, ISelectable is
		/// reset to the page defaults. With both present, it is cleared. With gadgets only, it is
		/// left alone. A null selection or lookup does nothing.
		/// </summary>
		private void UpdateLookup(IEnumerable<object> selected)
		{
			var lookup = m_Lookup;
			if (selected == null || lookup == null)
				return;

            // This code takes selected items (generally from multiselection) and updates the page's lookup based on selected item(s).
            using (var glm = new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup)) 
			{
				if (selected.OfType<GadgetBase>().FirstOrDefault() is null)
				{
					if (selected.OfType<GraphicEditorPageBase>().FirstOrDefault() is null)
					{
						lookup.SetValue("ISelectable", new object[] { this, WrappedItem, Editor.EditorMultiTool });
					}
				}
				else if (selected.OfType<GraphicEditorPageBase>().FirstOrDefault() != null)
				{
					lookup.SetValue("ISelectable", new object[] { });
				}
            }
		}

		#endregion Initializing routines

		#region Exporting routines
		/// <summary>
		/// Creates an export page with the model's Id and a canvas sized from Width and Height.
		/// </summary>
		public HmiData.Page CreateExportPage()
		{
			var hmiPage = new HmiData.Page
			{
				Id = WrappedItem.Id
			};

			var canvas = new HmiData.Canvas
			{
				Height = Height,
				Width = Width
			};

			canvas.AddMetadata("viewer.background.color", Background.ToString());

			// Background elements come first, then gadgets, each sorted by ZIndex. Union removes
			// duplicates, so a view in both lists is exported once, at its background position.
			var children =
				BackgroundElements.
				OfType<IGraphicGadgetView>().
				OrderBy(g => g.ZIndex).
				Union(
					Gadgets.
					OfType<IGraphicGadgetView>().
					OrderBy(g => g.ZIndex));

			foreach (var child in children)
			{
				// Views whose GetHmiData yields null are left out of the canvas.
				var node = child.GetHmiData();
				if (node is not null)
					canvas.Children.Add(node);
			}

			hmiPage.Content = canvas;

			return hmiPage;
		}
		#endregion

		#region IGraphicEditorManageableSelectableItem - IDE implementation

		protected override void OnActivated()
		{
			base.OnActivated();
		}

		protected override void OnDeactivated()
		{
			base.OnDeactivated();
		}

		/// <summary>
		/// Attaches the page to the property-grid selection context and nests the page lookup under
		/// the editor's lookup. OnDeselected undoes both steps.
		/// </summary>
		protected override void OnSelected()
		{
			var editor = ParentInfo.Parent as HmiGraphicTemplateEditorView;

			HmiGraphicEditorPropertyGridRules.GraphicEditorPageSelectionContext
				.Attach(WrappedItem, this);

			if (editor != null && m_Lookup is not null)
				GlobalContext.LookupManager.GetLookup(editor)
					.AddChild(m_Lookup);
		}

		protected override void OnDeselected()
		{
			var editor = ParentInfo.Parent as HmiGraphicTemplateEditorView;

			HmiGraphicEditorPropertyGridRules.GraphicEditorPageSelectionContext
				.Detach(WrappedItem, this);

			if (editor != null && m_Lookup is not null)
				GlobalContext.LookupManager.GetLookup(editor)
					.RemoveChild(m_Lookup);
		}

		/// <summary>
		/// Only attaches to the selection context. OnAddedToParent calls it as its last step.
		/// </summary>
		protected override void OnFocused()
		{
			HmiGraphicEditorPropertyGridRules.GraphicEditorPageSelectionContext
				.Attach(WrappedItem, this);
		}

		#endregion

		#region Edit routines
		public void Delete()
		{
			// Wraps the deletion in a named ChangeContext, so all removals are grouped under one
			// change.
			using var changeContext = new ChangeContext("HmiGraphicEditor-DeleteGadgets");

			DeleteSelectedGadgets();
		}

		public void DeleteSelectedGadgets()
		{
			var selectedGadgets = SelectedGadgets.ToList();

			using (WrappedItem.DeferZIndexUpdate())
			{
				foreach (var gadget in selectedGadgets)
				{
					// Each gadget is deselected and notified before its model is removed. The
					// removal then fires OnGadgetCollectionChanged, which disposes and drops the
					// view.
					gadget.IsSelected = false;
					gadget.OnDeleted();

					var gadgetBase = gadget.WrappedItem;
					if(gadgetBase != null)
						WrappedItem.Gadgets.Remove(gadgetBase);
				}
			}
		}
		#endregion
	}
}
