/*
 * Exposes the center and the two radii of an EllipseGeometry that the base class holds. Every read
 * and write goes straight to that geometry.
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    public class DiagramEllipseGeometry : DiagramGeometryBase
    {
        /// <summary>
        /// The cast succeeds because the constructor hands the base an EllipseGeometry.
        /// </summary>
        protected EllipseGeometry MyEllipseGeometry { get { return (EllipseGeometry)(MyGeometry); } }

        public Point Center
        {
            get { return MyEllipseGeometry.Center; }
            set { MyEllipseGeometry.Center = value; }
        }
        public double RadiusY
        {
            get { return MyEllipseGeometry.RadiusY; }
            set { MyEllipseGeometry.RadiusY = value; }
        }
        public double RadiusX
        {
            get { return MyEllipseGeometry.RadiusX; }
            set { MyEllipseGeometry.RadiusX = value; }
        }

        public DiagramEllipseGeometry()
            : base(new EllipseGeometry())
        {
        }
    }
}
