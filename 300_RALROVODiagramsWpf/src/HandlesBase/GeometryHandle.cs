/*
 * A handle that draws an arbitrary Geometry stretched to fill its own Width and Height, using the
 * Fill and Stroke dependency properties. The rendering runs only while HandleVisibility is on and
 * a geometry is set, and it is layered on top of whatever the base handle draws. The static helper
 * class collects string keys for handle shape resources, and it also has a lookup that turns a key
 * into a Geometry.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace RALROVO.Diagrams.Wpf.HandlesBase
{
    public class GeometryHandle : HandleBase
    {
        /// <summary>
        /// The default is null, so the geometry is drawn without an outline unless a pen is
        /// supplied; AffectsRender redraws the handle when the value changes.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Pen), typeof(GeometryHandle), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        /// <summary>
        /// The default Transparent brush fills the geometry invisibly, so its inside is still
        /// painted by a brush.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(GeometryHandle), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty GeometryProperty =
    DependencyProperty.Register("Geometry", typeof(Geometry), typeof(GeometryHandle), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Pen Stroke
        {
            get { return (Pen)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// The base class draws first, so the geometry is painted over any base drawing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (HandleVisibility && Geometry != null)
            {
                Rect boundingRectangle = new Rect(0, 0,
                    Width, Height);

                // The geometry's bounds are stretched non-uniformly to the handle's size. For
                // example, bounds 20×10 in a 40×40 handle give scale factors (2, 4). A geometry
                // with zero width or height produces an infinite factor.
                Vector scaleFactors = new Vector(boundingRectangle.Width / Geometry.Bounds.Width,
                    boundingRectangle.Height / Geometry.Bounds.Height);
                Vector translateShift = -(Vector)Geometry.Bounds.TopLeft;
                // Wrapping the geometry in a group lets the transform be set on the group, leaving
                // the supplied geometry's own Transform untouched.
                GeometryGroup myGeometry = new GeometryGroup();
                myGeometry.Children.Add(Geometry);

                // The matrix steps apply in order: move the bounds' top-left to the origin, scale,
                // then shift to the box origin. With bounds at (5,5) sized 20×10 in a 40×40
                // handle, the point (25,15) becomes (20,10), then (40,40), which is the handle's
                // far corner.
                Matrix m = new Matrix();
                m.Translate(translateShift.X, translateShift.Y);
                m.Scale(scaleFactors.X, scaleFactors.Y);
                m.Translate(boundingRectangle.X, boundingRectangle.Y);
                myGeometry.Transform = new MatrixTransform(m);
                GeometryDrawing gdr = new GeometryDrawing(Fill, Stroke, myGeometry);
                drawingContext.DrawDrawing(gdr);
            }
        }
    }
    /// <summary>
    /// Provides string keys that name handle shape resources in normal, grayed and highlighted
    /// variants.
    /// </summary>
    public static class GeometryHandlesResourceHelper
    {
        static public readonly string ArrowNKey = "ArrowUp_Black";
        static public readonly string ArrowNGrayedKey = "ArrowUp_Gray";
        static public readonly string ArrowNEKey = "ArrowUpRight_Black";
        static public readonly string ArrowNEGrayedKey = "ArrowUpRight_Gray";
        static public readonly string ArrowNWKey = "ArrowUpLeft_Black";
        static public readonly string ArrowNWGrayedKey = "ArrowUpLeft_Gray";
        static public readonly string ArrowWKey = "ArrowLeft_Black";
        static public readonly string ArrowWGrayedKey = "ArrowLeft_Gray";
        static public readonly string ArrowEKey = "ArrowRight_Black";
        static public readonly string ArrowEGrayedKey = "ArrowRight_Gray";
        static public readonly string ArrowSKey = "ArrowDown_Black";
        static public readonly string ArrowSGrayedKey = "ArrowDown_Gray";
        static public readonly string ArrowSEKey = "ArrowDownRight_Black";
        static public readonly string ArrowSEGrayedKey = "ArrowDownRight_Gray";
        static public readonly string ArrowSWKey = "ArrowDownLeft_Black";
        static public readonly string ArrowSWGrayedKey = "ArrowDownLeft_Gray";
        static public readonly string ArrowRotNEKey = "RotateUpRight_Black";
        static public readonly string ArrowRotNEGrayedKey = "RotateUpRight_Gray";
        static public readonly string ArrowRotNWKey = "RotateUpLeft_Black";
        static public readonly string ArrowRotNWGrayedKey = "RotateUpLeft_Gray";
        static public readonly string ArrowRotSEKey = "RotateDownRight_Black";
        static public readonly string ArrowRotSEGrayedKey = "RotateDownRight_Gray";
        static public readonly string ArrowRotSWKey = "RotateDownLeft_Black";
        static public readonly string ArrowRotSWGrayedKey = "RotateDownLeft_Gray";
        static public readonly string CenterKey = "Cross_Black";
        static public readonly string CenterGrayedKey = "Cross_Gray";

        static public readonly string GeometryHandleKey = "Circle_Black";  
        static public readonly string ResizeNWSEKey = "ResizeNWSE_Black";
        static public readonly string ResizeNESWKey = "ResizeNESW_Black";
        static public readonly string ResizeWEKey = "ResizeWE_Black";
        static public readonly string ResizeNSKey = "ResizeNS_Black";
        static public readonly string ResizeNWSEGrayedKey = "ResizeNWSE_Gray";
        static public readonly string ResizeNESWGrayedKey = "ResizeNESW_Gray";
        static public readonly string ResizeWEGrayedKey = "ResizeWE_Gray";
        static public readonly string ResizeNSGrayedKey = "ResizeNS_Gray";
        static public readonly string ResizeNWSEHighlightBlueKey = "ResizeNWSE_HighlightBlue";
        static public readonly string ResizeNESWHighlightBlueKey = "ResizeNESW_HighlightBlue";
        static public readonly string ResizeWEHighlightBlueKey = "ResizeWE_HighlightBlue";
        static public readonly string ResizeNSHighlightBlueKey = "ResizeNS_HighlightBlue";

        /// <summary>
        /// Looks up the resource under the key and casts it to Geometry; a resource of any other
        /// type makes the cast throw.
        /// </summary>
        [Obsolete("use dynamic resources on diagram")]
        static public Geometry GetGeometry(string geomId)
        {
            return (Geometry)ResourcesHelper.GetResource(geomId);
        }
        
    }
}
