/*
 * Places a port's visual on its node by building a single transform from snap point, direction,
 * center and scale. Any change to one of these four dependency properties makes UpdateTransform
 * rebuild the whole transform. The port keeps the graph and the port model it wraps. It asks the
 * graph for a view model and uses it as DataContext and for the automation name. The owning node
 * view is looked up from the graph on demand.
 */
using RALROVO.AppCore.Objects;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.ApplicationModel;

namespace RALROVO.Diagrams.Graphs.Wpf {
    /// <summary>
    /// Derived from DiagramElementBase control to transform guidepoint on parent model.
    /// </summary>
    public abstract class GraphicalPort : DiagramElementBase {
        /// <summary>
        /// When the view model implements IPortView, screen readers get its AutomationDescription;
        /// otherwise they get the fixed name "NoNamePort".
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() {
            if (AbstractView is IPortView) {
                return new RALROVO.Diagrams.Wpf.DiagramElementAutomationPeer(this, (AbstractView as IPortView).AutomationDescription);
            }

            return new RALROVO.Diagrams.Wpf.DiagramElementAutomationPeer(this, "NoNamePort");
        }

        public static readonly DependencyProperty SnapPointProperty =
            DependencyProperty.Register("SnapPoint", typeof(Point), typeof(GraphicalPort),
                                        new FrameworkPropertyMetadata(new Point(0, 0), UpdateTransform));

        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(Vector), typeof(GraphicalPort),
                                        new FrameworkPropertyMetadata(new Vector(0, 0), UpdateTransform));

        /// <summary>
        /// SnapPointCenter is the point of the port's own visual that ends up on SnapPoint. It is
        /// the origin that scaling and rotation happen around.
        /// </summary>
        public static readonly DependencyProperty SnapPointCenterProperty =
            DependencyProperty.Register("SnapPointCenter", typeof(Point), typeof(GraphicalPort),
                                        new FrameworkPropertyMetadata(new Point(0, 0), UpdateTransform));

        public static readonly DependencyProperty SnapPointScaleProperty =
            DependencyProperty.Register("SnapPointScale", typeof(Vector), typeof(GraphicalPort),
                                        new FrameworkPropertyMetadata(new Vector(1, 1), UpdateTransform));

        /// <summary>
        /// UI Part where gestures are testing so gestures can be done on visual representation that coul
        /// </summary>
        public static readonly DependencyProperty PickableAreaProperty =
            DependencyProperty.Register("PickableArea", typeof(Rect), typeof(GraphicalPort),
                                        new FrameworkPropertyMetadata(new Rect(double.NaN, double.NaN, double.NaN,
                                            double.NaN)));

        public ILogicalPortModel WrappedModel { get; private set; }
        public IViewModel AbstractView { get; private set; }

        /// <summary>
        /// The node view is looked up through ParentGraph on each read, using the model's Node; it
        /// is not cached.
        /// </summary>
        public GraphicalNode ParentGraphicalNode {
            get { return ParentGraph.GetViewFor(WrappedModel.Node); }
        }

        /// <summary>
        /// Hides the base ParentGraph with a Graph-typed property.
        /// </summary>
        public new Graph ParentGraph { get; private set; }

        public override DiagramElementBase.HostingTarget AllowedHostingTarget {
            get { return DiagramElementBase.HostingTarget.Graph; }
        }

        public override bool IsIntendedTopElement {
            get { return true; }
        }

        /// <summary>
        /// Meant for subclasses that are their own port model. If the subclass does not implement
        /// ILogicalPortModel, the "as" cast leaves WrappedModel null. The view model is looked up
        /// for the port itself.
        /// </summary>
        public GraphicalPort(Graph parentGraph) {
            WrappedModel = this as ILogicalPortModel;
            ParentGraph = parentGraph;
            AbstractView = ParentGraph.GetAbstractGraphViewFor(this);

            DataContext = AbstractView;
        }

        public GraphicalPort(Graph parentGraph, ILogicalPortModel model) {
            WrappedModel = model;
            ParentGraph = parentGraph;
            AbstractView = ParentGraph.GetAbstractGraphViewFor(model);

            // Bindings in the port's template resolve against the view model found for the model.
            DataContext = AbstractView;
        }

        public Point SnapPoint {
            get { return (Point) GetValue(SnapPointProperty); }
            set { SetValue(SnapPointProperty, value); }
        }

        public Vector Direction {
            get { return (Vector) GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public Point SnapPointCenter {
            get { return (Point) GetValue(SnapPointCenterProperty); }
            set { SetValue(SnapPointCenterProperty, value); }
        }

        public Vector SnapPointScale {
            get { return (Vector) GetValue(SnapPointScaleProperty); }
            set { SetValue(SnapPointScaleProperty, value); }
        }

        public Rect PickableArea {
            get { return (Rect) GetValue(PickableAreaProperty); }
            set { SetValue(PickableAreaProperty, value); }
        }

        /// <summary>
        /// Example: with PickableArea (NaN, NaN, NaN, 10) on a port 20 wide and 30 high, the result
        /// is (0, 0, 20, 10).
        /// </summary>
        public Rect ActualPickableArea {
            get {
                var actualPickableArea = PickableArea;

                if (double.IsNaN(actualPickableArea.X)) {
                    actualPickableArea.X = 0;
                }
                if (double.IsNaN(actualPickableArea.Y)) {
                    actualPickableArea.Y = 0;
                }
                if (double.IsNaN(actualPickableArea.Width)) {
                    actualPickableArea.Width = ActualWidth;
                }
                if (double.IsNaN(actualPickableArea.Height)) {
                    actualPickableArea.Height = ActualHeight;
                }

                return actualPickableArea;
            }
        }

        /// <summary>
        /// Shared change callback for all four transform properties. It reads their current values,
        /// so it does not matter which one changed.
        /// </summary>
        private static void UpdateTransform(DependencyObject o, DependencyPropertyChangedEventArgs a) {
            GraphicalPort port = (GraphicalPort) o;

            Point snapPoint = port.SnapPoint;
            Vector direction = port.Direction;
            Vector snapPointScale = port.SnapPointScale;
            Point snapPointCenter = port.SnapPointCenter;

            // The order matters: first move SnapPointCenter to the origin, then scale, then
            // rotate, then move to SnapPoint. Example: with center (5,5), snap point (100,50) and
            // scale (1,1), the local point (5,5) lands on (100,50). A direction of (0,1) gives
            // Atan2(1,0) = π/2, which is a 90° rotation. A zero direction gives Atan2(0,0) = 0,
            // which means no rotation.
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(new TranslateTransform(-snapPointCenter.X, -snapPointCenter.Y));
            tg.Children.Add(new ScaleTransform(snapPointScale.X, snapPointScale.Y));
            tg.Children.Add(new RotateTransform(Math.Atan2(direction.Y, direction.X) * 180 / Math.PI));
            tg.Children.Add(new TranslateTransform(snapPoint.X, snapPoint.Y));

            // The combined matrix is stored as the general transform, and the translation is reset
            // to a zero vector.
            DiagramComponent.SetGeneralTransform(port, tg.Value);
            DiagramComponent.SetTranslation(port, new Vector());
        }
    }
}
