/*
 * Supplies the page's command set (selection, grouping, template unlocking, zoom, scroll sync,
 * copy with position) and the static helpers that turn template gadgets into ordinary gadget
 * models on a page. Unlocking collects the selected top-level templates and copies their children
 * via CopyGadgetModels, shifted by the template position. It then re-validates external variable
 * links against the data source image and puts the copies into the page's gadget list where the
 * template was. During copying, a dictionary shared by all helpers records old-to-new gadget ids,
 * so parent group ids can be remapped at the end. Property writes go through SetWithInheritance,
 * which marks changed values as direct values.
 */
using System;
using ActivableActionDisposable = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.ActivableActionDisposable;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Core;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.IDE.Solution;
using BaseCommands = RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	/// <summary>
	/// ViewModel for an entire Hmi Graphic Area
	/// </summary>
	public partial class GraphicEditorPageView : ModelViewModel<GraphicEditorPage>, IGraphicEditorPageView, IHmiPageView, IGraphicEditorGraphicPageView, IGuiContextProvider, ILocallyCommandable, IDeferredCommands
	{
		#region Fields

		/// <summary>
		/// Zoom limits and step used by the zoom commands; ZoomIn and ZoomOut clamp to them, e.g.
		/// from 3.98 ZoomIn yields Math.Min(4.03, 4) = 4.
		/// </summary>
		public const double MaxZoom = 4;
		public const double MinZoom = 0.25; // 1/4x
		public const double ZoomStep = 0.05;
		/// <summary>
		/// Workspace key under which CopyWithPosition stores a true BoolMeta just before invoking
		/// the ordinary Copy command.
		/// </summary>
		public const string PasteOnOriginalPositionKey = "RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.PasteOnOriginalPosition";

		public const string BACKGROUND_GADGET = "bgRectangle";
		public const string BACKGROUND_IMAGE_GADGET = "bgImage";

		WeakReference m_CanvasWeak;
		LookupBase m_Lookup;
		HmiGraphicTemplateEditorView m_Editor;
		IHmiGadgetViewFactory<IGraphicGadgetView> m_GadgetViewFactory;
		ContextFloodgateForSingleItem<IEnumerable<object>> m_LookupUpdateHelper;
		GraphicEditorPageObjectListProvider m_ObjectListProvider;

		bool m_IsExporting;
		ActivableActionDisposable m_SupressViewUpdate;

		double m_ViewportWidth;
		IObservableList<IGraphicGadgetView> m_Gadgets;
		IObservableList<IGraphicGadgetView> m_BackgroundElements;

		ImageGadgetView m_Part_BackgroundImage;
		IDisposable m_LookupSubscription;
		IDisposable m_GadgetCollectionSubscription;
		IDisposable m_ParentInfoSubscription;
		IDisposable m_ParentItemSubscription;

		#endregion

		#region Template Editor Methods


		/// <summary>
		/// Builds a new array of routed command models on every call, each pairing an execute
		/// delegate with a can-execute predicate that reads the current selection, lock state and
		/// editing mode.
		/// </summary>
		IEnumerable<ICommand> IDeferredCommands.GenerateCommands()
		{
			return new ICommand[] {
					#region Common Hmi Graphic gadget management

					new RoutedCommandModel<object>(BaseCommands.SelectAll,
						_ => SelectAllGadgets(),
						_ => Gadgets.Count > 0),

					new RoutedCommandModel<object>(BaseCommands.DeselectAll,
						_ => SelectAllGadgets(false),
						_ => Gadgets.Count > 0 && SelectedGadgets.Any()),

					new RoutedCommandModel<object>(HmiGraphicEditorCommands.GroupGadgets,
						_ => GroupGadgets(),
						_ =>
						{
							// Grouping needs an unlocked editor and a non-empty page, at least two
							// selected gadgets, and every selected gadget at top level. For
							// example, two loose gadgets give c = 2 and the command is enabled; a
							// selected gadget already in a group disables it at once.
							if (Editor.IsLocked || Gadgets.Count == 0)
								return false;
							int c = 0; //count
							foreach (var g in this.SelectedGadgets)
							{
								if (!g.ParentGroupId.Equals(Guid.Empty)) //already in a group
									return false;

								c++;
							}

							return c > 1; //atleast 2 gadgets need to be selected to group them
						}),

					new RoutedCommandModel<object>(HmiGraphicEditorCommands.UngroupGadgets,
						_ => UngroupGadgets(),
						_ =>
						{
							// Ungrouping is allowed only when every selected gadget is a grouping
							// view sitting at top level, not inside another group.
							return !Editor.IsLocked && CommonGroupCommandCheck() && SelectedGadgets.All(g => g is GadgetGroupingView && g.ParentGroupId.Equals(Guid.Empty));
						}),

					new RoutedCommandModel<object>(HmiGraphicEditorCommands.UnlockTemplate,
						_ => UnlockTemplateGadgets(),
						_ =>
						{
							// Both unlock commands share this predicate and differ only in the
							// recursive flag passed to UnlockTemplateGadgets.
							return !Editor.IsLocked && CommonGroupCommandCheck() && SelectedGadgets.All(g => g is GadgetTemplateView && g.ParentGroupId.Equals(Guid.Empty));
						}),

					new RoutedCommandModel<object>(HmiGraphicEditorCommands.UnlockTemplateRecursively,
						_ => UnlockTemplateGadgets(true),
						_ =>
						{
							return !Editor.IsLocked && CommonGroupCommandCheck() && SelectedGadgets.All(g => g is GadgetTemplateView && g.ParentGroupId.Equals(Guid.Empty));
						}),

					new RoutedCommandModel<object>(HmiGraphicEditorCommands.AddGadgetToStyles,
						_ =>
						{
							// The page view's own add-to-styles (the object list's selection, else the page's).
							((IGraphicEditorGraphicPageView)this).AddToStylesFromSelection();
						},
						_ =>
						{
							// Unlike grouping, adding to styles does not check the editor lock.
							return CommonGroupCommandCheck();
						}),

					#endregion
					#region Zoom & Positioning

					new RoutedCommandModel<object>(HmiGraphicEditorCommands.ZoomIn,
						_ => Zoom = Math.Min(Zoom + ZoomStep, MaxZoom),
						_ => Zoom < MaxZoom),
					new RoutedCommandModel<object>(HmiGraphicEditorCommands.ZoomOut,
						_ => Zoom = Math.Max(Zoom - ZoomStep, MinZoom),
						_ => Zoom > MinZoom),
					new RoutedCommandModel<object>(HmiGraphicEditorCommands.FitToWidth,
						arg =>
						{
							// Picks the largest multiple of ZoomStep whose scaled page width fits
							// the viewport. With a viewport of 900 and a width of 800, 900/800 =
							// 1.125 truncates to 22 steps, giving 1.1, and 1.1 * 800 = 880 fits.
							// An unknown viewport width of 0 resets the zoom to 1.
							if (ViewportWidth != 0)
							{
								double vw = ViewportWidth;
								int width = Width;
								double point = Math.Round(vw / width, 3);
								point = ((int)(point / ZoomStep)) * ZoomStep;

								// Rounding to three decimals can push the product past the
								// viewport; each pass shrinks the viewport by one pixel and
								// recomputes until the scaled width fits.
								while (point * width > vw)
								{
									vw = vw - 1;
									point = Math.Round(vw / width, 3);
									point = ((int)(point / ZoomStep)) * ZoomStep;
								}

								Zoom = point;
							}
							else
							{
								Zoom = 1;
							}
						},
						arg => true),

					//Editor syncs current + new viewport size
					new RoutedCommandModel<Tuple<ScrollViewer, ScrollChangedEventArgs>>(HmiGraphicEditorCommands.UpdateScrollInfo,
						tuple => UpdateScroll(tuple.Item1, tuple.Item2, this),
						_ => true),
					#endregion
					#region Copy
					new RoutedCommandModel<object>(HmiGraphicEditorCommands.CopyWithPosition,
						 arg =>
						 {
							 // The flag goes into the workspace before Copy runs, so it is in
							 // place while the copy executes; only true is ever written here.
							 CommandContext.CurrentWorkspace[PasteOnOriginalPositionKey] = new BoolMeta(true);
							 RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Copy.Invoke(arg);
						 },
						 arg => RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Copy.CanInvoke(arg) && SelectedGadgets.Any()),
					#endregion
				};
		}

		/// <summary>
		/// Shared precondition: the page has gadgets, the default editing mode is current and
		/// something is selected.
		/// </summary>
		bool CommonGroupCommandCheck()
		{
			return Gadgets.Count > 0 && EditingModes.Default.IsCurrent() && SelectedGadgets.Any();
		}

		void UnlockTemplateGadgets(bool recursively = false)
		{
			// Templates nested inside a group are skipped even if they are selected.
			List<GadgetTemplateView> selectedTemplates = SelectedGadgets
					.OfType<GadgetTemplateView>()
					.Where(g => g.ParentGroupId.Equals(Guid.Empty)) // only top-level selected gadgets processed!
					.ToList();

			if (selectedTemplates.Count == 0)
				return;

			// Z-index updates are deferred while gadgets are removed and inserted, and applied
			// once the scope is disposed.
			using (WrappedItem.DeferZIndexUpdate())
			{
				foreach (GadgetTemplateView template in selectedTemplates)
				{
					// The template's z-index and position are captured before it is removed; the
					// children are copied shifted by its Left and Top.
					int offset = template.ZIndex;

					int left = template.Left;
					int top = template.Top;

					List<GadgetBase> gadgetModels = CopyGadgetModels(template.Children, WrappedItem, recursively, left, top);

					// Links are re-validated against the template's own variable link before the
					// copies enter the page.
					UpdateMirroredDataSourceLinks(GadgetProperties.VariableProperty.Get(template.WrappedItem), gadgetModels, WrappedItem);
					// Each Insert at the same offset pushes earlier inserts up. Copies [a, b, c]
					// are reversed to [c, b, a] and inserted one by one, ending as a, b, c from
					// offset onward, which keeps the copy order.
					gadgetModels.Reverse(); // insert puts on top

					// The template is removed first, so offset now points at the slot it vacated.
					WrappedItem.Gadgets.Remove(template.WrappedItem);
					foreach (GadgetBase gadgetModel in gadgetModels)
					{
						WrappedItem.Gadgets.Insert(offset, gadgetModel);
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the root link is a DeviceLink whose target is a data source item. It
		/// loads that data source's executable image and asks every external variable link in the
		/// gadgets that refers to the same item to update from it. A link that fails emits an
		/// "UnlockHmiTemplate" warning; a missing or unloadable image makes the method return
		/// without changes.
		/// </summary>
		public static void UpdateMirroredDataSourceLinks(HmiLinkBase rootLink, IEnumerable<GadgetBase> gadgets, GraphicEditorPageBase page)
		{
			if (!(rootLink is DeviceLink))
				return;

			var dataSource = (rootLink as DeviceLink).TargetObject as Item;
			if (!dataSource.IsItem("dataSource"))
				return;

			ItemReference dataSourceRef = (rootLink as DeviceLink).ItemReference;
			if (dataSource == null)
				return;

			//load datasource download image
			RALROVO.SharkPLC.ImageParser.Image image;
			// The image path is resolved against the nearest definition stream directory of the
			// data source.
			string nearestDefinitionPath = dataSource.Get(ItemProperties.NearestDefinitionStreamDirectoryProperty);
			string imagePath = DataSourceProperties.ExecutableImagePath.Get(dataSource);
			string absPath = FilePathHelpers.GetAbsolutePath(nearestDefinitionPath, imagePath);
			// Any exception while loading is treated as no image, so the links are left as they
			// are.
			try
			{
				image = ExternalImageCache.GetLoadImage(absPath, false).VmImageSection.ParsedImage;
			}
			catch
			{
				image = null;
			}
			if (image == null)
				return;

			foreach (var mirrorLink in HmiGraphicGadgetManager.Current.ExtractLinksFromGraphicalGadgets(gadgets, true, true).ToList())
			{
				GadgetBase gadget = mirrorLink.Item1;
				HmiLinkBase link = mirrorLink.Item2;

				if (!(link is DeviceVariableLink<ExternalVariableLink>))
					continue;

				DeviceVariableLink<ExternalVariableLink> mdLink = link as DeviceVariableLink<ExternalVariableLink>;
				if (mdLink == null)
					continue;

				ExternalVariableLink innerLink = mdLink.InnerLink;
				// Links that point at a different item than the root link are left unchanged.
				if (innerLink != null && dataSourceRef.Equals(mdLink.ItemReference))
				{
					if (!innerLink.UpdateFromImage(image))
					{
						// The warning names the gadget's parent item and carries the gadget's and
						// the page's error ids.
						var content = new CommonTraceEntryContent() { Item = gadget.ParentItem, SubItems = new[] { gadget.ParentItem }, Line = gadget.GetCreateErrorId(), Column = page.GetCreateErrorId() };
						content.Message = SH.Format(GT.@_("Unable to validate link '{0}'."), innerLink.PathPreview);
						content.Category = "UnlockHmiTemplate";
						CommonTaskHelpers.EmitWarning(content);
					}
				}
			}
		}

		/// <summary>
		/// Returns models in the order the views produce them. Templates are expanded only when
		/// recursive is set, and mirror gadgets are replaced by new copies. Other views contribute
		/// their existing model instances unchanged, so the offsets apply only to the copies
		/// created here.
		/// </summary>
		public static List<GadgetBase> CopyGadgetModels(IEnumerable<IGraphicGadgetView> gadgetViews, GraphicEditorPageImpl parentPage, bool recursive, int offsetX, int offsetY)
		{
			// ensures new template behaviors
			List<GadgetBase> copies = new List<GadgetBase>();

			Dictionary<Guid, Guid> guidChanges = new Dictionary<Guid, Guid>();

			foreach (IGraphicGadgetView view in GetCopyableFlatViews(gadgetViews))
			{
				// Without recursion a template's own model is added as it is.
				if (recursive && view is GadgetTemplateView)
				{
					GadgetBase tempGadgetGroup;
					CopyGadgets_TemplateGadgetImpl(view as GadgetTemplateView, copies, parentPage, guidChanges, out tempGadgetGroup, offsetX, offsetY);
				}
				else
				{
					copies.Add(view.WrappedItem);
				}
			}

			// replace mirrored gadgets with copies
			for (int i = 0; i < copies.Count; i++)
			{
				// Second pass: each mirror, including mirrors added in the first pass, becomes a
				// newly created gadget at the same list position.
				GadgetBase gadget = copies[i];
				if (gadget is GraphicGadgetMirror)
				{
					GadgetBase newGadget = CopyMirroredGadget(gadget, parentPage, guidChanges, offsetX, offsetY);
					copies[i] = newGadget;
				}
			}

			// update the parent group ids
			if (guidChanges.Count > 0)
			{
				for (int i = 0; i < copies.Count; i++)
				{
					Guid newGroupId;
					if (guidChanges.TryGetValue(GadgetProperties.ParentGroupIdProperty.Get(copies[i]), out newGroupId))
					{
						GadgetProperties.ParentGroupIdProperty.Set(copies[i], newGroupId);
					}
				}
			}

			return copies;
		}

		/// <summary>
		/// Creates a gadget of the same type on the target page, initialized from the source, moved
		/// by the offset and kept at the source size. Maps the source id to the new id only when
		/// the source defines one.
		/// </summary>
		private static GadgetBase CopyMirroredGadget(GadgetBase source, GraphicEditorPageImpl parentPage, Dictionary<Guid, Guid> guidChanges, int offsetX = 0, int offsetY = 0)
		{
			GadgetBase newGadget = new GadgetBase(source.TypeId);
			newGadget.ParentPage = parentPage;
			newGadget.ParentItem = parentPage.ParentItem;

			HmiGraphicGadgetManager.Current.InitHmiGraphicGadgetFromOtherGadget(newGadget, source, true);

			SetDimensions(newGadget,
				GadgetProperties.LeftProperty.Get(source) + offsetX,
				GadgetProperties.TopProperty.Get(source) + offsetY,
				GadgetProperties.WidthProperty.Get(source),
				GadgetProperties.HeightProperty.Get(source));

			if (GadgetProperties.IdProperty.IsDefinedFor(source))
				guidChanges[GadgetProperties.IdProperty.Get(source)] = GadgetProperties.IdProperty.Get(newGadget);

			return newGadget;
		}

		/// <summary>
		/// Emits a grouping gadget with a new id at the template bounds, then an optional
		/// background rectangle and an optional background image tagged with that id. The children
		/// follow, positioned relative to the template's shifted corner. The out parameter lets a
		/// recursive caller attach the nested group to its own group.
		/// </summary>
		private static void CopyGadgets_TemplateGadgetImpl(GadgetTemplateView templateView, List<GadgetBase> gadgets, GraphicEditorPageImpl parentPage, Dictionary<Guid, Guid> guidChanges, out GadgetBase groupingGadget, int offsetX = 0, int offsetY = 0)
		{
			// For example, a template at (10, 20) with offset (100, 50) is placed at (110, 70),
			// and its children are shifted by (110, 70).
			int left = templateView.Left + offsetX;
			int top = templateView.Top + offsetY;
			int width = templateView.Width;
			int height = templateView.Height;

			#region Create basic gadgets
			groupingGadget = new GadgetBase("gadgetGrouping");
			HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(groupingGadget);

			Guid groupId = Guid.NewGuid();

			GadgetProperties.IdProperty.Set(groupingGadget, groupId);

			SetDimensions(groupingGadget, left, top, width, height);


			gadgets.Add(groupingGadget);

			Color backgroundColor = templateView.BackgroundColor;

			// A fully transparent background color produces no rectangle.
			if (backgroundColor.A > 0)
			{
				GadgetBase bgGadget = new GadgetBase("rectangle");
				HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(bgGadget);

				SetDimensions(bgGadget, left, top, width, height);

				SetWithInheritance(GadgetProperties.CornerRadiusProperty, bgGadget, 0, HmiInheritance.DirectValue);
				SetWithInheritance(GadgetProperties.BackgroundProperty, bgGadget, backgroundColor, HmiInheritance.DirectValue);
				SetWithInheritance(GadgetProperties.ParentGroupIdProperty, bgGadget, groupId, HmiInheritance.DirectValue);

				gadgets.Add(bgGadget);
			}

			var bgImageLink = templateView.BackgroundImageSource;
			if (bgImageLink != null)
			{
				GadgetBase imgGadget = new GadgetBase("image");
				HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(imgGadget);

				SetDimensions(imgGadget, left, top, width, height);

				SetWithInheritance(GadgetProperties.SourceProperty, imgGadget, bgImageLink, HmiInheritance.DirectValue);
				SetWithInheritance(GadgetProperties.StretchProperty, imgGadget, templateView.BackgroundImageStretch, HmiInheritance.DirectValue);
				SetWithInheritance(GadgetProperties.ParentGroupIdProperty, imgGadget, groupId, HmiInheritance.DirectValue);

				gadgets.Add(imgGadget);
			}
			#endregion

			// ensures new template behaviors
			foreach (IGraphicGadgetView view in GetCopyableFlatViews(templateView.Children))
			{
				// Nested templates are always expanded here, whatever recursive flag the outer
				// caller used.
				if (view is GadgetTemplateView)
				{
					GadgetBase tempGadgetGroup;
					CopyGadgets_TemplateGadgetImpl(view as GadgetTemplateView, gadgets, parentPage, guidChanges, out tempGadgetGroup, left, top);
					SetWithInheritance(GadgetProperties.ParentGroupIdProperty, tempGadgetGroup, groupId, HmiInheritance.DirectValue); // set to new ID
				}
				else
				{
					// Non-template children are always copied as new gadgets and re-parented to
					// this group, overwriting their previous group id.
					GadgetBase newGadget = CopyMirroredGadget(view.WrappedItem, parentPage, guidChanges, left, top);
					SetWithInheritance(GadgetProperties.ParentGroupIdProperty, newGadget, groupId, HmiInheritance.DirectValue); // set to new ID
					gadgets.Add(newGadget);
				}
			}
		}

		/// <summary>
		/// Records the inheritance state only when inheritance info exists and the value actually
		/// changes; the value itself is written in every case.
		/// </summary>
		private static void SetWithInheritance<T>(PropertyDefinitionBase<T> prop, GadgetBase target, T value, HmiInheritance state = HmiInheritance.DirectValue)
		{
			var info = GadgetProperties.PropertyInheritanceInfo.Get(target);
			if (info != null && !Equals(prop.Get(target), value))
			{
				info.SetInheritance(prop, state);
			}
			prop.Set(target, value);
		}

		/// <summary>
		/// Writes position and size in one call, each marked as a direct value when it changes.
		/// </summary>
		private static void SetDimensions(GadgetBase gadget, int left, int top, int width, int height)
		{
			SetWithInheritance(GadgetProperties.LeftProperty, gadget, left);
			SetWithInheritance(GadgetProperties.TopProperty, gadget, top);
			SetWithInheritance(GadgetProperties.WidthProperty, gadget, width);
			SetWithInheritance(GadgetProperties.HeightProperty, gadget, height);
		}

		#endregion
	}
}
