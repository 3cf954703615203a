using System;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{
    /// <summary>
    ///     A ValueConverter converting an error into a brush
    /// </summary>
    public class ValidationErrorColorConverter : DependencyObject, IValueConverter
    {

        /// <summary>
        ///     This property defines the foreground color when there is a warning
        /// </summary>
        public static readonly DependencyProperty WarningBrushProperty = DependencyProperty.Register("WarningBrush", typeof(Brush), typeof(ValidationErrorColorConverter), new PropertyMetadata(Brushes.Orange));

        /// <summary>
        ///     This property defines the foreground color when there is an error
        /// </summary>
        public static readonly DependencyProperty ErrorBrushProperty = DependencyProperty.Register("ErrorBrush", typeof(Brush), typeof(ValidationErrorColorConverter), new PropertyMetadata(Brushes.Red));

        /// <summary>
        ///     A Brush showing a warning
        /// </summary>
        public Brush WarningBrush
        {
            // Being dependency properties, both brushes can be set by binding or resource in
            // markup; defaults are orange for warnings and red for errors.
            get
            {
                return (Brush)GetValue(WarningBrushProperty);
            }
            set
            {
                SetValue(WarningBrushProperty, value);
            }
        }

        /// <summary>
        ///     A Brush showing an error
        /// </summary>
        public Brush ErrorBrush
        {
            get
            {
                return (Brush)GetValue(ErrorBrushProperty);
            }
            set
            {
                SetValue(ErrorBrushProperty, value);
            }
        }

        /// <see cref="IValueConverter.Convert"/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // Anything that is not a ValidationError, including null, gives null so the binding
            // falls back to its default.
            ValidationError error = value as ValidationError;

            if (error == null) return null;

            // A WarningException marks a soft problem and picks the warning brush; every other
            // exception, and an error without one, picks the error brush.
            if (error.Exception is WarningException)
            {
                return WarningBrush;
            }

            return ErrorBrush;
        }

        /// <see cref="IValueConverter.ConvertBack"/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
