/*
 * Provides circle-shaped accessory nodes and the small ports they carry. SimplePort draws a green
 * line across its middle and reports where a link attaches at its right edge, in transformed
 * coordinates. CircleNode creates a given number of SimplePorts when it is built, draws an
 * ellipse, and copies its own port list into the parent graph's underlay port collection, but only
 * while the node is one of that graph's nodes. DotNode is a CircleNode whose ports are 0 by 0 in
 * size.
 */
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs.Wpf.GraphBase;
using RALROVO.Diagrams.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Graphs.Wpf.AccessoryObjects
{
    public abstract class GraphicalAccessoryNode : GraphicalNode
    {
        public GraphicalAccessoryNode(Graph parentGraph) : base(parentGraph)
        { }
    }

    public class GraphicalAccessoryPort : GraphicalPort
    {
        /// <summary>
        /// Every accessory port reports a GraphicalNode as its allowed hosting target.
        /// </summary>
        public override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.GraphicalNode; }
        }

        public override bool IsIntendedTopElement
        {
            get { return true; }
        }

        public GraphicalAccessoryPort(Graph parent)
            : base(parent)
        { }
    }

    public class SimplePort : GraphicalAccessoryPort, IConnectionGeometricalDescription, ILogicalPortModel
    {
        private Point m_linkSnapPoint;

        private readonly Guid m_Id;

        /// <summary>
        /// A NaN or infinite size becomes 0. For example, a width of double.PositiveInfinity gives
        /// a zero-width port, so both snap points then fall on x = 0.
        /// </summary>
        public SimplePort(Graph parent, ILogicalNodeModel node, double width, double heigth)
            : base(parent)
        {
            Width = double.IsNaN(width) || double.IsInfinity(width) ? 0 : width;
            Height = double.IsNaN(heigth) || double.IsInfinity(heigth) ? 0 : heigth;

            // Links attach at the middle of the right edge. A port 10 wide and 6 high snaps at
            // (10, 3).
            m_linkSnapPoint = new Point(Width, Height * 0.5);

            // The centre snap point is the middle of the left edge. The same 10 by 6 port gives
            // (0, 3).
            SnapPointCenter = new Point(0, Height * 0.5);

            Node = node;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(
                new Pen(Brushes.Green, 4),
                        new Point(0, Height / 2),
                        new Point(Width, Height / 2));
        }

        /// <summary>
        /// Computed on every read by mapping the local right-edge point through this port's chained
        /// transform, so it follows any later move or rotation.
        /// </summary>
        public Point LinkSnapPoint
        {
            get
            {
                Matrix tr;
                TransformationsHelper.GetObjectChainedTransform(this, out tr);
                return tr.Transform(m_linkSnapPoint);
            }
        }

        /// <summary>
        /// Uses the parent chain's transform rather than the port's own. Matrix.Transform on a
        /// Vector ignores the translation, so only rotation, scale and skew change the direction.
        /// </summary>
        public Vector LinkSnapDirection
        {
            get
            {
                Matrix tr;
                TransformationsHelper.GetObjectParentChainedTransform(this, out tr);
                return tr.Transform(Direction);
            }
        }



        /// <summary>
        /// The logical node this port belongs to. It is set once in the constructor.
        /// </summary>
        public ILogicalNodeModel Node { get; private set; }
    }

    public class CircleNode : GraphicalAccessoryNode, ILogicalNodeModel
    {
        private double m_MaxHeigth;

        private double m_MaxWidth;

        private double m_portWidth;
        private double m_portHeigth;

        public string AutomationDescription { get; set; }

        private readonly Guid m_Id;

        /// <summary>
        /// The port handler is subscribed before any ports are added, so the ports created below
        /// pass through it. Each handler returns early unless ParentGraph is set and its underlay
        /// graph already lists this node.
        /// </summary>
        public CircleNode(Graph parent, int count, double width, double height, double portWidth, double portHeight)
            : base(parent)
        {
            m_Subscription = Ports.AddCollectionChangedHandler(
                   added =>
                   {
                       if (ParentGraph == null || !ParentGraph.UnderlayGraph.Nodes.Contains(this))
                           return;
                       // The Contains check stops a port that is already registered from being
                       // added to the underlay graph twice.
                       if (!ParentGraph.UnderlayGraph.Ports.Contains(added)) ParentGraph.UnderlayGraph.Ports.Add(added);
                   },
                   removed =>
                   {
                       if (ParentGraph == null || !ParentGraph.UnderlayGraph.Nodes.Contains(this))
                           return;
                       // Only the underlay port list loses the port; the port object itself is
                       // left as it is.
                       ParentGraph.UnderlayGraph.Ports.Remove(removed);
                   },
                   () =>
                   {
                       // On a reset, every current port is put back into the underlay graph if it
                       // is missing, and then the layout is refreshed.
                       if (ParentGraph == null || !ParentGraph.UnderlayGraph.Nodes.Contains(this))
                           return;
                       foreach (var p in Ports)
                           if (!ParentGraph.UnderlayGraph.Ports.Contains(p))
                               ParentGraph.UnderlayGraph.Ports.Add(p);
                       UpdateLayout();
                   });
            // As in SimplePort, a NaN or infinite node size becomes 0.
            Width = double.IsNaN(width) || double.IsInfinity(width) ? 0 : width;

            Height = double.IsNaN(height) || double.IsInfinity(height) ? 0 : height;

            m_portWidth = portWidth;
            m_portHeigth = portHeight;

            // Each port uses the given port size, added through the same list the handler above watches.
            for (int i = 0; i < count; i++)
                ((ILogicalNodeModel)this).Ports.Add(new SimplePort(parent, this, m_portWidth, m_portHeigth));

            // Called from the constructor after the ports exist. An override therefore runs before
            // any derived constructor body, and cannot rely on fields set there.
            LayoutContent();


        }
        /// <summary>
        /// The field initializer runs before the constructor body, so the collection already exists
        /// when the constructor subscribes to it.
        /// </summary>
        private readonly ObservableCollectionImpl<ILogicalPortModel> m_Ports = new ObservableCollectionImpl<ILogicalPortModel>();


        /// <summary>
        /// An empty layout hook for derived nodes.
        /// </summary>
        protected virtual void LayoutContent()
        {

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Both radii are inset by m_MaxWidth on each side. For example, a 40 by 20 node with
            // m_MaxWidth 5 gives radii 15 and 5, centred at (20, 10).
            var wRec = Width - 2 * m_MaxWidth;
            var hRec = Height - 2 * m_MaxWidth;

            drawingContext.DrawEllipse(
                        Brushes.Red,
                        new Pen(Brushes.Black, 1),
                        new Point(Width / 2, Height / 2),
                        wRec/2,
                        hRec/2);

            // The base content is drawn after the ellipse, so it appears on top of it.
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// The desired size is always the node's own Width and Height, whatever space is offered.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Width, Height);
        }
        /// <summary>
        /// Accepts the final size as given, without arranging any children here.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>
        /// Does nothing when there are no PropertyChanged subscribers.
        /// </summary>
        protected void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public IObservableList<ILogicalPortModel> Ports
        {
            get { return m_Ports; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        object ICloneable.Clone()
        {
            throw new NotImplementedException();
        }
        private readonly IDisposable m_Subscription;
    }
    /// <summary>
    /// Passes a port size of 0 by 0, so every port's snap points sit at (0, 0) before the transform
    /// is applied.
    /// </summary>
    public class DotNode : CircleNode
    {
        public DotNode(Graph parent, int i, double width, double height) : base(parent, i, width, height, 0, 0)
        {   }
    }


}
