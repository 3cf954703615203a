/*
 * Maps graph models to their WPF views and raises selected elements above their siblings. Each
 * GetViewFor overload builds one kind of view for a graph and a model. Nodes, links and plain
 * objects also get a handler on DiagramComponent.SelectedProperty. When an element is selected,
 * the handler lifts its Panel.ZIndex (and its ports' ZIndex) by an offset. It records that offset
 * in the attached SelectionZIndexOffset property so it can subtract it again when the element is
 * deselected.
 */
using System;
using RALROVO.Diagrams.Graphs.Wpf.Links;
using RALROVO.Diagrams.Graphs.Wpf.Nodes;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

using ResourceViewManager = RALROVO.ApplicationModel.View.ViewsManager;
using RALROVO.ApplicationModel;

namespace RALROVO.Diagrams.Graphs.Wpf {
    /// <summary>
    /// Class that creates UI element (in fact models's viewmodels) to associate left model (only use with model, not for creating it) to UI representation.
    /// It also inits the model/views associations.
    /// </summary>
    public class GraphViewFactory {
        public virtual IViewModel GetAbstractGraphViewFor(object model) {
            // The view model comes from the shared views manager under the "property_provider"
            // key, with the model passed in.
            return ResourceViewManager.GetView("property_provider", model);
        }

        public virtual GraphicalNode GetViewFor(Graph graph, ILogicalNodeModel model) {
            var newNode = new LogicalSchemaGenericNode(graph, model);
            SetSelectionZIndexPop(newNode);
            return newNode;
        }

        /// <summary>
        /// Links are drawn with an AngularLinkGeometry.
        /// </summary>
        public virtual GraphicalLink GetViewFor(Graph graph, ILogicalLinkModel model) {
            var newLink = GraphicalLink.Create(graph, model, new AngularLinkGeometry());
            SetSelectionZIndexPop(newLink);
            return newLink;
        }

        /// <summary>
        /// Ports get no selection handler of their own; when a node is selected or deselected, the
        /// handler moves its ports' ZIndex by the same amount.
        /// </summary>
        public virtual GraphicalPort GetViewFor(Graph graph, ILogicalPortModel model) {
            return new LogicalSchemaGenericPort(graph, model);
        }

        public virtual GraphicalObject GetViewFor(Graph graph, object model) {
            var newObject = new GraphicalObject(graph, model);
            SetSelectionZIndexPop(newObject);
            return newObject;
        }

        /// <summary>
        /// Holds how far the selection handler has lifted an element's ZIndex. It defaults to 0,
        /// which means the element has not been lifted.
        /// </summary>
        public static readonly DependencyProperty SelectionZIndexOffsetProperty =
            DependencyProperty.RegisterAttached("SelectionZIndexOffset", typeof(int), typeof(GraphViewFactory), new PropertyMetadata(0));

        public static int GetSelectionZIndexOffset(DependencyObject obj) {
            return (int)obj.GetValue(SelectionZIndexOffsetProperty);
        }

        public static void SetSelectionZIndexOffset(DependencyObject obj, int value) {
            obj.SetValue(SelectionZIndexOffsetProperty, value);
        }

        /// <summary>
        /// The handler is removed again on Unloaded, so that an unloaded element stops calling back
        /// into this factory.
        /// </summary>
        private void SetSelectionZIndexPop<T>(T element) where T: DiagramElementBase {
            var selProperty = DependencyPropertyDescriptor.FromProperty(DiagramComponent.SelectedProperty, element.GetType());
            selProperty.AddValueChanged(element, SetSelectionZIndexPop_Handler);

            element.Unloaded += (s, e) => {
                var selProperty_ = DependencyPropertyDescriptor.FromProperty(DiagramComponent.SelectedProperty, s.GetType());
                selProperty_.RemoveValueChanged(s, SetSelectionZIndexPop_Handler);
            };
        }

        private readonly object m_Lock_ZIndex = new object();
        /// <summary>
        /// Runs on every change of Selected for elements registered by SetSelectionZIndexPop.
        /// </summary>
        private void SetSelectionZIndexPop_Handler(object sender, EventArgs args) {
            var element = sender as DiagramElementBase;
            var selected = DiagramComponent.GetSelected(element);

            lock (m_Lock_ZIndex) {
                var offsetChange = GetSelectionZIndexOffset(element);
                var newOffset = 0;

                // Example: an element selected in a LayerBase with 5 children gets offset 6, and
                // its ZIndex rises by 6. On deselection the offset of 6 becomes -6, which returns
                // the ZIndex and offset to where they were.
                if (!selected && offsetChange > 0) {
                    newOffset = -offsetChange;
                } else if (selected && offsetChange == 0) {
                    var panel = element.Parent as LayerBase;
                    // If the parent is not a LayerBase, newOffset stays 0 and nothing changes.
                    if (panel != null) {
                        newOffset = panel.Children.Count + 1;
                    }
                }

                if (newOffset != 0) {
                    SetSelectionZIndexOffset(element, offsetChange + newOffset);
                    Panel.SetZIndex(element, Panel.GetZIndex(element) + newOffset);

                    if (element is GraphicalNode) {
                        foreach (GraphicalPort port in (element as GraphicalNode).Ports) {
                            Panel.SetZIndex(port, Panel.GetZIndex(port) + newOffset);
                        }
                    }
                }
            }
        }

        public virtual GraphicalLink GetFakeLink(Graph graph) {
            // A Transparent brush leaves the stroke invisible, but WPF still hit-tests it across
            // its thickness of 4.
            return GraphicalLink.CreateFake(graph, new AngularLinkGeometry() {
                Stroke = Brushes.Transparent,
                StrokeThickness = 4
            }, new FakeAngularLinkGeometryView());
        }

        public virtual void OnViewsChanged(Graph graph) { }
    }

}
