/*
 * Lists the values of a bound enum Type, optionally narrowed to the names listed in the parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;

namespace RALROVO.Controls.Wpf.Converters
{
	[ValueConversion(typeof(Type), typeof(Array))]
	public class EnumTypeToItemsConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Возвращает список значений перечисления. Если в параметры указано несколько значений перечисления через запятую, 
		/// или ';', то вернет только указанные.
		/// </summary>
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			// A Type whose direct base is not Enum is returned as it is.
			if ((value as Type).BaseType != typeof(Enum))
				return value;

			var items = Enum.GetValues(value as Type);

			if (items == null)
				return null;

			if (parameter != null)
			{
				// Names may be split by ',' or ';', and empty entries are dropped.
				var types = parameter.ToString().Split(new char[] { ',', ';'}, StringSplitOptions.RemoveEmptyEntries);

				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (var item in items)
				{
					// Keys are lower-cased names, so the parameter's names match regardless of
					// case.
					dict.Add(item.ToString().ToLowerInvariant(), item);
				}

				var result = new List<object>();
				// Results follow the parameter's order and skip unknown names. For example, "Blue;
				// red" over {Red, Green, Blue} gives [Blue, Red].
				foreach (var type in types)
				{
					var key = type.ToLowerInvariant().Trim();
					if (dict.ContainsKey(key))
						result.Add(dict[key]);
				}

				return result.ToArray();
			}

			// Without a parameter, the full array from Enum.GetValues is returned.
			return items;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
