using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Converters
{
	/// <summary>
	/// Converts the bound sizes (the smallest positive one is used) into the font size
	/// or margin value needed to draw a legible overlay badge inside a niche.
	/// </summary>
	public sealed class OverlayBadgeMetricConverter : IMultiValueConverter
	{
		/// <summary>
		/// Ratio applied to the smaller side of the niche; defaults to 22% of
		/// that side.
		/// </summary>
		public double Fraction { get; set; } = 0.22;
		/// <summary>
		/// Minimum value returned; keeps the text from vanishing in tiny niches.
		/// </summary>
		public double Min { get; set; } = 5d;
		/// <summary>
		/// Maximum value returned; keeps the badge from over-dominating huge
		/// niches.
		/// </summary>
		public double Max { get; set; } = 14d;
		/// <summary>
		/// When true, returns a Thickness with the top and right sides set to a
		/// quarter of the computed value (used to indent the badge from the
		/// corner the alignment points at); otherwise returns a double (used to
		/// size the font).
		/// </summary>
		public bool AsThickness { get; set; }

		/// <summary>
		/// Returns the smallest finite positive double among the values, or NaN when none
		/// qualifies; non-double values are ignored.
		/// </summary>
		private static double Side( object[] values)
		{
			double side = double.NaN;
			foreach( object value in values)
			{
				if (!(value is double d))
					continue;
				if (double.IsNaN (d) || double.IsInfinity (d) || d <= 0)
					continue;
				if (double.IsNaN (side) || d < side)
					side = d;
			}
			return side;
		}

		public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			double side = Side( values);

			// With no usable size, the badge collapses to zero instead of showing at Min.
			if( double.IsNaN( side))
				return AsThickness ? new Thickness( 0) : 0d;

			double metric = Math.Max( Min, Math.Min( Max, side * Fraction));
			// Applied after the Min clamp, so tiny niches can go below Min: a side of 6 gives
			// min(5, 3) = 3.
			metric = Math.Min( metric, side * 0.5);

			// For a side of 40: 40 * 0.22 = 8.8, so the top and right indents are 2.2.
			return AsThickness ? new Thickness( 0, metric * IndentRatio, metric * IndentRatio, 0) : metric;
		}

		private const double IndentRatio = 0.25;

		public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
