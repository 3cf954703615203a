/*
 * Presents a graphic editor page as a live view by building a background image view and one live
 * view per gadget definition through the injected factory, then registering zoom, scroll and popup
 * commands. Zoom and scroll offsets are stored on the wrapped page, and UpdateScroll rescales the
 * offsets when the scrollable extent changes. Activation attaches the page to the commissioning
 * session and deactivation detaches it, while selection adds its lookup to the parent's lookup and
 * deselection removes it. Once the parent editor view is assigned, values published into that
 * lookup expose the page, the editor's multi tool and the active document. GetSourceContext walks
 * the gadget tree once to collect resolved instance models and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
  [DebuggerDisplay("HmiInteractivePageView={Title,nq}")]
  public sealed class HmiInteractivePageView : ModelViewModel<GraphicEditorPage>, IHmiPageView, ICommissioningSessionSource
  {
    private const string DEBUG_DisplayString = "HmiInteractivePageView={Title,nq}";
    /// <summary>
    /// ZoomIn and ZoomOut move by ZoomStep and clamp to this range, and each command is disabled
    /// once its bound is reached.
    /// </summary>
    private const double MaxZoom = 4;
    private const double MinZoom = 0.25;
    private const double ZoomStep = 0.05;

    private LookupBase m_Lookup;

    private IDisposable m_ParentInfoSubscription;

    private readonly IHmiGadgetViewFactory<ILiveGadgetView> m_GadgetViewFactory;
    private readonly HmiCommissioningContext m_HmiCommissioningContext;

    /// <summary>
    /// Set only by UpdateScroll, so it stays 0 until the first scroll event, and FitToWidth falls
    /// back to a zoom of 1 in that case.
    /// </summary>
    private double m_ViewportWidth;

    public HmiInteractivePageView(GraphicEditorPage page, HmiCommissioningContext context, IHmiGadgetViewFactory<ILiveGadgetView> gadgetFactory)
      : base(HmiGraphicTemplateEditorView.InteractiveViewKey, page)
    {
      m_HmiCommissioningContext = context;
      m_GadgetViewFactory = gadgetFactory;

      ParentInfo = new ParentInfo();

      PopupService = new PopupService();

      // Null when the page has no background image source.
      BackgroundImage = InitializeBackgroundImageOrNull();
      GadgetViews = InitializeGadgetViews();

      InitializeCommands();

      // The lookup must exist before the parent subscription is made, because OnAddedToParent
      // writes into m_Lookup.
      InitializeLookup();
      InitializeSubscriptions();
    }

    #region Definition

    public ILiveGadgetView[] GadgetViews { get; }

    public ImageGadgetView BackgroundImage { get; }

    public IPopupService PopupService { get; }

    #endregion Definition

    #region IParentable

    public IParentInfo<object> ParentInfo { get; }

    #endregion IParentable

    #region Imp. of HmiGraphicEditorBase

    /// <summary>
    /// Kept on the wrapped page rather than in a field, and the setter raises change notification
    /// even when the value is unchanged.
    /// </summary>
    public double Zoom
    {
      get => GraphicEditorPageProperties.ZoomLevel.Get(WrappedItem);
      set
      {
        GraphicEditorPageProperties.ZoomLevel.Set(WrappedItem, value);
        RaisePropertyChanged(nameof(Zoom));
      }
    }

    public double HorizontalOffset
    {
      get => GraphicEditorPageProperties.HorizontalOffset.Get(WrappedItem);
      set
      {
        GraphicEditorPageProperties.HorizontalOffset.Set(WrappedItem, value);
        RaisePropertyChanged(nameof(HorizontalOffset));
      }
    }

    public double VerticalOffset
    {
      get => GraphicEditorPageProperties.VerticalOffset.Get(WrappedItem);
      set
      {
        GraphicEditorPageProperties.VerticalOffset.Set(WrappedItem, value);
        RaisePropertyChanged(nameof(VerticalOffset));
      }
    }

    public double ViewportWidth
    {
      get => m_ViewportWidth;
      set => ChangeProperty(ref m_ViewportWidth, value);
    }

    public string Title => WrappedItem.Title;

    public Guid Id => WrappedItem.Id;

    public string PageName => WrappedItem.ParentItem.GetName();

    /// <summary>
    /// The cast truncates fractional page sizes.
    /// </summary>
    public int Width => (int) WrappedItem.Width;

    public int Height => (int) WrappedItem.Height;

    public int HeaderHeight => (int) WrappedItem.HeaderHeight;

    public GadgetImageStretch BackgroundImageStretch => GraphicEditorPageProperties.BackgroundImageStretchProperty.Get(WrappedItem);

    public int GridSize => GraphicEditorPageProperties.GridSizeProperty.Get(WrappedItem);

    public Brush Background => GadgetBaseView.GetBrush(GraphicEditorPageProperties.BackgroundProperty.Get(WrappedItem));

    public ItemReference BackgroundImageSource => GraphicEditorPageProperties.BackgroundImageSourceProperty.Get(WrappedItem);

    public bool Visible => GraphicEditorPageBaseProperties.VisibleProperty.Get(WrappedItem);

    #endregion Imp. of HmiGraphicEditorBase

    /// <summary>
    /// Gadget views that implement IDisposable, such as linked gadgets holding segment
    /// subscriptions, are disposed, and the lookup is detached from the parent's lookup.
    /// </summary>
    public void Dispose()
    {
      DisposeHelpers.Cleanup(ref m_ParentInfoSubscription);

      foreach (var disposable in GadgetViews.OfType<IDisposable>())
      {
        disposable.Dispose();
      }

      GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true)?.RemoveChild(m_Lookup);
      m_Lookup = null;
    }

    protected override void OnActivated()
    {
      m_HmiCommissioningContext.Session.Attach(this);
    }

    protected override void OnDeactivated()
    {
      m_HmiCommissioningContext.Session.Detach(this);
    }

    protected override void OnSelected()
    {
      GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true)?.AddChild(m_Lookup);
    }

    protected override void OnDeselected()
    {
      GlobalContext.LookupManager.GetLookup(ParentInfo.Parent, true)?.RemoveChild(m_Lookup);
    }

    /// <summary>
    /// Represents the background as an unselectable "image" gadget at 0,0 covering the whole page
    /// with ZIndex 1, and copies size, stretch and source onto both the definition and the view.
    /// </summary>
    private ImageGadgetView InitializeBackgroundImageOrNull()
    {
      if (BackgroundImageSource == null)
      {
        return null;
      }

      var gadget = new GadgetBase("image")
      {
        ParentPage = WrappedItem
      };

      GadgetProperties.LeftProperty.Set(gadget, 0);
      GadgetProperties.TopProperty.Set(gadget, 0);
      GadgetProperties.WidthProperty.Set(gadget, Width);
      GadgetProperties.HeightProperty.Set(gadget, Height);
      GadgetProperties.StretchProperty.Set(gadget, BackgroundImageStretch);
      GadgetProperties.SourceProperty.Set(gadget, BackgroundImageSource);
      GadgetProperties.NameProperty.Set(gadget, "bgImage");
      GadgetProperties.CanBeSelectedProperty.Set(gadget, false);
      GadgetProperties.ZIndexProperty.Set(gadget, 1);

      return new ImageGadgetView(gadget, this)
      {
        Width = Width,
        Height = Height,
        Stretch = BackgroundImageStretch,
        Source = BackgroundImageSource
      };
    }

    private ILiveGadgetView[] InitializeGadgetViews()
    {
      // Returns an empty array rather than null when the page has no gadgets, so Dispose and
      // GetSourceContext can iterate without checks.
      return WrappedItem.Gadgets == null || WrappedItem.Gadgets.Count == 0
               ? Array.Empty<ILiveGadgetView>()
               : WrappedItem.Gadgets.Select(definition => m_GadgetViewFactory.CreateGadgetView(definition, this)).ToArray();
    }

    private void InitializeSubscriptions()
    {
      // Runs whenever ParentInfo.Parent changes; a parent that is not an editor view casts to null
      // and is ignored by the handler.
      m_ParentInfoSubscription = ParentInfo.AddPropertyChangedHandler(p => OnAddedToParent(p.Parent as HmiGraphicTemplateEditorView), nameof(ParentInfo.Parent));
    }

    private void InitializeLookup()
    {
      // Creates a CompositeLookup for this view if none is registered yet.
      m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup(), true);

      ContextsList.AddRange(this, WrappedItem);
    }

    private void InitializeCommands()
    {
      // For example, a Zoom of 3.98 becomes Math.Min(4.03, 4) = 4 on ZoomIn, after which ZoomIn
      // can no longer execute.
      CommandList.AddRange(
                           new RoutedCommandModel<object>(RALROVO.SharkPLC.IDE.Definitions.Commands.HmiGraphicEditorCommands.ZoomIn, _ => Zoom = Math.Min(Zoom + ZoomStep, MaxZoom), _ => Zoom < MaxZoom),
                           new RoutedCommandModel<object>(RALROVO.SharkPLC.IDE.Definitions.Commands.HmiGraphicEditorCommands.ZoomOut, _ => Zoom = Math.Max(Zoom - ZoomStep, MinZoom), _ => Zoom > MinZoom),
                           new RoutedCommandModel<object>(
                                                          RALROVO.SharkPLC.IDE.Definitions.Commands.HmiGraphicEditorCommands.FitToWidth,
                                                          arg =>
                                                            {
                                                              // Finds the largest multiple of ZoomStep at which
                                                              // the whole page width fits the viewport. For
                                                              // example, with viewport 1000 and width 700 the
                                                              // ratio rounds to 1.429, and truncating to a
                                                              // ZoomStep multiple gives 28 * 0.05 = 1.4; since 980
                                                              // <= 1000 the loop does not run.
                                                              if (ViewportWidth != 0)
                                                              {
                                                                double newViewportWidth = ViewportWidth;
                                                                var width = Width;
                                                                double newZoom = Math.Round(newViewportWidth / width, 3);
                                                                newZoom = (int) (newZoom / ZoomStep) * ZoomStep;
                                                                // When rounding pushes the scaled width past the
                                                                // viewport, the viewport is shrunk one unit at a
                                                                // time and the zoom is recomputed until it fits.
                                                                while (newZoom * width > newViewportWidth)
                                                                {
                                                                  newViewportWidth--;
                                                                  newZoom = Math.Round(newViewportWidth / width, 3);
                                                                  newZoom = (int) (newZoom / ZoomStep) * ZoomStep;
                                                                }

                                                                Zoom = newZoom;
                                                              }
                                                              else
                                                              {
                                                                Zoom = 1;
                                                              }
                                                            },
                                                          arg => true),
                           new RoutedCommandModel<Tuple<ScrollViewer, ScrollChangedEventArgs>>(RALROVO.SharkPLC.IDE.Definitions.Commands.HmiGraphicEditorCommands.UpdateScrollInfo, tuple => UpdateScroll(tuple.Item1, tuple.Item2), _ => true),
                           new RoutedCommandModel<PopupRequest>(RALROVO.SharkPLC.IDE.Definitions.Commands.HmiInteractionCommands.PopupRequest, request => PopupService.Handle(request), _ => true));
    }

    private void OnAddedToParent(HmiGraphicTemplateEditorView editorView)
    {
      if (editorView == null)
      {
        return;
      }

      // The lookup publishes the page view, the page and the editor's multi tool as selectable
      // items, and the editor's model as the active document.
      m_Lookup.SetValue("ISelectable", new object[] { this, WrappedItem, editorView.EditorMultiTool });
      m_Lookup.SetValue("ActiveDocument", editorView.WrappedItem);

      this.OnFocused();
    }

    /// <summary>
    /// Keeps the stored offsets in step with the scroll viewer. When the extent changes, for
    /// example after a zoom, the offset is rescaled so it stays at the same fraction of the
    /// scrollable range.
    /// </summary>
    private void UpdateScroll(ScrollViewer scrollViewer, ScrollChangedEventArgs args)
    {
      this.ViewportWidth = args.ViewportWidth;

      // Offsets are copied only on a real scroll movement, so the proportional adjustment below
      // works from the latest position.
      if (args.HorizontalChange != 0)
      {
        HorizontalOffset = args.HorizontalOffset;
      }
      if (args.VerticalChange != 0)
      {
        VerticalOffset = args.VerticalOffset;
      }

      if (args.ExtentWidthChange != 0 && args.ExtentWidth > args.ViewportWidth)
      {
        var newHorizontalExtent = args.ExtentWidth - args.ViewportWidth;
        if (newHorizontalExtent <= 0)
        {
          return;
        }
        // For example, an extent of 2000 with a viewport of 1000 gives a new range of 1000. An
        // ExtentWidthChange of 600 means the old range was 400, so an offset of 200 becomes 1000 *
        // (200 / 400) = 500.
        var oldHorizontalExtent = newHorizontalExtent - args.ExtentWidthChange;

        // If there was no scroll range before, the view is centred at half of the new range.
        var horizontalPercent = oldHorizontalExtent > 0
                                  ? newHorizontalExtent * (HorizontalOffset / oldHorizontalExtent)
                                  : newHorizontalExtent * 0.5;
        // The guard prevents an infinite offset from reaching the scroll viewer.
        if (!double.IsInfinity(horizontalPercent))
        {
          scrollViewer.ScrollToHorizontalOffset(horizontalPercent);
          HorizontalOffset = horizontalPercent;
        }
      }

      // Unlike the horizontal block, there is no extent-versus-viewport test here; the early
      // return below covers the case where nothing can scroll.
      if (args.ExtentHeightChange != 0)
      {
        var newVerticalExtent = args.ExtentHeight - args.ViewportHeight;
        if (newVerticalExtent <= 0)
        {
          return;
        }
        var oldVerticalExtent = newVerticalExtent - args.ExtentHeightChange;

        var verticalPercent = oldVerticalExtent > 0
                                ? newVerticalExtent * (VerticalOffset / oldVerticalExtent)
                                : newVerticalExtent * 0.5;
        if (!double.IsInfinity(verticalPercent))
        {
          scrollViewer.ScrollToVerticalOffset(verticalPercent);
          VerticalOffset = verticalPercent;
        }
      }
    }

    /// <summary>
    /// Built on the first call to GetSourceContext and reused afterwards, so later gadget changes
    /// are not reflected.
    /// </summary>
    private SourceContext m_SourceContext;

    public SourceContext GetSourceContext()
    {
      if (m_SourceContext == null)
      {
        // Performs a depth-first walk with an explicit stack, pushing the children of template
        // gadgets. Only linked gadgets whose link resolves to an instance model are collected, and
        // the stack pops in reverse order, so the list does not follow GadgetViews order.
        List<InstanceModel> links = new List<InstanceModel>(this.GadgetViews.Length);
        Stack<ILiveGadgetView> toProcess = new Stack<ILiveGadgetView>(this.GadgetViews);
        while (toProcess.Count > 0)
        {
          var current = toProcess.Pop();
          if (current is LinkedLiveGadgetBaseView link && HmiCommissioningManager.TryResolveInstanceModel(link.Link, out InstanceModel instanceModel))
          {
            links.Add(instanceModel);
          }

          if (current is LiveTemplateGadgetView templateGadgetView)
          {
            foreach (var childGadget in templateGadgetView.Children)
            {
              toProcess.Push(childGadget);
            }
          }
        }

        m_SourceContext = new SourceContext(m_HmiCommissioningContext.Target.GetRef(), m_HmiCommissioningContext.Platform, links);
      }
      return m_SourceContext;
    }
  }
}
