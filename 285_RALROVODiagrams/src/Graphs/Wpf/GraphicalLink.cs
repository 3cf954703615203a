using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    /// <summary>
    /// The diagram element of a graph's link (written from its callers in 285 and the
    /// FBD editor 369): it shows its link geometry between its two ends (the ports' snap points,
    /// or a free end point while a link is drawn) and follows its ports: when either port moves,
    /// or the model's ends change, the geometry is laid again.
    /// </summary>
    public class GraphicalLink : DiagramElementBase
    {
        private GraphicalPort m_FromPort;
        private GraphicalPort m_ToPort;
        private IConnectionGeometricalDescription m_FromConnectionGeometry;
        private IConnectionGeometricalDescription m_ToConnectionGeometry;
        private ILinkGeometry m_Overlay;
        private DiagramToolLayer m_OverlayLayer;

        protected GraphicalLink(Graph parentGraph, ILogicalLinkModel model, ILinkGeometry geometry, IViewModel view)
        {
            ParentGraph = parentGraph;
            WrappedModel = model;
            AbstractView = view;
            DataContext = AbstractView;
            LinkGeometry = geometry;

            var element = geometry as UIElement;
            if (element != null)
            {
                AddVisualChild(element);
                AddLogicalChild(element);
            }
        }

        /// <summary>The view of a graph's link, its ends the views of the model's ports.</summary>
        public static GraphicalLink Create(Graph graph, ILogicalLinkModel model, ILinkGeometry geometry)
        {
            var link = new GraphicalLink(graph, model, geometry, graph.GetAbstractGraphViewFor(model));
            link.FromPort = model.From == null ? null : graph.GetViewFor(model.From);
            link.ToPort = model.To == null ? null : graph.GetViewFor(model.To);
            model.PropertyChanged += link.OnModelPropertyChanged;
            link.UpdateGeometry();
            return link;
        }

        /// <summary>A link of no model (the one drawn while linking), shown through the view given.</summary>
        public static GraphicalLink CreateFake(Graph graph, ILinkGeometry geometry, ILinkView view)
        {
            return new GraphicalLink(graph, null, geometry, view);
        }

        public Graph ParentGraph { get; private set; }

        public ILogicalLinkModel WrappedModel { get; private set; }

        public IViewModel AbstractView { get; private set; }

        public ILinkGeometry LinkGeometry { get; private set; }

        public override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.Graph; }
        }

        public GraphicalPort FromPort
        {
            get { return m_FromPort; }
            set
            {
                Follow(m_FromPort, value);
                m_FromPort = value;
                m_FromConnectionGeometry = value == null ? null : new ConnectionGeometryAdapter(value);
            }
        }

        public GraphicalPort ToPort
        {
            get { return m_ToPort; }
            set
            {
                Follow(m_ToPort, value);
                m_ToPort = value;
                m_ToConnectionGeometry = value == null ? null : new ConnectionGeometryAdapter(value);
            }
        }

        public GraphicalNode FromNode
        {
            get { return m_FromPort == null ? null : m_FromPort.ParentGraphicalNode; }
        }

        public GraphicalNode ToNode
        {
            get { return m_ToPort == null ? null : m_ToPort.ParentGraphicalNode; }
        }

        /// <summary>Where and how the link leaves its start (the start port's, unless set).</summary>
        public IConnectionGeometricalDescription FromConnectionGeometry
        {
            get { return m_FromConnectionGeometry; }
            set { m_FromConnectionGeometry = value; }
        }

        /// <summary>Where and how the link reaches its end (the end port's, unless set).</summary>
        public IConnectionGeometricalDescription ToConnectionGeometry
        {
            get { return m_ToConnectionGeometry; }
            set { m_ToConnectionGeometry = value; }
        }

        /// <summary>Lays the geometry between the two ends (nothing while an end is missing).</summary>
        public void UpdateGeometry()
        {
            if (LinkGeometry == null || m_FromConnectionGeometry == null || m_ToConnectionGeometry == null)
                return;
            LinkGeometry.UpdateGeometry(AbstractView as ILinkView, m_FromConnectionGeometry, m_ToConnectionGeometry);
            InvalidateMeasure();
            UpdateBounds();
        }

        /// <summary>Lays the geometry again after the port moved.</summary>
        public void UpdateGeometry(GraphicalPort port)
        {
            UpdateGeometry();
        }

        /// <summary>A copy of the link's geometry in the tool layer, over the link.</summary>
        public ILinkGeometry CreateOverlay(DiagramToolLayer layer)
        {
            RemoveOverlay();
            m_Overlay = (ILinkGeometry)LinkGeometry.Clone();
            m_OverlayLayer = layer;
            m_OverlayLayer.AddElement((UIElement)m_Overlay);
            UpdateOverlay();
            return m_Overlay;
        }

        /// <summary>Lays the overlay as the link, in the tool layer's frame.</summary>
        public void UpdateOverlay()
        {
            if (m_Overlay == null || m_FromConnectionGeometry == null || m_ToConnectionGeometry == null)
                return;
            var diagram = m_OverlayLayer.DiagramComponent ?? DiagramComponent;
            Transform toLayer = diagram == null ? Transform.Identity : TransformationsHelper.GetTransformFromDiagramTree(diagram);
            m_Overlay.UpdateGeometry(toLayer ?? Transform.Identity, AbstractView as ILinkView, m_FromConnectionGeometry, m_ToConnectionGeometry);
        }

        public void RemoveOverlay()
        {
            if (m_Overlay != null)
            {
                m_OverlayLayer.RemoveElement((UIElement)m_Overlay);
                m_Overlay = null;
                m_OverlayLayer = null;
            }
        }

        private void Follow(GraphicalPort oldPort, GraphicalPort newPort)
        {
            if (oldPort != null)
                oldPort.TransformChanged -= OnPortMoved;
            if (newPort != null)
                newPort.TransformChanged += OnPortMoved;
        }

        private void OnPortMoved(object sender, EventArgs e)
        {
            UpdateGeometry();
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "From")
            {
                FromPort = WrappedModel.From == null ? null : ParentGraph.GetViewFor(WrappedModel.From);
                UpdateGeometry();
            }
            else if (e.PropertyName == "To")
            {
                ToPort = WrappedModel.To == null ? null : ParentGraph.GetViewFor(WrappedModel.To);
                UpdateGeometry();
            }
        }

        #region the geometry as the only child
        protected override int VisualChildrenCount
        {
            get { return LinkGeometry is Visual ? 1 : 0; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return (Visual)LinkGeometry;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                if (LinkGeometry != null)
                    yield return LinkGeometry;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var element = LinkGeometry as UIElement;
            if (element == null)
                return new Size();
            element.Measure(availableSize);
            return element.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var element = LinkGeometry as UIElement;
            if (element != null)
                element.Arrange(new Rect(element.DesiredSize));
            return finalSize;
        }
        #endregion

        /// <summary>The bounds of the link's geometry.</summary>
        public override Rect GetBounds(TransformGroup tr)
        {
            var element = LinkGeometry as DiagramElementBase;
            return element != null ? element.GetViewBounds(tr) : base.GetBounds(tr);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GraphicalLinkAutomationPeer(this);
        }
    }
}
