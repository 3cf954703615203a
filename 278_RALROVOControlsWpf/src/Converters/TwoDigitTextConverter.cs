/*
 * Pads one-character text with a leading zero, and turns edited text back into an integer string.
 */
using System;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
	public class TwoDigitTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var v = value.ToString();
			// Only length 1 is padded: 7 becomes "07", while "123" stays as it is.
			if (v.Length == 1)
				v = "0" + v;
			return v;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int i = 0;
			// Unparsable text yields "0", because TryParse leaves i at 0.
			Int32.TryParse(value.ToString(), out i);
			return i.ToString();
		}
	}
}
