using System;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
	/// <summary>
	/// Convert value to Visibility according to parameters commands
	/// </summary>
	/// <param name="parameter">
	/// Values are to compare. if more than one - they can be separated by any char of ',' or ';'
	/// Use '#hidden' to make element hidden when value in parameters list
	/// </param> 
	[ValueConversion(typeof(object), typeof(Visibility))]
	public class ObjectToStringVisibilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// With no parameter nothing can match, so the result is always Collapsed.
			if (parameter == null)
				return Visibility.Collapsed;

			// "#hidden" anywhere in the parameter switches the no-match result from Collapsed to
			// Hidden. It is also kept in the list of values to compare.
			bool isHidden = parameter.ToString().ToLowerInvariant().Contains("#hidden");

			if (value == null)
			{
				if (isHidden)
					return Visibility.Hidden;
				else
					return Visibility.Collapsed;
			}

			var values = parameter.ToString().Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

			foreach (var v in values)
			{
				// The comparison ignores case and surrounding spaces on both sides.
				if (string.Equals(value.ToString().Trim(), v.Trim(), StringComparison.InvariantCultureIgnoreCase))
					return Visibility.Visible;
			}

			if (isHidden)
				return Visibility.Hidden;
			else
				return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
