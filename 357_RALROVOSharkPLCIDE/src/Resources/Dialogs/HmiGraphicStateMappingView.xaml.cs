/*
 * Supplies a text-selection handler for the state mapping view, delegating all work to
 * CommonDialogMethods.SelectAllText.
 */
using System.Windows;

using RALROVO.SharkPLC.IDE.Hmi.Base.Views;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class HmiGraphicStateMappingView : ResourceDictionary
    {
        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            CommonDialogMethods.SelectAllText(sender, e);
        }
    }
}
