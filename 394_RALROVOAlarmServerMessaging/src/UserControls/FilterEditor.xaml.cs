/*
 * Editor whose selector selection is forwarded to the FilterChainView of the
 * FilteredConfigurationView in DataContext. A combo box serves as an add menu: picking an entry
 * runs the AddItem command on it, and the combo is then cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Shapes;

namespace RALROVO.AlarmServer.Messaging.UserControls
{
    /// <summary>
    /// Interaktionslogik für FilterEditor.xaml
    /// </summary>
    public partial class FilterEditor : UserControl
    {
        #region Static Stuff
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object),
            typeof(FilterEditor), new PropertyMetadata((o, args) =>
            {
                // Changed callback: when DataContext is not a FilteredConfigurationView, the new
                // selection is not forwarded.
                var editor = o as FilterEditor;
                var model = editor.DataContext as DataModel.FilteredConfigurationView;
                // update selected item
                if (model != null)
                    model.FilterChainView.SelectedItem = editor.SelectedItem;
            }));
        #endregion

        public object SelectedItem
        {
            get
            {
                return GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }
        public FilterEditor()
        {
            InitializeComponent();

            SetBinding(SelectedItemProperty, new Binding()
            {
                Source = selector,
                Path = new PropertyPath("SelectedItem"),
            });
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so events raised by other selectors inside this control
            // are ignored here.
            if (e.OriginalSource != combo)
                return;

            // A deselection has no added items. This check also stops the SelectedIndex reset
            // below from running the command again.
            if (e.AddedItems.Count == 0)
                return;

            // The command runs only if it accepts the item. The selection is cleared either way,
            // so picking the same entry again still raises SelectionChanged.
            if (DataModel.Commands.AddItem.CanExecute(e.AddedItems[0], sender as ComboBox))
                DataModel.Commands.AddItem.Execute(e.AddedItems[0], sender as ComboBox);

            // reset selection
            combo.SelectedIndex = -1;
        }
    }
}
