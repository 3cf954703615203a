/*
 * Pans the diagram while every button in GestureButton is held, which by default means left and
 * right together. A qualifying press arms the gesture and records the pointer. The next move in
 * the testing phase resolves an IPanAction for DiagramComponent and sets CanStart if one exists.
 * After that, each move passes the zoom-scaled pointer offset since the previous move to DoPan, a
 * button release sets HasStopped, and OnReset ends the pan action if it was started.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
    public class PanGesture : GestureToolBase
    {
        /// <summary>
        /// Armed by a qualifying press in the testing phase and cleared by the next move or a
        /// release, so the pan action is looked up once per press.
        /// </summary>
        bool m_pressed = false;
        Point m_LastPressedPos = default(Point);
        IPanAction m_currentPanAction;

        /// <summary>
        /// Buttons that must all be held at once; the constructor fills it with Left and Right.
        /// </summary>
        IList<MouseButton> m_button;
        public IList<MouseButton> GestureButton
        {
            get
            {
                return m_button;
            }
            set
            {
                m_button = value;
            }
        }

        public PanGesture()
        {
            m_button = new List<MouseButton>();
            GestureButton.Add(MouseButton.Left);
            GestureButton.Add(MouseButton.Right);
        }

        /// <summary>
        /// True when the button that changed in this event is listed, so presses of other buttons
        /// are ignored.
        /// </summary>
        private bool TestButtonsChange(MouseButtonEventArgs e)
        {
            foreach (MouseButton b in GestureButton)
            {
                if (e.ChangedButton == b)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ANDs the pressed state of each listed button, so with the default list it is true only
        /// when left and right are both down. XButton1, XButton2 and other values leave the result
        /// unchanged, and an empty list yields true.
        /// </summary>
        private bool TestButtons(MouseButtonEventArgs e)
        {
            bool result = true;
            foreach (MouseButton b in GestureButton)
            {
                switch (b)
                {
                    case MouseButton.Left:
                        result = result && (e.LeftButton == MouseButtonState.Pressed);
                        break;
                    case MouseButton.Middle:
                        result = result && (e.MiddleButton == MouseButtonState.Pressed);
                        break;
                    case MouseButton.Right:
                        result = result && (e.RightButton == MouseButtonState.Pressed);
                        break;
                    case MouseButton.XButton1:
                        break;
                    case MouseButton.XButton2:
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (TestingPhase)
            {
                // Example: with right already held, pressing left arms the gesture, since the
                // changed button is listed and both are down. Left alone fails because right is
                // up.
                if (!m_pressed && TestButtonsChange(e) && TestButtons(e))
                {
                    m_pressed = true;
                    m_LastPressedPos = e.GetPosition(DiagramComponent);
                }
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (TestingPhase)
            {
                if (m_pressed)
                {
                    m_currentPanAction = ActionsResolver.ResolveActionInterface(typeof(IPanAction), DiagramComponent) as IPanAction;
                    if (m_currentPanAction != null)
                    {
                        CanStart = true;
                    }
                    // Cleared even when no action was found, so a failed lookup needs a fresh
                    // press.
                    m_pressed = false;
                }
            }
            else
            {
                if (StartingPhase)
                {
                    m_currentPanAction.StartAction(DiagramComponent);
                }
                // Offset since the previous move, scaled by the diagram zoom ratio: a move of (5,
                // -3) at ratio (2, 2) pans by (10, -6).
                Vector delta = e.GetPosition(DiagramComponent) - m_LastPressedPos;
                Vector ratio = TransformationsHelper.GetDiagramZoomRatio(DiagramComponent);
                delta.X *= ratio.X;
                delta.Y *= ratio.Y;
                m_currentPanAction.DoPan(DiagramComponent, delta);
                // Storing the new position makes each DoPan call receive only the increment since
                // the last move, not the whole drag.
                m_LastPressedPos = e.GetPosition(DiagramComponent);
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (!TestingPhase)
            {
                // Stops as soon as any listed button is no longer down.
                if (!TestButtons(e))
                {
                    HasStopped = true;
                }
            }
            else if (m_pressed && !TestButtons(e))
            {
                m_pressed = false;
            }
        }

        public override void OnReset()
        {
            if (m_currentPanAction != null)
            {
                if (m_currentPanAction.IsStarted)
                {
                    m_currentPanAction.EndAction(DiagramComponent);
                }
            }
            base.OnReset();
        }
    }
}
