/*
 * Draws a dashed rubberband rectangle over a target element and tracks the mouse until the drag
 * ends. The start point comes from the constructor. Each mouse move with the left button down
 * captures the mouse, stores the end point and redraws, while a release or a move without the
 * button calls End. End runs only once, guarded by m_IsInProgress: it calls the subclass's OnEnd,
 * removes the adorner from its layer and returns focus to the target. GetBounds and GetParent help
 * subclasses map the rectangle onto items.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public abstract class RubberbandAdornerBase<TAdornerTarget> : Adorner where TAdornerTarget : UIElement
    {
        protected Point? m_StartPoint;
        protected Point? m_EndPoint;
        protected TAdornerTarget m_AdornerTarget;
        protected Pen m_Pen;
        protected bool m_IsInProgress;

        public RubberbandAdornerBase(TAdornerTarget adornerTarget, Point? startPoint)
            : base(adornerTarget)
        {
            m_StartPoint = startPoint;

            m_AdornerTarget = adornerTarget;

            m_Pen = CreatePen();

            VisualBitmapScalingMode = BitmapScalingMode.NearestNeighbor;

            VisualEdgeMode = EdgeMode.Unspecified;

            m_IsInProgress = true;
        }

        protected virtual Pen CreatePen()
        {
            var pen = new Pen(Brushes.LightSlateGray, 1);
            // Dashes and gaps are each 2 pen widths long, offset by 1. Freezing makes the pen
            // unmodifiable so WPF can share it.
            pen.DashStyle = new DashStyle(new double[] { 2 }, 1);
            pen.Freeze();
            return pen;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if(IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
            End();
            e.Handled = true;
        }

        private void End()
        {
            if(!m_IsInProgress)
            {
                return;
            }

            m_IsInProgress = false;

            OnEnd();

            var layer = AdornerLayer.GetAdornerLayer(m_AdornerTarget);
            
            if(layer != null)
            {
                layer.Remove(this);
            }
            
            // Focus goes back to the target so keyboard input continues there once the adorner is
            // gone.
            if(!m_AdornerTarget.IsFocused)
            {
                m_AdornerTarget.Focus();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!m_IsInProgress)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if(!IsMouseCaptured)
                {
                    CaptureMouse();
                }

                m_EndPoint = e.GetPosition(this);
                InvalidateVisual();
            }
            else
            {
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }

                End();
            }

            e.Handled = true;
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            if (!m_IsInProgress)
            {
                return;
            }

            base.OnPreviewDragOver(e);
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (!m_IsInProgress)
            {
                return;
            }

            // A transparent fill over the whole area makes the adorner hit-testable everywhere, so
            // it keeps receiving mouse moves and the release. A null brush would not be
            // hit-tested.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (m_StartPoint != null && m_EndPoint != null)
            {
                dc.DrawRectangle(Brushes.Transparent, m_Pen, new Rect(m_StartPoint.Value, m_EndPoint.Value));
            }
        }

        protected abstract void OnEnd();

        protected static Rect? GetBounds(object target, System.Windows.Controls.ItemsControl itemsControl, Visual canvas)
        {
            // Returns null when the item has no generated container or when its visuals have empty
            // bounds. Otherwise the bounds are mapped into the canvas's coordinate space.
            Visual container = itemsControl.ItemContainerGenerator.ContainerFromItem(target) as Visual;
            if (container == null)
            {
                return null;
            }

            var bounds = VisualTreeHelper.GetDescendantBounds(container);
            if (bounds.Equals(Rect.Empty))
            {
                return null;
            }

            return container.TransformToAncestor(canvas).TransformBounds(bounds);
        }

        protected static T GetParent<T>(Type parentType, DependencyObject dependencyObject) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(dependencyObject);
            // Only the exact runtime type matches. With ItemsControl as parentType, a ListBox
            // ancestor is skipped and the walk continues upward.
            if (parent.GetType() == parentType)
            {
                return (T)parent;
            }
            return GetParent<T>(parentType, parent);
        }
    }
}
