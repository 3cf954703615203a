namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using RALROVO.Core.Extensions;
    using RALROVO.Diagrams.Graphs;
    using RALROVO.Diagrams.Graphs.Wpf;
    using RALROVO.Diagrams.Wpf;
    using RALROVO.Diagrams.Wpf.Tools;
    using RALROVO.Diagrams.Wpf.HandlesBase;
    using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
    using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
    using FbdEditorProperties = RALROVO.SharkPLC.IDE.Views.FbdEditor.FbdEditorProperties;
    using System.Windows.Threading;
    using System.Windows.Data;

    /// <summary>
    /// Represents implementation of context menu openning gesture.
    /// </summary>
    public class ContextMenuOpenningGesture : HandleGestureBase
    {
        public ContextMenuOpenningGesture()
        {
            // The list must exist before CreateHandles runs, since that method adds to it.
            m_Handles = new List<HandleBase>();

            CreateHandles();
        }

        #region Handles support

        IList<HandleBase> m_Handles;
        bool m_ShowHandles;

        /// <summary>
        /// Handles are 10 by 10; the id goes into HandleTag, and both drawings are resource
        /// references, so they follow the resources in scope rather than being copied here.
        /// </summary>
        private HandleBase CreateHandle(int id, string geomId, string highlightGeomId)
        {
            HandleBase hnd = new HandleBase() { Size = new Size(10, 10) };
            hnd.SetResourceReference(HandleBase.HighlightDrawingProperty, highlightGeomId);
            hnd.SetResourceReference(HandleBase.DrawingProperty, geomId);
            hnd.HandleTag = id;

            return hnd;
        }

        /// <summary>
        /// Creates the handle shown at the point where the context menu was opened.
        /// </summary>
        private void CreateHandles()
        {
            // Builds a one-way binding from the handle's own Highlight property through the
            // converter below.
            bnd = new Binding();
            bnd.RelativeSource = RelativeSource.Self;
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();

            m_Handles.Add(CreateHandle(0, "Square_Blue", "Square_Red"));
        }

        /// <summary>
        /// Maps a Boolean highlight state to a Pen when the target type is Pen, and to a Brush for
        /// any other target type.
        /// </summary>
        class HighlightToStrokeConverter : IValueConverter
        {
            Pen hPen = new Pen(Brushes.YellowGreen, 2);
            Pen Pen = new Pen(Brushes.Black, 1);
            Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 0, 196, 196));
            Brush Brush = new SolidColorBrush(Color.FromArgb(128, 0, 128, 240));

            public HighlightToStrokeConverter()
            {
                // Pens are frozen so the same instances can be handed out on every conversion
                // without being changed later.
                hPen.Freeze();
                Pen.Freeze();
            }

            public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
            {
                if (targetType == typeof(Pen))
                {
                    // The value is cast straight to Boolean, so a null or non-Boolean value throws
                    // here.
                    if ((Boolean)value)
                        return hPen;
                    return Pen;
                }

                if ((Boolean)value)
                    return hBrush;
                return Brush;
            }

            public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Handles are only reported between a mouse down and the next mouse enter; otherwise an
        /// empty sequence is returned.
        /// </summary>
        public override IEnumerable<HandleBase> GetHandles()
        {
            if (m_ShowHandles)
            {
                return m_Handles;
            }

            return Enumerable.Empty<HandleBase>();
        }

        public override bool HasChangedHandles
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Always false, so the handle never takes part in hit testing and only marks a position.
        /// </summary>
        protected override bool TestHandle(HandleBase testhnd)
        {
            return false;
        }

        #endregion Handles support

        /// <summary>
        /// Tests mouse move event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Tests mouse down event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            // The point is taken in diagram component coordinates and later used to place the
            // handle, so it must be stored before the base handler runs.
            m_LastPoint = e.GetPosition(DiagramComponent);
            m_ShowHandles = true;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Tests any event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnGeneralInput(RoutedEventArgs e)
        {
            // Entering the diagram again with the mouse hides the handle.
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                m_ShowHandles = false;
            }
            base.OnGeneralInput(e);
        }

        /// <summary>
        /// Called if any handle needs an update to match actual layout state.
        /// </summary>
        public override void UpdateHandles()
        {
            DiagramComponent diag = DiagramComponent;
            DependencyObject tree = diag.DiagramTree;
            Graph grph = Graph.GetGraph(DiagramComponent);

            // Without a graph attached to the component nothing can be positioned, so the handles
            // keep their last placement.
            if (grph == null)
                return;

            // The cast throws if the underlying graph is not an FbdGraph.
            FbdGraph fbdgraph = (FbdGraph)grph.UnderlayGraph;

            Rect _bounds = Manipulating ? m_Bounds : FbdEditorProperties.ProperBounds.Get(fbdgraph);
            Rect props = VisualStateValidation.GetProperBounds(_bounds);
            // When no minimal bounds are set, a zero-sized rectangle at negative infinity is used
            // in their place.
            Rect min = FbdEditorProperties.MinimalBounds.Get(fbdgraph) ?? new Rect(double.NegativeInfinity, double.NegativeInfinity, 0, 0);
            Rect _bounds_scr = new Rect(diag.GetMatrixFromDiagramTree().Transform(_bounds.TopLeft), diag.GetMatrixFromDiagramTree().Transform(_bounds.BottomRight));
            Rect props_scr = new Rect(diag.GetMatrixFromDiagramTree().Transform(props.TopLeft), diag.GetMatrixFromDiagramTree().Transform(props.BottomRight));
            Rect min_scr = new Rect(diag.GetMatrixFromDiagramTree().Transform(min.TopLeft), diag.GetMatrixFromDiagramTree().Transform(min.BottomRight));

            foreach (HandleBase hnd in m_Handles)
            {
                double w = hnd.ActualWidth;
                double h = hnd.ActualHeight;
                // Subtracting half the 10 by 10 handle size centres it on the stored point; a
                // click at (100, 40) puts the handle's top left at (95, 35).
                var p = m_LastPoint - new Vector(5, 5);

                hnd.TranslationSet((Vector)p, TransformationsHelper.CoordinatesFrameType.Diagram);
            }

            return;
        }

        #region Unused stuff

        /// <summary>
        /// Does signalled action after action was started, for example move, resize, or connect.
        /// Gesture, if action can be done, should add some actions to temporary management to be performed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void DoAction(MouseEventArgs e) { }

        /// <summary>
        /// Action finalization from scratch.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void EndAction(MouseEventArgs e) { }

        /// <summary>
        /// Action initialization from scratch.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void StartAction(MouseEventArgs e) { }

        #endregion Unused stuff

        private Binding bnd;
        private Rect m_Bounds;
        private DispatcherTimer m_DispatcherTimer;
        private Point m_LastPoint;
    }
}
