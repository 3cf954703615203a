/*
 * Renders a geometry stretched to fill the adorner's LayoutRect. The geometry, fill and stroke are
 * dependency properties that invalidate rendering when they change, and nothing is drawn while
 * Geometry is null.
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.AdornersBase
{
	public class GeometryCenteredAdorner : CenteredAdorner
	{
		public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Pen), typeof(GeometryCenteredAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(GeometryCenteredAdorner), new FrameworkPropertyMetadata((object) Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(GeometryCenteredAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

		public Geometry Geometry
		{
			get => (Geometry) this.GetValue(GeometryProperty);
			set => this.SetValue(GeometryProperty, (object) value);
		}

		public Brush Fill
		{
			get => (Brush) this.GetValue(FillProperty);
			set => this.SetValue(FillProperty, (object) value);
		}

		public Pen Stroke
		{
			get => (Pen) this.GetValue(StrokeProperty);
			set => this.SetValue(StrokeProperty, (object) value);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (this.Geometry != null)
			{
				// This is the scale for each axis from the geometry bounds to the layout rect; a
				// geometry 10 wide in a 40-wide rect scales X by 4.
				Vector vector = new Vector(this.LayoutRect.Width / this.Geometry.Bounds.Width, this.LayoutRect.Height / this.Geometry.Bounds.Height);
				Vector vector2 = -(Vector) this.Geometry.Bounds.TopLeft;
				// Wrapping the geometry in a group lets the transform be set without altering the
				// Geometry instance itself.
				GeometryGroup geometryGroup = new GeometryGroup();
				geometryGroup.Children.Add(this.Geometry);
				// The steps apply in order: move the bounds' top-left to the origin, scale, then
				// shift to the layout corner. For example, bounds at (5, 5) sized 10×10 in a rect
				// at (100, 0) sized 40×40 map (5, 5) to (100, 0) and (15, 15) to (140, 40).
				Matrix matrix = default(Matrix);
				matrix.Translate(vector2.X, vector2.Y);
				matrix.Scale(vector.X, vector.Y);
				matrix.Translate(this.LayoutRect.X, this.LayoutRect.Y);
				geometryGroup.Transform = new MatrixTransform(matrix);
				GeometryDrawing geometryDrawing = new GeometryDrawing(this.Fill, (Pen) this.Stroke, (Geometry) geometryGroup);
				drawingContext.DrawDrawing((Drawing) geometryDrawing);
			}
		}
	}
}
