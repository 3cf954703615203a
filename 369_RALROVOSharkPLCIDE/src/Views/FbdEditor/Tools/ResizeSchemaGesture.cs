/*
 * Lets the user resize the schema area of an FBD graph by dragging one of eight handles on its
 * border, and keeps growing the area while the pointer stays near the viewport edge. StartAction
 * copies the graph's ProperBounds into m_Bounds and adds two marker handles. DoAction and the
 * timer callback turn pointer movement into a Thickness change for UpdateBounds, which edits
 * m_Bounds and widens the diagram's TreeMargins so the larger area can be scrolled to.
 * UpdateHandles places the handles around m_Bounds during a drag. EndAction writes the result back
 * as the graph's Bounds, validates positions and removes the markers and margins.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System.Windows.Threading;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class ResizeSchemaGesture : HandleGestureBase
    {
        /// <summary>
        /// Handle tags 1 to 8, one per corner and edge. They select how pointer movement maps to
        /// edge changes. Tags 9 and 10 are used only for the two marker handles that exist during a
        /// drag.
        /// </summary>
        private const int HP_TopLeft = 1;
        private const int HP_TopRight = 2;
        private const int HP_BottomRight = 3;
        private const int HP_BottomLeft = 4;
        private const int HP_Top = 5;
        private const int HP_Right = 6;
        private const int HP_Bottom = 7;
        private const int HP_Left = 8;

        private IList<HandleBase> m_Handles;
        private Binding bnd;


        /// <summary>
        /// Builds a 10x10 handle whose normal and highlighted drawings come from resource
        /// references by key, tagged with the given id so the switch statements can tell handles
        /// apart.
        /// </summary>
        private HandleBase CreateHandle(int id, string geomId, string highlightGeomId)
        {
            HandleBase hnd = new HandleBase
            {
                Size = new Size(10, 10)
            };
            hnd.SetResourceReference(HandleBase.HighlightDrawingProperty, highlightGeomId);
            hnd.SetResourceReference(HandleBase.DrawingProperty, geomId);
            hnd.HandleTag = id;
            return hnd;
        }

        /// <summary>
        /// Order matters to EndAction: the eight resize handles fill indices 0 to 7, so trimming
        /// the list back to eight removes only the markers added by StartAction.
        /// </summary>
        private void CreateHandles()
        {
            bnd = new Binding();
            bnd.RelativeSource = RelativeSource.Self;
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();

            m_Handles.Add(CreateHandle(HP_TopLeft, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_TopRight, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_BottomRight, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_BottomLeft, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_Top, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_Right, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_Bottom, "Square_Blue", "Square_Red"));
            m_Handles.Add(CreateHandle(HP_Left, "Square_Blue", "Square_Red"));
        }

        public ResizeSchemaGesture()
        {
            m_Handles = new List<HandleBase>();
            CreateHandles();
        }

        /// <summary>
        /// Width of the pointer band along each viewport edge that triggers automatic growth, and
        /// the distance one timer tick moves an edge.
        /// </summary>
        public const double AutoResizeAreaThickness = 20;
        public const double AutoResizeStep = 30;
        /// <summary>
        /// Working schema rectangle in diagram-tree coordinates. It is seeded by StartAction,
        /// updated by UpdateBounds and committed by EndAction.
        /// </summary>
        private Rect m_Bounds;


        /// <summary>
        /// One-way converter from a handle's Highlight flag to a pen or a brush, chosen by the
        /// requested target type: Pen targets get the pens, any other target gets the brushes.
        /// </summary>
        private class HighlightToStrokeConverter : System.Windows.Data.IValueConverter
        {
            private Pen hPen = new Pen(Brushes.YellowGreen, 2);
            private Pen Pen = new Pen(Brushes.Black, 1);

            private Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 0, 196, 196));
            private Brush Brush = new SolidColorBrush(Color.FromArgb(128, 0, 128, 240));

            /// <summary>
            /// Freezing the pens makes them read-only, so the same instances can be returned from
            /// every Convert call.
            /// </summary>
            public HighlightToStrokeConverter()
            {
                hPen.Freeze();
                Pen.Freeze();
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (targetType == typeof(Pen))
                {
                    // The value is cast straight to bool, so a non-bool value throws here.
                    if ((bool)value) return hPen;
                    return Pen;
                }
                if ((bool)value) return hBrush;
                return Brush;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

        }

        /// <summary>
        /// Created on demand when the pointer leaves the inner viewport during a drag, and
        /// discarded again as soon as it returns or the drag ends.
        /// </summary>
        private DispatcherTimer m_DispatcherTimer;

        private void InitTimer()
        {
            if (m_DispatcherTimer == null)
            {
                // Ticks every 0.25 s on the diagram's dispatcher. The null check in InitTimer
                // keeps repeated DoAction calls from stacking up more than one timer.
                m_DispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.25), DispatcherPriority.DataBind, DoTimerAction, DiagramComponent.Dispatcher);
                m_DispatcherTimer.Start();
            }
        }

        private void ReleaseTimer()
        {
            if (m_DispatcherTimer != null)
            {
                m_DispatcherTimer.Stop();
                m_DispatcherTimer = null;
            }
        }

        /// <summary>
        /// Keeps only the sign of number and scales it to mod, so any overshoot grows the edge by a
        /// fixed step: -7 gives -mod, 0 gives 0, 42 gives +mod.
        /// </summary>
        private static double Saturate(double number, double mod)
        {
            if (number == 0) return 0;
            return Math.Sign(number) * mod;
        }

        /// <summary>
        /// Auto-grow tick: while a drag is active and the pointer is outside the inner viewport,
        /// each tick pushes the dragged edges outward by AutoResizeStep and scrolls to that edge.
        /// </summary>
        private void DoTimerAction(object sender, EventArgs arg)
        {
            if (Manipulating)
            {
                int mode = (int)CurrentHandle.HandleTag;

                Point mousepos = Mouse.GetPosition(DiagramComponent);
                Thickness delta = new Thickness();
                // The viewport in diagram-component coordinates, shrunk by AutoResizeAreaThickness
                // on each side.
                Rect vp = new Rect(
                    new Point(AutoResizeAreaThickness, AutoResizeAreaThickness),
                    new Point(DiagramComponent.ScrollViewer.ViewportWidth - AutoResizeAreaThickness,
                              DiagramComponent.ScrollViewer.ViewportHeight - AutoResizeAreaThickness));

                if (!vp.Contains(mousepos))
                {
                    // The union with the pointer stretches only the sides the pointer is past.
                    // With vp (20,20)-(780,580) and the pointer at (5,300), the union's left is 5,
                    // so delta is (-15,0,0,0).
                    Rect u = Rect.Union(vp, mousepos);
                    delta = new Thickness(u.Left - vp.Left, u.Top - vp.Top, u.Right - vp.Right, u.Bottom - vp.Bottom);

                    // Only the sides that the held handle controls keep their overshoot, and
                    // Saturate turns each one into ±AutoResizeStep. In the example above, a Left
                    // or TopLeft handle gets Left = -30, while a Right handle gets all zeros.
                    delta = new Thickness(
                        (mode == HP_TopLeft || mode == HP_BottomLeft || mode == HP_Left) ? Saturate(delta.Left, AutoResizeStep) : 0,
                        (mode == HP_TopLeft || mode == HP_TopRight || mode == HP_Top) ? Saturate(delta.Top, AutoResizeStep) : 0,
                        (mode == HP_TopRight || mode == HP_BottomRight || mode == HP_Right) ? Saturate(delta.Right, AutoResizeStep) : 0,
                        (mode == HP_BottomRight || mode == HP_BottomLeft || mode == HP_Bottom) ? Saturate(delta.Bottom, AutoResizeStep) : 0);

                    UpdateBounds(delta);

                    // Negative Left/Top and positive Right/Bottom mean growth outward, so the
                    // scroll viewer follows the grown edge to keep it in view.
                    if (delta.Left < 0) DiagramComponent.ScrollViewer.ScrollToLeftEnd();
                    if (delta.Right > 0) DiagramComponent.ScrollViewer.ScrollToRightEnd();
                    if (delta.Top < 0) DiagramComponent.ScrollViewer.ScrollToTop();
                    if (delta.Bottom > 0) DiagramComponent.ScrollViewer.ScrollToBottom();
                }
                else ReleaseTimer();
            }
        }

        /// <summary>
        /// Applies an edge change to m_Bounds: Left/Top are added to X/Y, and Right/Bottom minus
        /// Left/Top is added to the size. For example, (0,0,100,100) with Left = -30 gives nw = 130
        /// and X = -30. It then sets TreeMargins to the extra room the diagram needs around its
        /// proper bounds.
        /// </summary>
        private void UpdateBounds(Thickness change)
        {
            var diagram = DiagramComponent;
            var tree = diagram.DiagramTree;
            var graph = Graph.GetGraph(DiagramComponent) as Graph;
            if (graph == null) return;

            var fbdgraph = graph.UnderlayGraph as FbdGraph;

            var saved_properbounds = FbdEditorProperties.ProperBounds.Get(fbdgraph);
            var saved_minimalbounds = FbdEditorProperties.MinimalBounds.Get(fbdgraph);

            // Visible area mapped into tree coordinates, inset by 110 on each side. It is used
            // only to size the margins and is never stored in m_Bounds.
            var disp_viewport = new Rect(
                TransformationsHelper.GetMatrixToDiagramTree(diagram).Transform(new Point(110, 110)),
                TransformationsHelper.GetMatrixToDiagramTree(diagram).Transform(new Point(DiagramComponent.ScrollViewer.ViewportWidth - 110,
                                                            DiagramComponent.ScrollViewer.ViewportHeight - 110)));

            var tree_visors = m_Bounds;
            double nw = tree_visors.Width + change.Right - change.Left;
            double nh = tree_visors.Height + change.Bottom - change.Top;

            // A change that would leave a zero or negative width or height is ignored for that
            // axis, so a handle dragged across the opposite edge cannot invert the rectangle.
            if (nw > 0)
            {
                tree_visors.X += change.Left;
                tree_visors.Width = nw;
            }
            if (nh > 0)
            {
                tree_visors.Y += change.Top;
                tree_visors.Height = nh;
            }

            // The minimal bounds are always kept inside the result. When there are none, the union
            // with itself leaves the rectangle unchanged.
            tree_visors = Rect.Union(tree_visors, saved_minimalbounds ?? tree_visors);
            m_Bounds = tree_visors;
            // The viewport union comes after m_Bounds is saved, so the visible area widens the
            // scrollable margins but not the schema itself.
            tree_visors.Union(disp_viewport);

            // Each margin is how far the wanted area reaches past the proper bounds on that side.
            // Any side that does not reach past them gets 0.
            diagram.TreeMargins = new Thickness(
                Math.Max(saved_properbounds.Left - tree_visors.Left, 0),
                Math.Max(saved_properbounds.Top - tree_visors.Top, 0),
                Math.Max(tree_visors.Right - saved_properbounds.Right, 0),
                Math.Max(tree_visors.Bottom - saved_properbounds.Bottom, 0));
        }

        /// <summary>
        /// Drag step: when the pointer is outside the inner viewport, control passes to the
        /// auto-grow timer. Otherwise the timer is stopped and the pointer position in tree
        /// coordinates becomes the new position of the dragged edges.
        /// </summary>
        protected override void DoAction(MouseEventArgs e)
        {
            var diagram = DiagramComponent;
            var graph = Graph.GetGraph(DiagramComponent) as Graph;
            if (graph == null) return;

            var fbdgraph = graph.UnderlayGraph as FbdGraph;
            Point m_posPrev = e.GetPosition(diagram);
            Point m_posTree = TransformationsHelper.GetMatrixToDiagramTree(diagram).Transform(m_posPrev);

            var saved_properbounds = FbdEditorProperties.ProperBounds.Get(fbdgraph);
            var saved_minimalbounds = FbdEditorProperties.MinimalBounds.Get(fbdgraph);

            var disp_thickness = new Thickness();

            var disp_viewport = new Rect(
                new Point(AutoResizeAreaThickness, AutoResizeAreaThickness),
                new Point(DiagramComponent.ScrollViewer.ViewportWidth - AutoResizeAreaThickness,
                            DiagramComponent.ScrollViewer.ViewportHeight - AutoResizeAreaThickness));
            // The same inset viewport as in DoTimerAction, so both paths agree on where auto-grow
            // starts.
            bool avtocheck = !disp_viewport.Contains(m_posPrev);

            if (avtocheck)
            {
                InitTimer();
                return;
            }
            else ReleaseTimer();

            // Each case clamps the pointer so that the edges it moves stay outside the minimal
            // bounds. Top-side and left-side positions take the Min with the minimal bounds, and
            // bottom-side and right-side positions take the Max. The change is then the distance
            // from the current m_Bounds edge to the clamped pointer.
            switch ((int)CurrentHandle.HandleTag)
            {
                case HP_TopLeft:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(Math.Min(m_posTree.X, saved_minimalbounds.Value.X),
                                              Math.Min(m_posTree.Y, saved_minimalbounds.Value.Y));
                    }
                    // For example, with m_Bounds.X = 0 and the pointer at tree X = -50, Left = -50
                    // and UpdateBounds moves the left edge to -50 and adds 50 to the width.
                    disp_thickness = new Thickness(m_posTree.X - m_Bounds.X, m_posTree.Y - m_Bounds.Y, 0, 0);
                    break;
                case HP_Top:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(saved_properbounds.X, Math.Min(m_posTree.Y, saved_minimalbounds.Value.Y));
                    }
                    disp_thickness = new Thickness(0, m_posTree.Y - m_Bounds.Y, 0, 0);
                    break;
                case HP_TopRight:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(Math.Max(m_posTree.X, saved_minimalbounds.Value.X), Math.Min(m_posTree.Y, saved_minimalbounds.Value.Y));
                    }
                    disp_thickness = new Thickness(0, m_posTree.Y - m_Bounds.Y, m_posTree.X - m_Bounds.Right, 0);
                    break;
                case HP_Right:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(Math.Max(m_posTree.X, saved_minimalbounds.Value.X), saved_properbounds.Y);
                    }
                    disp_thickness = new Thickness(0, 0, m_posTree.X - m_Bounds.Right, 0);
                    break;
                case HP_BottomRight:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(Math.Max(m_posTree.X, saved_minimalbounds.Value.X), Math.Max(m_posTree.Y, saved_minimalbounds.Value.Y));
                    }
                    disp_thickness = new Thickness(0, 0, m_posTree.X - m_Bounds.Right, m_posTree.Y - m_Bounds.Bottom);
                    break;
                case HP_Bottom:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(saved_properbounds.X, Math.Max(m_posTree.Y, saved_minimalbounds.Value.Y));
                    }
                    disp_thickness = new Thickness(0, 0, 0, m_posTree.Y - m_Bounds.Bottom);
                    break;
                case HP_BottomLeft:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(Math.Min(m_posTree.X, saved_minimalbounds.Value.X), Math.Max(m_posTree.Y, saved_minimalbounds.Value.Bottom));
                    }
                    disp_thickness = new Thickness(m_posTree.X - m_Bounds.X, 0, 0, m_posTree.Y - m_Bounds.Bottom);
                    break;
                case HP_Left:
                    if (saved_minimalbounds != null)
                    {
                        m_posTree = new Point(Math.Min(m_posTree.X, saved_minimalbounds.Value.X), saved_properbounds.Y);
                    }
                    disp_thickness = new Thickness(m_posTree.X - m_Bounds.Left, 0, 0, 0);
                    break;
                // Handles with other tags, such as the markers, change nothing.
                default:
                    return;
            }
            UpdateBounds(disp_thickness);
        }

        /// <summary>
        /// Starts from the graph's stored proper bounds and adds marker handle 9, which shows the
        /// proper bounds, and marker handle 10, which shows the minimal bounds. The markers stay in
        /// the list until EndAction.
        /// </summary>
        protected override void StartAction(MouseEventArgs e)
        {
            var diagram = DiagramComponent;
            var tree = diagram.DiagramTree;
            var graph = Graph.GetGraph(DiagramComponent) as Graph;
            if (graph == null) return;

            var fbdgraph = graph.UnderlayGraph as FbdGraph;

            m_Bounds = FbdEditorProperties.ProperBounds.Get(fbdgraph);
            m_Handles.Add(CreateHandle(9, "Square_Red", "Square_Red"));
            m_Handles.Add(CreateHandle(10, "Square_Red", "Square_Red"));
        }

        /// <summary>
        /// The timer is stopped first so that no tick can change m_Bounds after the value has been
        /// committed.
        /// </summary>
        protected override void EndAction(MouseEventArgs e)
        {
            ReleaseTimer();

            var tree = DiagramComponent.DiagramTree;
            var graph = Graph.GetGraph(DiagramComponent) as Graph;
            if (graph == null) return;

            // The committed Bounds are the proper bounds derived from the dragged rectangle, not
            // the raw rectangle.
            FbdEditorProperties.Bounds.Set(graph.UnderlayGraph, Behavior.VisualStateValidation.GetProperBounds(m_Bounds));
            Behavior.VisualStateValidation.ValidatePosition(graph);

            while (m_Handles.Count > 8) m_Handles.RemoveAt(8);
            DiagramComponent.TreeMargins = new Thickness();
        }

        public override IEnumerable<HandleBase> GetHandles()
        {
            return m_Handles;
        }

        public override bool HasChangedHandles
        {
            get { throw new NotImplementedException(); }
        }


        /// <summary>
        /// On top of the base test, hit testing accepts only handles whose Tag value is 8 or less.
        /// </summary>
        protected override bool TestHandle(HandleBase testhnd)
        {
            return base.TestHandle(testhnd) && ((int)testhnd.Tag <= 8);
        }


        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetMouseCursor();
        }
        /// <summary>
        /// Chooses a diagonal, vertical or horizontal resize cursor from the current handle's tag.
        /// It falls back to the arrow when no handle is current or the handle's Tag is not an
        /// Int32.
        /// </summary>
        private void SetMouseCursor()
        {
            if (CurrentHandle != null && CurrentHandle.Tag != null && CurrentHandle.Tag is Int32)
            {
                switch ((int)CurrentHandle.HandleTag)
                {
                    case HP_TopLeft:
                    case HP_BottomRight: Mouse.SetCursor(Cursors.SizeNWSE); break;
                    case HP_TopRight:
                    case HP_BottomLeft: Mouse.SetCursor(Cursors.SizeNESW); break;
                    case HP_Top:
                    case HP_Bottom: Mouse.SetCursor(Cursors.SizeNS); break;
                    case HP_Right:
                    case HP_Left: Mouse.SetCursor(Cursors.SizeWE); break;
                }
            }
            else Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Places the handles in diagram coordinates around the schema rectangle, using m_Bounds
        /// during a drag and the stored proper bounds otherwise.
        /// </summary>
        public override void UpdateHandles()
        {
            var diagram = DiagramComponent;
            var tree = DiagramComponent.DiagramTree;
            var graph = Graph.GetGraph(DiagramComponent) as Graph;
            if (graph == null) return;

            var fbdgraph = graph.UnderlayGraph as FbdGraph;

            var schema_bounds = Manipulating ? m_Bounds : FbdEditorProperties.ProperBounds.Get(fbdgraph);
            var proper_bounds = Behavior.VisualStateValidation.GetProperBounds(schema_bounds);
            // With no minimal bounds stored, a 320x240 rectangle at negative infinity stands in
            // for them, so marker 10 gets an unbounded position.
            var minimal_bounds = FbdEditorProperties.MinimalBounds.Get(fbdgraph) ??
                new Rect(Double.NegativeInfinity, Double.NegativeInfinity, 320, 240);

            Rect position = new Rect(TransformationsHelper.GetMatrixFromDiagramTree(diagram).Transform(schema_bounds.TopLeft), TransformationsHelper.GetMatrixFromDiagramTree(diagram).Transform(schema_bounds.BottomRight));
            Rect protect = new Rect(TransformationsHelper.GetMatrixFromDiagramTree(diagram).Transform(proper_bounds.TopLeft), TransformationsHelper.GetMatrixFromDiagramTree(diagram).Transform(proper_bounds.BottomRight));
            Rect posmin = new Rect(TransformationsHelper.GetMatrixFromDiagramTree(diagram).Transform(minimal_bounds.TopLeft), TransformationsHelper.GetMatrixFromDiagramTree(diagram).Transform(minimal_bounds.BottomRight));

            // Corner handles sit just outside their corner, shifted by their own width or height.
            // Edge handles are stretched to the full edge length and placed just outside that
            // edge.
            foreach (var hnd in m_Handles)
            {
                double w, h;
                Point pos;
                var wh_i = hnd as FrameworkElement;

                switch ((int)hnd.HandleTag)
                {
                    case HP_TopLeft:
                        pos = position.TopLeft - (w = wh_i.ActualWidth) * new Vector(1, 0) - (h = wh_i.ActualHeight) * new Vector(0, 1);
                        break;
                    case HP_TopRight:
                        pos = position.TopRight + (0) * new Vector(1, 0) - (h = wh_i.ActualHeight) * new Vector(0, 1);
                        break;
                    case HP_BottomRight:
                        pos = position.BottomRight + (0) * new Vector(1, 0) + (0) * new Vector(0, 1);
                        break;
                    case HP_BottomLeft:
                        pos = position.BottomLeft - (w = wh_i.ActualWidth) * new Vector(1, 0) + (0) * new Vector(0, 1);
                        break;
                    case HP_Top:
                        pos = position.TopLeft - (0) * new Vector(1, 0) - (h = wh_i.ActualHeight) * new Vector(0, 1);
                        wh_i.Width = position.Width;
                        break;
                    case HP_Right:
                        pos = position.TopRight + (0) * new Vector(1, 0) - (0) * new Vector(0, 1);
                        wh_i.Height = position.Height;
                        break;
                    case HP_Bottom:
                        pos = position.BottomLeft + (0) * new Vector(1, 0) + (0) * new Vector(0, 1);
                        wh_i.Width = position.Width;
                        break;
                    case HP_Left:
                        pos = position.TopLeft - (w = wh_i.ActualWidth) * new Vector(1, 0) - (0) * new Vector(0, 1);
                        wh_i.Height = position.Height;
                        break;
                    // Marker handles are sized to cover their rectangle instead of sitting on its
                    // border.
                    case 9:
                        pos = protect.TopLeft;
                        wh_i.Width = w = protect.Width;
                        wh_i.Height = h = protect.Height;
                        break;
                    case 10:
                        pos = posmin.TopLeft;
                        wh_i.Width = w = posmin.Width;
                        wh_i.Height = h = posmin.Height;
                        break;
                    default:
                        pos = position.BottomRight;
                        break;
                }
                // Sets the position as a translation in the diagram coordinate frame.
                TransformationsHelper.TranslationSet(wh_i, pos - new Point(0, 0), TransformationsHelper.CoordinatesFrameType.Diagram);
            }
        }
    }
}
