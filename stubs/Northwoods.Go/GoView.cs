// Northwoods.Go stand-in: the view control and its mouse tools.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Northwoods.Go
{
    /// <summary>Shows a document: paints its layers (then the view's own layers and the selection handles) scaled by
    /// DocScale from DocPosition, and passes the mouse and keys to the current tool (the DefaultTool when none runs).</summary>
    public class GoView : Control, IGoLayerCollectionContainer
    {
        GoDocument m_document;
        IGoTool m_tool, m_defaultTool;
        PointF m_docPosition;
        float m_docScale = 1;

        public GoView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Color.White;
            AllowDrop = true;
            Selection = new GoSelection(this);
            Layers = new GoLayerCollection(null, this);
            Grid = new GoGrid();
            // This stub registers fewer default tools than GoView. GoView's default tool lists
            // also include rubber-band selection, resizing and the linking tools. Here a left drag
            // over the background does nothing, and links can only be re-ended through
            // GoToolRelinking.
            MouseDownTools = new ArrayList { new GoToolAction(this), new GoToolContext(this), new GoToolPanning(this) };
            MouseMoveTools = new ArrayList { new GoToolDragging(this) };
            MouseUpTools = new ArrayList { new GoToolSelecting(this) };
            m_defaultTool = new GoToolManager(this);
            // a document of its own until one is given (set directly: Document is overridden by callers)
            m_document = new GoDocument();
            m_document.Views.Add(this);
            m_document.Changed += OnDocumentChanged;
        }

        public virtual GoDocument Document
        {
            get => m_document;
            set
            {
                if (value == m_document) return;
                if (m_document != null) { m_document.Views.Remove(this); m_document.Changed -= OnDocumentChanged; }
                Selection?.Clear();
                m_document = value;
                if (value != null) { value.Views.Add(this); value.Changed += OnDocumentChanged; }
                Invalidate();
            }
        }
        void OnDocumentChanged(object sender, GoChangedEventArgs e) { DocumentChanged?.Invoke(this, e); }

        public GoLayerCollection Layers { get; }
        public GoSelection Selection { get; }
        public GoGrid Grid { get; }
        public IList MouseDownTools { get; }
        public IList MouseMoveTools { get; }
        internal IList MouseUpTools { get; }
        public GoInputEventArgs LastInput { get; } = new GoInputEventArgs();
        public readonly GoInputEventArgs FirstInput = new GoInputEventArgs();
        public IGoTool DefaultTool { get => m_defaultTool; set => m_defaultTool = value; }
        public IGoTool Tool
        {
            get => m_tool ?? m_defaultTool;
            set
            {
                IGoTool old = m_tool;
                if (old == value) return;
                m_tool = value == m_defaultTool ? null : value;
                old?.Stop();
                m_tool?.Start();
            }
        }

        public virtual PointF DocPosition { get => m_docPosition; set { m_docPosition = LimitDocPosition(value); Invalidate(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocPosition))); } }
        public virtual float DocScale { get => m_docScale; set { m_docScale = LimitDocScale(value); Invalidate(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocScale))); } }
        public virtual PointF LimitDocPosition(PointF p) => ShowsNegativeCoordinates ? p : new PointF(Math.Max(p.X, Math.Min(0, DocumentTopLeft.X)), Math.Max(p.Y, Math.Min(0, DocumentTopLeft.Y)));
        public virtual float LimitDocScale(float s) => Math.Max(0.05f, Math.Min(s, 20f));
        public virtual SizeF DocumentSize => Document?.Size ?? SizeF.Empty;
        public virtual PointF DocumentTopLeft => Document?.TopLeft ?? PointF.Empty;
        public SizeF DocExtentSize => new SizeF(ClientSize.Width / DocScale, ClientSize.Height / DocScale);
        public RectangleF DocExtent => new RectangleF(DocPosition, DocExtentSize);
        public PointF ConvertViewToDoc(Point p) => new PointF(p.X / DocScale + DocPosition.X, p.Y / DocScale + DocPosition.Y);
        public PointF ConvertViewToDoc(PointF p) => new PointF(p.X / DocScale + DocPosition.X, p.Y / DocScale + DocPosition.Y);

        /// <summary>
        /// Of these flags, this stub reads only AllowMove (when dragging) and AllowDelete (for the
        /// Delete key). The rest are only stored and change nothing. GoView checks them before it
        /// lets the user select, copy, edit, insert, link, reshape or resize.
        /// </summary>
        public bool AllowSelect { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowCopy { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public bool AllowDragOut { get; set; }
        public bool AllowEdit { get; set; } = true;
        public bool AllowInsert { get; set; } = true;
        public bool AllowKey { get; set; } = true;
        public bool AllowLink { get; set; } = true;
        public bool AllowReshape { get; set; } = true;
        public bool AllowResize { get; set; } = true;
        /// <summary>
        /// These auto-scroll and auto-pan settings are only stored in this stub. Dragging near the
        /// edge never scrolls the view, whereas GoView scrolls while the mouse is held within these
        /// margins.
        /// </summary>
        public Size AutoPanRegion { get; set; }
        public Size AutoScrollRegion { get; set; }
        public int AutoScrollTime { get; set; }
        public float ArrowMoveLarge { get; set; } = 10;
        public float ArrowMoveSmall { get; set; } = 1;
        public GoViewDisableKeys DisableKeys { get; set; }
        public bool DragsRealtime { get; set; } = true;
        public SizeF GridCellSize { get => Grid.CellSize; set => Grid.CellSize = value; }
        public float GridCellSizeWidth { get => Grid.CellSize.Width; set => Grid.CellSize = new SizeF(value, Grid.CellSize.Height); }
        public float GridCellSizeHeight { get => Grid.CellSize.Height; set => Grid.CellSize = new SizeF(Grid.CellSize.Width, value); }
        public GoViewSnapStyle GridSnapResize { get; set; }
        public bool HidesSelection { get; set; }
        public GoPickInRectangleStyle SelectInRectangleStyle { get; set; }
        public Size SheetRoom { get; set; }
        public GoViewSheetStyle SheetStyle { get; set; }
        public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.AntiAlias;
        /// <summary>
        /// This stub has no printing, so PrintScale is only stored and read back.
        /// </summary>
        public float PrintScale { get; set; } = 1;
        /// <summary>
        /// This stub never shows scroll bars, so these settings only hold a value. GoView uses them
        /// to decide when its horizontal and vertical scroll bars appear. Here the view moves only
        /// through DocPosition (the wheel, panning or code).
        /// </summary>
        public GoViewScrollBarVisibility ShowHorizontalScrollBar { get; set; }
        public GoViewScrollBarVisibility ShowVerticalScrollBar { get; set; }
        public bool ShowsNegativeCoordinates { get; set; } = true;

        public event GoObjectEventHandler ObjectDoubleClicked;
        public event GoInputEventHandler BackgroundSingleClicked;
        public event GoSelectionEventHandler ObjectGotSelection;
        public event EventHandler SelectionStarting;
        public event EventHandler SelectionFinished;
        public event GoChangedEventHandler DocumentChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaiseObjectGotSelection(GoObject obj) { ObjectGotSelection?.Invoke(this, new GoSelectionEventArgs(obj)); }

        public virtual void RaiseChanged(int hint, int subhint, object x, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            Invalidate();
        }

        /// <summary>The top object at <paramref name="p"/>: the view's layers first, then the document's, front to back.</summary>
        public GoObject PickObject(bool doc, bool view, PointF p, bool selectableOnly)
        {
            IEnumerable<GoLayer> layers = (view ? Layers.Reverse() : Enumerable.Empty<GoLayer>()).Concat(doc && Document != null ? Document.Layers.Reverse() : Enumerable.Empty<GoLayer>());
            foreach (GoLayer l in layers)
            {
                GoObject hit = l.PickObject(p, selectableOnly);
                if (hit != null) return hit;
            }
            return null;
        }
        /// <summary>Every object at <paramref name="p"/> of the given type (at most <paramref name="max"/>), added to <paramref name="coll"/> when given.</summary>
        public IGoCollection PickObjects(bool doc, bool view, PointF p, bool selectableOnly, IGoCollection coll, int max) => PickObjects(doc, view, null, p, selectableOnly, coll, max);
        public IGoCollection PickObjects(bool doc, bool view, Type type, PointF p, bool selectableOnly, IGoCollection coll, int max)
        {
            var result = coll as GoObjectList ?? new GoObjectList();
            IEnumerable<GoLayer> layers = (view ? Layers.Reverse() : Enumerable.Empty<GoLayer>()).Concat(doc && Document != null ? Document.Layers.Reverse() : Enumerable.Empty<GoLayer>());
            foreach (GoLayer l in layers)
                foreach (GoObject hit in l.PickAll(p, selectableOnly))
                {
                    for (GoObject o = hit; o != null && result.Count < max; o = o.Parent)
                        if ((type == null || type.IsInstanceOfType(o)) && !result.Contains(o)) { result.Add(o); if (type == null) break; }
                }
            return result;
        }
        public void SelectAll()
        {
            SelectionStarting?.Invoke(this, EventArgs.Empty);
            foreach (GoObject o in Document) if (o.Selectable && o.CanView()) Selection.Add(o);
            SelectionFinished?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>Removes the deletable selected objects; a link leaves its ports first (their setters run while it is in the document).</summary>
        public void DeleteSelection(GoSelection sel)
        {
            foreach (GoObject o in sel.ToArray()) if (o.Deletable) { (o as GoLink)?.Unlink(); o.Remove(); }
            sel.Clear();
        }
        internal void RaiseSelectionStarting() { SelectionStarting?.Invoke(this, EventArgs.Empty); }
        internal void RaiseSelectionFinished() { SelectionFinished?.Invoke(this, EventArgs.Empty); }
        internal void RaiseSingleClicked(GoObject obj, GoInputEventArgs e)
        {
            if (obj == null) BackgroundSingleClicked?.Invoke(this, e);
            else obj.OnSingleClick(e, this);
        }
        internal void RaiseDoubleClicked(GoObject obj, GoInputEventArgs e)
        {
            if (obj != null && !obj.OnDoubleClick(e, this)) ObjectDoubleClicked?.Invoke(this, new GoObjectEventArgs(obj, e));
        }

        public event GoObjectEventHandler ObjectSingleClicked;
        public virtual void RaiseObjectSingleClicked(GoObject obj, GoInputEventArgs e) { ObjectSingleClicked?.Invoke(this, new GoObjectEventArgs(obj, e)); }
        public virtual void RaiseObjectDoubleClicked(GoObject obj, GoInputEventArgs e) { ObjectDoubleClicked?.Invoke(this, new GoObjectEventArgs(obj, e)); }
        /// <summary>Hover feedback (tool tips) is not drawn by the stand-in; the mouse-over and enter/leave hooks are for subclasses.</summary>
        public virtual void DoMouseOver(GoInputEventArgs evt) { }
        public virtual void DoObjectEnterLeave(GoObject from, GoObject to, GoInputEventArgs evt) { }
        public virtual void DoHover(GoInputEventArgs evt) { }
        /// <summary>The wheel scrolls the view vertically.</summary>
        public virtual void DoWheel(GoInputEventArgs evt) { DocPosition = new PointF(DocPosition.X, DocPosition.Y - evt.Delta / DocScale / 4); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode;
            g.ScaleTransform(DocScale, DocScale);
            g.TranslateTransform(-DocPosition.X, -DocPosition.Y);
            RectangleF clip = new RectangleF(ConvertViewToDoc(e.ClipRectangle.Location), new SizeF(e.ClipRectangle.Width / DocScale, e.ClipRectangle.Height / DocScale));
            PaintView(g, clip);
            base.OnPaint(e);
        }
        protected virtual void PaintView(Graphics g, RectangleF clipRect)
        {
            PaintPaperColor(g, clipRect);
            PaintBackgroundDecoration(g, clipRect);
            PaintObjects(true, true, g, clipRect);
        }
        protected virtual void PaintPaperColor(Graphics g, RectangleF clipRect)
        {
            using (var b = new SolidBrush(BackColor)) g.FillRectangle(b, clipRect);
        }
        protected virtual void PaintBackgroundDecoration(Graphics g, RectangleF clipRect) { }
        protected virtual void PaintObjects(bool doc, bool view, Graphics g, RectangleF clipRect)
        {
            if (doc && Document != null) foreach (GoLayer l in Document.Layers) l.PaintTo(g, this, clipRect);
            if (view) foreach (GoLayer l in Layers) l.PaintTo(g, this, clipRect);
            if (view && !(HidesSelection && !Focused))
                foreach (List<IGoHandle> handles in Selection.Handles.Values.ToArray())
                    foreach (IGoHandle h in handles) h.GoObject.Paint(g, this);
        }

        void Input(MouseEventArgs e)
        {
            LastInput.MouseEventArgs = e;
            LastInput.ViewPoint = e.Location;
            LastInput.DocPoint = ConvertViewToDoc(e.Location);
            LastInput.Buttons = e.Button;
            LastInput.Modifiers = ModifierKeys;
            LastInput.Delta = e.Delta;
            LastInput.DoubleClick = e.Clicks > 1;
        }
        protected override void OnMouseDown(MouseEventArgs e) { Focus(); Input(e); FirstInput.Copy(LastInput); base.OnMouseDown(e); Tool.DoMouseDown(); }
        protected override void OnMouseMove(MouseEventArgs e) { Input(e); base.OnMouseMove(e); Tool.DoMouseMove(); }
        protected override void OnMouseUp(MouseEventArgs e) { Input(e); base.OnMouseUp(e); Tool.DoMouseUp(); }
        protected override void OnMouseWheel(MouseEventArgs e) { Input(e); base.OnMouseWheel(e); Tool.DoMouseWheel(); }
        protected override void OnMouseHover(EventArgs e) { base.OnMouseHover(e); Tool.DoMouseHover(); }
        /// <summary>Drops are taken as copies where the source allows one; a subclass may set another effect.</summary>
        protected override void OnDragEnter(DragEventArgs e) { e.Effect = e.AllowedEffect & DragDropEffects.Copy; base.OnDragEnter(e); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            LastInput.KeyEventArgs = e; LastInput.Key = e.KeyCode; LastInput.Modifiers = e.Modifiers;
            base.OnKeyDown(e);
            Tool.DoKeyDown();
        }
    }

    /// <summary>The base of the mouse tools: a tool is started by the view and handles the input until it stops itself.</summary>
    public class GoTool : IGoTool
    {
        public GoTool(GoView view) { View = view; }
        public GoView View { get; set; }
        public GoDocument Document => View?.Document;
        public GoSelection Selection => View?.Selection;
        public GoInputEventArgs LastInput => View?.LastInput;
        public GoObject CurrentObject { get; set; }
        public string TransactionResult { get; set; }
        public virtual bool CanStart() => true;
        public virtual void Start() { }
        public virtual void Stop() { }
        public virtual void DoMouseDown() { }
        public virtual void DoMouseMove() { }
        public virtual void DoMouseUp() { StopTool(); }
        public virtual void DoMouseHover() { }
        public virtual void DoMouseWheel()
        {
            if (LastInput.Control) View.DocScale *= LastInput.Delta > 0 ? 1.1f : 1 / 1.1f;
            else View.DocPosition = new PointF(View.DocPosition.X, View.DocPosition.Y - LastInput.Delta / View.DocScale);
        }
        public virtual void DoKeyDown() { }
        public virtual void DoSelect(GoInputEventArgs evt)
        {
            CurrentObject = View.PickObject(true, false, evt.DocPoint, true);
            if (CurrentObject == null) return;
            if (evt.Control) { if (Selection.Contains(CurrentObject)) Selection.Remove(CurrentObject); else Selection.Add(CurrentObject); }
            else if (!Selection.Contains(CurrentObject)) Selection.Select(CurrentObject);
        }
        public virtual bool DoClick(GoInputEventArgs evt)
        {
            GoObject obj = View.PickObject(true, false, evt.DocPoint, false);
            if (evt.DoubleClick) View.RaiseDoubleClicked(obj, evt); else View.RaiseSingleClicked(obj, evt);
            return obj != null;
        }
        public void StopTool() { if (View.Tool == this) View.Tool = null; }
        public void StartTransaction() { TransactionResult = null; Document?.StartTransaction(); }
        public void StopTransaction() { if (TransactionResult != null) Document?.FinishTransaction(TransactionResult); else Document?.AbortTransaction(); }
    }

    /// <summary>The default tool: on a press starts the first mouse-down tool that can start, on a drag the first
    /// mouse-move tool, on a release the first mouse-up tool; otherwise it reports the object the mouse is over.</summary>
    public class GoToolManager : GoTool
    {
        GoObject m_over;
        public GoToolManager(GoView view) : base(view) { }
        public bool Started { get; set; }
        bool StartFirst(IList tools)
        {
            foreach (IGoTool t in tools)
                if (t.CanStart()) { View.Tool = t; return true; }
            return false;
        }
        public override void DoMouseDown() { if (StartFirst(View.MouseDownTools)) View.Tool.DoMouseDown(); }
        public override void DoMouseMove()
        {
            if (LastInput.Buttons != MouseButtons.None && StartFirst(View.MouseMoveTools)) { View.Tool.DoMouseMove(); return; }
            DoMouseOver(LastInput);
        }
        public override void DoMouseUp() { if (StartFirst(View.MouseUpTools)) View.Tool.DoMouseUp(); }
        public virtual void DoMouseOver(GoInputEventArgs evt)
        {
            GoObject obj = View.PickObject(true, true, evt.DocPoint, false);
            if (obj != m_over)
            {
                for (GoObject o = obj ?? m_over; o != null; o = o.Parent) if (o.OnEnterLeave(m_over, obj, View)) break;
                m_over = obj;
            }
            for (GoObject o = obj; o != null; o = o.Parent) if (o.OnMouseOver(evt, View)) break;
        }
        public override void DoKeyDown()
        {
            Keys k = LastInput.Key;
            if (k == Keys.Delete && View.AllowDelete && (View.DisableKeys & GoViewDisableKeys.Delete) == 0) View.DeleteSelection(Selection);
            else if (k == Keys.A && LastInput.Control && (View.DisableKeys & GoViewDisableKeys.SelectsAll) == 0) View.SelectAll();
        }
    }

    /// <summary>Selects what a click hits (Ctrl toggles) and raises the click events; a click on the background clears the selection.</summary>
    public class GoToolSelecting : GoTool
    {
        public GoToolSelecting(GoView view) : base(view) { }
        public override bool CanStart() => LastInput.Buttons == MouseButtons.Left;
        public override void DoMouseUp()
        {
            View.RaiseSelectionStarting();
            GoObject hit = View.PickObject(true, false, LastInput.DocPoint, true);
            if (hit == null && !LastInput.Control) Selection.Clear();
            else DoSelect(LastInput);
            DoClick(LastInput);
            View.RaiseSelectionFinished();
            StopTool();
        }
    }

    /// <summary>Drives the action object (a manipulator, a button) under the mouse: activated on press, adjusted while dragged, OnAction on release.</summary>
    public class GoToolAction : GoTool
    {
        IGoActionObject m_action;
        public GoToolAction(GoView view) : base(view) { }
        public virtual IGoActionObject PickActionObject()
        {
            for (GoObject o = View.PickObject(true, true, LastInput.DocPoint, false); o != null; o = o.Parent)
                if (o is IGoActionObject a && a.ActionEnabled) return a;
            return null;
        }
        public override bool CanStart() => LastInput.Buttons == MouseButtons.Left && (m_action = PickActionObject()) != null;
        public override void Start() { m_action = m_action ?? PickActionObject(); m_action?.OnActionActivated(View, LastInput); if (m_action != null) m_action.ActionActivated = true; }
        public override void DoMouseMove() { m_action?.OnActionAdjusted(View, LastInput); }
        public override void DoMouseUp()
        {
            IGoActionObject a = m_action;
            if (a != null && a.ActionActivated) { a.ActionActivated = false; a.OnAction(View, LastInput); }
            m_action = null;
            StopTool();
        }
        public override void Stop()
        {
            if (m_action != null && m_action.ActionActivated) { m_action.ActionActivated = false; m_action.OnActionCancelled(View); }
            m_action = null;
        }
    }

    /// <summary>A right click: selects the object hit (keeps a selection it belongs to; on the background clears it) and calls its OnContextClick.</summary>
    public class GoToolContext : GoTool
    {
        public GoToolContext(GoView view) : base(view) { }
        public bool SingleSelection { get; set; }
        public override bool CanStart() => LastInput.Buttons == MouseButtons.Right;
        public override void DoMouseDown()
        {
            if (View.PickObject(true, false, LastInput.DocPoint, true) == null) Selection.Clear();
            DoSelect(LastInput);
        }
        public override void DoMouseUp()
        {
            for (GoObject o = View.PickObject(true, true, LastInput.DocPoint, false); o != null; o = o.Parent)
                if (o.OnContextClick(LastInput, View)) break;
            StopTool();
        }
    }

    /// <summary>Drags the view's contents: the document point under the mouse stays under it.</summary>
    public class GoToolPanning : GoTool
    {
        PointF m_start, m_origin;
        public GoToolPanning(GoView view) : base(view) { }
        public bool AutoPan { get; set; }
        public override bool CanStart() => LastInput.Buttons == MouseButtons.Middle;
        public override void Start() { m_start = View.FirstInput.ViewPoint; m_origin = View.DocPosition; }
        public override void DoMouseMove()
        {
            PointF v = LastInput.ViewPoint;
            View.DocPosition = new PointF(m_origin.X - (v.X - m_start.X) / View.DocScale, m_origin.Y - (v.Y - m_start.Y) / View.DocScale);
        }
    }

    /// <summary>Moves the selection with the mouse (selecting the movable object pressed on first).</summary>
    public class GoToolDragging : GoTool
    {
        PointF m_last;
        public GoToolDragging(GoView view) : base(view) { }
        public bool SelectsWhenStarts { get; set; } = true;
        public SizeF MoveOffset { get; set; }
        public override bool CanStart()
        {
            if (LastInput.Buttons != MouseButtons.Left || !View.AllowMove) return false;
            GoObject hit = View.PickObject(true, false, View.FirstInput.DocPoint, true);
            return hit != null && hit.Movable;
        }
        public override void Start()
        {
            m_last = View.FirstInput.DocPoint;
            GoObject hit = View.PickObject(true, false, m_last, true);
            if (SelectsWhenStarts && !Selection.Contains(hit)) { View.RaiseSelectionStarting(); DoSelect(View.FirstInput); View.RaiseSelectionFinished(); }
            StartTransaction();
        }
        public override void DoMouseMove()
        {
            PointF p = LastInput.DocPoint;
            float dx = p.X - m_last.X, dy = p.Y - m_last.Y;
            if (View.Grid.SnapDrag != GoViewSnapStyle.None) { dx = (float)Math.Round(dx / View.Grid.CellSize.Width) * View.Grid.CellSize.Width; dy = (float)Math.Round(dy / View.Grid.CellSize.Height) * View.Grid.CellSize.Height; }
            if (dx == 0 && dy == 0) return;
            foreach (GoObject o in Selection.ToArray())
            {
                if (!o.Movable) continue;
                PointF loc = o.Location;
                o.Location = o.ComputeMove(loc, new PointF(loc.X + dx, loc.Y + dy));
                Selection.RemoveHandles(o); o.AddSelectionHandles(Selection, o);
            }
            m_last = new PointF(m_last.X + dx, m_last.Y + dy);
            TransactionResult = "Move Selection";
        }
        public override void DoMouseUp() { StopTransaction(); StopTool(); }
    }

    /// <summary>Moves one end of a link (the To end when Forwards) to the port released over.</summary>
    public class GoToolRelinking : GoTool
    {
        public GoToolRelinking(GoView view) : base(view) { }
        public bool Forwards { get; set; }
        public IGoLink Link { get; set; }
        public void InitStart(IGoPort port, IGoLink link) { Link = link; }
        public override void Start() { StartTransaction(); }
        public override void DoMouseUp()
        {
            GoPort port = View.PickObject(true, false, LastInput.DocPoint, false) as GoPort;
            GoLink link = Link as GoLink;
            if (port != null && link != null && port.IsValidLink(Forwards ? link.FromPort : link.ToPort))
            {
                if (Forwards) link.ToPort = port; else link.FromPort = port;
                TransactionResult = "Relink";
            }
            StopTransaction();
            StopTool();
        }
    }
}

namespace Northwoods.Go.Layout
{
    /// <summary>The callers only import this namespace.</summary>
    internal static class NamespaceMarker { }
}

namespace Northwoods.Go.Printing
{
    /// <summary>The callers only import this namespace.</summary>
    internal static class NamespaceMarker { }
}
