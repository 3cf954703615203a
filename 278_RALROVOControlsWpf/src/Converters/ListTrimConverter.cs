/*
 * Copies the leading items of a bound IList into a new list and appends a "..." marker once the
 * limit is passed, so long lists display briefly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    public class ListTrimConverter : IValueConverter
    {
        private const int DEFAULT_TRIMMED_LIST_LENGTH = 10;
        /// <summary>
        /// Settable through TrimmedListLength, for example from XAML, and defaults to 10.
        /// </summary>
        private int m_TrimmedListLength = DEFAULT_TRIMMED_LIST_LENGTH;

        public int TrimmedListLength
        {
            get { return m_TrimmedListLength; }
            set { m_TrimmedListLength = value; }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or non-IList input gives an empty list rather than null.
            if (value == null || !(value is IList))
                return new List<Object>();

            var resultList = new List<Object>();
            var count = 0;

            foreach (var item in value as IList)
            {
                resultList.Add(item);
                count++;
                // The test runs after adding, so with length 10 a 15-item list yields 11 items
                // then "...". Lists of 10 or fewer items are copied whole.
                if (count > TrimmedListLength)
                {
                    resultList.Add("...");
                    break;
                }
            }

            return resultList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
