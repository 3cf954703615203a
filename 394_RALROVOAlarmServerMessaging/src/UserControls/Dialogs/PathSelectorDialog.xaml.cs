/*
 * Dialog for choosing an alarm-point path from a permission tree. The constructor exposes the
 * tree's root nodes as Roots. It then binds SelectedPath one-way to the tree view's selection
 * through PathConverter. SelectedPath therefore holds the selected node's full path, or null when
 * nothing or a non-node is selected. OK and Cancel only set the dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Controls.Wpf;
using RALROVO.DataModel.WrapperViews;
using RALROVO.Core.Collections.Tree;
using RALROVO.DataModel;
using System.Windows.Data;
using RALROVO.Core.Access.Tree;
using RALROVO.AlarmServer.Shared.Data;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    /// <summary>
    /// Interaction logic for PathSelectorDialog.xaml
    /// </summary>
    public partial class PathSelectorDialog : IconlessWindow
    {
        #region Static Stuff
        public static readonly DependencyProperty RootsProperty =
            DependencyProperty.Register("Roots", typeof(object),
            typeof(PathSelectorDialog), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedPathProperty =
         DependencyProperty.Register("SelectedPath", typeof(string),
         typeof(PathSelectorDialog), new UIPropertyMetadata(null));

        #endregion Static Stuff

        #region Properties
        public object Roots
        {
            get
            {
                return GetValue( RootsProperty );
            }
            set
            {
                SetValue( RootsProperty, value );
            }
        }
        public string SelectedPath
        {
            get
            {
                return (string)GetValue( SelectedPathProperty );
            }
            set
            {
                SetValue( SelectedPathProperty, value );
            }
        }
        #endregion Properties

        public PathSelectorDialog(PermissionItemTree<AlarmPointTreeItem> tree)
        {
            // Roots is set before InitializeComponent so the XAML finds it on load. The binding
            // below must follow InitializeComponent because tlvEditor is created there.
            Roots = tree.RootNodes;
            InitializeComponent();

            // The binding is OneWay, so the path string is never pushed back and ConvertBack plays
            // no part in it.
            SetBinding( SelectedPathProperty, new Binding()
            {
                Source = tlvEditor,
                Path = new PropertyPath( "SelectedItem" ),
                Converter = new PathConverter(),
                Mode = BindingMode.OneWay
            } );
        }


        void btOk_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
        }

        void OnCancel( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }
    }
}
