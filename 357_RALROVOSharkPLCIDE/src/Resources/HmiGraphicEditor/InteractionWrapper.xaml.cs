/*
 * Makes a wrapped element clickable. A left press captures the mouse and arms an invoke, and the
 * release runs the Click interaction command only if it is still armed and the pointer lies inside
 * the element. While the pointer hovers, the cursor shows Hand or No depending on whether Click
 * can execute, and it is refreshed when Click's CanExecute changes. The armed flag and the hovered
 * element are shared fields, so one instance tracks one press and one hovered element at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    /// <summary>
    /// Resources of HMI interaction wrapper.
    /// </summary>
    public partial class InteractionWrapper : ResourceDictionary
    {
        #region Fields

        #region Data

        private FrameworkElement m_HoveredElement;
        /// <summary>
        /// Set by a press that Click accepted, and cleared on release or lost capture, so a release
        /// only invokes after a matching press.
        /// </summary>
        private bool m_PrepareInvoke;

        #endregion

        #endregion

        #region Individual Methods

        private void PART_Wrapper_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;
            // When Click cannot execute, the press stays unhandled and nothing is armed.
            if (!Query(element)) return;

            m_PrepareInvoke = true;

            // Capture makes the release reach this element even if the pointer has moved outside
            // it.
            element.CaptureMouse();
            e.Handled = true;

        }

        private void PART_Wrapper_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;

            try
            {
                if (!m_PrepareInvoke) return;

                Point location = e.GetPosition(element);
                // Releasing outside the bounds, for example at X = -3 or at X greater than
                // ActualWidth, cancels the click without invoking.
                if (location.X < 0.0 || location.Y < 0.0 ||
                    location.X > element.ActualWidth || location.Y > element.ActualHeight) return;

                // CanExecute is checked again because the command state may have changed while the
                // button was held.
                if (!HmiInteractionCommands.Click.CanExecute(null, element)) return;
                HmiInteractionCommands.Click.Execute(null, element);
                e.Handled = true;

            }
            finally
            {
                // This runs on every path, early returns included, so the flag never outlives one
                // release and capture is always given back.
                m_PrepareInvoke = false;
                if (element.IsMouseCaptured) element.ReleaseMouseCapture();
            }
        }

        private void PART_Wrapper_LostMouseCapture(object sender, MouseEventArgs e)
        {
            m_PrepareInvoke = false;
        }

        private void PART_Wrapper_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;

            m_HoveredElement = element;

            element.ForceCursor = true;

            // The weak event subscription is removed again in StopTracking when the pointer
            // leaves.
            CanExecuteChangedEventManager.AddHandler(HmiInteractionCommands.Click, OnCanExecuteChanged);

            Query(element);
        }

        private void PART_Wrapper_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;

            StopTracking(element);
        }

        private void StopTracking(FrameworkElement element)
        {
            CanExecuteChangedEventManager.RemoveHandler(HmiInteractionCommands.Click, OnCanExecuteChanged);

            m_HoveredElement = null;
            element.ForceCursor = false;
            element.ClearValue(FrameworkElement.CursorProperty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs args)
        {
            FrameworkElement element = m_HoveredElement;
            // Changes are ignored once the element has unloaded or the pointer is no longer over
            // it.
            if (element?.IsLoaded != true || !element.IsMouseOver) return;

            Query(element);
        }

        private static bool Query(FrameworkElement element)
        {
            bool result = HmiInteractionCommands.Click.CanExecute(null, element);
            element.Cursor = result ? Cursors.Hand : Cursors.No;

            return result;
        }

        #endregion
    }
}
