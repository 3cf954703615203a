/*
 * Pans the diagram while the middle button is held, the only entry in GestureButton by default. A
 * middle press in the testing phase stores the pointer position, and the following move resolves
 * an IPanAction for DiagramComponent, setting CanStart when one exists. Once past testing, moves
 * feed zoom-scaled increments to DoPan, releasing the button sets HasStopped, and OnReset closes a
 * started pan action before the base reset.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
    public class PanGestureMiddle : GestureToolBase
    {
        /// <summary>
        /// Set by a qualifying middle press and cleared by the next move or a release.
        /// </summary>
        bool m_pressed = false;
        Point m_LastPressedPos = default(Point);
        IPanAction m_currentPanAction;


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

        public PanGestureMiddle()
        {
            m_button = new List<MouseButton>();
            GestureButton.Add(MouseButton.Middle);
        }

        /// <summary>
        /// Requires the event's changed button to be in the list, so a left or right press does not
        /// arm the pan.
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
        /// True only if every listed button is pressed. With just Middle listed, this is the middle
        /// button's state, and XButton entries have no effect.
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
                // A repeat press while already armed is ignored.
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
                    // The resolved action is kept for the performing phase and for OnReset.
                    // CanStart stays unset when nothing is found.
                    m_currentPanAction = ActionsResolver.ResolveActionInterface(typeof(IPanAction), DiagramComponent) as IPanAction;
                    if (m_currentPanAction != null)
                    {
                        CanStart = true;
                    }
                    m_pressed = false;
                }
            }
            else
            {
                if (StartingPhase)
                {
                    m_currentPanAction.StartAction(DiagramComponent);
                }
                // Pointer movement since the last event times the zoom ratio: (4, 4) at ratio
                // (0.5, 0.5) gives (2, 2).
                Vector delta = e.GetPosition(DiagramComponent) - m_LastPressedPos;
                Vector ratio = TransformationsHelper.GetDiagramZoomRatio(DiagramComponent);
                delta.X *= ratio.X;
                delta.Y *= ratio.Y;
                m_currentPanAction.DoPan(DiagramComponent, delta);
                // Updated on every move so that successive DoPan calls receive increments.
                m_LastPressedPos = e.GetPosition(DiagramComponent);
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (!TestingPhase)
            {
                if (!TestButtons(e))
                {
                    HasStopped = true;
                }
            }
            else if (m_pressed && !TestButtons(e))
            {
                // Releasing the middle button before any move disarms the gesture without
                // resolving an action.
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
