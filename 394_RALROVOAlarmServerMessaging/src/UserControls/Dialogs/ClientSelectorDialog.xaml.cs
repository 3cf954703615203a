/*
 * Dialog that picks a client name from a most-recently-used list kept in an XML file. The
 * constructor reads the list from the given file and preselects its first entry, and any read
 * error leaves an empty list. OK moves the chosen name to the front, writes the whole list back to
 * the same file and closes with a true result. Cancel closes with false.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Controls.Wpf;
using RALROVO.DataModel;
using System.IO;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Persistence.SerializationHelpers;
using System.Xml;

namespace RALROVO.AlarmServer.Messaging.UserControls.Dialogs
{
    /// <summary>
    /// Interaction logic for ClientSelectorDialog.xaml
    /// </summary>
    public partial class ClientSelectorDialog : IconlessWindow
    {
        #region Static Stuff
        public static readonly DependencyProperty SelectedClientNameProperty =
            DependencyProperty.Register( "SelectedClientName", typeof( string ),
            typeof( ClientSelectorDialog ), new UIPropertyMetadata( string.Empty ) );

        public static readonly DependencyProperty ClientsProperty =
           DependencyProperty.Register( "Clients", typeof( PersistentValueList<string> ),
           typeof( ClientSelectorDialog ), new UIPropertyMetadata( null ) );
        #endregion Static Stuff

        #region Properties
        public string SelectedClientName
        {
            get
            {
                return (string)GetValue( SelectedClientNameProperty );
            }
            set
            {
                SetValue( SelectedClientNameProperty, value );
            }
        }

        public PersistentValueList<string> Clients
        {
            get
            {
                return (PersistentValueList<string>)GetValue( ClientsProperty );
            }
            set
            {
                SetValue( ClientsProperty, value );
            }
        }

        /// <summary>
        /// This is the file given to the constructor. The same path is read at startup and
        /// overwritten on OK.
        /// </summary>
        public FileInfo Repository
        {
            get { return m_Repository; }
            private set { m_Repository = value; }
        }
        private FileInfo m_Repository;
        #endregion Properties

        #region Ctors

        public ClientSelectorDialog( FileInfo clientPresetsRepository )
        {
            Repository = clientPresetsRepository;
            
            // Clients and SelectedClientName are filled before InitializeComponent, so the XAML
            // elements find them already set.
            try
            {
                var xmlReader = new RalrovoXmlSerializer( clientPresetsRepository.FullName );
                var plistStringList = xmlReader.ReadRoot<PersistentValueList<string>>( "default", "clients" );
                // store data
                Clients = plistStringList;
                
                // select first client
                if( plistStringList.Count > 0 )
                    SelectedClientName = plistStringList[ 0];
            }
            catch( Exception )
            {
                // Any exception while reading leaves this empty list, and SelectedClientName stays
                // at its empty-string default.
                Clients = new PersistentValueList<string>();
            }

            InitializeComponent();

        }
        #endregion

        #region Event stuff

        /// <summary>
        /// This keeps the list unique and ordered by last use. With [A, B, C] and B chosen, B is
        /// removed and reinserted, giving [B, A, C]. A new name D gives [D, A, B, C].
        /// </summary>
        void btOk_Click( object sender, RoutedEventArgs e )
        {
            // remove duplicate entries
            if( Clients.Contains( SelectedClientName ) )
                Clients.Remove( SelectedClientName );
            // insert new client name at beginning
            Clients.Insert( 0, SelectedClientName );
            try
            {
                // The output is indented, and XmlWriter.Create on a path replaces any existing
                // file rather than appending to it.
                var xmlWriterSet = new XmlWriterSettings();
                xmlWriterSet.Indent = true;
                using( var writer = XmlWriter.Create( Repository.FullName, xmlWriterSet ) )
                {
                    var xmlWriter = new RalrovoXmlSerializer( writer );
                    xmlWriter.WriteRoot( "default", "clients", Clients );
                }
            }
            catch( Exception ) { }
            // Write errors are discarded, so the dialog returns true with the chosen name even
            // when the file was not saved.
            DialogResult = true;
        }

        void OnCancel( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
        }

        #endregion

    }
}
