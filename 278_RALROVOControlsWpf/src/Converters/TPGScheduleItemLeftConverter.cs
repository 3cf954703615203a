/*
 * Gives a schedule item's horizontal offset by mapping a minute count's time of day across a total
 * width, both taken from the bound values.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    public class TPGScheduleItemLeftConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = values.ToList();
            // The first int and the first double are used, in any order. If either is missing, the
            // result is 0.
            var minutes = (int?)v.Find((o) => o is int);
            var width = (double?)v.Find((o) => o is double);
            if (width != null && minutes != null)
            {
                // This keeps the minutes within the day (1440 per day). For example, 1500 gives
                // 60, and with width 720 the offset is 720*60/1440 = 30.
                var time = minutes.Value - (minutes.Value / 1440) * 1440;
                return width.Value * time / 1440.0;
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
