/*
 * Gives DataGridColumn and GridViewColumn one shared set of Header, Visibility and IsHidable
 * properties, so a single list can show both kinds. The constructor checks the column type and
 * binds each proxy property to the matching property on that column. Header and Visibility bind
 * two-way by default, so setting them on the proxy writes back to the column. GridViewColumn has
 * no Visibility of its own, so the proxy uses the attached GridViewColumnExtension.Visibility,
 * whose handler hides the column by zeroing its width.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf
{
    public class ColumnProxy : DependencyObject
    {
        #region Dependency Properties

        private static readonly DependencyProperty HeaderProperty;
        private static readonly DependencyProperty VisibilityProperty;
        public static readonly DependencyProperty IsHidableProperty;

        #endregion

        #region Properties

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility) GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public bool IsHidable
        {
            get { return (bool) GetValue(IsHidableProperty); }
            set { SetValue(IsHidableProperty, value); }
        }
        #endregion

        #region Constructor

        static ColumnProxy()
        {
            // BindsTwoWayByDefault makes the bindings made in the Bind methods two-way without
            // setting Mode on them.
            var headerPropertyMetadata = new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true
            };
            HeaderProperty = DependencyProperty.Register("Header", typeof(object),
                typeof(ColumnProxy), headerPropertyMetadata);

            var visibilityPropertyMetadata = new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true
            };
            VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility),
                typeof(ColumnProxy), visibilityPropertyMetadata);

            // Default metadata makes this binding one-way: the proxy reads IsHidable from the
            // column but never writes it back. Its own default is false, but once bound it takes
            // the column's attached value, which defaults to true.
            var isHidablePropertyMetadata = new FrameworkPropertyMetadata();
            IsHidableProperty = DependencyProperty.Register("IsHidable", typeof (bool),
                typeof (ColumnProxy), isHidablePropertyMetadata);
        }


        /// <summary>
        /// For any other object no binding is made: Header stays null, Visibility stays Visible and
        /// IsHidable stays false.
        /// </summary>
        public ColumnProxy(object o)
        {
            if (o is DataGridColumn)
                BindDataGridColumn(o as DataGridColumn);
            if (o is GridViewColumn)
                BindGridViewColumn(o as GridViewColumn);
        }

        #endregion


        /// <summary>
        /// Header and Visibility come from the DataGridColumn's own properties. IsHidable comes
        /// from the attached GridViewColumnExtension property, which can be set on any
        /// DependencyObject.
        /// </summary>
        private void BindDataGridColumn(DataGridColumn dataGridColumn)
        {
            var binding = new System.Windows.Data.Binding
            {
                Source = dataGridColumn,
                Path = new PropertyPath(DataGridColumn.HeaderProperty)
            };
            System.Windows.Data.BindingOperations.SetBinding(this, HeaderProperty, binding);

            var binding1 = new System.Windows.Data.Binding
            {
                Source = dataGridColumn,
                Path = new PropertyPath(DataGridColumn.VisibilityProperty)
            };
            System.Windows.Data.BindingOperations.SetBinding(this, VisibilityProperty, binding1);


            var binding2 = new System.Windows.Data.Binding
            {
                Source = dataGridColumn,
                Path = new PropertyPath(GridViewColumnExtension.IsHidableProperty)
            };
            System.Windows.Data.BindingOperations.SetBinding(this, IsHidableProperty, binding2);
        }

        private void BindGridViewColumn(GridViewColumn gridViewColumn)
        {
            var binding = new System.Windows.Data.Binding
            {
                Source = gridViewColumn,
                Path = new PropertyPath(GridViewColumn.HeaderProperty)
            };
            System.Windows.Data.BindingOperations.SetBinding(this, HeaderProperty, binding);

            // Binds to the attached Visibility, whose change handler stores and clears the
            // column's width and cell template.
            var binding1 = new System.Windows.Data.Binding
            {
                Source = gridViewColumn,
                Path = new PropertyPath(GridViewColumnExtension.VisibilityProperty)
            };
            System.Windows.Data.BindingOperations.SetBinding(this, VisibilityProperty, binding1);


            var binding2 = new System.Windows.Data.Binding
            {
                Source = gridViewColumn,
                Path = new PropertyPath(GridViewColumnExtension.IsHidableProperty)
            };
            System.Windows.Data.BindingOperations.SetBinding(this, IsHidableProperty, binding2);
        }
    }
}
