using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;

namespace RALROVO.Diagrams.Graphs.Wpf.Nodes
{
    /// <summary>
    /// The graph's default node (written from its callers, the graph view factory and the
    /// FBD editor 369): its view shown through its data template, its input ports
    /// (<see cref="IPortView.Orientation"/> In) down its left side and its output ports down its
    /// right side, each side in the ports' layout order, pointing out of the node.
    /// </summary>
    public class LogicalSchemaGenericNode : GraphicalNode
    {
        private readonly ContentPresenter m_Presenter;

        public LogicalSchemaGenericNode(Graph parentGraph, ILogicalNodeModel model)
            : base(parentGraph, model)
        {
            m_Presenter = new ContentPresenter { Content = AbstractView };
            AddVisualChild(m_Presenter);
            AddLogicalChild(m_Presenter);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_Presenter;
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { yield return m_Presenter; }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            m_Presenter.Measure(availableSize);
            return m_Presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_Presenter.Arrange(new Rect(finalSize));
            LayoutPorts(finalSize);
            return finalSize;
        }

        /// <summary>
        /// Spreads each side's ports evenly down the side: with n ports on a side, the k-th (in
        /// layout order) snaps at the height (k + 0.5) / n of the node.
        /// </summary>
        protected virtual void LayoutPorts(Size size)
        {
            var ports = Ports.ToList();
            foreach (var orientation in new[] { PortOrientation.In, PortOrientation.Out })
            {
                var side = ports
                    .Where(p => OrientationOf(p) == orientation)
                    .OrderBy(p => p.AbstractView is IPortView ? ((IPortView)p.AbstractView).LayoutOrder : 0)
                    .ToList();
                for (int k = 0; k < side.Count; k++)
                {
                    double y = size.Height * (k + 0.5) / side.Count;
                    if (orientation == PortOrientation.In)
                    {
                        side[k].SnapPoint = new Point(0, y);
                        side[k].Direction = new Vector(-1, 0);
                    }
                    else
                    {
                        side[k].SnapPoint = new Point(size.Width, y);
                        side[k].Direction = new Vector(1, 0);
                    }
                }
            }
        }

        private static PortOrientation OrientationOf(GraphicalPort port)
        {
            var view = port.AbstractView as IPortView;
            return view == null ? PortOrientation.In : view.Orientation;
        }
    }
}
