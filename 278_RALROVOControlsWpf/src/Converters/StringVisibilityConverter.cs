/*
 * Shows an element only when the bound value's text equals, ignoring case, one of the strings
 * fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
	public class StringVisibilityConverter : DependencyObject, IValueConverter
	{
		/// <summary>
		/// Set only by the constructor. When it is null, every value collapses.
		/// </summary>
		IEnumerable<string> m_ValidStrings;

		public StringVisibilityConverter(IEnumerable<string> validStrings)
		{
			m_ValidStrings = validStrings;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (m_ValidStrings == null)
				return Visibility.Collapsed;

			// A null value, or one whose ToString returns null, collapses.
			var valueText = value != null ? value.ToString() : null;
			if (valueText == null)
				return Visibility.Collapsed;

			valueText = valueText.ToLowerInvariant();

			foreach (var validString in m_ValidStrings)
			{
				// Both sides are lower-cased with the invariant culture, so "Yes" matches "YES".
				if (valueText == validString.ToLowerInvariant())
					return Visibility.Visible;
			}

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
