/*
 * Describes how a drawn link is shaped. IConnectionGeometricalDescription gives each end's attach
 * point and direction. ILinkGeometry takes its stroke settings and rebuilds its shape from a link
 * view's control points and both end descriptions.
 */
using RALROVO.Diagrams.Wpf;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    public interface IConnectionGeometricalDescription
    {
        Point LinkSnapPoint { get; }
        Vector LinkSnapDirection { get; }
    }

    public interface ILinkGeometry : System.ICloneable
    {
        Brush Stroke { get; set; }

        double StrokeThickness { get; set; }

        void UpdateGeometry(            
            ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry);
        /// <summary>
        /// In the implementations shown, this overload also applies tr's matrix as a general
        /// transform on the geometry.
        /// </summary>
        void UpdateGeometry(
            Transform tr,
            ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry);
    }

}
