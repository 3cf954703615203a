/*
 * Gives a schedule item's width by scaling the span between two minute marks so that one day
 * covers the whole bound width.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    public class TPGScheduleItemWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var v = values.ToList();

            var model = v.Where((o) => o is int).Cast<int>();
            // Exactly two int values are required; any other count gives 0.
            if (model.Count() != 2)
                return 0.0;

            // The order of the two ints does not matter, because the smaller one is taken as the
            // start.
            var firstDt = model.ElementAt(0) <= model.ElementAt(1) ? model.ElementAt(0) : model.ElementAt(1);
            var lastDt = model.ElementAt(0) <= model.ElementAt(1) ? model.ElementAt(1) : model.ElementAt(0);

            var width = (double?)v.Find((o) => o is double);
            if (width != null)
            {
                var time = lastDt - firstDt;
                // For example, marks 600 and 960 with width 720 give a span of 360 minutes and a
                // width of 720*360/1440 = 180.
                return width * time / 1440.0;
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
