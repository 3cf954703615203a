// Stand-in for the Northwoods GoDiagram library (Northwoods.Go, .Layout, .Printing), which is not served.
// Only the members the callers (205, 173, 020) use, built on WinForms: a GoView control paints the objects
// of its GoDocument layer by layer, picks and selects them with the mouse, drags the selection to move it
// and hands the mouse to the tools (action objects, context click, panning) the callers derive from.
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
    public enum GoViewSnapStyle { None, Jump, After }
    public enum GoViewSheetStyle { None, Sheet, WholeSheet, SheetWidth, SheetHeight }
    public enum GoViewScrollBarVisibility { Hide, Show, IfNeeded }
    [Flags] public enum GoViewDisableKeys { None = 0, ArrowMove = 1, ArrowScroll = 2, PageKeys = 4, SelectsAll = 8, Delete = 16, CancelsModal = 32, All = 0xFFFF }
    public enum GoPickInRectangleStyle { SelectableOnlyContained, SelectableOnlyIntersectsBounds, AnyContained, AnyIntersectsBounds }
    public enum GoPortStyle { None, Object, Ellipse, Triangle, Rectangle, Diamond, Plus, Times, PlusTimes, RightTriangle }
    public enum GoStrokeStyle { Line, Bezier, RoundedLine, LineWithJumpOvers }
    public enum GoLinkAdjustingStyle { Calculate, Scale, Stretch, End }
    public enum GoInputState { Cancel, Start, Continue, Finish }

    public interface IGoLayerCollectionContainer { GoLayerCollection Layers { get; } }
    public interface IGoCollection : IEnumerable<GoObject> { int Count { get; } }
    public interface IGoGraphPart { GoObject GoObject { get; set; } }
    public interface IGoPort : IGoGraphPart { }
    public interface IGoNode : IGoGraphPart { }
    public interface IGoLink : IGoGraphPart
    {
        IGoPort FromPort { get; set; }
        IGoPort ToPort { get; set; }
        IGoPort GetOtherPort(IGoPort p);
        IGoNode FromNode { get; }
        IGoNode ToNode { get; }
    }
    public interface IGoHandle { GoObject GoObject { get; } }
    public interface IGoTool
    {
        GoView View { get; }
        bool CanStart();
        void Start();
        void Stop();
        void DoMouseDown();
        void DoMouseMove();
        void DoMouseUp();
        void DoMouseHover();
        void DoMouseWheel();
        void DoKeyDown();
    }
    public interface IGoActionObject
    {
        bool ActionEnabled { get; set; }
        bool ActionActivated { get; set; }
        void OnAction(GoView view, GoInputEventArgs e);
        void OnActionActivated(GoView view, GoInputEventArgs e);
        void OnActionAdjusted(GoView view, GoInputEventArgs e);
        void OnActionCancelled(GoView view);
    }

    public class GoInputEventArgs : EventArgs
    {
        public GoInputEventArgs() { }
        public GoInputEventArgs(GoInputEventArgs e) { Copy(e); }
        internal void Copy(GoInputEventArgs e)
        {
            ViewPoint = e.ViewPoint; DocPoint = e.DocPoint; Buttons = e.Buttons; Modifiers = e.Modifiers; Key = e.Key;
            MouseEventArgs = e.MouseEventArgs; KeyEventArgs = e.KeyEventArgs; DoubleClick = e.DoubleClick; Delta = e.Delta;
        }
        public PointF ViewPoint { get; set; }
        public PointF DocPoint { get; set; }
        public MouseButtons Buttons { get; set; }
        public Keys Modifiers { get; set; }
        internal Keys Key { get; set; }
        public MouseEventArgs MouseEventArgs { get; set; }
        public KeyEventArgs KeyEventArgs { get; set; }
        public bool DoubleClick { get; set; }
        public int Delta { get; set; }
        public bool Alt => (Modifiers & Keys.Alt) != 0;
        public bool Control => (Modifiers & Keys.Control) != 0;
    }
    public delegate void GoInputEventHandler(object sender, GoInputEventArgs e);

    public class GoObjectEventArgs : GoInputEventArgs
    {
        public GoObjectEventArgs(GoObject obj, GoInputEventArgs e) : base(e) { GoObject = obj; }
        public GoObject GoObject { get; }
    }
    public delegate void GoObjectEventHandler(object sender, GoObjectEventArgs e);

    public class GoSelectionEventArgs : EventArgs
    {
        public GoSelectionEventArgs(GoObject obj) { GoObject = obj; }
        public GoObject GoObject { get; }
    }
    public delegate void GoSelectionEventHandler(object sender, GoSelectionEventArgs e);

    /// <summary>What changed: the hint says which kind of change, the sub-hint which property, with old and new values.</summary>
    public class GoChangedEventArgs : EventArgs
    {
        public GoChangedEventArgs() { }
        public GoChangedEventArgs(GoChangedEventArgs e)
        {
            Hint = e.Hint; SubHint = e.SubHint; Object = e.Object; OldInt = e.OldInt; OldValue = e.OldValue; OldRect = e.OldRect;
            NewInt = e.NewInt; NewValue = e.NewValue; NewRect = e.NewRect;
        }
        public int Hint { get; set; }
        public int SubHint { get; set; }
        public object Object { get; set; }
        public GoObject GoObject => Object as GoObject;
        public int OldInt { get; set; }
        public object OldValue { get; set; }
        public RectangleF OldRect { get; set; }
        public int NewInt { get; set; }
        public object NewValue { get; set; }
        public RectangleF NewRect { get; set; }
    }
    public delegate void GoChangedEventHandler(object sender, GoChangedEventArgs e);

    public class GoCopyDictionary : Hashtable { }

    /// <summary>Counts the nesting of transactions; edits are not recorded for undo here.</summary>
    public class GoUndoManager
    {
        public int MaximumEditCount { get; set; } = -1;
        public int TransactionLevel { get; internal set; }
    }

    /// <summary>The base of everything drawn: bounds, flags, parent group, layer, observers and change notification.</summary>
    public class GoObject
    {
        public const int Middle = 1;
        public const int ChangedBounds = 1001;
        internal const int NoSpot = 0, ChangedVisible = 1003, InsertedObject = 902, RemovedObject = 903;

        RectangleF m_bounds = new RectangleF(0, 0, 10, 10);
        bool m_visible = true;
        List<GoObject> m_observers;
        internal GoLayer m_layer;
        internal GoGroup m_parent;

        public GoObject() { }

        public virtual RectangleF Bounds
        {
            get => m_bounds;
            set
            {
                RectangleF old = m_bounds;
                if (old == value) return;
                m_bounds = value;
                OnBoundsChanged(old);
                Changed(ChangedBounds, 0, null, old, 0, null, value);
            }
        }
        public PointF Position { get => Bounds.Location; set => Bounds = new RectangleF(value, Bounds.Size); }
        public virtual PointF Location { get => Position; set => Position = value; }
        public SizeF Size { get => Bounds.Size; set => Bounds = new RectangleF(Bounds.Location, value); }
        public PointF Center
        {
            get { RectangleF b = Bounds; return new PointF(b.X + b.Width / 2, b.Y + b.Height / 2); }
            set { RectangleF b = Bounds; Position = new PointF(value.X - b.Width / 2, value.Y - b.Height / 2); }
        }
        public float Width { get => Bounds.Width; set => Size = new SizeF(value, Height); }
        public float Height { get => Bounds.Height; set => Size = new SizeF(Width, value); }
        public float Left { get => Bounds.Left; set => Position = new PointF(value, Top); }
        public float Top { get => Bounds.Top; set => Position = new PointF(Left, value); }
        public float Right => Bounds.Right;
        public float Bottom => Bounds.Bottom;

        public virtual bool Visible
        {
            get => m_visible;
            set { if (m_visible == value) return; m_visible = value; Changed(ChangedVisible, 0, null, Bounds, 0, null, Bounds); }
        }
        internal bool CanView() => Visible && (Parent == null || Parent.CanView());
        public bool Selectable { get; set; } = true;
        public bool Movable { get; set; } = true;
        public bool Resizable { get; set; } = true;
        public bool Reshapable { get; set; } = true;
        public bool Deletable { get; set; } = true;
        public bool Copyable { get; set; } = true;
        public bool Editable { get; set; }
        public bool Printable { get; set; } = true;
        public bool SkipsUndoManager { get; set; }
        public bool SuspendsUpdates { get; set; }
        public bool Initializing { get; set; }
        public bool InvalidBounds { get; set; }

        public GoGroup Parent => m_parent;
        internal GoObject TopLevelObject { get { GoObject o = this; while (o.Parent != null) o = o.Parent; return o; } }
        public GoLayer Layer => TopLevelObject.m_layer;
        public GoDocument Document => Layer?.Document;
        public GoView View => Layer?.View;
        public GoObject ParentNode { get { GoObject o = this; while (o != null && !(o is IGoNode)) o = o.Parent; return o ?? TopLevelObject; } }
        public virtual GoObject SelectionObject => this;

        public virtual void Paint(Graphics g, GoView view) { }
        public virtual RectangleF ExpandPaintBounds(RectangleF rect, GoView view) => rect;
        protected virtual RectangleF ComputeBounds() => m_bounds;
        protected virtual void OnBoundsChanged(RectangleF old) { }
        public virtual bool ContainsPoint(PointF p) => Bounds.Contains(p);
        public virtual GoObject Pick(PointF p, bool selectableOnly)
        {
            if (!CanView() || !ContainsPoint(p)) return null;
            if (selectableOnly && !Selectable) return Parent != null && Parent.Selectable ? Parent : null;
            return this;
        }
        public virtual PointF ComputeMove(PointF origLoc, PointF newLoc) => newLoc;

        /// <summary>Resizes by dragging handle <paramref name="whichHandle"/> (the corner spots 2 top-left, 4 top-right, 8 bottom-right, 16 bottom-left).</summary>
        public virtual void DoResize(GoView view, RectangleF origRect, PointF newPoint, int whichHandle, GoInputState evttype, SizeF min, SizeF max)
        {
            // Any handle other than 2, 4 and 16 moves the right and bottom edges, so a side handle
            // such as top-middle resizes both width and height here. GoDiagram moves only the side
            // that handle sits on. Example: origRect (10,10,20,20), handle 2, newPoint (0,0), min
            // (5,5) gives l = min(0, 30-5) = 0 and t = 0, so the bounds become (0,0,30,30); max
            // then caps width and height only.
            float l = origRect.Left, t = origRect.Top, r = origRect.Right, b = origRect.Bottom;
            if (whichHandle == 2 || whichHandle == 16) l = Math.Min(newPoint.X, r - min.Width); else r = Math.Max(newPoint.X, l + min.Width);
            if (whichHandle == 2 || whichHandle == 4) t = Math.Min(newPoint.Y, b - min.Height); else b = Math.Max(newPoint.Y, t + min.Height);
            Bounds = new RectangleF(l, t, Math.Min(r - l, max.Width), Math.Min(b - t, max.Height));
        }

        public virtual void Changed(int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            if (SuspendsUpdates) return;
            if (m_observers != null)
                foreach (GoObject o in m_observers.ToArray()) o.OnObservedChanged(this, subhint, oldI, oldVal, oldRect, newI, newVal, newRect);
            if (Parent != null && !Parent.Initializing && subhint == ChangedBounds) Parent.LayoutChildren(this);
            // Every object change reaches the document's Changed event with hint ChangedBounds,
            // and the actual kind of change appears only in the sub-hint. GoDiagram passes a
            // separate object-changed hint there.
            Layer?.RaiseChanged(ChangedBounds, subhint, this, oldI, oldVal, oldRect, newI, newVal, newRect);
        }
        public virtual void ChangeValue(GoChangedEventArgs e, bool undo)
        {
            // Only bounds and visibility are put back on undo or redo here, and any other sub-hint
            // is ignored. GoDiagram's objects also restore their other changed properties.
            if (e.SubHint == ChangedBounds) Bounds = undo ? e.OldRect : e.NewRect;
            else if (e.SubHint == ChangedVisible) Visible = undo ? (bool)e.OldValue : (bool)e.NewValue;
        }
        public void AddObserver(GoObject obj) { (m_observers = m_observers ?? new List<GoObject>()).Add(obj); }
        public void RemoveObserver(GoObject obj) { m_observers?.Remove(obj); }
        protected virtual void OnObservedChanged(GoObject observed, int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect) { }
        protected virtual void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj) { }
        internal void SetLayer(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            if (this == mainObj) m_layer = newlayer;
            OnLayerChanged(oldlayer, newlayer, mainObj);
            if (this is GoGroup g) foreach (GoObject c in g.Children.ToArray()) c.SetLayer(oldlayer, newlayer, mainObj);
        }

        public virtual void OnGotSelection(GoSelection sel) { AddSelectionHandles(sel, this); }
        public virtual void OnLostSelection(GoSelection sel) { sel.RemoveHandles(this); }
        public virtual void AddSelectionHandles(GoSelection sel, GoObject selectedObj)
        {
            IGoHandle h = CreateBoundingHandle();
            if (h != null) sel.AddHandle(selectedObj, h);
        }
        public virtual IGoHandle CreateBoundingHandle()
        {
            var h = new GoHandle { SelectedObject = this, Selectable = false };
            RectangleF b = Bounds; b.Inflate(2, 2);
            h.Bounds = b;
            return h;
        }

        public virtual bool OnSingleClick(GoInputEventArgs evt, GoView view) => false;
        public virtual bool OnDoubleClick(GoInputEventArgs evt, GoView view) => false;
        public virtual bool OnContextClick(GoInputEventArgs evt, GoView view) => false;
        public virtual bool OnMouseOver(GoInputEventArgs evt, GoView view) => false;
        public virtual bool OnEnterLeave(GoObject from, GoObject to, GoView view) => false;

        public virtual GoObject CopyObject(GoCopyDictionary env)
        {
            var copy = (GoObject)MemberwiseClone();
            copy.m_layer = null; copy.m_parent = null; copy.m_observers = null;
            env[this] = copy;
            return copy;
        }
        public void Remove()
        {
            if (Parent != null) Parent.Remove(this);
            else m_layer?.Remove(this);
        }
        public void InvalidateViews() { Layer?.InvalidateViews(); }
    }

    /// <summary>An object holding child objects; its bounds are the union of theirs and moving it moves them.</summary>
    public class GoGroup : GoObject, IEnumerable<GoObject>
    {
        internal readonly List<GoObject> Children = new List<GoObject>();
        bool m_moving;
        public int Count => Children.Count;
        public bool PickableBackground { get; set; }
        public virtual void Add(GoObject obj)
        {
            if (obj == null || Children.Contains(obj)) return;
            obj.m_parent = this;
            Children.Add(obj);
            obj.SetLayer(null, Layer, obj);
            UpdateBounds();
        }
        public void InsertBefore(GoObject before, GoObject obj)
        {
            if (obj == null || Children.Contains(obj)) return;
            obj.m_parent = this;
            int i = before == null ? 0 : Children.IndexOf(before);
            Children.Insert(i < 0 ? 0 : i, obj);
            obj.SetLayer(null, Layer, obj);
            UpdateBounds();
        }
        public virtual bool Remove(GoObject obj)
        {
            if (!Children.Remove(obj)) return false;
            obj.m_parent = null;
            obj.SetLayer(Layer, null, obj);
            UpdateBounds();
            return true;
        }
        public IEnumerator<GoObject> GetEnumerator() => Children.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public virtual void LayoutChildren(GoObject childchanged) { if (!m_moving) UpdateBounds(); }
        void UpdateBounds()
        {
            if (Initializing) return;
            RectangleF b = ComputeBounds();
            if (b != base.Bounds) { m_moving = true; try { base.Bounds = b; } finally { m_moving = false; } }
        }
        protected override RectangleF ComputeBounds()
        {
            var visible = Children.Where(c => c.Visible).ToList();
            if (visible.Count == 0) return base.Bounds;
            RectangleF r = visible[0].Bounds;
            foreach (GoObject c in visible.Skip(1)) r = RectangleF.Union(r, c.Bounds);
            return r;
        }
        public override RectangleF Bounds
        {
            get => base.Bounds;
            set
            {
                RectangleF old = base.Bounds;
                if (m_moving) { base.Bounds = value; return; }
                m_moving = true;
                try { base.Bounds = value; MoveChildren(old); }
                finally { m_moving = false; }
            }
        }
        protected virtual void MoveChildren(RectangleF prevRect)
        {
            float dx = Bounds.X - prevRect.X, dy = Bounds.Y - prevRect.Y;
            if (dx == 0 && dy == 0) return;
            foreach (GoObject c in Children.ToArray()) c.Position = new PointF(c.Left + dx, c.Top + dy);
        }
        public override void Paint(Graphics g, GoView view)
        {
            foreach (GoObject c in Children.ToArray()) if (c.Visible) c.Paint(g, view);
        }
        public override GoObject Pick(PointF p, bool selectableOnly)
        {
            if (!CanView()) return null;
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                GoObject hit = Children[i].Pick(p, selectableOnly);
                if (hit != null) return hit;
            }
            if (PickableBackground && ContainsPoint(p) && (!selectableOnly || Selectable)) return this;
            return null;
        }
        public override GoObject CopyObject(GoCopyDictionary env)
        {
            var copy = (GoGroup)base.CopyObject(env);
            typeof(GoGroup).GetField(nameof(Children), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(copy, new List<GoObject>());
            foreach (GoObject c in Children) { GoObject cc = c.CopyObject(env); cc.m_parent = copy; copy.Children.Add(cc); }
            return copy;
        }
    }

    /// <summary>A node: a group whose ports' links can be listed.</summary>
    public class GoNode : GoGroup, IGoNode
    {
        public GoObject GoObject { get => this; set { } }
        public IEnumerable<IGoLink> Links
        {
            get
            {
                var seen = new HashSet<IGoLink>();
                foreach (GoPort p in this.OfType<GoPort>())
                    foreach (IGoLink l in p.Links) if (seen.Add(l)) yield return l;
            }
        }
    }

    /// <summary>A figure drawn with a pen and a brush along the path MakePath returns.</summary>
    public class GoShape : GoObject
    {
        public virtual Pen Pen { get; set; } = Pens.Black;
        public virtual Brush Brush { get; set; }
        public virtual GraphicsPath MakePath()
        {
            var path = new GraphicsPath();
            path.AddRectangle(Bounds);
            return path;
        }
        public void ResetPath() { InvalidateViews(); }
        public override void Paint(Graphics g, GoView view)
        {
            using (GraphicsPath path = MakePath())
            {
                if (Brush != null) g.FillPath(Brush, path);
                if (Pen != null) g.DrawPath(Pen, path);
            }
        }
    }

    public class GoRectangle : GoShape { }

    public class GoHandle : GoShape, IGoHandle
    {
        public GoHandle() { Pen = Pens.DodgerBlue; }
        public GoObject SelectedObject { get; set; }
        public GoObject GoObject => this;
    }

    public class GoImage : GoObject
    {
        public Image Image { get; set; }
        public override void Paint(Graphics g, GoView view) { if (Image != null) g.DrawImage(Image, Bounds); }
    }

    /// <summary>A clickable button: a rectangle with a label; OnAction raises Action.</summary>
    public class GoButton : GoGroup, IGoActionObject
    {
        public GoButton() { Label = new GoText(); Add(Label); }
        public GoText Label { get; }
        public bool ActionEnabled { get; set; } = true;
        public bool ActionActivated { get; set; }
        /// <summary>
        /// OnAction is empty here, and the class has no Action event, so a click does nothing
        /// unless a subclass overrides this method. GoDiagram's button raises its Action event.
        /// </summary>
        public virtual void OnAction(GoView view, GoInputEventArgs e) { }
        public virtual void OnActionActivated(GoView view, GoInputEventArgs e) { ActionActivated = true; }
        public virtual void OnActionAdjusted(GoView view, GoInputEventArgs e) { }
        public virtual void OnActionCancelled(GoView view) { ActionActivated = false; }
        public override void Paint(Graphics g, GoView view)
        {
            g.FillRectangle(SystemBrushes.Control, Bounds);
            g.DrawRectangle(Pens.Gray, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            base.Paint(g, view);
        }
    }

    public class GoText : GoObject
    {
        /// <summary>
        /// Setting Text raises no change and repaints nothing. The bounds never follow the text's
        /// size, and the text is drawn in black from the top-left. GoDiagram's GoText raises
        /// Changed, resizes to its text and supports colour, alignment and wrapping.
        /// </summary>
        public string Text { get; set; }
        public Font Font { get; set; } = SystemFonts.DefaultFont;
        public override void Paint(Graphics g, GoView view) { if (!string.IsNullOrEmpty(Text)) g.DrawString(Text, Font, Brushes.Black, Bounds.Location); }
    }

    /// <summary>A polyline through its points.</summary>
    public class GoStroke : GoShape
    {
        protected readonly List<PointF> m_points = new List<PointF>();
        public GoStrokeStyle Style { get; set; }
        public bool FromArrow { get; set; }
        public int PointsCount => m_points.Count;
        public PointF GetPoint(int i) => m_points[i];
        public virtual void SetPoint(int i, PointF p) { m_points[i] = p; PointsChanged(); }
        public void AddPoint(PointF p) { m_points.Add(p); PointsChanged(); }
        public void InsertPoint(int i, PointF p) { m_points.Insert(i, p); PointsChanged(); }
        public void SetPoints(PointF[] points) { m_points.Clear(); m_points.AddRange(points); PointsChanged(); }
        void PointsChanged()
        {
            if (m_points.Count == 0) return;
            float l = m_points.Min(p => p.X), t = m_points.Min(p => p.Y), r = m_points.Max(p => p.X), b = m_points.Max(p => p.Y);
            SetBoundsOnly(new RectangleF(l, t, Math.Max(r - l, 1), Math.Max(b - t, 1)));
        }
        bool m_settingBounds;
        void SetBoundsOnly(RectangleF r) { m_settingBounds = true; try { Bounds = r; } finally { m_settingBounds = false; } }
        protected override void OnBoundsChanged(RectangleF old)
        {
            base.OnBoundsChanged(old);
            if (m_settingBounds) return;
            float dx = Bounds.X - old.X, dy = Bounds.Y - old.Y;
            for (int i = 0; i < m_points.Count; i++) m_points[i] = new PointF(m_points[i].X + dx, m_points[i].Y + dy);
        }
        public override GraphicsPath MakePath()
        {
            var path = new GraphicsPath();
            if (m_points.Count > 1) path.AddLines(m_points.ToArray());
            return path;
        }
        /// <summary>
        /// Brush, FromArrow and Style are ignored here, except the four-point Bezier that GoLink
        /// draws. Every stroke is drawn as straight segments without arrowheads, unlike GoDiagram,
        /// which draws curves, rounded corners and arrowheads.
        /// </summary>
        public override void Paint(Graphics g, GoView view)
        {
            if (m_points.Count > 1 && Pen != null) g.DrawLines(Pen, m_points.ToArray());
        }
        public override bool ContainsPoint(PointF p)
        {
            for (int i = 0; i + 1 < m_points.Count; i++)
            {
                NearestPointOnLine(m_points[i], m_points[i + 1], p, out PointF n);
                if (Math.Abs(n.X - p.X) <= 3 && Math.Abs(n.Y - p.Y) <= 3) return true;
            }
            return false;
        }
        public override GoObject CopyObject(GoCopyDictionary env)
        {
            var copy = (GoStroke)base.CopyObject(env);
            typeof(GoStroke).GetField(nameof(m_points), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(copy, new List<PointF>(m_points));
            return copy;
        }
        /// <summary>The point of segment a-b nearest to p; false when the nearest point is an end.</summary>
        public static bool NearestPointOnLine(PointF a, PointF b, PointF p, out PointF result)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
            float t = len == 0 ? 0 : ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len;
            bool inside = t > 0 && t < 1;
            t = Math.Max(0, Math.Min(1, t));
            result = new PointF(a.X + t * dx, a.Y + t * dy);
            return inside;
        }
    }

    /// <summary>Enumerates the links of a port (foreach-able itself).</summary>
    public struct GoPortLinkEnumerator : IEnumerator<IGoLink>, IEnumerable<IGoLink>
    {
        readonly List<IGoLink> m_links;
        int m_index;
        internal GoPortLinkEnumerator(List<IGoLink> links) { m_links = links.ToList(); m_index = -1; }
        public IGoLink Current => m_links[m_index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++m_index < m_links.Count;
        public void Reset() { m_index = -1; }
        public void Dispose() { }
        public GoPortLinkEnumerator GetEnumerator() { var e = this; e.m_index = -1; return e; }
        IEnumerator<IGoLink> IEnumerable<IGoLink>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A connection point of a node; its links are recalculated when it moves.</summary>
    public class GoPort : GoShape, IGoPort
    {
        internal readonly List<IGoLink> LinkList = new List<IGoLink>();
        public GoObject GoObject { get => this; set { } }
        public GoPortStyle Style { get; set; } = GoPortStyle.Ellipse;
        public int FromSpot { get; set; } = NoSpot;
        public int ToSpot { get; set; } = NoSpot;
        public GoPortLinkEnumerator Links => new GoPortLinkEnumerator(LinkList);
        public int LinksCount => LinkList.Count;
        public GoObject Node => ParentNode;
        internal void AddLink(IGoLink l) { if (!LinkList.Contains(l)) LinkList.Add(l); }
        internal void RemoveLink(IGoLink l) { LinkList.Remove(l); }
        /// <summary>
        /// Only a null target or this same port is refused. GoDiagram's check also consults
        /// CanLinkFrom and CanLinkTo and can reject duplicate links and self-loops.
        /// </summary>
        public virtual bool IsValidLink(IGoPort toPort) => toPort != null && toPort != this;
        public virtual bool CanLinkFrom() => true;
        public virtual bool CanLinkTo() => true;
        /// <summary>
        /// A link always attaches at the port's centre, and FromSpot, ToSpot and the link
        /// directions play no part. GoDiagram uses the spots to choose the side a link leaves or
        /// enters.
        /// </summary>
        public virtual PointF GetFromLinkPoint(IGoLink link) => Center;
        public virtual PointF GetToLinkPoint(IGoLink link) => Center;
        public virtual float GetFromLinkDir(IGoLink link) => 0;
        public virtual float GetToLinkDir(IGoLink link) => 180;
        public virtual PointF GetLinkPointFromPoint(PointF p) => Center;
        public virtual void OnLinkChanged(IGoLink l, int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect) { }
        public void LinksOnPortChanged(int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            foreach (IGoLink l in LinkList.ToArray()) (l as GoLink)?.CalculateStroke();
        }
        protected override void OnBoundsChanged(RectangleF old)
        {
            base.OnBoundsChanged(old);
            LinksOnPortChanged(ChangedBounds, 0, null, old, 0, null, Bounds);
        }
        public override GraphicsPath MakePath()
        {
            var path = new GraphicsPath();
            if (Style == GoPortStyle.Rectangle) path.AddRectangle(Bounds);
            else if (Style != GoPortStyle.None && Style != GoPortStyle.Object) path.AddEllipse(Bounds);
            return path;
        }
    }

    /// <summary>A stroke joining two ports; its points follow the ports.</summary>
    public class GoLink : GoStroke, IGoLink
    {
        IGoPort m_from, m_to;
        public GoObject GoObject { get => this; set { } }
        public GoLinkAdjustingStyle AdjustingStyle { get; set; }
        public virtual IGoPort FromPort
        {
            get => m_from;
            set { (m_from as GoPort)?.RemoveLink(this); m_from = value; (m_from as GoPort)?.AddLink(this); CalculateStroke(); }
        }
        public virtual IGoPort ToPort
        {
            get => m_to;
            set { (m_to as GoPort)?.RemoveLink(this); m_to = value; (m_to as GoPort)?.AddLink(this); CalculateStroke(); }
        }
        public IGoPort GetOtherPort(IGoPort p) => p == FromPort ? ToPort : p == ToPort ? FromPort : null;
        /// <summary>The node owning the port at each end (null for a port outside any node).</summary>
        public IGoNode FromNode => (FromPort?.GoObject)?.ParentNode as IGoNode;
        public IGoNode ToNode => (ToPort?.GoObject)?.ParentNode as IGoNode;
        /// <summary>
        /// The result is always a straight two-point line between the port centres, ignoring
        /// AdjustingStyle and any orthogonal or curved routing that GoDiagram computes. Nothing
        /// happens until both ends are GoPorts, so a link with only one end set keeps its previous
        /// points.
        /// </summary>
        public virtual void CalculateStroke()
        {
            if (!(FromPort is GoPort f) || !(ToPort is GoPort t)) return;
            SetPoints(new[] { f.GetFromLinkPoint(this), t.GetToLinkPoint(this) });
        }
        public void Unlink() { FromPort = null; ToPort = null; }
        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
            if (newlayer == null && mainObj == this) { (m_from as GoPort)?.RemoveLink(this); (m_to as GoPort)?.RemoveLink(this); }
        }
        public override void Paint(Graphics g, GoView view)
        {
            if (PointsCount > 1 && Style == GoStrokeStyle.Bezier && PointsCount == 4) g.DrawBeziers(Pen, m_points.ToArray());
            else base.Paint(g, view);
        }
    }

    public class GoLayerCollection : IEnumerable<GoLayer>
    {
        internal readonly List<GoLayer> List = new List<GoLayer>();
        readonly GoDocument m_document;
        readonly GoView m_view;
        internal GoLayerCollection(GoDocument document, GoView view) { m_document = document; m_view = view; }
        public int Count => List.Count;
        public GoLayer Bottom => List.FirstOrDefault();
        GoLayer Create() => new GoLayer(m_document, m_view);
        /// <summary>The layer <paramref name="dir"/> places after (positive) or before (negative) <paramref name="layer"/>, null past the ends.</summary>
        public GoLayer NextLayer(GoLayer layer, int dir)
        {
            int i = List.IndexOf(layer) + Math.Sign(dir);
            return i >= 0 && i < List.Count ? List[i] : null;
        }
        public GoLayer CreateNewLayerAfter(GoLayer after)
        {
            GoLayer l = Create();
            int i = after == null ? List.Count : List.IndexOf(after) + 1;
            List.Insert(i <= 0 ? List.Count : i, l);
            return l;
        }
        public GoLayer CreateNewLayerBefore(GoLayer before)
        {
            GoLayer l = Create();
            int i = before == null ? 0 : List.IndexOf(before);
            List.Insert(i < 0 ? 0 : i, l);
            return l;
        }
        public GoLayer Find(object identifier) => List.FirstOrDefault(l => Equals(l.Identifier, identifier));
        public void Remove(GoLayer layer) { layer.Clear(); List.Remove(layer); }
        public IEnumerator<GoLayer> GetEnumerator() => List.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A z-ordered list of top-level objects, belonging to a document (shown by every view of it) or to one view.</summary>
    public class GoLayer : IEnumerable<GoObject>
    {
        readonly List<GoObject> m_objects = new List<GoObject>();
        internal GoLayer(GoDocument document, GoView view) { Document = document; View = view; }
        public GoDocument Document { get; }
        public GoView View { get; }
        /// <summary>The document or view whose Layers hold this layer.</summary>
        public IGoLayerCollectionContainer LayerCollectionContainer => (IGoLayerCollectionContainer)Document ?? View;
        public object Identifier { get; set; }
        public bool AllowSelect { get; set; } = true;
        public bool AllowPrint { get; set; } = true;
        public bool AllowView { get; set; } = true;
        public int Count => m_objects.Count;
        public void Add(GoObject obj)
        {
            if (obj == null) return;
            GoLayer old = obj.Layer;
            if (old == this) return;
            if (old != null) old.m_objects.Remove(obj);
            obj.Parent?.Remove(obj);
            m_objects.Add(obj);
            obj.SetLayer(old, this, obj);
            RaiseChanged(GoObject.InsertedObject, 0, obj, 0, null, obj.Bounds, 0, null, obj.Bounds);
        }
        public void Remove(GoObject obj)
        {
            if (obj == null || !m_objects.Remove(obj)) return;
            obj.SetLayer(this, null, obj);
            (Document?.Views ?? (View != null ? new List<GoView> { View } : new List<GoView>())).ForEach(v => v.Selection.Remove(obj));
            RaiseChanged(GoObject.RemovedObject, 0, obj, 0, null, obj.Bounds, 0, null, obj.Bounds);
        }
        public bool Contains(GoObject obj) => obj != null && m_objects.Contains(obj.TopLevelObject);
        public void Clear() { foreach (GoObject o in m_objects.ToArray()) Remove(o); }
        public GoObject PickObject(PointF p, bool selectableOnly)
        {
            if (!AllowView || (selectableOnly && !AllowSelect)) return null;
            for (int i = m_objects.Count - 1; i >= 0; i--)
            {
                GoObject hit = m_objects[i].Pick(p, selectableOnly);
                if (hit != null) return hit;
            }
            return null;
        }
        internal IEnumerable<GoObject> PickAll(PointF p, bool selectableOnly)
        {
            for (int i = m_objects.Count - 1; i >= 0; i--)
            {
                GoObject hit = m_objects[i].Pick(p, selectableOnly);
                if (hit != null) yield return hit;
            }
        }
        internal void RaiseChanged(int hint, int subhint, object obj, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            if (Document != null) Document.RaiseChanged(hint, subhint, obj, oldI, oldVal, oldRect, newI, newVal, newRect);
            else View?.RaiseChanged(hint, subhint, obj, oldI, oldVal, oldRect, newI, newVal, newRect);
        }
        internal void InvalidateViews() { if (Document != null) Document.InvalidateViews(); else View?.Invalidate(); }
        internal void PaintTo(Graphics g, GoView view, RectangleF clip)
        {
            if (!AllowView) return;
            foreach (GoObject o in m_objects.ToArray())
                if (o.Visible && o.ExpandPaintBounds(o.Bounds, view).IntersectsWith(clip)) o.Paint(g, view);
        }
        public IEnumerator<GoObject> GetEnumerator() => m_objects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The model: layers of objects, shown by any number of views, raising Changed for every change.</summary>
    public class GoDocument : IEnumerable<GoObject>, IGoLayerCollectionContainer
    {
        internal readonly List<GoView> Views = new List<GoView>();
        public GoDocument()
        {
            Layers = new GoLayerCollection(this, null);
            DefaultLayer = Layers.CreateNewLayerAfter(null);
            LinksLayer = DefaultLayer;
        }
        public GoLayerCollection Layers { get; }
        internal GoLayer DefaultLayer { get; set; }
        public GoLayer LinksLayer { get; set; }
        public GoUndoManager UndoManager { get; set; }
        public bool SkipsUndoManager { get; set; }
        public bool SuspendsUpdates { get; set; }
        public bool FixedSize { get; set; }
        public virtual PointF TopLeft { get; set; }
        public virtual SizeF Size { get; set; }
        public event GoChangedEventHandler Changed;
        public void Add(GoObject obj) { (obj is IGoLink ? LinksLayer : DefaultLayer).Add(obj); }
        public void Remove(GoObject obj) { obj?.Layer?.Remove(obj); }
        public void Clear() { foreach (GoLayer l in Layers) l.Clear(); }
        public void StartTransaction() { if (UndoManager != null) UndoManager.TransactionLevel++; }
        public void FinishTransaction(string name) { if (UndoManager != null && UndoManager.TransactionLevel > 0) UndoManager.TransactionLevel--; }
        public void AbortTransaction() { FinishTransaction(null); }
        public virtual void UpdateDocumentBounds(GoObject obj)
        {
            if (FixedSize) return;
            RectangleF doc = new RectangleF(TopLeft, Size), b = obj.Bounds;
            if (doc.Contains(b)) return;
            RectangleF u = doc.Size.IsEmpty ? b : RectangleF.Union(doc, b);
            TopLeft = u.Location; Size = u.Size;
        }
        public virtual void RaiseChanged(int hint, int subhint, object x, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            if (SuspendsUpdates) return;
            if (x is GoObject o && o.Layer != null) UpdateDocumentBounds(o);
            OnChanged(new GoChangedEventArgs { Hint = hint, SubHint = subhint, Object = x, OldInt = oldI, OldValue = oldVal, OldRect = oldRect, NewInt = newI, NewValue = newVal, NewRect = newRect });
        }
        protected virtual void OnChanged(GoChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
            InvalidateViews();
        }
        public virtual void ChangeValue(GoChangedEventArgs e, bool undo) { (e.Object as GoObject)?.ChangeValue(e, undo); }
        public void InvalidateViews() { foreach (GoView v in Views.ToArray()) v.Invalidate(); }
        public IEnumerator<GoObject> GetEnumerator() => Layers.SelectMany(l => l).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The selected objects of a view, with their selection handles (drawn in the view's handle list).</summary>
    public class GoSelection : IGoCollection
    {
        readonly List<GoObject> m_objects = new List<GoObject>();
        internal readonly Dictionary<GoObject, List<IGoHandle>> Handles = new Dictionary<GoObject, List<IGoHandle>>();
        public GoSelection(GoView view) { View = view; }
        public GoView View { get; }
        public int Count => m_objects.Count;
        public GoObject First => m_objects.FirstOrDefault();
        public bool Contains(GoObject obj) => m_objects.Contains(obj);
        public GoObject Add(GoObject obj)
        {
            if (obj == null || m_objects.Contains(obj)) return obj;
            m_objects.Add(obj);
            obj.OnGotSelection(this);
            View?.RaiseObjectGotSelection(obj);
            View?.Invalidate();
            return obj;
        }
        /// <summary>
        /// Unlike Add, removal raises no lost-selection notice on the view. GoDiagram's view raises
        /// ObjectLostSelection as well as ObjectGotSelection.
        /// </summary>
        public void Remove(GoObject obj)
        {
            if (obj == null || !m_objects.Remove(obj)) return;
            obj.OnLostSelection(this);
            View?.Invalidate();
        }
        public void Clear() { foreach (GoObject o in m_objects.ToArray()) Remove(o); }
        internal void Select(GoObject obj) { Clear(); Add(obj); }
        internal void AddHandle(GoObject obj, IGoHandle h)
        {
            if (!Handles.TryGetValue(obj, out var objectHandles)) Handles[obj] = objectHandles = new List<IGoHandle>();
            objectHandles.Add(h);
        }
        internal void RemoveHandles(GoObject obj) { Handles.Remove(obj); }
        public void AddAllSelectionHandles() { foreach (GoObject o in m_objects) if (!Handles.ContainsKey(o)) o.AddSelectionHandles(this, o); View?.Invalidate(); }
        public void RemoveAllSelectionHandles() { Handles.Clear(); View?.Invalidate(); }
        public IEnumerator<GoObject> GetEnumerator() => m_objects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    class GoObjectList : List<GoObject>, IGoCollection { }

    public class GoGrid
    {
        public GoViewSnapStyle SnapDrag { get; set; }
        internal SizeF CellSize { get; set; } = new SizeF(10, 10);
    }
}
