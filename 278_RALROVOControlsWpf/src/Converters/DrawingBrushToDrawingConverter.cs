/*
 * Turns a DrawingBrush's DrawingGroup into a scaled copy for one-way bindings, with the target
 * size given by a "width;height" string parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{
	[ValueConversion(typeof(DrawingBrush), typeof(Drawing))]
	public class DrawingBrushToDrawingConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// Cloning leaves the brush's own drawing untouched. The brush's Drawing is expected to
			// be a DrawingGroup.
			DrawingGroup drawing = ((value as DrawingBrush).Drawing as DrawingGroup).Clone();

			// The parameter holds at least two ';'-separated numbers, width first. They are parsed
			// with the invariant culture, so "16.5;16" reads the same in any locale.
			string[] size = (parameter as string).Split(';');
			double width = double.Parse(size[0], System.Globalization.CultureInfo.InvariantCulture);
			double height = double.Parse(size[1], System.Globalization.CultureInfo.InvariantCulture);

			// Scale is target size over clip bounds (or drawing bounds when there is no clip):
			// a 32-wide clip drawn at 16 gives 0.5.
			Rect bounds = drawing.ClipGeometry != null ? drawing.ClipGeometry.Bounds : drawing.Bounds;
			ScaleTransform scaleTransform = new ScaleTransform(
				 width / bounds.Width,
				height / bounds.Height);

			// Assigning the transform replaces any transform the clone carried over.
			drawing.Transform = scaleTransform;

			return drawing;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
