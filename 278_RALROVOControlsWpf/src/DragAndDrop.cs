/*
 * The attached properties Drag and Drop make any UIElement a drag source or a drop target. Setting
 * a non-null IDrag or IDrop creates a DragHelper or DropHelper, which hooks the element's preview
 * events. The helper is stored in a separate attached property, and clearing the property disposes
 * it so that its handlers are unhooked. DragHelper runs an asynchronous DoDragDrop once the mouse
 * moves past the system drag distance with the left button held. DropHelper picks the drop effect,
 * shows a DropPreviewAdorner that follows the cursor, and passes accepted data to IDrop.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading.Tasks;

namespace RALROVO.Controls.Wpf
{
    public static class DragAndDrop
    {
        public static readonly DependencyProperty DragProperty =
            DependencyProperty.RegisterAttached("Drag", typeof(IDrag), typeof(DragAndDrop), new FrameworkPropertyMetadata((obj, args) =>
            {
                UIElement element = obj as UIElement;

                // A helper is created only on a change from null to a value, and disposed only on
                // a change from a value to null. Replacing one IDrag with another keeps the
                // existing helper, which stays bound to the first IDrag.
                if (args.NewValue != null && args.OldValue == null)
                {
                    SetDragHelper(element, new DragHelper(element, args.NewValue as IDrag));
                }
                else if (args.NewValue == null && args.OldValue != null)
                {
                    // Dispose only unhooks the helper's event handlers. The DragHelper attached
                    // value stays set.
                    GetDragHelper(element).Dispose();
                }
            }));

        /// <summary>
        /// Holds the helper for each element, so the Drag callback can find it again and dispose
        /// it.
        /// </summary>
        public static readonly DependencyProperty DragHelperProperty =
            DependencyProperty.RegisterAttached("DragHelper", typeof(DragHelper), typeof(DragAndDrop));

        public static readonly DependencyProperty DropProperty =
            DependencyProperty.RegisterAttached("Drop", typeof(IDrop), typeof(DragAndDrop), new FrameworkPropertyMetadata((obj, args) =>
            {
                UIElement element = obj as UIElement;

                // Follows the same rule as Drag: a helper is created on a change from null to a
                // value, and disposed on a change from a value to null.
                if (args.NewValue != null && args.OldValue == null)
                {
                    SetDropHelper(element, new DropHelper(element, args.NewValue as IDrop));
                }
                else if (args.NewValue == null && args.OldValue != null)
                {
                    GetDropHelper(element).Dispose();
                }
            }));

        /// <summary>
        /// Holds the drop helper for each element, so clearing Drop can dispose it.
        /// </summary>
        public static readonly DependencyProperty DropHelperProperty =
            DependencyProperty.RegisterAttached("DropHelper", typeof(DropHelper), typeof(DragAndDrop));

        public static IDrag GetDrag(DependencyObject obj)
        {
            return (IDrag)obj.GetValue(DragProperty);
        }

        public static void SetDrag(DependencyObject obj, IDrag value)
        {
            obj.SetValue(DragProperty, value);
        }

        public static DragHelper GetDragHelper(DependencyObject obj)
        {
            return (DragHelper)obj.GetValue(DragHelperProperty);
        }

        public static void SetDragHelper(DependencyObject obj, DragHelper value)
        {
            obj.SetValue(DragHelperProperty, value);
        }

        public static IDrop GetDrop(DependencyObject obj)
        {
            return (IDrop)obj.GetValue(DropProperty);
        }

        public static void SetDrop(DependencyObject obj, IDrop value)
        {
            obj.SetValue(DropProperty, value);
        }

        public static DropHelper GetDropHelper(DependencyObject obj)
        {
            return (DropHelper)obj.GetValue(DropHelperProperty);
        }

        public static void SetDropHelper(DependencyObject obj, DropHelper value)
        {
            obj.SetValue(DropHelperProperty, value);
        }
    }

    /// <summary>
    /// Turns a left-press-and-move gesture on its source element into a system drag operation whose
    /// data comes from IDrag.
    /// </summary>
    public class DragHelper : IDisposable
    {
        /// <summary>
        /// Holds the task of the running drag. No new drag starts until this task has completed.
        /// </summary>
        private Task m_CurrentDragDrop;
        /// <summary>
        /// The position of the last left press, measured against the main window.
        /// </summary>
        private Point m_StartPoint;
        private UIElement m_Source;
        private IDrag m_Drag;

        public DragHelper(UIElement source, IDrag drag)
        {
            m_Source = source;
            m_Drag = drag;

            AttachDragEvents();
        }

        public void Dispose()
        {
            DetachDragEvents();
        }

        private void AttachDragEvents()
        {
            m_Source.PreviewMouseLeftButtonDown += Source_PreviewMouseLeftButtonDown;
            m_Source.PreviewMouseMove += Source_PreviewMouseMove;
        }

        private void DetachDragEvents()
        {
            m_Source.PreviewMouseLeftButtonDown -= Source_PreviewMouseLeftButtonDown;
            m_Source.PreviewMouseMove -= Source_PreviewMouseMove;
        }

        private void Source_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The main window is also the reference point in PreviewMouseMove, so the two
            // positions can be compared directly.
            m_StartPoint = e.GetPosition(Application.Current.MainWindow);
        }

        private void Source_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_CurrentDragDrop != null && !m_CurrentDragDrop.IsCompleted)
            {
                // An other drag and drop process is still running.
                return;
            }

            if (!m_Drag.IsDraggable)
                return;
                

            // A drag starts only with the left button still down and a move past the threshold.
            // For example, if the horizontal minimum were 4, moving X from 10 to 15 would start a
            // drag, and moving from 10 to 13 would not.
            if (e.LeftButton == MouseButtonState.Pressed && IsDragGesture(m_StartPoint, e.GetPosition(Application.Current.MainWindow)))
            {
                m_CurrentDragDrop = Drag(m_Source);
            }
        }

        /// <summary>
        /// The data is awaited with ConfigureAwait(true), so the method resumes on the UI thread,
        /// where DoDragDrop must run. DoDragDrop returns only after the drop ends, and its final
        /// effect is reported to OnDragFinished.
        /// </summary>
        private async Task Drag(UIElement element)
        {
            var data = await m_Drag.GetDataObject().ConfigureAwait(true);
            var supportedEffects = m_Drag.SupportedEffects;

            var finalEffect = DragDrop.DoDragDrop(element, data, supportedEffects);

            m_Drag.OnDragFinished(finalEffect);
        }

        /// <summary>
        /// A move past the system minimum on either axis counts as a drag. A move exactly equal to
        /// the minimum does not.
        /// </summary>
        private bool IsDragGesture(Point startPoint, Point currentPoint)
        {
            var horizontalDifference = Math.Abs(currentPoint.X - startPoint.X) > SystemParameters.MinimumHorizontalDragDistance;
            var verticalDifference = Math.Abs(currentPoint.Y - startPoint.Y) > SystemParameters.MinimumVerticalDragDistance;
         
            return horizontalDifference || verticalDifference;
        }
    }

    /// <summary>
    /// Handles drag events over one target element. It chooses the effect, shows and moves a
    /// preview adorner, and reports valid drops to IDrop. Its members are protected and virtual so
    /// that subclasses can change this behaviour.
    /// </summary>
    public class DropHelper : IDisposable
    {
        protected UIElement m_Target;
        protected IDrop m_Drop;
        /// <summary>
        /// Holds the preview while a drag is over the target, and is null at all other times.
        /// </summary>
        protected DropPreviewAdorner m_DropPreviewAdorner;

        public DropHelper(UIElement target, IDrop drop)
        {
            m_Target = target;
            m_Drop = drop;

            AttachDropEvents();
        }

        public void Dispose()
        {
            DetachDropEvents();
        }

        private void AttachDropEvents()
        {
            m_Target.PreviewDragEnter += Target_PreviewDragEnter;
            m_Target.PreviewDragOver += Target_PreviewDragOver;
            m_Target.PreviewDragLeave += Target_PreviewDragLeave;
            m_Target.PreviewDrop += Target_PreviewDrop;
            // AllowDrop must be true for the target to receive drag events. DetachDropEvents
            // leaves it unchanged.
            m_Target.AllowDrop = true;
        }

        private void DetachDropEvents()
        {
            m_Target.PreviewDragEnter -= Target_PreviewDragEnter;
            m_Target.PreviewDragOver -= Target_PreviewDragOver;
            m_Target.PreviewDragLeave -= Target_PreviewDragLeave;
            m_Target.PreviewDrop -= Target_PreviewDrop;
        }

        protected virtual void Target_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // With no IDrop, the event is left unhandled, so other handlers still see it.
            if (m_Drop == null)
                return;

            UpdateEffects(e);
            CreateDragPreviewAdorner(e.Data);

            // e.Effects has to be changed in the first PreviewDragEnter call for showing the correct effect in when Drag is called externally.
            var relativeDragPosition = e.GetPosition(m_Target);
            UpdateDropPreviewAdornerPosition(relativeDragPosition);

            // Marking the preview event as handled also marks the bubbling drag event that shares
            // its arguments.
            e.Handled = true;
        }

        protected virtual void Target_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (m_Drop == null)
                return;

            UpdateEffects(e);

            var relativeDragPosition = e.GetPosition(m_Target);
            UpdateDropPreviewAdornerPosition(relativeDragPosition);

            e.Handled = true;
        }

        protected virtual void Target_PreviewDragLeave(object sender, DragEventArgs e)
        {
            if (m_Drop == null)
                return;

            // Leaving the target removes the preview, so a later enter builds a new preview from
            // the new data.
            UpdateEffects(e);
            RemoveDropPreviewAdorner();
            e.Handled = true;
        }

        protected virtual void Target_PreviewDrop(object sender, DragEventArgs e)
        {
            if (m_Drop == null)
                return;

            UpdateEffects(e);
            RemoveDropPreviewAdorner();

            // The data is checked again before it is delivered. Invalid data is ignored, but the
            // event is still marked as handled.
            if (m_Drop.IsDataObjectValid(e.Data))
                OnDropFinished(sender, e);

            e.Handled = true;
        }

        /// <summary>
        /// Subclasses can override this hook. By default it passes the data and the drop point
        /// relative to the target.
        /// </summary>
        protected virtual void OnDropFinished(object sender, DragEventArgs e)
        {
            m_Drop.OnDropFinished(e.Data, e.GetPosition(m_Target));
        }

        private void CreateDragPreviewAdorner(IDataObject data)
        {
            if (m_Target == null)
                return;

            // Add the DropPreviewAdorner to the adorner layer.
            var adornerLayer = AdornerLayer.GetAdornerLayer(m_Target);

            // Without an adorner layer, no preview is shown. Dragging still works, because
            // position updates skip a null adorner.
            if (adornerLayer == null)
                return;

            var adornerContent = m_Drop.GetAdornerContent(data);
            m_DropPreviewAdorner = new DropPreviewAdorner(adornerContent, m_Target);

            adornerLayer.Add(m_DropPreviewAdorner);
        }

        private void RemoveDropPreviewAdorner()
        {
            if (m_DropPreviewAdorner != null)
            {
                // The adorner layer is looked up again from the target, because only the adorner
                // itself was kept.
                AdornerLayer.GetAdornerLayer(m_Target).Remove(m_DropPreviewAdorner);
                m_DropPreviewAdorner = null;
            }
        }

        private void UpdateDropPreviewAdornerPosition(Point position)
        {
            if (m_DropPreviewAdorner == null)
                return;

            m_DropPreviewAdorner.Top = position.Y;
            m_DropPreviewAdorner.Left = position.X;
        }

        /// <summary>
        /// Chooses the effect. Data that IDrop rejects gets None. If neither Move nor Copy is
        /// allowed, the effect is None as well. If both are allowed, holding Ctrl gives Copy and
        /// otherwise Move. If only one of them is allowed, e.Effects keeps its incoming value.
        /// </summary>
        private void UpdateEffects(DragEventArgs e)
        {
            if (!m_Drop.IsDataObjectValid(e.Data))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            if ((e.AllowedEffects & DragDropEffects.Move) == 0 && (e.AllowedEffects & DragDropEffects.Copy) == 0)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            if ((e.AllowedEffects & DragDropEffects.Move) != 0 && (e.AllowedEffects & DragDropEffects.Copy) != 0) // Both are allowed
            {
                // For example, with Move and Copy both allowed and Ctrl held, the effect becomes
                // Copy. Releasing Ctrl in a later DragOver switches it to Move.
                e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) != 0 ? DragDropEffects.Copy : DragDropEffects.Move;
            }
        }
    }
}
