/*
 * Declares an attached CellsVisibility property of type Visibility, defaulting to Visible. It
 * registers no change callback, so the value takes effect only where other code or markup reads
 * it.
 */
using System.Windows;

namespace RALROVO.Controls.Wpf
{
    public static class DataGridRowExtension
    {
        public static readonly DependencyProperty CellsVisibilityProperty =
            DependencyProperty.RegisterAttached("CellsVisibility", typeof(Visibility), typeof(DataGridRowExtension),
                new PropertyMetadata(Visibility.Visible));

        public static Visibility GetCellsVisibility(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(CellsVisibilityProperty);
        }

        public static void SetCellsVisibility(DependencyObject obj, Visibility value)
        {
            obj.SetValue(CellsVisibilityProperty, value);
        }
    }
}
