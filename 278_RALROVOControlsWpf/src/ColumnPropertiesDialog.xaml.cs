/*
 * Dialog that lets the user show or hide the columns of a grid. The list constructor wraps each
 * column in a ColumnProxy, whose bindings lead back to the real column, so changing a proxy's
 * Visibility here hides or shows that column. The window is its own DataContext, so its markup
 * binds straight to Columns and IsColumnHeaderEditable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Core.Extensibility;

namespace RALROVO.Controls.Wpf
{
	/// <summary>
	/// Interaction logic for ColumnPropertiesDialog.xaml
	/// </summary>
	public partial class ColumnPropertiesDialog : IconlessWindow, ICommonDialog
	{
        public static readonly DependencyProperty IsColumnHeaderEditableProperty;

        /// <summary>
        /// Columns is registered read-only, so writes go through this key, as the private setter
        /// does.
        /// </summary>
        public static readonly DependencyPropertyKey ColumnsPropertyKey;

        #region Properties

        /// <summary>
        /// Gets or sets whether the column headers can be edited.
        /// </summary>
        public bool IsColumnHeaderEditable
        {
            get { return (bool)GetValue(IsColumnHeaderEditableProperty); }
            set { SetValue(IsColumnHeaderEditableProperty, value); }
        }

        public IList<ColumnProxy> Columns
        {
            get { return (IList<ColumnProxy>)GetValue(ColumnsPropertyKey.DependencyProperty); }
            private set
            {
                SetValue(ColumnsPropertyKey, value);
            }
        }

        #endregion

        #region Constructors

        static ColumnPropertiesDialog()
        {
            var isColumnHeaderEditablePropertyMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = false
            };
            IsColumnHeaderEditableProperty = DependencyProperty.Register("IsColumnHeaderEditable", typeof(bool),
                typeof(ColumnPropertiesDialog), isColumnHeaderEditablePropertyMetadata);

            var columnsPropertyKeyMetdata = new FrameworkPropertyMetadata();
            ColumnsPropertyKey = DependencyProperty.RegisterAttachedReadOnly("Columns",
                typeof(IList<ColumnProxy>), typeof(ColumnPropertiesDialog), columnsPropertyKeyMetdata);
        }

        /// <summary>
        /// Calls the parameterless constructor first so the markup is loaded before Columns is
        /// filled. An item that is neither a DataGridColumn nor a GridViewColumn still gets a
        /// proxy, but one with no bindings.
        /// </summary>
        public ColumnPropertiesDialog(IList columnsList) : this()
        {
            Columns = new List<ColumnProxy>();

            foreach (var o in columnsList)
            {
                Columns.Add(new ColumnProxy(o));
            }
        }

        public ColumnPropertiesDialog()
		{
			this.InitializeComponent();

            DataContext = this;
		}

        #endregion

        #region Event Handlers

        private void ShowAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Columns is null when the window was built with the parameterless constructor.
            if(Columns == null) return;
            
            foreach (var column in Columns)
	        {
	            column.Visibility = Visibility.Visible;
	        }
        }

        private void HideAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (Columns == null) return;

            foreach (var column in Columns)
            {
                // Columns whose IsHidable is false stay visible.
                if(column.IsHidable)
                    column.Visibility = Visibility.Collapsed;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region ICommonDialog Members

        /// <summary>
        /// Explicit implementation, so a caller holding ICommonDialog gets the modal result of
        /// Window.ShowDialog.
        /// </summary>
        bool? ICommonDialog.ShowDialog()
        {
            return ShowDialog();
        }

        #endregion
    }
}
