/*
 * Draws an image stretched into the adorner's LayoutRect, and falls back to a shared placeholder
 * when ImageSource is null. The static constructor builds that placeholder once: two crossing
 * diagonals in a unit square, stroked with a brush whose color animates between red and black.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RALROVO.Diagrams.Wpf.AdornersBase
{
	public class ImageCenteredAdorner : CenteredAdorner
	{
		public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageCenteredAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// Shared by all instances and assigned in the static constructor; it is public and
		/// writable, so reassigning it changes the fallback for every adorner.
		/// </summary>
		public static ImageSource NotAvailableImage = null;

		public ImageSource ImageSource
		{
			get => (ImageSource) this.GetValue(ImageSourceProperty);
			set => this.SetValue(ImageSourceProperty, (object) value);
		}

		public ImageCenteredAdorner()
		{
		}

		static ImageCenteredAdorner()
		{
			StreamGeometry streamGeometry = new StreamGeometry();

			using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
			{
				// The figures are unfilled and open, and their segments are stroked, giving two
				// separate lines from (0,0) to (1,1) and from (0,1) to (1,0).
				streamGeometryContext.BeginFigure(new Point(0.0, 0.0), false, false);
				streamGeometryContext.LineTo(new Point(1.0, 1.0), true, false);
				streamGeometryContext.BeginFigure(new Point(0.0, 1.0), false, false);
				streamGeometryContext.LineTo(new Point(1.0, 0.0), true, false);
				streamGeometryContext.Close();
			}

			// Runs for 250 ms, then reverses and repeats forever, so one red-black-red cycle takes
			// half a second.
			ColorAnimation colorAnimation = new ColorAnimation(Colors.Red, Colors.Black, new Duration(TimeSpan.FromMilliseconds(250.0)));
			colorAnimation.AutoReverse = true;
			colorAnimation.RepeatBehavior = RepeatBehavior.Forever;
			// Cloned because the stock Brushes.Red is frozen and cannot be animated.
			SolidColorBrush solidColorBrush = Brushes.Red.Clone();
			solidColorBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
			GeometryDrawing geometryDrawing = new GeometryDrawing(null, new Pen(solidColorBrush, 0.2), streamGeometry);
			ImageCenteredAdorner.NotAvailableImage = new DrawingImage(geometryDrawing);
		}
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (this.ImageSource != null)
			{
				ImageDrawing imageDrawing = new ImageDrawing(this.ImageSource, this.LayoutRect);
				drawingContext.DrawDrawing(imageDrawing);
			}
			else
			{
				ImageDrawing imageDrawing = new ImageDrawing(NotAvailableImage, this.LayoutRect);
				drawingContext.DrawDrawing(imageDrawing);
			}
		}
	}
}
