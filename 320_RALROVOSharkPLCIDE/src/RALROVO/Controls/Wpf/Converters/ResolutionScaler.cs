/*
 * Shrinks a double in a binding, such as a size, in proportion to how much smaller the primary
 * screen is than 1920×1080. The axis is chosen by the converter parameter, and a larger screen
 * leaves the value unchanged. It converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters;

public enum ResolutionScaleType
{
	Unknown = 0,
	FHD_Width,
    FHD_Height,
}

[ValueConversion(typeof(double), typeof(double))]
public class ResolutionScaler : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is double number)
        {
            // The parameter must be the enum value itself. A plain string such as FHD_Width fails
            // this pattern, so the binding does nothing.
            if (parameter is ResolutionScaleType rst)
            {
                double scale = 1.0;
                switch (rst)
                {
                    case ResolutionScaleType.FHD_Height:
                        scale = SystemParameters.PrimaryScreenHeight / 1080.0;
                        break;

                    case ResolutionScaleType.FHD_Width:
                        scale = SystemParameters.PrimaryScreenWidth / 1920.0;
                        break;

                    case ResolutionScaleType.Unknown:
						return Binding.DoNothing;
				}

				// Example: a screen height of 720 gives 720/1080 ≈ 0.667, so 30 becomes 20. A
				// height of 2160 gives 2, which is out of range, so 30 is returned as is.
				if (scale is > 0 and < 1)
				{
					return scale * number;
				}

				return number;
            }
        }

        return Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
