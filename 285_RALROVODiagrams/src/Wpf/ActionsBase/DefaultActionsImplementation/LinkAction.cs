using System;
using System.Diagnostics;
using System.Linq;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using System.Windows;
using System.Windows.Media;
using RALROVO.Diagrams.Graphs.Wpf;
using static RALROVO.Diagrams.Wpf.Selection;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    /// <summary>
    /// Basic non-default Graph diagram action, which performs operations to achieve new link creation on diagram 
    /// </summary>
    public class LinkAction : AbstractDiagramAction, ILinkAction
    {
        /// <summary>
        /// Geometry adapter which is used to create fake geometry based on mouse position or being set explicitly
        /// </summary>
        protected ConnectionGeometryAdapter m_Adapter = null;
        /// <summary>
        /// Starting port of link geometry
        /// </summary>
        protected GraphicalPort m_From = null;
        /// <summary>
        /// End port (if exist) of link geometry
        /// </summary>
        protected GraphicalPort m_To = null;
        private GraphicalLink m_FakeLink = null;
        /// <summary>
        /// Link, which will act as tool and fake out real link while it is not created yet
        /// </summary>
        public GraphicalLink FakeLink
        {
            get { return m_FakeLink; }
        }
        /// <summary>
        /// Geometry, used to fake real geometry while it is not created yet       
        /// </summary>
        protected ILinkGeometry m_FakeLinkGeom = null;
        private ILinkGeometry m_OverlayGeom = null;
        /// <summary>
        /// Flag which controls state, where user have not yet specified starting node/port or it was not been set explicitly by code
        /// </summary>
        protected bool m_Starting;
        /// <summary>
        /// starting node of the resulting link
        /// </summary>
        protected GraphicalNode m_FromNode = null;
        /// <summary>
        /// ending node of the resulting link
        /// </summary>
        protected GraphicalNode m_ToNode = null;
        /// <summary>
        /// Flag which indicates that starting node/port has been set explicitly(not from the mouse)
        /// </summary>
        protected bool m_ExpSet = false;
        /// <summary>
        /// Get Graph using which to create new links
        /// </summary>
        protected Graph DiagramGraph
        {
            get { return Graph.GetGraph(DiagramComponent); }
        }
        /// <summary>
        /// Initializes action resources and fake link
        /// </summary>
        /// <param name="o">diagram component which initializes the action</param>
        public override void StartAction(DependencyObject o)
        {
            base.StartAction(o);
            // A fresh adapter is made on every start, so a preview end point from an earlier run
            // never carries over.
            m_Adapter = new ConnectionGeometryAdapter(null);
            m_To = null;
            // A start port given through SetStartPort survives the start. Otherwise it is cleared
            // and picked later from the mouse.
            if (!m_ExpSet)
                FromPort = null;
            else if (DiagramComponent != m_FromNode.DiagramComponent)
            {
                // An explicit start port must belong to the same diagram component that starts the
                // action.
                throw new Exception("Cannot start action for another diagramComponent than explicitly set port/node resides in");
            }
            // The next DoLinking call creates the preview instead of updating it.
            m_Starting = true;
        }

        public override void EndAction(DependencyObject o)
        {
            base.EndAction(o);
            // The preview link exists only if a start port was found, so cleanup runs only in that
            // case.
            if (FromPort != null)
            {
                m_FakeLink.FromPort = m_FakeLink.ToPort = null;
                m_FakeLink.RemoveOverlay();
                DiagramGraph.GraphLayer.RemoveElement(m_FakeLink);
            }
            // A rejected link leaves both ports null. Callers can treat a null FromPort or ToPort
            // after the end as "no link".
            if (!ValidationStrategy(this))
            {
                FromPort = null;
                ToPort = null;
            }
            
            // An explicit start port applies to one run only.
            m_ExpSet = false;
        }
        /// <summary>
        /// Creates basic link action
        /// </summary>
        public LinkAction()
        {
            // Green means the pointer is over a target port. Grey means the end is still floating.
            ColoringStrategy = (me) => me.ToPort!=null?Brushes.LightGreen:Brushes.LightGray;

            // The default picks whatever port lies under the pointer. Replace this to restrict
            // which ports may be linked.
            PortPickingStrategy = (l, dtPos) => GraphHelpers.PickPort(DiagramComponent, dtPos);

            ValidationStrategy = (l) => { return true; };
        }
        /// <summary>
        /// Performs changes to current diagram as the part of link creation operation
        /// </summary>
        /// <param name="o">diagram component performs action</param>
        /// <param name="dtPos">mouse position at the diagram</param>
        public void DoLinking(DependencyObject o, Point dtPos)
        {
            CheckAction(o);
            Debug.Assert(DiagramGraph != null);
            if (m_Starting)
            {
                if (FromPort == null)
                {
                    FromPort = PortPickingStrategy(this, dtPos);
                }
                if (FromPort != null)
                {
                    m_FakeLink = DiagramGraph.CreateFakeLink();
                    DiagramGraph.GraphLayer.AddElement(m_FakeLink);
                    m_FakeLink.FromPort = FromPort;
                    m_FakeLink.ToPort = null;

                    // The floating end points back toward the start snap point. For example, a
                    // start at (100,100) and a pointer at (40,20) give (60,80), which normalizes
                    // to (0.6,0.8).
                    Vector vec = m_FakeLink.FromConnectionGeometry.LinkSnapPoint - dtPos;
                    vec.Normalize();
                    m_Adapter.LinkSnapPoint = dtPos;
                    m_Adapter.LinkSnapDirection = vec;
                    m_FakeLink.ToConnectionGeometry = m_Adapter;

                    m_FakeLink.UpdateGeometry();
                    m_OverlayGeom = m_FakeLink.CreateOverlay(DiagramComponent.ToolOverlay);
                    // The overlay is drawn thick so it stands out from the links it follows.
                    m_OverlayGeom.StrokeThickness = 8;
                }
                
                // The first call only sets things up. It runs even if no port was found, so later
                // calls then do nothing.
                m_Starting = false;
            }
            else
            {
                if (FromPort != null)
                {
                    // Both the preview and the action take the picked port. A null pick detaches
                    // the preview end.
                    m_FakeLink.ToPort = ToPort = PortPickingStrategy(this, dtPos);
                    // When a port is picked, the adapter is not updated, so the end snaps to the
                    // port.
                    if (ToPort == null)
                    {
                        var vec = m_FakeLink.FromConnectionGeometry.LinkSnapPoint - dtPos;
                        vec.Normalize();
                        m_Adapter.LinkSnapPoint = dtPos;
                        m_Adapter.LinkSnapDirection = vec;
                        m_FakeLink.ToConnectionGeometry = m_Adapter;
                    }
                    
                    m_OverlayGeom.Stroke = ColoringStrategy(this);
                    m_FakeLink.UpdateGeometry();
                    m_FakeLink.UpdateOverlay();
                }
            }
        }

        /// <summary>
        /// port on which link starts
        /// </summary>
        public GraphicalPort FromPort
        {
            get { return m_From; }
            // Assigning a port also updates the cached node, keeping m_FromNode consistent with
            // it.
            private set
            {
                m_From = value;
                if (m_From != null)
                {
                    m_FromNode = m_From.ParentGraphicalNode;
                }
                else
                    m_FromNode = null;
            }
        }
        /// <summary>
        /// port on which link ends
        /// </summary>
        public GraphicalPort ToPort
        {
            get { return m_To; }
            private set
            {
                m_To = value;
                if (m_To != null)
                {
                    m_ToNode = m_To.ParentGraphicalNode;
                }
                else
                    m_ToNode = null;
            }
        }
        /// <summary>
        /// Created link
        /// </summary>
        public GraphicalLink Result
        {
            get { return m_FakeLink; }
        }

        /// <summary>
        /// Defines strategy for tool-link coloring, so it can be changed optionally
        /// </summary>
        public Func<ILinkAction, Brush> ColoringStrategy
        {
            get; set;
        }
        /// <summary>
        /// Defines strategy for picking port for link start of end during creation operation
        /// </summary>
        public Func<ILinkAction, Point, GraphicalPort> PortPickingStrategy
        {
            get; set;
        }
        /// <summary>
        /// Defines link validation strategy for link, created during link creation operation
        /// </summary>
        public Func<ILinkAction, bool> ValidationStrategy
        {
            get; set;
        }
        /// <summary>
        /// Explicitly sets starting port for currently creating link (while it is not started yet)
        /// </summary>
        /// <param name="fromPort">starting port</param>
        public void SetStartPort(GraphicalPort fromPort)
        {
            if (fromPort == null)
                throw new ArgumentNullException();
            // The port's node must already belong to a diagram component. StartAction compares
            // against that component.
            if (fromPort.ParentGraphicalNode.DiagramComponent == null)
                throw new ArgumentException("provided port is not valid part of diagram!!");
            else if (!IsStarted)
            {
                FromPort = fromPort;
                m_ExpSet = true;
            }
        }
    }
}
