/*
 * Turns a bound number into a size, optionally multiplied by a numeric converter parameter, and
 * clamps the result to the range 0 to 35791.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Microsoft.Practices.Composite;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources
{
  using System;
  using System.Globalization;
  using System.Windows.Data;

  [ ValueConversion( typeof( double ), typeof( double ) ) ]
  public class GraphicEditorPageTitleSizeConverter : IValueConverter
  {
    public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
    {
      var source = value.ToString( );
      double val;
      double pageNumber;

      // The value is parsed with the current culture and the parameter with the invariant culture;
      // an unparsable value returns Binding.DoNothing and leaves the target unchanged.
      if ( !Double.TryParse( source , out pageNumber))
        return Binding.DoNothing;

      // An unparsable parameter falls back to the unscaled value; e.g. 10 with "1.5" gives 15, and
      // 30000 with "2" clamps to 35791.
      if (parameter != null)
        if ( Double.TryParse( parameter.ToString( ), NumberStyles.Float , CultureInfo.InvariantCulture, out val ) )
          return Math.Max(0d, Math.Min(35791d, ( pageNumber * val )));

      return Math.Max(0d, Math.Min(35791d, (pageNumber)));
    }

    public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
    {
      throw new NotSupportedException( );
    }
  }
}
