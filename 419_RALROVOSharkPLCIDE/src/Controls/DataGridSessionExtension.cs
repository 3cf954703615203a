using System.Windows;

using RALROVO.Controls.Wpf.DataGridExtensions;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// Attached properties of a data grid's settings session (<see cref="DataGridSession"/>): the
    /// features the session keeps (on the grid view; DataGridSettingsFeatures.Default when not set),
    /// the session registered on the view, and a column's identifier, the key its settings are
    /// kept under.
    /// </summary>
    public static class DataGridSessionExtension
    {
        public static readonly DependencyProperty DataGridSessionFeaturesProperty = DependencyProperty.RegisterAttached(
            "DataGridSessionFeatures", typeof(DataGridSettingsFeatures), typeof(DataGridSessionExtension),
            new PropertyMetadata(DataGridSettingsFeatures.Default));

        public static readonly DependencyProperty DataGridSessionHelperProperty = DependencyProperty.RegisterAttached(
            "DataGridSessionHelper", typeof(DataGridSession), typeof(DataGridSessionExtension), new PropertyMetadata(null));

        public static readonly DependencyProperty DataGridSessionColumnIdentifierProperty = DependencyProperty.RegisterAttached(
            "DataGridSessionColumnIdentifier", typeof(object), typeof(DataGridSessionExtension), new PropertyMetadata(null));

        public static DataGridSettingsFeatures GetDataGridSessionFeatures(this FrameworkElement element)
        {
            return (DataGridSettingsFeatures)element.GetValue(DataGridSessionFeaturesProperty);
        }

        public static DataGridSession GetDataGridSessionHelper(this FrameworkElement element)
        {
            return (DataGridSession)element.GetValue(DataGridSessionHelperProperty);
        }

        public static void SetDataGridSessionHelper(this FrameworkElement element, DataGridSession value)
        {
            element.SetValue(DataGridSessionHelperProperty, value);
        }
    }
}
