using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    /// <summary>
    /// The diagram element of a model that is neither node, port nor link (the FBD editor's
    /// notes): its view shown through its data template, placed and sized by the view
    /// (<see cref="IObjectView"/>: translation, size, minimum size). Written from its
    /// callers in 285 and the FBD editor 369.
    /// </summary>
    public class GraphicalObject : DiagramElementBase
    {
        private readonly ContentPresenter m_Presenter;

        public GraphicalObject(Graph parentGraph, object model)
        {
            ParentGraph = parentGraph;
            WrappedModel = model;
            AbstractView = ParentGraph.GetAbstractGraphViewFor(model);
            DataContext = AbstractView;

            m_Presenter = new ContentPresenter { Content = AbstractView };
            AddVisualChild(m_Presenter);
            AddLogicalChild(m_Presenter);

            if (AbstractView is IObjectView)
            {
                SetBinding(DiagramComponent.TranslationProperty, new Binding("Translation") { Mode = BindingMode.TwoWay });
                SetBinding(WidthProperty, new Binding("Width") { Mode = BindingMode.TwoWay });
                SetBinding(HeightProperty, new Binding("Height") { Mode = BindingMode.TwoWay });
                SetBinding(MinWidthProperty, new Binding("MinWidth"));
                SetBinding(MinHeightProperty, new Binding("MinHeight"));
            }
        }

        public Graph ParentGraph { get; private set; }

        public object WrappedModel { get; private set; }

        public IViewModel AbstractView { get; private set; }

        public override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.Graph; }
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
            return finalSize;
        }
    }
}
