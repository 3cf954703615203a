/*
 * Shows two drag handles on the ends of a line geometry while it is the only selected element, and
 * moves the matching endpoint as a handle is dragged. The handles are created once in the
 * constructor, tagged 1 for the start point and 2 for the end point, and reused. GetHandles yields
 * them only while HandledLine is non-null, and UpdateHandles centres each one on its endpoint in
 * screen coordinates. DoAction snaps the pointer to the diagram grid when there is one, writes it
 * into the endpoint of the current handle, and refreshes the selection bounds.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.GeometriesBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
  /// <summary>
  /// Gesture responsible for the mouse draging of the <see cref="DiagramLineGeometry"/> handles
  /// </summary>
  public class LineEditGesture : HandleGestureBase
    {

        /// <summary>
        /// Always holds the same two handles, start then end.
        /// </summary>
        private IList<HandleBase> m_Handles;

        /// <summary>
        /// Builds a 10x10 handle whose normal and highlight drawings reference the same resource
        /// key, so its look changes with highlight only if that resource does. The id ends up in
        /// HandleTag and selects the endpoint.
        /// </summary>
        private HandleBase CreateHandle(int id, string geomId)
        {
            HandleBase hHandle = new HandleBase();
            hHandle.Size = new Size(10, 10);

            hHandle.SetResourceReference(HandleBase.HighlightDrawingProperty, geomId);
            hHandle.SetResourceReference(HandleBase.DrawingProperty, geomId);

            hHandle.HandleTag = id;
            return hHandle;
        }

        /// <summary>
        /// Gets the line geometry beign edited
        /// </summary>
        protected DiagramLineGeometry HandledLine
        {
            get
            {
                // Null unless exactly one element is selected and it is a DiagramLineGeometry; a
                // line selected together with any other element gives null, so no handles are
                // shown.
                if (this.DiagramComponent.LogicalSelection.Count == 1 && this.DiagramComponent.LogicalSelection[0] is DiagramLineGeometry)
                    return this.DiagramComponent.LogicalSelection[0] as DiagramLineGeometry;

                return null;
            }
        }
        Binding bnd ;
        private void CreateHandles()
        {
            bnd = new Binding();
            bnd.RelativeSource = RelativeSource.Self;
            bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new HighlightToStrokeConverter();
            
            // Tag 1 drives the start point and tag 2 the end point in both DoAction and
            // UpdateHandles.
            m_Handles.Add(this.CreateHandle(1, GeometryHandlesResourceHelper.GeometryHandleKey));
            m_Handles.Add(this.CreateHandle(2, GeometryHandlesResourceHelper.GeometryHandleKey));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LineEditGesture()
        {
            this.m_Handles = new List<HandleBase>();
            this.CreateHandles();
        }

        ///<inheritdoc/>
        protected override void DoAction(MouseEventArgs e)
        {
            // Pointer in DiagramTree coordinates, the same frame as the line's points; with a
            // grid, each axis is snapped separately.
            Point hPos = e.GetPosition(DiagramComponent.DiagramTree);
             var grid  =  DiagramComponent.GetGrid(this.DiagramComponent);
              if (grid != null)
              {
                  hPos.X = grid.SnapHorizontal(hPos.X);
                  hPos.Y = grid.SnapVertical(hPos.Y);
              }
            // Any tag other than 1 moves the end point.
            if ((int)CurrentHandle.HandleTag == 1)
            {
                this.HandledLine.SetStartPoint(hPos);
            }
            else
            {
                this.HandledLine.SetEndPoint(hPos);
            }
          
            // Recomputes the selection bounds so the selection overlay follows the edited
            // endpoint.
            this.DiagramComponent.LogicalSelection.UpdateBounds();
        }

        ///<inheritdoc/>
        protected override void StartAction(MouseEventArgs e)
        {
            
        }

        ///<inheritdoc/>
        protected override void EndAction(MouseEventArgs e)
        {
            
        }

        #region HandleGestureBase Members
        ///<inheritdoc/>
        public override IEnumerable<HandleBase> GetHandles()
        {
            // Because this is an iterator, the selection check runs when enumeration begins, not
            // when GetHandles is called.
            if (this.HandledLine != null)
            {
                foreach (var hHandle in this.m_Handles)
                {
                    yield return hHandle;
                }
            }
        }

        ///<inheritdoc/>
        public override bool HasChangedHandles
        {
            get { throw new NotImplementedException(); }
        }

        ///<inheritdoc/>
        public override void UpdateHandles()
        {
            if (this.HandledLine != null)
            {

                foreach (HandleBase hHandle in this.m_Handles)
                {
                    FrameworkElement hElement = hHandle;
                    // Uses the handle's size from its last layout pass; subtracting half of it
                    // centres the handle, e.g. a 10x10 handle over screen point (200,120) is
                    // placed at (195,115).
                    double hWidth = hElement.ActualWidth;
                    double hHeight = hElement.ActualHeight;

                    Vector hGeometryPos;
                    if ((int)hHandle.HandleTag == 1)
                    {
                        hGeometryPos = (Vector)this.HandledLine.GetStartPoint();
                    }
                    else
                    {
                        hGeometryPos = (Vector)this.HandledLine.GetEndPoint();
                    }
                    // Converts the endpoint from diagram-tree coordinates to the component's
                    // coordinates before positioning the handle.
                    Vector hScreenPos = (Vector)(TransformationsHelper.GetTransformFromDiagramTree(this.DiagramComponent).Transform((Point)hGeometryPos));

                    hScreenPos -= new Vector(hWidth / 2, hHeight / 2);
                    TransformationsHelper.TranslationSet(hElement, hScreenPos, TransformationsHelper.CoordinatesFrameType.Parent);
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps a bool highlight value to drawing resources. A Pen target gets a 2-wide YellowGreen
        /// pen when highlighted and a 1-wide black pen otherwise. Any other target gets a
        /// half-transparent brush, one colour when highlighted and another otherwise. The value is
        /// cast to bool directly. The two pens are frozen once in the constructor and shared across
        /// every conversion.
        /// </summary>
        class HighlightToStrokeConverter : IValueConverter
        {
            Pen hPen = new Pen(Brushes.YellowGreen,2);
            Pen Pen = new Pen(Brushes.Black,1);
            Brush hBrush = new SolidColorBrush(Color.FromArgb(128,0,196,196));
            Brush Brush = new SolidColorBrush(Color.FromArgb(128,0,128,240));
            public HighlightToStrokeConverter()
            {
                this.hPen.Freeze();
                this.Pen  .Freeze();
            }
        
          public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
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

          public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
          {
            throw new NotImplementedException();
          }
        }
    }
}
