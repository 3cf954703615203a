/*
 * Turns a bound scale into a title height, optionally multiplying it by a numeric converter
 * parameter, and clamps the result between the minimum and maximum title height constants;
 * converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Converters
{
	[ValueConversion(typeof(double), typeof(double))]
	public class GraphicEditorPageTitleSizeConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture)
		{
			double scale;
			// The value is parsed from its string form using the current culture; if it cannot be
			// parsed, Binding.DoNothing leaves the target property unchanged.
			if( !double.TryParse( value.ToString(), out scale))
				return Binding.DoNothing;

			double multiplier;
			// The parameter is parsed with the invariant culture so that "0.5" reads the same
			// under any locale. For example, scale 2 with "0.5" gives 1, and scale 100000 with "1"
			// clamps to 35791.
			if( parameter != null && double.TryParse( parameter.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out multiplier))
				return Math.Max( g_MinimumTitleHeight, Math.Min( g_MaximumTitleHeight, scale * multiplier));

			// With no usable parameter the scale is clamped on its own, so a negative scale
			// becomes 0.
			return Math.Max( g_MinimumTitleHeight, Math.Min( g_MaximumTitleHeight, scale));
		}
		
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private const double g_MaximumTitleHeight = 35791; // Found out by trial and error, anything above that gives errors (overflow for value / 4)
		private const double g_MinimumTitleHeight = 0;
	}
}
