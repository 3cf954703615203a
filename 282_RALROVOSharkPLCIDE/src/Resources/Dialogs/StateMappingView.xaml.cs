/*
 * Handlers for the state mapping view resources: one selects all text of a TextBox that raises a
 * routed event, and the other gives keyboard focus to a TextBox once it has loaded.
 */
using RALROVO.Controls.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for StateMappingView.xaml
    /// </summary>
    public partial class StateMappingView : ResourceDictionary
    {
        public StateMappingView()
        {
        }

        #region Event handlers

        public void SelectAllText(object sender, RoutedEventArgs e)
        {
            // OriginalSource is used so the handler also works when attached to an ancestor of the
            // TextBox.
            var textbox = e.OriginalSource as TextBox;

            if (textbox != null)
            {
                textbox.SelectAll();
                e.Handled = true;
            }
        }

        private void ValueTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                Keyboard.Focus(tb);
            }

        }
        #endregion
    }
}
