/*
 * Resizes the current selection by dragging one of eight edge and corner handles. The constructor
 * builds the handles, each bound to its own Highlight flag through a converter that supplies its
 * stroke pen and fill brush. When a drag starts, all handles are hidden and an
 * ISelectionResizeAction is resolved for LogicalSelection, then started with the handle opposite
 * the dragged one as its anchor. Each move passes the pointer increment to Resize, limited to one
 * axis for edge handles. EndAction and OnReset end the action and drop it.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
    public class ResizeGesture : SelectionGestureBase, IHandleProvider
    {
        /// <summary>
        /// Fixed set of eight handles created once in the constructor; GetHandles exposes them only
        /// while something is selected.
        /// </summary>
        IList<HandleBase> m_Handles;

        /// <summary>
        /// Builds a 10 by 10 handle and takes its normal and highlighted drawings from resources by
        /// key. It tags the handle with its compass position and binds its Stroke and Fill to its
        /// own Highlight flag through the shared bnd, which must already be assigned.
        /// </summary>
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

        /// <summary>
        /// Shared by all handles; CreateHandles assigns it before the first CreateHandle call,
        /// which depends on it.
        /// </summary>
        Binding bnd;

        private void CreateHandles()
        {
            // The binding source is the handle itself, so each handle's colors follow its own
            // Highlight value.
            bnd = new Binding();
            bnd.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();

            m_Handles.Add(CreateHandle(CenteredLocationKind.N, GeometryHandlesResourceHelper.ArrowNKey,
                GeometryHandlesResourceHelper.ArrowNGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.NE, GeometryHandlesResourceHelper.ArrowNEKey,
                GeometryHandlesResourceHelper.ArrowNEGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.NW, GeometryHandlesResourceHelper.ArrowNWKey,
                GeometryHandlesResourceHelper.ArrowNWGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.E, GeometryHandlesResourceHelper.ArrowEKey,
                GeometryHandlesResourceHelper.ArrowEGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.W, GeometryHandlesResourceHelper.ArrowWKey,
                GeometryHandlesResourceHelper.ArrowWGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.S, GeometryHandlesResourceHelper.ArrowSKey,
                GeometryHandlesResourceHelper.ArrowSGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.SE, GeometryHandlesResourceHelper.ArrowSEKey,
                GeometryHandlesResourceHelper.ArrowSEGrayedKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.SW, GeometryHandlesResourceHelper.ArrowSWKey,
                GeometryHandlesResourceHelper.ArrowSWGrayedKey));
        }

        public ResizeGesture()
        {
            m_Handles = new List<HandleBase>();
            CreateHandles();
        }

        ISelectionResizeAction m_ResizeAction = null;
        Point m_LastInputPoint = default(Point);

        /// <summary>
        /// Turns a handle's boolean Highlight into a Pen when the target is a Pen property and into
        /// a Brush otherwise, so one binding serves both Stroke and Fill.
        /// </summary>
        private class HighlightToStrokeConverter : IValueConverter
        {
            Pen hPen = new Pen(Brushes.Red, 2);
            Pen Pen = new Pen(Brushes.Black, 1);
            Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 128, 128, 0));
            Brush Brush = new SolidColorBrush(Color.FromArgb(128, 240, 240, 0));

            public HighlightToStrokeConverter()
            {
                // Frozen pens cannot be modified and can be shared by every handle.
                hPen.Freeze();
                Pen.Freeze();
            }

            #region Implementation of IValueConverter

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The value is unboxed as bool, so a null or non-boolean value makes the cast
                // throw.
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
                // The binding is one-way, so converting back is rejected.
                throw new NotSupportedException();
            }

            #endregion
        }

        #region Overrides of GestureBase

        protected override void StartAction(MouseEventArgs e)
        {
            // Handles stay hidden for the whole drag and are shown again in EndAction.
            foreach (HandleBase h in GetHandles())
            {
                h.HandleVisibility = false;
            }

            // A direct cast: a resolver result of another type throws, while null leaves the
            // gesture doing nothing on each move.
            m_ResizeAction = (ISelectionResizeAction)ActionsResolver.ResolveActionInterface(typeof(ISelectionResizeAction), LogicalSelection);
            if (m_ResizeAction != null)
            {
                CenteredLocationKind locKind = GetLocationKind(CurrentHandle);
                // The resize is anchored on the side opposite the dragged handle, so dragging NE
                // keeps SW fixed and dragging E keeps W fixed. A handle of any other kind does not
                // start the action.
                switch (GetLocationKind(CurrentHandle))
                {
                    case CenteredLocationKind.N:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.S);
                        break;
                    case CenteredLocationKind.NE:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.SW);
                        break;
                    case CenteredLocationKind.E:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.W);
                        break;
                    case CenteredLocationKind.SE:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.NW);
                        break;
                    case CenteredLocationKind.S:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.N);
                        break;
                    case CenteredLocationKind.SW:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.NE);
                        break;
                    case CenteredLocationKind.W:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.E);
                        break;
                    case CenteredLocationKind.NW:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.SE);
                        break;
                }


            }
            // Start point in DiagramTree coordinates; DoAction measures increments from it.
            m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
        }

        protected override void DoAction(MouseEventArgs e)
        {
            if (m_ResizeAction != null)
            {
                Vector delta = e.GetPosition(DiagramComponent.DiagramTree) - m_LastInputPoint;
                // Edge handles keep only the component along their own axis. Dragging E by (7, 4)
                // resizes by (7, 0), and dragging N or S by the same move resizes by (0, 4).
                // Corner handles pass both components.
                switch (GetLocationKind(CurrentHandle))
                {
                    case CenteredLocationKind.N:
                        delta.X = 0;
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.S:
                        delta.X = 0;
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.W:
                        delta.Y = 0;
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.E:
                        delta.Y = 0;
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.NE:
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.NW:
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.SE:
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                    case CenteredLocationKind.SW:
                        m_ResizeAction.Resize(LogicalSelection, delta);
                        break;
                }

                // Moving the reference point on every event makes Resize receive increments rather
                // than the total drag.
                m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
            }
        }

        protected override void EndAction(MouseEventArgs e)
        {
            // Restores the handles hidden in StartAction.
            foreach (HandleBase h in GetHandles())
            {
                h.HandleVisibility = true;
            }
            if (m_ResizeAction != null)
            {
                m_ResizeAction.EndAction(LogicalSelection);
                m_ResizeAction = null;
            }
            m_ResizeAction = null;
        }

        public override void OnReset()
        {
            base.OnReset();
            // Handles a reset that arrives mid-drag: the action is ended only if it is still
            // started for the selection.
            if (m_ResizeAction != null)
            {
                if (m_ResizeAction.IsStartedFor(LogicalSelection))
                {
                    m_ResizeAction.EndAction(LogicalSelection);
                    m_ResizeAction = null;
                }
            }
        }

        #endregion

        #region IHandleProvider Members

        public override IEnumerable<HandleBase> GetHandles()
        {
            // Yields nothing when the selection is empty, so no handles are shown. Evaluation is
            // deferred until the result is enumerated.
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
