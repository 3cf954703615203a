/*
 * Wraps a scaled, frozen copy of a DrawingBrush's DrawingGroup in a DrawingImage so it can serve
 * as an image source, sized by a "width;height" parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{
	[ValueConversion(typeof(DrawingBrush), typeof(DrawingImage))]
	public class DrawingBrushToDrawingImageConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			DrawingBrush drawingBrush = value as DrawingBrush;

			string[] size = (parameter as string).Split(';');
			double width = double.Parse(size[0], System.Globalization.CultureInfo.InvariantCulture);
			double height = double.Parse(size[1], System.Globalization.CultureInfo.InvariantCulture);

			DrawingGroup drawing = ((object)drawingBrush.Drawing as DrawingGroup).Clone();

			// Scaling applies only when the group has a clip; without one, the copy keeps its own
			// size. For example, a 32×32 clip with "16;16" gives 0.5 on both axes.
			if (drawing.ClipGeometry != null)
			{
				ScaleTransform scaleTransform = new ScaleTransform(
					width / drawing.ClipGeometry.Bounds.Width,
					height / drawing.ClipGeometry.Bounds.Height);
				drawing.Transform = scaleTransform;
			}

			// Guidelines at 0.5 on each axis let WPF snap the drawing to device pixels.
			drawing.GuidelineSet = new GuidelineSet(new double[] { 0.5 }, new double[] { 0.5 });
			// Freezing makes the copy read-only, so it can be shared across threads.
			drawing.Freeze();

			return new DrawingImage(drawing);
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
