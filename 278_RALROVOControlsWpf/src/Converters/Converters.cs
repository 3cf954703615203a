/*
 * Supplies one-way WPF binding converters: each ConvertBack throws NotSupportedException. Some
 * turn bool inputs into a bool, a Visibility, an int or a GridLength. Another joins colour
 * palettes, and two build display strings for page margins. Where a converter takes a parameter
 * string, that string picks its options or output values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml;

using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf.Converters
{
	#region BoolOrMultiValueConverter
	/// <summary>
	/// Returns the logical OR of every bool among the values. Values that are not bool are skipped,
	/// so a null or all-non-bool array gives false, or true when inverted.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(bool))]
	public class BoolOrMultiValueConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var ret = new List<bool>();
			bool invert = false;
			bool foundTrue = false;

			// The whole parameter must equal "true", ignoring case. BoolVisibilityConverter
			// instead only checks that its parameter contains the word.
			if (parameter != null &&
				string.Equals(parameter.ToString(), "true", StringComparison.InvariantCultureIgnoreCase)
				) {
				invert = true;
			}

			if (values != null) foreach (var value in values) {
					if (value is bool) {
						ret.Add((bool)value);
					}
				}

			foreach (var value in ret) {
				foundTrue |= value;
			}

			// Inverting after the OR gives a NOR: [false, false] with parameter "true" returns
			// true, and [false, true] returns false.
			if (invert) foundTrue = !foundTrue;

			return foundTrue;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // BoolOrMultiValueConverter

	#region BoolVisibilityConverter
	/// <summary>
	/// Convert bool to visibility and back
	/// </summary>
	/// <remarks>
	/// by default the normal to visible and false to collapsed
	/// passing a argument (string) of "true" to the converter will inverse the
	/// calculations so that true = collapsed and false = visible.
	/// passing a argument (string) of "hidden" to the converter will set
	/// collapsed and hidden to hidden instead of the visibility,
	/// </remarks>
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class BoolVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool useInvert = false;
			bool useHidden = false;

			// Both flags are found by substring after lowercasing, so they can be combined.
			// "True,Hidden" makes true map to Hidden and false map to Visible.
			if (parameter != null && parameter is string) {
				string useParameter = ((string)parameter).ToLowerInvariant();
				useInvert = useParameter.Contains("true");
				useHidden = useParameter.Contains("hidden");
			}

			if (useInvert) {
				// condition has been overriden
				if (value == null || !(value is bool) || (bool)value == false) {
					// return visible now
					return Visibility.Visible;
				} else {
					// value was true then check if we need to return hidden
					if (useHidden) return Visibility.Hidden;
					// return the default
					return Visibility.Collapsed;
				}
			} else {
				// Null and non-bool values count as false, so a binding whose source is not ready
				// gives Collapsed (or Hidden), not Visible.
				if (value == null || !(value is bool) || (bool)value == false) {
					if (useHidden) return Visibility.Hidden;
					return Visibility.Collapsed;
				} else {
					return Visibility.Visible;
				}
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // BoolVisibilityConverter

	#region ConcatColorPalettesMultiValueConverter
	/// <summary>
	/// Joins several palettes into one new list in binding order, keeping duplicates. A binding
	/// with one palette gets a copy of it.
	/// </summary>
	public class ConcatColorPalettesMultiValueConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Null and the unset value a binding passes before its sources are ready give an unset
			// result; any other value that is not a palette throws.
			if (values.Any(o => o == null || o == DependencyProperty.UnsetValue)) {
				return DependencyProperty.UnsetValue;
			}
			if (values.Any(o => !(o is IEnumerable<ColorDescription>))) {
				throw new ArgumentException("All Color Palettes has to be of type IEnumerable<ColorDescription>");
			}
			// The check above ensures every value is a palette, so OfType below skips nothing.
			var ret = new List<ColorDescription>();

			foreach (var colorDescriptionEnumerable in values.OfType<IEnumerable<ColorDescription>>()) {
				ret.AddRange(colorDescriptionEnumerable);
			}
			return ret;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // ConcatColorPalettesMultiValueConverter

	#region BoolToIntConverter
	/// <summary>
	/// Converts a bool to an integer, useful for Grid.Row and Grid.Column bindings
	/// </summary>
	[ValueConversion(typeof(bool), typeof(int))]
	public class BoolToIntConverter : IValueConverter
	{
		/// <summary>
		/// The parameter is "false;true" or just "true" as integers. "2;5" maps false to 2 and true
		/// to 5, and "3" maps true to 3 with false left at 0. Segments after the second are
		/// ignored, and text that is not an integer makes XmlConvert throw.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int falseValue = 0;
			int trueValue = 1;

			if (parameter != null && parameter is string) {
				string[] useParameter = ((string)parameter).ToLowerInvariant().Split(';');
				if (useParameter.Length >= 2) {
					falseValue = XmlConvert.ToInt32(useParameter[0]);
					trueValue = XmlConvert.ToInt32(useParameter[1]);
				} else if (useParameter.Length >= 1) {
					trueValue = XmlConvert.ToInt32(useParameter[0]);
				}
			}

			// Anything but a boxed true, including null, gives the false value.
			return value != null && value is bool && (bool)value == true
				? trueValue : falseValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // BoolToIntConverter

	#region BoolToGridLengthConverter
	/// <summary>
	/// Converts a bool to a GridLength, useful for Grid.Row or Grid.Column bindings
	/// </summary>
	[ValueConversion(typeof(bool), typeof(GridLength))]
	public class BoolToGridLengthConverter : IValueConverter
	{
		/// <summary>
		/// Uses the same "false;true" parameter scheme as BoolToIntConverter, with defaults of 0
		/// and 100 pixels. Either part may be "auto" for an Auto length, so "auto;50" maps false to
		/// Auto and true to 50 pixels.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			GridLength falseValue = new GridLength(0, GridUnitType.Pixel);
			GridLength trueValue = new GridLength(100, GridUnitType.Pixel);

			if (parameter != null && parameter is string) {
				string[] useParameter = ((string)parameter).ToLowerInvariant().Split(';');
				if (useParameter.Length >= 2) {
					falseValue =
						useParameter[0].ToLowerInvariant() == "auto"
							? new GridLength(1, GridUnitType.Auto) : new GridLength(XmlConvert.ToInt32(useParameter[0]), GridUnitType.Pixel);
					trueValue =
						useParameter[1].ToLowerInvariant() == "auto"
							? new GridLength(1, GridUnitType.Auto) : new GridLength(XmlConvert.ToInt32(useParameter[1]), GridUnitType.Pixel);
				} else if (useParameter.Length >= 1) {
					trueValue =
						useParameter[0].ToLowerInvariant() == "auto"
							? new GridLength(1, GridUnitType.Auto) : new GridLength(XmlConvert.ToInt32(useParameter[0]), GridUnitType.Pixel);
				}
			}

			return value != null && value is bool && (bool)value == true
				? trueValue : falseValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // BoolToGridLengthConverter

	#region PageMarginNameStringConverter
	[ValueConversion(typeof(PageMargin), typeof(string))]
	public class PageMarginNameStringConverter : IValueConverter
	{
		/// <summary>
		/// Compares by reference against the four static PageMargin instances. Any other margin, or
		/// a non-PageMargin value, is returned unchanged.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			PageMargin margin = value as PageMargin;
			if (margin != null) {
				if ((object)margin == (object)PageMargin.None) {
					return GT._("No Margins");
				} else if ((object)margin == (object)PageMargin.Narrow) {
					return GT._("Narrow Margins");
				} else if ((object)margin == (object)PageMargin.Normal) {
					return GT._("Normal Margins");
				} else if ((object)margin == (object)PageMargin.Wide) {
					return GT._("Wide Margins");
				}
			}

			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // PageMarginNameStringConverter

	#region PageMarginToMetricStringConverter
	[ValueConversion(typeof(Thickness), typeof(string))]
	public class PageMarginToMetricStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Thickness) {
				Thickness margin = (Thickness)value;
				// Each side is multiplied by this factor and printed with G4. A Top of 96 becomes
				// 2.54, and 100 becomes 2.646.
				double factor = 0.026458333333333334;

				return SH.Format(
					GT._("Top: {0} cm, Bottom: {1} cm\nLeft: {2} cm, Right: {3} cm"),
					(margin.Top * factor).ToString("G4"),
					(margin.Bottom * factor).ToString("G4"),
					(margin.Left * factor).ToString("G4"),
					(margin.Right * factor).ToString("G4")
				);
			}

			// Any value other than a Thickness gives an empty string rather than passing through.
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
	#endregion // PageMarginToMetricStringConverter
}
