/*
 * Starts creating a link by pressing on a port and completes it by releasing the mouse. While
 * testing, each move looks for a source port under the pointer. A left press on a port sets
 * Manipulating, and the following moves push LinkGesture, which reads this object as its
 * ILinkGestureState and writes back ToPort. On release the target is resolved (a suggested port,
 * the picked port, or a new dynamic port) and validated, and the link model is added to the graph.
 * A deferred callback then fixes the link geometry, and finally the new link becomes the only
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.Commands;
using static RALROVO.Diagrams.Wpf.Selection;
using RALROVO.Diagrams.Wpf.Tools;
using System.Collections;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.Diagrams.Wpf.HandlesBase;
using System.Windows.Media;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs.Models.Base;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class NewLinkGesture : GestureToolBase, ILinkGestureState
    {
        /// <summary>
        /// A suggestion takes precedence over the picked ToPort whenever it exists, even if its
        /// Port is null.
        /// </summary>
        private ILogicalPortModel GetToPort()
        {
            return SuggestedToPort == null ? ToPort : SuggestedToPort.Port;
        }

        /// <summary>
        /// Example: a suggestion whose Port is null causes a dynamic port to be added to the
        /// suggested node with the desired orientation; with no suggestion and no ToPort the result
        /// is null.
        /// </summary>
        private ILogicalPortModel GetCreateToPort()
        {
            var lpm = GetToPort();
            if (lpm != null)
                return lpm;
            return SuggestedToPort != null ? SuggestedToPort.Node.AddDynamic(SuggestedToPort.DesiredOrientation) : null;
        }

        private ILogicalPortModel GetFromPort()
        {
            return FromPort;
        }

        public NewLinkGesture()
        {
            CaptureInputAfterStart = true; // required to start the linking manipulator 
        }

        /// <summary>
        /// Source port found by the last TestSetup; LinkGesture reads it to anchor the preview
        /// link.
        /// </summary>
        public ILogicalPortModel FromPort
        {
            get;
            private set;
        }
        /// <summary>
        /// True between a left press on a port and the following left release.
        /// </summary>
        public bool Manipulating { get; private set; }
        /// <summary>
        /// Both target fields are written from outside during linking; they are cleared on every
        /// testing move.
        /// </summary>
        public LinkingToPortOperation SuggestedToPort { get; set; }
        public ILogicalPortModel ToPort { get; set; }

        // Should not be needed... the whole point is to let the linking manipulator choose the CP's...
        public IEnumerable<Point> InitialControlPoints
        {
            get { return null; }
        }

        /// <summary>
        /// Picks the source port under the pointer; when one is found it allows a start (testing)
        /// or shows the hand cursor (performing); when none is found in the performing phase it
        /// stops the gesture.
        /// </summary>
        private bool TestSetup(MouseEventArgs e)
        {
            FromPort = PickingPortStrategy(e);
            if (FromPort != null)
            {
                if (TestingPhase)
                    CanStart = true;
                else if (PerformingPhase)
                    Mouse.SetCursor(Cursors.Hand);
                return true;
            }
            if (PerformingPhase)
                HasStopped = true;
            return false ; 
        }

       
        /// <summary>
        /// Testing moves reset all link state; performing moves re-check the source until the press
        /// starts manipulating, and after that hand control to LinkGesture.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (TestingPhase)
            {
                Manipulating = false;
                SuggestedToPort = null;
                ToPort = null; // allow identity preserving phantom
                TestSetup(e);
            }
            else if (PerformingPhase && !Manipulating)
                TestSetup(e);
            else if (PerformingPhase && Environment.CurrentManipulatorGesture == this)
                DiagramComponent.DiagramInteraction.PushManipulatorGesture(x => x is LinkGesture);
        }

        /// <summary>
        /// Only a left press on a port starts manipulating.
        /// </summary>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (!TestingPhase && e.ChangedButton == MouseButton.Left)
                if (TestSetup(e))
                    Manipulating = true; 
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (!TestingPhase && e.ChangedButton == MouseButton.Left)
            {
                // A release without a prior press re-checks the source and ends the gesture if the
                // pointer is no longer on a port.
                if (Manipulating == false)
                {
                    TestSetup(e);
                    return;
                }
                // The gesture stops on every manipulated release, including releases where
                // validation then rejects the link.
                HasStopped = true;

                Manipulating = false;


                var fromPort = GetFromPort();
                var toPort = GetCreateToPort();

                // Validation runs on the resolved ports, so a dynamic port may already have been
                // added before a rejection.
                if (!FbdEditorRulesLinking.ValidationStrategy(fromPort, toPort))
                    return; 

                // The target port is made visible before the link is added, so its view exists
                // when the link view connects to it.
                if (fromPort != null && toPort != null)
                {
                    // reactivation of disable ports FIRST - so not to trigger the activation of the other graphical (port) view...
                    if (!((FbdPort)toPort).GetIsVisible())
                        ((FbdPort)toPort).Setting.Visible = true;

                    Graph graph = Graph.GetGraph(DiagramComponent);
                    var link = graph.LinkFactory();
                    link.From = fromPort;
                    link.To = toPort;
                    graph.UnderlayGraph.Links.Add(link);

                    // The geometry work is deferred to Loaded priority so that it runs after the
                    // link view has been created for the new model.
                    DiagramComponent.Dispatcher.BeginInvoke(
                    ((Action)(() =>
                    {
                        var linkview = graph.GetViewFor(link);

                        // mimic behavior of Addlinkaction
                        if (fromPort.Node != null && toPort.Node != null && fromPort.Node == toPort.Node)
                        {
                            // Self-loop on one node: with from snap (200,100) direction (1,0), to
                            // snap (100,120) direction (-1,0), node Y 80 and height 60, the points
                            // are (210,100), (210,160), (90,160), (90,120), which route the link
                            // below the node.
                            var nodeview = graph.GetViewFor(fromPort.Node);
                            var nv = (nodeview.AbstractView as NodeView);
                            ((linkview.AbstractView) as ILinkView).LinkControlPoints =
                                new[]
                                {
                                    new Point(linkview.FromConnectionGeometry.LinkSnapPoint.X +10*linkview.FromConnectionGeometry.LinkSnapDirection.X, linkview.FromConnectionGeometry.LinkSnapPoint.Y),
                                    new Point(linkview.FromConnectionGeometry.LinkSnapPoint.X +10*linkview.FromConnectionGeometry.LinkSnapDirection.X, nv.Translation .Y+ nodeview.ActualHeight + 20),
                                    new Point(linkview.ToConnectionGeometry.LinkSnapPoint.X +10*linkview.ToConnectionGeometry.LinkSnapDirection.X, nv.Translation.Y + nodeview.ActualHeight + 20),
                                    new Point(linkview.ToConnectionGeometry.LinkSnapPoint.X +10*linkview.ToConnectionGeometry.LinkSnapDirection.X, linkview.ToConnectionGeometry.LinkSnapPoint.Y),
                                };
                        }

                        linkview.UpdateGeometry();
                    })), DispatcherPriority.Loaded);

                    // The selection is replaced by the new link's view through the select action's
                    // Start, Clear, DoSelect and End sequence.
                    var selAct =
                        ActionsResolver.ResolveActionInterface(typeof(Diagrams.Wpf.ActionsBase.ISelectAction),DiagramComponent as DependencyObject) as
                        Diagrams.Wpf.ActionsBase.ISelectAction;
                    selAct.StartAction(this.DiagramComponent as DependencyObject);
                    selAct.Clear(this.DiagramComponent as DependencyObject);
                    selAct.DoSelect(this.DiagramComponent as DependencyObject, graph.GetViewFor(link) as DependencyObject, SelectedSetOperationKind.OnlyAdd, SelectType.Single); // will populate LogicalSelection..)
                    selAct.EndAction(this.DiagramComponent as DependencyObject);
                }
            }
        }

        /// <summary>
        /// Restores the arrow cursor, which TestSetup may have changed to a hand.
        /// </summary>
        public override void OnReset()
        {
            Manipulating = false;
            Mouse.SetCursor(Cursors.Arrow);
            base.OnReset();
        }

        #region FbdEditor Delegates
        /// <summary>
        /// The picking tolerance widens from 4 to 50 once manipulating, so a target is easier to
        /// hit than a source.
        /// </summary>
        public ILogicalPortModel PickingPortStrategy(MouseEventArgs e)
        {
            return FbdEditorRulesLinking.PortPickingStrategy(Environment.TreePickedObjects, e.GetPosition(DiagramTree), Manipulating ? 50 : 4);
        }

        public Brush ColoringStrategy(ILogicalPortModel from, ILogicalPortModel to)
        {
            return FbdEditorRulesLinking.ColoringStrategy(from, to, Environment);
        }

        public bool ValidationStrategy(ILogicalPortModel from, ILogicalPortModel to)
        {
            return FbdEditorRulesLinking.ValidationStrategy(from, to);
        }
        #endregion
    }
}
