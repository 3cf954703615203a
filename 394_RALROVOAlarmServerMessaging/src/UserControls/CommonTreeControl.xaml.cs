/*
 * Wraps the tree list view tlvEditor so that its selection reaches the ViewModelBase held in
 * DataContext, and builds drag-and-drop on the Copy and Paste commands. SelectedItem changes are
 * forwarded at once through a changed callback. SelectedItems is handed to the model only when
 * DataContext changes. Dragging runs Copy and sends the clipboard contents, and dropping selects
 * the target row and runs Paste on it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using RALROVO.Controls.Wpf;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.DataModel.WrapperViews;
using RALROVO.Core.Collections.Tree;
using RALROVO.DataModel;
using System.Collections;
using RALROVO.AlarmServer.Messaging.DataModel;
using System.Windows.Input;

namespace RALROVO.AlarmServer.Messaging.UserControls
{
    /// <summary>
    /// Interaktionslogik für CommonTreeControl.xaml
    /// </summary>
    public partial class CommonTreeControl : UserControl
    {
        #region Static Stuff
        /// <summary>
        /// Changed callback: each new value bound in from the tree is copied to the model's
        /// SelectedItem. When DataContext is not a ViewModelBase, nothing is forwarded.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register( "SelectedItem", typeof( object ),
            typeof( CommonTreeControl ), new PropertyMetadata( (o, args) =>
            {
                var editor = o as CommonTreeControl;
                var model = editor.DataContext as ViewModelBase;
                // update selected item
                if( model != null )
                    model.SelectedItem = editor.SelectedItem;
            } ) );

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register( "SelectedItems", typeof( IList ),
            typeof( CommonTreeControl ) );
        #endregion

        #region Properties
        public object SelectedItem
        {
            get
            {
                return GetValue( SelectedItemProperty );
            }
            set
            {
                SetValue( SelectedItemProperty, value );
            }
        }

        public IList SelectedItems
        {
            get
            {
                return (IList)GetValue( SelectedItemsProperty );
            }
            set
            {
                SetValue( SelectedItemsProperty, value );
            }
        }
        #endregion

        public CommonTreeControl()
        {
            InitializeComponent();

            // The bindings are set after InitializeComponent because tlvEditor exists only once
            // the XAML is loaded. With no mode given, they flow from the tree into this control.
            SetBinding( SelectedItemProperty, new Binding()
            {
                Source = tlvEditor,
                Path = new PropertyPath( "SelectedItem" ),
            } );

            SetBinding( SelectedItemsProperty, new Binding()
            {
                Source = tlvEditor,
                Path = new PropertyPath( "SelectedItems" ),
            } );

            AddHandler( TreeListView.PrepareDragEvent, new TreeListView.PrepareDragHandler( PrepareDragHandler ) );
        }

        protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
        {
            base.OnPropertyChanged( e );
            if( e.Property == FrameworkElement.DataContextProperty )
            {
                var model = DataContext as ViewModelBase;
                if( model != null )
                {
                    // This runs only on a DataContext change, so the model keeps whatever list
                    // object the tree exposed at that moment.
                    model.SelectedItems = SelectedItems;
                }
            }
        }

        private void UserControl_DragEnter( object sender, DragEventArgs e )
        {
            e.Effects = DragDropEffects.All;
        }

        private void UserControl_Drop( object sender, DragEventArgs e )
        {
            // The position is taken relative to this control. A drop that lands on no row finds no
            // container and does nothing.
            var item = tlvEditor.GetItemContainerUnderCursor( e.GetPosition( this ) );
            if( item != null )
            {
                // The row is selected first so that Paste acts on it, and its Header goes along as
                // the command parameter.
                item.IsSelected = true;
                ApplicationCommands.Paste.Execute( item.Header, this );
            }
        }

        private void PrepareDragHandler( object draggedItem, TreeListView.PrepareDragArgs args )
        {
            args.DragEffects = DragDropEffects.All;
            // Copy runs before the clipboard is read, so the drag data is whatever Copy leaves
            // there for the current selection.
            ApplicationCommands.Copy.Execute( null, this );
            args.AllowDrag = true;
            args.DraggedData = Clipboard.GetDataObject();
        }
    }
}
