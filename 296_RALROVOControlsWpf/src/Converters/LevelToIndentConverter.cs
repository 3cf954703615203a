/*
 * Turns a tree depth into a left margin of 19 device-independent units per level. Converting back
 * is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Resources;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf.Converters
{
	public class LevelToIndentConverter : IValueConverter
	{
		const double c_IndentSize = 19;

		public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed int. For example, level 3 gives a left margin of 57.
			return new Thickness(((int)o) * c_IndentSize, 0, 0, 0);
		}
		public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
