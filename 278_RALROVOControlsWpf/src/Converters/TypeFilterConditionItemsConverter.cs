/*
 * Chooses the filter conditions offered for a value type. Numbers and dates get equality plus
 * ordered comparisons, booleans and value collections get equality only, and every other type gets
 * equality plus text containment.
 */
using System;
using System.Windows.Data;
using RALROVO.Controls.Wpf.DataGridExtensions;
using System.Collections.Generic;

namespace RALROVO.Controls.Wpf.Converters
{
	public class TypeFilterConditionItemsConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			// Anything that is not a Type passes through unchanged.
			if (!(value is Type))
				return value;

			List<FilterConditionItem> items = new List<FilterConditionItem>();

			var type = value as Type;
			// Only int, double and DateTime get comparisons. Other numeric types, such as long or
			// float, fall through to the default list.
			if (type == typeof(int) || type == typeof(double) || type == typeof(DateTime))
			{
				// The items are returned in the order they are added. A new list is built on each
				// call.
				items.Add(FilterConditionItem.Get(FilterCondition.Equal));
				items.Add(FilterConditionItem.Get(FilterCondition.NotEqual));
				items.Add(FilterConditionItem.Get(FilterCondition.Greater));
				items.Add(FilterConditionItem.Get(FilterCondition.Less));
				items.Add(FilterConditionItem.Get(FilterCondition.GreaterOrEqual));
				items.Add(FilterConditionItem.Get(FilterCondition.LessOrEqual));
				return items;
			}
			else if (type == typeof(bool))
			{
				items.Add(FilterConditionItem.Get(FilterCondition.Equal));
				items.Add(FilterConditionItem.Get(FilterCondition.NotEqual));
				return items;
			}
			else if (type == typeof(IValuesCollection))
			{
				items.Add(FilterConditionItem.Get(FilterCondition.Equal));
				items.Add(FilterConditionItem.Get(FilterCondition.NotEqual));
				return items;
			}

			// Every remaining type, including string and enums, gets Equal, NotEqual, Contain and
			// NotContain.
			items.Add(FilterConditionItem.Get(FilterCondition.Equal));
			items.Add(FilterConditionItem.Get(FilterCondition.NotEqual));
			items.Add(FilterConditionItem.Get(FilterCondition.Contain));
			items.Add(FilterConditionItem.Get(FilterCondition.NotContain));
			return items;
		}

		public object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
