/*
 * Looks up a display description for a value in a list of TPGStateDescriptionItem entries supplied
 * as the second binding value, falling back to the value's own text when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    public class TPGStateDescriptionDescriptionMultiValueConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects exactly the value and the description list; any other count, or a null
            // value, yields an empty string.
            if (values.Length == 2)
            {
                object value = values[0];
                IEnumerable<TPGStateDescriptionItem> descriptions = values[1] as IEnumerable<TPGStateDescriptionItem>;

                if (value != null)
                {
                    if (descriptions != null)
                    {
                        // Compares the string forms of GetValue() and the value, so 3 and "3"
                        // match; when several items share a value, the first one wins.
                        TPGStateDescriptionItem item = descriptions.Where(s => s.GetValue().ToString() == value.ToString()).FirstOrDefault();
                        if (item != null)
                        {
                            return item.Description;
                        }
                    }
                    return value.ToString();
                }
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

    }

}
