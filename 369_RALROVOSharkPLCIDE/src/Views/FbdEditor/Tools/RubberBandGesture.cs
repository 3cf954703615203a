/*
 * Runs a rubber-band selection in the FBD editor. A left press arms the gesture, the first move
 * after that lets it start, later moves stretch the band, and releasing the button passes the
 * event to an inner select gesture before the band is closed.
 */
using System;
using RALROVO.Diagrams.Wpf;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Linq;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools;
using RALROVO.Diagrams.Wpf.Drawings.DrawingsBase;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class RubberBandGesture : GestureToolBase
    {
        /// <summary>
        /// Inner gesture that applies the selection when the mouse button is released. It is given
        /// this gesture's Environment before each use.
        /// </summary>
        IGestureTool m_SelectGest;
        IRubberBandAction m_ActualRubberBand;
        ISelectAction m_ActualSelectAction;
        Point m_LastMousePos;

        /// <summary>
        /// Set by a qualifying press and cleared after every move or release, so only the first
        /// move after a press can make the gesture startable.
        /// </summary>
        bool m_Pressed;

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && TestingPhase)
            {
                // Arms only when no picked object exists apart from Ladder or LadderElement
                // instances, and only when both actions resolve for this diagram.
                bool ok = Environment.TreePickedObjects.Where((o) => !(o is Ladder) && !(o is LadderElement)).Count() == 0;

                m_ActualRubberBand = ActionsResolver.ResolveActionInterface(typeof(IRubberBandAction), DiagramComponent) as IRubberBandAction;
                m_ActualSelectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), DiagramComponent) as ISelectAction;

                if (m_ActualRubberBand != null && m_ActualSelectAction != null && ok) m_Pressed = true;
            }
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (StartingPhase)
            {
                m_ActualRubberBand.StartAction(DiagramComponent);
                m_LastMousePos = e.GetPosition(DiagramTree);
            }
            else if (PerformingPhase)
            {
                m_ActualRubberBand.DoRubberBand(DiagramComponent, e.GetPosition(DiagramTree));
            }
            else if (TestingPhase && m_Pressed && e.LeftButton == MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
            {
                CanStart = true;
            }
            m_Pressed = false;
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && PerformingPhase)
            {
                // Runs the select gesture through its whole test, start and reset cycle on the
                // release event, then closes the band.
                m_SelectGest.Environment = Environment;
                m_SelectGest.TestEvent(e);
                if (m_SelectGest.CanStart) m_SelectGest.Start(e);
                m_SelectGest.Reset();

                m_ActualRubberBand.EndAction(DiagramComponent);
                HasStopped = true;
            }
            m_Pressed = false;
        }

        /// <summary>
        /// Closes a band that is still open when the gesture is reset, for example after it is
        /// cancelled mid-drag.
        /// </summary>
        public override void OnReset()
        {
            if (m_ActualRubberBand != null && m_ActualRubberBand.IsStarted)
            {
                m_ActualRubberBand.EndAction(DiagramComponent);
            }
            m_Pressed = false;
            base.OnReset();
        }

        public RubberBandGesture()
        {
            m_SelectGest = new SelectGesture();
        }

        public RubberBandGesture(IGestureTool selectGesture)
        {
            m_SelectGest = selectGesture;
        }
    }
}
