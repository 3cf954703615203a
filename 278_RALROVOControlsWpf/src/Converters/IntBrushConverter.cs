/*
 * Turns a whole number into one of the predefined WPF brushes, so equal numbers get the same brush
 * and neighbouring numbers get different ones; Offset shifts the whole mapping.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Linq;
using System.Reflection;

namespace RALROVO.Controls.Wpf.Converters
{

    [ValueConversion(typeof(int), typeof(Brush))]
    public class IntBrushConverter : IValueConverter
    {

        private Brush[] m_Brushes;
        private int m_Offset = 0;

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
        public IntBrushConverter()
        {
            // Reads every public static property of Brushes through reflection, in the order
            // GetProperties returns them, to form the palette.
            this.m_Brushes = typeof(Brushes).GetProperties().Select(p => p.GetValue(null, null) as Brush).ToArray();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values of any other type stay at 0, so they map to the brush at index Offset modulo
            // the palette length.
            int temp = 0;

            if (value is int)
            {
                // Math.Abs makes -3 and 3 share a brush.
                temp = Math.Abs((int)value);
            }

            if (value is short)
            {
                temp = Math.Abs((int)(short)value);
            }

            if (value is ushort)
            {
                temp = (ushort)value;
            }

            // Wraps around the palette; e.g. with 10 brushes, value 23 and Offset 2 give index 25
            // % 10 = 5.
            return m_Brushes[(temp + this.m_Offset) % this.m_Brushes.Length];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

    }

}
