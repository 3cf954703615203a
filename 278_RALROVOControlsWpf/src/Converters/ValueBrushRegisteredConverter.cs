/*
 * Assigns one of the predefined WPF brushes to each distinct value text the first time that text
 * is seen, then keeps returning that brush for the same text. The palette and the assignments are
 * static, so every instance of this converter shares them, and the order in which values first
 * arrive decides their colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{
    [ValueConversion(typeof(object), typeof(Brush))]
    public class ValueBrushRegisteredConverter : IValueConverter
    {

        private int m_Offset = 0;

        static ValueBrushRegisteredConverter()
        {
            m_Brushes = typeof(Brushes).GetProperties().Select(p => p.GetValue(null, null) as Brush).ToArray();
            m_AssignedBrushesDictionary = new Dictionary<string, Brush>();
        }

        public int Offset
        {
            get
            {
                return m_Offset;
            }
            set
            {
                m_Offset = value;
            }
        }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Null maps to the empty-string key, so null and "" share one brush.
            string key = string.Empty;
            if (value != null)
            {
                key = value.ToString();
            }

            if (!m_AssignedBrushesDictionary.ContainsKey(key))
            {
                // The new key's palette index is the number of keys stored so far plus this
                // instance's Offset; e.g. with 10 brushes, 3 stored keys and Offset 8 it gets
                // index 11 % 10 = 1. Changing Offset only affects keys not yet stored.
                m_AssignedBrushesDictionary.Add(key, m_Brushes[(m_AssignedBrushesDictionary.Count + Offset) % m_Brushes.Length]);
            }

            return m_AssignedBrushesDictionary[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

        private static Brush[] m_Brushes;
        private static Dictionary<string, Brush> m_AssignedBrushesDictionary;

    }

}
