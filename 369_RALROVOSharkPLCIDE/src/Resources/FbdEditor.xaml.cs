namespace RALROVO.SharkPLC.IDE.Resources
{
    using System.Windows;
    using System.Windows.Controls;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;

    /// <summary>
    /// Interaction logic for FbdEditor.xaml
    /// </summary>
    public partial class FbdEditor : ResourceDictionary
    {
        // Handles the issue that the cell will only be refreshed one time. By forcing a refresh once, it remains
        // updated afterwards.
        private void ValueEditorControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Refresh only when the cell becomes visible; hiding it needs no work, and the type
            // checks let other senders pass through untouched.
            if (e.NewValue is bool && (bool)e.NewValue && sender is ContentControl)
            {
                var view = (sender as ContentControl).Content as SimplePropertyView;
                // Content may not be a SimplePropertyView, in which case nothing is refreshed.
                view?.RefreshValue();
            }
        }
    }
}
