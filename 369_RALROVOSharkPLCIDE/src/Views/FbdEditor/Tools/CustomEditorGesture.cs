namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using RALROVO.Diagrams.Wpf;
    using RALROVO.Diagrams.Wpf.Tools;
    using RALROVO.Diagrams.Wpf.HandlesBase;
    using RALROVO.Diagrams.Wpf.Event;
    using RALROVO.Diagrams.Graphs.Wpf;

    /// <summary>
    /// Represents custom editor gesture.
    /// </summary>
    public class CustomEditorGesture : GestureToolBase
    {
        public CustomEditorGesture()
        {
            CaptureInputAfterStart = false;
            HandleEvents = false;
        }

        /// <summary>
        /// Tests mouse down event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Reads the element holding keyboard focus, usually the in-place editor.
            IInputElement focussed = Keyboard.FocusedElement;

            if (PerformingPhase)
            {
                // A click while editing ends the gesture when focus has left the diagram tree or
                // the click lands directly on the focused element.
                if (focussed == null || !DiagramTree.IsKeyboardFocusWithin || focussed.IsMouseDirectlyOver)
                {
                    HasStopped = true;
                }
            }
        }

        /// <summary>
        /// Tests mouse move event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            IInputElement focussed = Keyboard.FocusedElement;

            if (TestingPhase)
            {
                // The gesture may start only while focus is inside the diagram tree and the mouse
                // is not directly over the focused element.
                if (focussed != null && DiagramTree.IsKeyboardFocusWithin && !focussed.IsMouseDirectlyOver)
                {
                    CanStart = true;
                }
            }
            else if (PerformingPhase)
            {
                if (focussed == null || !DiagramTree.IsKeyboardFocusWithin)
                {
                    HasStopped = true;
                    return;
                }

                if (focussed != null)
                {
                    Point pt = e.GetPosition(focussed);
                    // Hit testing the focused visual at the mouse position finds which of its
                    // descendants is under the mouse.
                    HitTestResult htres = VisualTreeHelper.HitTest((Visual)focussed, pt);

                    if (htres != null)
                    {
                        // Walks up from the hit visual; reaching the focused element means the
                        // mouse is over the editor, so the gesture stops and input goes back to
                        // it.
                        for (DependencyObject o = htres.VisualHit; o != null; o = VisualTreeHelper.GetParent(o))
                        {
                            if (o == focussed)
                            {
                                HasStopped = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests mouse up event to decide whether an associated action should be finished.
        /// If action can be finished, action argument should be set to this action. If action is finihed gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            IInputElement focussed = Keyboard.FocusedElement;

            if (PerformingPhase)
            {
                if (focussed == null || !DiagramTree.IsKeyboardFocusWithin || focussed.IsMouseDirectlyOver)
                {
                    HasStopped = true;
                }
            }
        }

        /// <summary>
        /// Tests any event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnGeneralInput(RoutedEventArgs e)
        {
            if (e.RoutedEvent == UIElement.GotFocusEvent)
            {
                IInputElement focussed = Keyboard.FocusedElement;

                // Gaining focus can start the gesture without a mouse move, under the same
                // conditions as in OnMouseMove.
                if (TestingPhase && focussed != null && DiagramTree.IsKeyboardFocusWithin && !focussed.IsMouseDirectlyOver)
                {
                    CanStart = true;
                }
            }
            else if (e.RoutedEvent == UIElement.LostFocusEvent)
            {
                IInputElement focussed = Keyboard.FocusedElement;

                if (TestingPhase)
                {
                    // Losing focus cancels a pending start while testing and stops the gesture
                    // once it is running.
                    CanStart = false;
                }
                else
                {
                    HasStopped = true;
                }
            }
        }
    }
}
