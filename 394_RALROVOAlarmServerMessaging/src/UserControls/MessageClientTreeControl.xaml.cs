/*
 * Tree control whose rows are wrapper views but which reports the wrapped items to the
 * ConfigurationView in DataContext. The single selection is bound from tlvEditor into
 * SelectedItem, and its changed callback unwraps a WrapperViewBase before setting the model's
 * SelectedItem. The multiple selection is bound into the private SelectedItemsHelper, which keeps
 * the wrappers. When DataContext changes, an unwrapping projection over that list goes to both the
 * model's and this control's SelectedItems.
 */
using System.Collections.Generic;
using System.Linq;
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
using Bindable.Linq;

namespace RALROVO.AlarmServer.Messaging.UserControls
{
    /// <summary>
    /// Interaktionslogik für MessageClientTreeControl.xaml
    /// </summary>
    public partial class MessageClientTreeControl : UserControl
    {
        #region Static Stuff
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register( "SelectedItem", typeof( object ),
            typeof( MessageClientTreeControl ), new PropertyMetadata( (o, args) =>
            {
                // Example: selecting a row whose wrapper W wraps item A sets the model's
                // SelectedItem to A. A selected object that is not a WrapperViewBase is passed on
                // as it is. With no ConfigurationView, nothing happens.
                var editor = o as MessageClientTreeControl;
                var model = editor.DataContext as ConfigurationView;
                // update selected item
                if( model != null )
                    model.SelectedItem = editor.SelectedItem is WrapperViewBase ? (editor.SelectedItem as WrapperViewBase).WrappedItem : editor.SelectedItem;
            } ) );

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList),
            typeof(MessageClientTreeControl));

        /// <summary>
        /// This property is bound to the tree's SelectedItems in the constructor, so it holds the
        /// wrappers exactly as the tree exposes them.
        /// </summary>
        private static readonly DependencyProperty SelectedItemsHelperProperty =
            DependencyProperty.Register( "SelectedItemsHelper", typeof( IList ),
            typeof( MessageClientTreeControl ));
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

        /// <summary>
        /// Proxy method to bind to the items without unwrappung them (syling is based on the wrapper items)
        /// </summary>
        private System.Collections.IList SelectedItemsHelper
        {
            get
            {
                return (IList)GetValue(SelectedItemsHelperProperty);
            }
            set
            {
                SetValue(SelectedItemsHelperProperty, value);
            }
        }
        #endregion

        public MessageClientTreeControl()
        {
            InitializeComponent();

            // Both bindings need tlvEditor, which exists only after InitializeComponent.
            // SelectedItems itself is not bound here but assigned when DataContext changes.
            SetBinding( SelectedItemProperty, new Binding()
            {
                Source = tlvEditor,
                Path = new PropertyPath( "SelectedItem" ),
            } );

            SetBinding( SelectedItemsHelperProperty, new Binding()
            {
                Source = tlvEditor,
                Path = new PropertyPath( "SelectedItems" ),
            } );
        }

        protected override void OnPropertyChanged( DependencyPropertyChangedEventArgs e )
        {
            base.OnPropertyChanged( e );
            if( e.Property == FrameworkElement.DataContextProperty )
            {
                var model = DataContext as ConfigurationView;
                // The chained assignment gives the model and this control the same projected
                // object. For a selection [W(A), B] it yields [A, B]. The as IList cast gives null
                // when the projection is not an IList.
                if( model != null )
                {
                    // unwrapping the Wrapper Views to get the underlying items
                    SelectedItems = model.SelectedItems = ((IEnumerable<object>)SelectedItemsHelper).AsBindable().Select( x => x is WrapperViewBase ? (x as WrapperViewBase).WrappedItem : x ) as IList;
                }
            }
        }
    }
}
