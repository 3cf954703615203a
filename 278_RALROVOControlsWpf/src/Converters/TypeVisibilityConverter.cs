/*
 * Shows an element only when the bound Type belongs to the category named by the string parameter:
 * ivalueslist, int, double, bool, enum, datetime or string, compared ignoring case. Each test runs
 * independently and can only set Visible, so an unknown category name collapses. The string
 * category accepts exactly the types that no other category accepts, so every Type falls into one
 * category.
 */
using System;
using System.Windows;
using System.Windows.Data;
using RALROVO.Controls.Wpf.DataGridExtensions;

namespace RALROVO.Controls.Wpf.Converters
{
	public class TypeVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// A non-Type value or a non-string parameter collapses.
			if (!(value is Type))
				return Visibility.Collapsed;

			if (!(parameter is string))
				return Visibility.Collapsed;

			var type = value as Type;
			Visibility vis = Visibility.Collapsed;

			if (string.Equals(parameter.ToString(), "ivalueslist", StringComparison.InvariantCultureIgnoreCase) &&
				type == typeof(IValuesCollection))
				vis = Visibility.Visible;

			if (string.Equals(parameter.ToString(), "int", StringComparison.InvariantCultureIgnoreCase))
			{
				// int and Int32 are the same type; Int16 adds short.
				if (type == typeof(int) || type == typeof(Int16) || type == typeof(Int32))
					vis = Visibility.Visible;
			}

			if (string.Equals(parameter.ToString(), "double", StringComparison.InvariantCultureIgnoreCase))
			{
				// double and Double are the same type, and float also counts as double.
				if (type == typeof(double) || type == typeof(Double) || type == typeof(float))
					vis = Visibility.Visible;
			}

			if (string.Equals(parameter.ToString(), "bool", StringComparison.InvariantCultureIgnoreCase))
			{
				if (type == typeof(bool) || type == typeof(Boolean))
					vis = Visibility.Visible;
			}

			// Any enum type has Enum as its direct base type.
			if (string.Equals(parameter.ToString(), "enum", StringComparison.InvariantCultureIgnoreCase) &&
				type.BaseType == typeof(Enum))
				vis = Visibility.Visible;

			if (string.Equals(parameter.ToString(), "datetime", StringComparison.InvariantCultureIgnoreCase) &&
				type == typeof(DateTime))
				vis = Visibility.Visible;

			// This excludes exactly the types the other categories accept, so string, long,
			// decimal and all other types land here.
			if (string.Equals(parameter.ToString(), "string", StringComparison.InvariantCultureIgnoreCase) &&
				type != typeof(IValuesCollection) &&
				type != typeof(int) && type != typeof(Int16) && type != typeof(Int32) &&
				type != typeof(double) && type != typeof(Double) && type != typeof(float) &&
				type != typeof(bool) && type != typeof(Boolean) && 
				type.BaseType != typeof(Enum) &&
				type != typeof(DateTime))
				vis = Visibility.Visible;

			return vis;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

	}
}
