/*
 * Dialog that lists the reactions of a configuration document so one can be chosen. The
 * constructor runs ReactionsVisitor over the document and copies its reactions into Reactions as
 * plain objects. Only then does it load the XAML, so the list is in place when the view is built.
 * OK and Cancel just set the dialog result. Reaction starts as null, and nothing in this class
 * assigns it.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Controls.Wpf;
using RALROVO.DataModel;
using RALROVO.AlarmServer.Messaging.DataModel;
using RALROVO.AlarmServer.Messaging.DataModel.VisitorActions;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    /// <summary>
    /// Interaction logic for ReactionSelectorDialog.xaml
    /// </summary>
    public partial class ReactionSelectorDialog : IconlessWindow
    {
        #region Static Stuff
        public static readonly DependencyProperty ReactionProperty =
            DependencyProperty.Register("Reaction", typeof(object),
            typeof(ReactionSelectorDialog), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ReactionsProperty =
           DependencyProperty.Register("Reactions", typeof(List<object>),
           typeof(ReactionSelectorDialog), new UIPropertyMetadata(null));

        #endregion Static Stuff

        #region Properties
        public object Reaction
        {
            get
            {
                return GetValue( ReactionProperty );
            }
            set
            {
                SetValue( ReactionProperty, value );
            }
        }

        public List<object> Reactions
        {
            get
            {
                return (List<object>)GetValue( ReactionsProperty );
            }
            set
            {
                SetValue( ReactionsProperty, value );
            }
        }
        #endregion Properties

        #region Ctors

        public ReactionSelectorDialog( ConfigurationDocument doc )
        {
            // Collect is called on the document before GetReactions reads from the same document.
            ReactionsVisitor.Collect( doc );
            // Cast<object> fits the reactions to the List<object> type of Reactions. The new list
            // is a separate collection, so adding to or removing from it leaves the visitor's
            // sequence as it was.
            Reactions = new List<object>( ReactionsVisitor.GetReactions( doc ).Cast<object>() );

            InitializeComponent();
        }
        #endregion

        #region Event stuff

        void btOk_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
        }

        void OnCancel( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }

        #endregion

    }
}
