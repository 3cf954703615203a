/*
 * Rotates the selection around a pivot using four corner handles, plus a Custom handle that marks
 * the pivot and can itself be dragged. ComputeCustomTransform places the pivot handle at m_Center,
 * recomputing it as the mean rotation center of the selected items. A corner drag starts an
 * ISelectionRotateAction at m_Center and, on each move, passes the absolute angle swept since the
 * press, optionally snapped with Ctrl. Dragging the pivot instead moves m_Center and stores it on
 * every item. EndAction and OnReset end a started action.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
    public class RotateGesture : SelectionGestureBase, IHandleProvider
    {
        /// <summary>
        /// Four corner rotation handles plus the Custom pivot handle, created once in the
        /// constructor.
        /// </summary>
        IList<HandleBase> m_Handles;

        /// <summary>
        /// Maps a handle's Highlight flag to a Pen for Pen targets and to a Brush for all other
        /// targets, so a single binding drives both Stroke and Fill.
        /// </summary>
        private class HighlightToStrokeConverter : IValueConverter
        {
            Pen hPen = new Pen(Brushes.YellowGreen, 2);
            Pen Pen = new Pen(Brushes.Black, 1);
            Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 196, 0, 196));
            Brush Brush = new SolidColorBrush(Color.FromArgb(128, 240, 0, 240));

            public HighlightToStrokeConverter()
            {
                hPen.Freeze();
                Pen.Freeze();
            }

            #region Implementation of IValueConverter

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (targetType == typeof(Pen))
                {
                    if ((bool)value)
                        return hPen;
                    else
                        return Pen;
                }
                else
                {
                    if ((bool)value)
                        return hBrush;
                    else
                        return Brush;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

        /// <summary>
        /// Shared binding, assigned in CreateHandles before any handle is created.
        /// </summary>
        Binding bnd;

        private HandleBase CreateHandle(CenteredLocationKind loc, string geomId, string geomIdH)
        {
            HandleBase rect = new HandleBase();
            rect.Size = new Size(10, 10);
            rect.SetResourceReference(HandleBase.HighlightDrawingProperty, geomIdH);
            rect.SetResourceReference(HandleBase.DrawingProperty, geomId);
            SetLocationKind(rect, loc);

            BindingOperations.SetBinding(rect, GeometryHandle.StrokeProperty, bnd);
            BindingOperations.SetBinding(rect, GeometryHandle.FillProperty, bnd);
            return rect;
        }

        private void CreateHandles()
        {
            bnd = new Binding();
            bnd.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();

            m_Handles.Add(CreateHandle(CenteredLocationKind.NE, GeometryHandlesResourceHelper.ArrowRotNEKey,
                GeometryHandlesResourceHelper.ArrowRotNEGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.NW, GeometryHandlesResourceHelper.ArrowRotNWKey,
                GeometryHandlesResourceHelper.ArrowRotNWGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.SE, GeometryHandlesResourceHelper.ArrowRotSEKey,
                GeometryHandlesResourceHelper.ArrowRotSEGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.SW, GeometryHandlesResourceHelper.ArrowRotSWKey,
                GeometryHandlesResourceHelper.ArrowRotSWGrayedKey));
            // The Custom handle is the pivot marker; its position comes from
            // ComputeCustomTransform rather than from a compass location.
            m_Handles.Add(CreateHandle(CenteredLocationKind.Custom, GeometryHandlesResourceHelper.CenterKey,
                GeometryHandlesResourceHelper.CenterGrayedKey));


        }

        public RotateGesture()
        {
            m_Handles = new List<HandleBase>();
            CreateHandles();
        }

        /// <summary>
        /// Places the pivot handle. Unless a custom center is set or a rotation is in progress,
        /// m_Center is recomputed as the average of the items' stored rotation centers. An item
        /// whose center has a NaN coordinate uses the middle of its exact layer bounds instead.
        /// Example: centers (0, 0) and (100, 50) give (50, 25).
        /// </summary>
        protected override Transform ComputeCustomTransform(HandleBase hnd)
        {
            if (!m_CustomCenter && !PerformingPhase)
            {
                m_Center = new Vector(0, 0);
                foreach (FrameworkElement item in LogicalSelection)
                {
                    Vector center = DiagramComponent.GetRSSCenter(item);
                    if (double.IsNaN(center.X) || double.IsNaN(center.Y))
                    {
                        Rect tmpr = TransformationsHelper.ComputeBounds(item,
                            TransformationsHelper.CoordinatesFrameType.Layer, 
                            TransformationsHelper.BoundingBoxAccuracyType.Exact);
                        // Middle of the bounds: location (10, 20) with size 40 by 60 gives (30,
                        // 50).
                        center = (Vector)tmpr.Location + new Vector(tmpr.Width * 0.5, tmpr.Height * 0.5);
                    }
                    m_Center += center;
                }
                m_Center = Vector.Multiply(m_Center, 1.0/LogicalSelection.Count);
            }

            HandleBase and = hnd;

            Size desizeH = new Size(and.Width, and.Height);
            Size msizeH = new Size(and.Width * 0.5, and.Height * 0.5);

            Rect msr = LogicalSelection.TransformedSelectionBounds;
            Size msize = msr.Size;
            Size msizeM = new Size(msize.Width * 0.5, msize.Height * 0.5);


            Vector mvd = m_Center;
            // m_Center is in DiagramTree coordinates. It is mapped into DiagramComponent
            // coordinates and shifted back by half the handle size so the handle sits centered on
            // it, for example by (5, 5) for a 10 by 10 handle.
            mvd = (Vector)(TransformationsHelper.GetTransformFromDiagramTree(this.DiagramComponent).Transform((Point)(mvd))) - (Vector)msizeH;

            return new TranslateTransform(mvd.X, mvd.Y);
        }

        ISelectionRotateAction m_RotateAction = null;

        /// <summary>
        /// Press point. Every angle is measured from it, so the rotation is absolute rather than
        /// incremental.
        /// </summary>
        Point m_FirstInputPoint = default(Point);
        Point m_LastInputPoint = default(Point);

        /// <summary>
        /// Pivot in DiagramTree coordinates, shared by ComputeCustomTransform, the rotate action
        /// and pivot dragging.
        /// </summary>
        Vector m_Center = default(Vector);

        bool m_CustomCenter = false;

        #region Overrides of GestureBase

        protected override void StartAction(MouseEventArgs e)
        {
            foreach (HandleBase h in GetHandles())
            {
                // The pivot handle stays visible during the drag.
                if (GetLocationKind(h) != CenteredLocationKind.Custom)
                {
                    h.HandleVisibility = false;
                }
            }

            m_RotateAction = (ISelectionRotateAction)ActionsResolver.ResolveActionInterface(typeof(ISelectionRotateAction), LogicalSelection);
            if (m_RotateAction != null)
            {
                // Dragging the pivot does not start the rotate action, but an action must still
                // resolve for DoAction to move the pivot.
                if (GetLocationKind(CurrentHandle) != CenteredLocationKind.Custom)
                {
                    m_RotateAction.StartAction(LogicalSelection, (Point)m_Center);
                }
            }

            m_FirstInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
            m_LastInputPoint = m_FirstInputPoint;
        }

        protected override void DoAction(MouseEventArgs e)
        {
            if (m_RotateAction != null)
            {
                if (GetLocationKind(CurrentHandle) != CenteredLocationKind.Custom)
                {
                    Vector v1 = m_FirstInputPoint - (Point)m_Center;
                    Vector v2 = e.GetPosition(DiagramComponent.DiagramTree) - (Point)m_Center;
                    // Signed angle in radians from the press direction to the current direction,
                    // both measured around the pivot.
                    double angle = Math.Atan2(v2.Y, v2.X) - Math.Atan2(v1.Y, v1.X);

                    if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
                    {
                        // Ctrl snaps to multiples of pi/12, which is 15 degrees. For example, 0.3
                        // rad gives 0.3 * 12 / pi ≈ 1.15, which rounds to 1 and yields pi/12 ≈
                        // 0.262.
                        angle = Math.Round(angle * 12/Math.PI)*Math.PI/12;
                    }

                    m_RotateAction.RotateAbsolute(LogicalSelection, angle);
                }
                else
                {
                    // Pivot drag: m_Center moves by the increment since the last event, the
                    // handles are repositioned, and the new pivot is written to each item's
                    // rotation center.
                    Vector delta = e.GetPosition(DiagramComponent.DiagramTree) - m_LastInputPoint;
                    m_Center += delta;
                    UpdateHandles();
                    foreach (FrameworkElement item in LogicalSelection)
                    {
                        DiagramComponent.SetRSSCenter(item, m_Center);
                    }
                }

                m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
            }
        }

        protected override void EndAction(MouseEventArgs e)
        {
            foreach (HandleBase h in GetHandles())
            {
                h.HandleVisibility = true;
            }
            if (m_RotateAction != null)
            {
                // Needed because a pivot drag leaves the action unstarted.
                if (m_RotateAction.IsStartedFor(LogicalSelection))
                {
                    m_RotateAction.EndAction(LogicalSelection);
                }
                m_RotateAction = null;
            }
            m_RotateAction = null;
        }

        public override void OnReset()
        {
            base.OnReset();
            if (m_RotateAction != null)
            {
                // Ends a rotation interrupted by a reset, after the base reset has run.
                if (m_RotateAction.IsStartedFor(LogicalSelection))
                {
                    m_RotateAction.EndAction(LogicalSelection);
                    m_RotateAction = null;
                }
            }
        }

        #endregion

        #region IHandleProvider Members

        public override IEnumerable<HandleBase> GetHandles()
        {
            // Yields no handles while nothing is selected; handles are produced lazily on
            // enumeration.
            if (LogicalSelection.Count > 0)
            {
                foreach (HandleBase hnd in m_Handles)
                {
                    yield return hnd;
                }
            }
        }

        public override bool HasChangedHandles
        {
            // Reading this property always throws.
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
