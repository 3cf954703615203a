/*
 * Base WPF thumb for gestures on HMI page gadgets. On Loaded, and on DataContext changes while
 * loaded, it resolves the gadget view from the DataContext, then the gadget's parent page, the
 * page's editor and the editor's gesture session. It keeps IsGestureAllowed in step with the
 * editor lock and the session's active flag. A drag runs in three steps: DragStarted claims the
 * session, snapshots the selected gadgets and starts their previews; DragDelta hands each change
 * to the derived ApplyGesture; DragCompleted calls the derived OnGestureCompleted and then
 * releases the session. Unloading or re-attaching cancels any running drag and drops all resolved
 * state.
 */
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;

//-----------------------------------------------------------------------------
/// <summary>Common base for page-gadget gesture thumbs (drag and resize)</summary>
/// <remarks>
/// Owns lifecycle, view resolution, the multi-selection working set, the
/// gesture-mutex registration, and the live-vs-lock state.
/// Live updates go through preview-only properties on the gadget view.
/// Committing them is the derived class' job, at the gesture end in
/// <see cref="OnGestureCompleted"/>
/// </remarks>
//-----------------------------------------------------------------------------
abstract class
  GadgetGestureThumb : Thumb
{
  //---------------------------------------------------------------------------
  /// <summary>Gesture action taken at the end of a completed gesture</summary>
  /// <param name="items">Gestured gadgets (snapshot taken at drag start)</param>
  protected abstract void OnGestureCompleted(IReadOnlyList<IGraphicGadgetView> items);

  //---------------------------------------------------------------------------
  /// <summary>Action for a single item</summary>
  protected abstract void ApplyGesture(IReadOnlyList<IGraphicGadgetView> items, Double horizontalChange, Double verticalChange);

  //---------------------------------------------------------------------------
  /// <summary>Constructor</summary>
  //---------------------------------------------------------------------------
  protected
  GadgetGestureThumb()
  {
    // The thumb must not grab keyboard focus from the selected gadget
    Focusable = false;

    // Attach and Detach are driven by these, so a thumb holds editor and session references only
    // while it is loaded.
    Loaded += OnLoaded;
    Unloaded += OnUnloaded;
    DataContextChanged += OnDataContextChanged;

    // Each drag handler marks its event handled so it does not bubble on to the gadget or the
    // page.
    DragStarted += OnDragStarted;
    DragDelta += OnDragDelta;
    DragCompleted += OnDragCompleted;
  }

  #region Properties

  //---------------------------------------------------------------------------
  /// <summary>Current gesture cursor</summary>
  //---------------------------------------------------------------------------
  public Cursor? GestureCursor
  {
    get => (Cursor?)GetValue(GestureCursorProperty);
    set => SetValue(GestureCursorProperty, value);
  }

  //---------------------------------------------------------------------------
  ///<summary>Gets whether the gadget can be dragged</summary>
  //---------------------------------------------------------------------------
  public Boolean IsGestureAllowed
  {
    get => (Boolean)GetValue(IsGestureAllowedProperty);
    protected set => SetValue(IsGestureAllowedPropertyKey, value);
  }

  #region DependencyProperties

  public static readonly DependencyProperty
    GestureCursorProperty =
    DependencyProperty.Register(
      name: nameof(GestureCursor),
      propertyType: typeof(Cursor),
      ownerType: typeof(GadgetGestureThumb),
      typeMetadata: new FrameworkPropertyMetadata(
        defaultValue: null,
        propertyChangedCallback: (d, e) =>
        {
          GadgetGestureThumb obj  = (GadgetGestureThumb)d;
          Cursor             val  = (Cursor)e.NewValue;

          // While the gesture is disallowed the thumb keeps a null cursor; UpdateVisual applies
          // GestureCursor once the gesture becomes allowed again.
          if (!obj.IsGestureAllowed) return;

          obj.Cursor = val;

          // Setting Cursor alone does not refresh the pointer already shown under the mouse, so
          // the refresh is forced while the mouse is over the thumb.
          if (obj.IsMouseOver)
            Mouse.UpdateCursor();
        }));

  /// <summary>
  /// Outside code can only read this property; the key, used by the protected setter, lets this
  /// class and derived classes change it.
  /// </summary>
  public static readonly DependencyPropertyKey
    IsGestureAllowedPropertyKey =
    DependencyProperty.RegisterReadOnly(
      name: nameof(IsGestureAllowed),
      propertyType: typeof(Boolean),
      ownerType: typeof(GadgetGestureThumb),
      typeMetadata: new FrameworkPropertyMetadata(
        defaultValue: false));

  public static readonly DependencyProperty
    IsGestureAllowedProperty =
    IsGestureAllowedPropertyKey.DependencyProperty;

  #endregion DependencyProperties

  #endregion Properties

  //---------------------------------------------------------------------------
  /// <summary>View this thumb belongs to</summary>
  //---------------------------------------------------------------------------
  protected IGraphicGadgetView? GadgetView
  {
    get => m_GadgetView;
  }

  //---------------------------------------------------------------------------
  /// <summary>Page the gadget belongs to</summary>
  //---------------------------------------------------------------------------
  protected GraphicEditorPageView? PageView => m_PageView;

  //---------------------------------------------------------------------------
  /// <summary>Template editor the gadget belongs to</summary>
  //---------------------------------------------------------------------------
  protected HmiGraphicTemplateEditorView? Editor => m_Editor;

  //---------------------------------------------------------------------------
  /// <summary>Empty working set</summary>
  //---------------------------------------------------------------------------
  protected static readonly IReadOnlyList<IGraphicGadgetView>
    Empty = Array.Empty<IGraphicGadgetView>();

  #region internals

  /// <summary>
  /// Handlers for the editor's IsLocked and the session's IsActive changes; both re-run
  /// UpdateIsAllowed, and Detach disposes them.
  /// </summary>
  private IDisposable?
    m_EditorSubscription;

  private IDisposable?
    m_GestureSessionSubscription;

  private IGraphicGadgetView?
    m_GadgetView = null;

  private GraphicEditorPageView?
    m_PageView = null;

  private HmiGraphicTemplateEditorView?
    m_Editor = null;

  /// <summary>
  /// Taken from GadgetGestureSession.For for the editor; TryBegin, IsOwner and End on it decide
  /// which thumb may run a gesture.
  /// </summary>
  private GadgetGestureSession?
    m_GestureSession = null;

  /// <summary>
  /// Selected gadgets captured at drag start; it stays Empty outside a gesture, and DragDelta
  /// cancels the drag when it is empty.
  /// </summary>
  private IReadOnlyList<IGraphicGadgetView>
    m_WorkingSet = Empty;

  //---------------------------------------------------------------------------
  void
  OnLoaded(
    object sender,
    RoutedEventArgs e)
  {
    Attach();
  }

  //---------------------------------------------------------------------------
  void
  OnUnloaded(
    object sender,
    RoutedEventArgs e)
  {
    Detach();
  }

  //---------------------------------------------------------------------------
  void
  OnDataContextChanged(
    object sender,
    DependencyPropertyChangedEventArgs e)
  {
    // Before Loaded, OnLoaded attaches anyway, so attaching here would only repeat that work.
    if (!IsLoaded)
      return;

    Attach();
  }

  //---------------------------------------------------------------------------
  void
  Attach()
  {
    // Detaching first means a re-attach never leaves old subscriptions or a running gesture
    // behind.
    Detach();

    m_GadgetView = DataContext as IGraphicGadgetView;
    // A missing link leaves the later fields null, and ResolveIsGestureAllowed then returns false.
    m_PageView = ((IChild<Object>?)m_GadgetView)?.ParentInfo.Parent as GraphicEditorPageView;
    m_Editor = m_PageView?.Editor;
    m_GestureSession = m_Editor != null ? GadgetGestureSession.For(m_Editor) : null;

    m_EditorSubscription = m_Editor?.AddPropertyChangedHandler(_ => UpdateIsAllowed(), nameof(m_Editor.IsLocked));
    m_GestureSessionSubscription = m_GestureSession?.AddPropertyChangedHandler(_ => UpdateIsAllowed(), nameof(m_GestureSession.IsActive));

    IsGestureAllowed = ResolveIsGestureAllowed();
    UpdateVisual();
  }

  //---------------------------------------------------------------------------
  void
  Detach()
  {
    // If a drag is running, CancelDrag raises DragCompleted, whose handler reads the session and
    // working set, so this must run before they are cleared; End then releases the session if this
    // thumb holds it.
    CancelDrag();
    m_GestureSession?.End(this);

    DisposeHelpers.Cleanup(ref m_EditorSubscription, ref m_GestureSessionSubscription);

    m_WorkingSet = Empty;
    m_GestureSession = null;
    m_Editor = null;
    m_PageView = null;
    m_GadgetView = null;
  }

  //---------------------------------------------------------------------------
  protected void
  UpdateIsAllowed()
  {
    Boolean isAllowed = ResolveIsGestureAllowed();

    // Nothing changed, so the visual refresh and its possible drag cancel are skipped.
    if (isAllowed == IsGestureAllowed)
      return;

    IsGestureAllowed = isAllowed;
    UpdateVisual();
  }

  //---------------------------------------------------------------------------
  protected virtual Boolean
  ResolveIsGestureAllowed()
  {
    if (m_GadgetView == null || m_PageView == null || m_Editor == null)
      return false;

    if (m_Editor.IsLocked)
      return false;

    // Allowed when no gesture is running or this thumb owns the running one, so every other thumb
    // is blocked for the gesture's duration.
    return m_GestureSession?.IsActive != true || m_GestureSession.IsOwner(this);
  }

  //---------------------------------------------------------------------------
  protected void
  UpdateVisual()
  {
    // Taken before hit testing is switched, because turning IsHitTestVisible off can clear
    // IsMouseOver; the cursor is refreshed if the mouse was over the thumb or still is.
    Boolean wasOver = IsMouseOver;
    Cursor = IsGestureAllowed ? GestureCursor : null;
    IsHitTestVisible = IsGestureAllowed;

    // A drag that loses permission midway, for example because the editor was locked, is cancelled
    // here.
    if (!IsGestureAllowed && IsDragging)
      CancelDrag();

    if (wasOver || IsMouseOver)
      Mouse.UpdateCursor();
  }

  //---------------------------------------------------------------------------
  protected override void
  OnPreviewMouseLeftButtonDown(
    MouseButtonEventArgs e)
  {
    // Swallowing the press stops Editor.OnGadgetLButtonDown from collapsing
    // the multi-selection when a disallowed thumb is clicked
    if (!IsGestureAllowed)
    {
      e.Handled = true;
      return;
    }

    base.OnPreviewMouseLeftButtonDown(e);
  }

  //---------------------------------------------------------------------------
  void
  OnDragStarted(
    object sender,
    DragStartedEventArgs e)
  {
    e.Handled = true;

    if (!IsGestureAllowed || m_PageView == null || m_GestureSession == null)
    {
      CancelDrag();
      return;
    }

    // This fails when another thumb holds the session, and the drag is cancelled before any gadget
    // is touched.
    if (!m_GestureSession.TryBegin(this))
    {
      CancelDrag();
      return;
    }

    // ToArray fixes the set at drag start, so selection changes during the drag do not alter which
    // gadgets are moved or committed.
    m_WorkingSet =
      m_PageView.Gadgets
        .Where(g => g.IsSelected)
        .ToArray();

    if (m_WorkingSet.Count == 0)
    {
      // The session is already claimed at this point; the DragCompleted raised by CancelDrag finds
      // this thumb as owner, passes the empty set to OnGestureCompleted and ends the session.
      CancelDrag();
      return;
    }

    OnGestureBegin(m_WorkingSet);
  }

  //---------------------------------------------------------------------------
  void
  OnDragDelta(
    object sender,
    DragDeltaEventArgs e)
  {
    e.Handled = true;

    // The working set is empty whenever DragStarted bailed out, so ApplyGesture never runs without
    // a snapshot.
    if (!IsGestureAllowed || m_WorkingSet.Count == 0)
    {
      CancelDrag();
      return;
    }

    ApplyGesture(m_WorkingSet, e.HorizontalChange, e.VerticalChange);
  }

  //---------------------------------------------------------------------------
  void
  OnDragCompleted(
    object sender,
    DragCompletedEventArgs e)
  {
    e.Handled = true;

    // A thumb that never claimed the session, such as one whose TryBegin failed, only clears its
    // set and commits nothing.
    if (m_GestureSession?.IsOwner(this) != true)
    {
      m_WorkingSet = Empty;
      return;
    }

    // The finally block clears the set and releases the session even when the commit throws, so
    // other thumbs are not left blocked.
    try
    {
      OnGestureCompleted(m_WorkingSet);
    }
    finally
    {
      m_WorkingSet = Empty;
      m_GestureSession?.End(this);
    }

  }

  //---------------------------------------------------------------------------
  /// <summary>Hook to be called on derived classes in case there's something interesting</summary>
  //---------------------------------------------------------------------------
  protected virtual void
  OnGestureBegin(
    IReadOnlyList<IGraphicGadgetView> items)
  {
    // Starting the previews lets ApplyGesture write the preview-only values that
    // OnGestureCompleted commits at the end.
    foreach (IGraphicGadgetView item in items)
    {
      item.StartPreview();
    }

    Focus();
  }

  #endregion internals
}
