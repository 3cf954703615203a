using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    /// <summary>
    /// Wraps a System.Windows.Media.Geometry object a DiagramComponent.
    /// </summary>
    public class DiagramLineGeometry : DiagramGeometryBase
    {

 
        #region Properties
        /// <summary>
        /// Gets the line geometry stored in the DiagramComponent root.
        /// </summary>
        /// <value>The line geometry.</value>
        protected LineGeometry MyLineGeometry
        {
            // Valid because the constructor passes a LineGeometry; assigning another geometry type
            // to MyGeometry makes this cast throw.
            get { return (LineGeometry) MyGeometry; }
        }

        /// <summary>
        /// Gets or sets the start point of this line.
        /// </summary>
        /// <value>The start point.</value>
        public Point StartPoint
        {
            set
            {
                // Values are in geometry coordinates, before the element's transform, and change
                // the live geometry drawn by m_GDrawing.
                MyLineGeometry.StartPoint = value;
                UpdateBounds();
            }
            get { return MyLineGeometry.StartPoint; }
        }

        /// <summary>
        /// Gets or sets the end point of this line.
        /// </summary>
        /// <value>The end point.</value>
        public Point EndPoint
        {
            set
            {
                MyLineGeometry.EndPoint = value;
                UpdateBounds();
            }
            get { return MyLineGeometry.EndPoint; }
        }

        /// <summary>
        /// Sets the start point of this line geometry.
        /// </summary>
        /// <param name="layerPoint">The point in the layer's coordinates.</param>
        public void SetStartPoint(Point layerPoint)
        {
            // Maps the layer point through the inverse transform; if that transform cannot be
            // inverted, the layer point is stored as given.
            StartPoint = ConvertPoint(layerPoint);
        }

        /// <summary>
        /// Sets the end point of this line geometry.
        /// </summary>
        /// <param name="layerPoint">The point in the layer's coordinates.</param>
        public void SetEndPoint(Point layerPoint)
        {
            EndPoint = ConvertPoint(layerPoint);
        }

        /// <summary>
        /// Gets the start point of this line.
        /// </summary>
        /// <value>The start point in the layer's coordinates.</value>
        public Point GetStartPoint()
        {
            // Maps the stored geometry point forward through the current transform into layer
            // coordinates.
            return ConvertPointBack(StartPoint);
        }

        /// <summary>
        /// Gets the end point of this line.
        /// </summary>
        /// <value>The end point in the layer's coordinates.</value>
        public Point GetEndPoint()
        {
            return ConvertPointBack(EndPoint);
        }

        #endregion  // Properties

        #region Constructor

        /// <summary>
        /// Initialize a new instance of a <see cref="DiagramLineGeometry"/> class.
        /// </summary>
        public DiagramLineGeometry()
            : base(new LineGeometry())
        {
        }
        #endregion
    }
}
