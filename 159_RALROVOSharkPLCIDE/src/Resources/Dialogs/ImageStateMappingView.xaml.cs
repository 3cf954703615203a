/*
 * Code-behind for a resource dictionary that passes text-selection events to
 * CommonDialogMethods.SelectAllText.
 */
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class ImageStateMappingView : ResourceDictionary
    {
        public void SelectAllText(object sender, RoutedEventArgs e)
        {
            RALROVO.SharkPLC.IDE.Hmi.Base.Views.CommonDialogMethods.SelectAllText(sender, e);
        }
    }
}
