/*
 * Gives a schedule item's vertical offset by placing each whole day of a minute count on one of
 * seven equal rows of the bound height.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    public class TPGScheduleItemTopConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = values.ToList();
            // The first int and the first double among the values are used. If either is missing,
            // the result is 0.
            var minutes = (int?)v.Find((o) => o is int);
            var height = (double?)v.Find((o) => o is double);
            if (height != null && minutes != null)
            {
                var heightLine = height.Value / 7.0;
                // Integer division keeps whole days only. For example, 3000 minutes is day 2, and
                // height 700 gives rows of 100, so the top is 200.
                var days = minutes.Value / 1440;
                return heightLine * days;
            }
            else
                return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
