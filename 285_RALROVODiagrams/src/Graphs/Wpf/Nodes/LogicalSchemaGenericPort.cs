using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Graphs.Wpf.Nodes
{
    /// <summary>
    /// The graph's default port (written from its callers, the graph view factory and the
    /// FBD editor 369): its view shown through its data template, standing on its node's edge at
    /// its snap point (its left middle there) and reaching out in its direction; links meet it at
    /// its outer end (its right middle).
    /// </summary>
    public class LogicalSchemaGenericPort : GraphicalPort, IConnectionGeometricalDescription
    {
        private readonly ContentPresenter m_Presenter;

        public LogicalSchemaGenericPort(Graph parentGraph, ILogicalPortModel model)
            : base(parentGraph, model)
        {
            m_Presenter = new ContentPresenter { Content = AbstractView };
            AddVisualChild(m_Presenter);
            AddLogicalChild(m_Presenter);
            if (AbstractView is IPortView)
                SetBinding(VisibilityProperty, new Binding("Visibility"));
        }

        /// <summary>(369's port reordering): the port's position among its node's ports, its view's.</summary>
        public int LayoutOrder
        {
            get { return ((IPortView)AbstractView).LayoutOrder; }
            set { ((IPortView)AbstractView).LayoutOrder = value; }
        }

        public Point LinkSnapPoint
        {
            get
            {
                Matrix tr;
                TransformationsHelper.GetObjectChainedTransform(this, out tr);
                return tr.Transform(new Point(ActualWidth, ActualHeight * 0.5));
            }
        }

        public Vector LinkSnapDirection
        {
            get
            {
                Matrix tr;
                TransformationsHelper.GetObjectParentChainedTransform(this, out tr);
                return tr.Transform(Direction);
            }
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
            SnapPointCenter = new Point(0, finalSize.Height * 0.5);
            return finalSize;
        }
    }
}
