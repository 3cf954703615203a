/*
 * Lets the user pick a connection profile and confirm it. Setting ConnectionProfilesService fills
 * ConnectionProfiles from the service, marks server identities on each profile, and reselects the
 * profile flagged as selected. OK is enabled only while the selected profile has at least one
 * service from Services checked. Checkbox changes and selection changes re-evaluate that. The
 * profile editor can be opened from here; after it returns true, the list is reloaded and
 * reselected from the service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.Converters;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace RALROVO.Dialogs.Wpf
{
    /// <summary>
    /// Interaction logic for ConnectionDialog.xaml
    /// </summary>
    public partial class ConnectionDialog : IconlessWindow
    {
        #region Members

        /// <summary>
        /// Metadata key read and written on server identities. It is public so that
        /// ServerIdentityExtension reads the same key.
        /// </summary>
        public const string METADATAKEY_IS_VISIBLE = "IS_VISIBLE";
        /// <summary>
        /// Metadata key whose boolean value the OK condition and IsServerIdentityChecked read on
        /// server identities.
        /// </summary>
        public const string METADATAKEY_IS_CHECKED = "IS_CHECKED";
        
        /// <summary>
        /// Created once in InitializeDefaultValues, then cleared and refilled on each load, so
        /// anything bound to ConnectionProfiles keeps the same instance.
        /// </summary>
        private ObservableCollection<ConnectionProfile> m_ConnectionProfiles;
        private IConnectionProfilesService m_ConnectionProfilesService;

        #endregion

        #region DependencyPropertyDefinition

        /// <summary>
        /// Each change of the selected profile re-runs the OK can-execute check, because that check
        /// depends entirely on the selection.
        /// </summary>
        public static readonly DependencyProperty SelectedConnectionProfileProperty =
                DependencyProperty.Register("SelectedConnectionProfile",
                                            typeof(ConnectionProfile),
                                            typeof(ConnectionDialog),
                                            new UIPropertyMetadata(null,
                                                (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                {
                                                    ConnectionDialog connectionDialog = sender as ConnectionDialog;
                                                    if (sender == null) return;
                                                    connectionDialog.OKCommand.RaiseCanExecuteChanged();
                                                }));
        #endregion

        #region Properties

        public ObservableCollection<ConnectionProfile> ConnectionProfiles
        {
            get { return m_ConnectionProfiles; }
            private set { m_ConnectionProfiles = value; }
        }

        /// <summary>
        /// Load runs before select because SelectConnectionProfile scans the collection that
        /// LoadConnectionProfiles has just refilled.
        /// </summary>
        public IConnectionProfilesService ConnectionProfilesService
        {
            get { return m_ConnectionProfilesService; }
            set
            {
                m_ConnectionProfilesService = value;
                LoadConnectionProfiles();
                SelectConnectionProfile();
            }
        }

        /// <summary>
        /// The service names passed to the constructor. They drive the OK condition and the
        /// identities added to every profile, and they are handed on to the profiles editor.
        /// </summary>
        public IEnumerable<string> Services { get; private set; }

        public ConnectionProfile SelectedConnectionProfile
        {
            get { return (ConnectionProfile)GetValue(SelectedConnectionProfileProperty); }
            set { SetValue(SelectedConnectionProfileProperty, value); }
        }

        #endregion

        #region Commands

        public DelegateCommand<object> OKCommand { get; private set; }
      
        #endregion

        #region Consturctors
        /// <summary>
        /// The converter is registered before InitializeComponent so that it is already in the
        /// window's resources when the markup loads. OKCommand is created before then as well, so
        /// bindings to it find a command.
        /// </summary>
        public ConnectionDialog(IEnumerable<string> services, IEnumerable<string> optionalServices)
        {

            // Get a handle on the services
            Services = services;

            // Add the service checkbox visibility coverter to the local converters
            Resources.Add("ServiceCheckBoxVisibilityConverter", new StringVisibilityConverter(optionalServices));

            // Initialize commands
            InitializeCommands();

            // Set the default values
            InitializeDefaultValues();

            // Initialize window
            InitializeComponent();
        }
        #endregion

        #region Commands

        private void InitializeCommands()
        {
            OKCommand = new DelegateCommand<object>(
                o => {
                    // Record the most recently accepted connectionprofile
                    SelectedConnectionProfile.Update();
                    ConnectionProfilesService.SaveRecentlyUsedConnectionProfile(SelectedConnectionProfile);
                    DialogResult = true;
                },
                o => {

                    // With no profile selected, OK stays disabled.
                    if (SelectedConnectionProfile == null) return false;

                    // Make sure we have at least one service checked as required
                    int count = 0;
                    // Only services listed in Services are counted. For example, with Services
                    // {"A","B"}, A unchecked and B lacking the key, count stays 0 and OK is
                    // disabled.
                    foreach (string service in Services)
                    {
                        if (SelectedConnectionProfile.ContainsServerIdentity(service))
                        {
                            ServerIdentity serverIdentity = SelectedConnectionProfile.GetServerIdentity(service);
                            // The key check guards the cast, because an identity without the key
                            // would make GetMetadata's result unsafe to unbox.
                            if (serverIdentity.ContainsMetadataKey(METADATAKEY_IS_CHECKED) &&
                                (bool)serverIdentity.GetMetadata(METADATAKEY_IS_CHECKED))
                            {
                                count++;
                            }
                        }

                    }

                    if (count == 0) return false;

                    return true;
                }
                );
        }
        #endregion

        #region Methods

        /// <summary>
        /// The collection is created here, in the constructor, so the service setter can clear and
        /// fill it.
        /// </summary>
        private void InitializeDefaultValues()
        {
            ConnectionProfiles = new ObservableCollection<ConnectionProfile>();
        }

        private void LoadConnectionProfiles()
        {
            // A null service leaves the current list untouched.
            if (ConnectionProfilesService != null)
            {
                // Clear contents first
                ConnectionProfiles.Clear();

                // Add all connection profiles
                foreach (ConnectionProfile connectionProfile in ConnectionProfilesService.GetConnectionProfiles())
                {
                    ConnectionProfiles.Add(connectionProfile);
                }

                // Add check required services
                AddCheckRequiredServices();
            }
        }

        /// <summary>
        /// Every profile is visited with no break, so if several carry the flag, the last one in
        /// the collection becomes the selection. If none do, the selection is left as it was.
        /// </summary>
        private void SelectConnectionProfile()
        {
            if (ConnectionProfiles == null) return;
            foreach (ConnectionProfile connectionProfile in ConnectionProfiles)
            {
                if (connectionProfile.ContainsMetadataKey("IS_SELECTED") &&
                    (bool)connectionProfile.GetMetadata("IS_SELECTED"))
                {
                    SelectedConnectionProfile = connectionProfile;
                }
            }
        }

        /// <summary>
        /// Runs after every load. Identities a profile already had are first marked invisible and
        /// checked. Then each service in Services is found or created and marked visible and
        /// checked. For example, a profile with identities {"X"} and Services {"A"} ends with X
        /// invisible and checked, and a new A visible and checked.
        /// </summary>
        private void AddCheckRequiredServices()
        {
            // 1 - For each profile
            foreach (ConnectionProfile connectionProfile in ConnectionProfiles)
            {
                // 1a - Go through all current serveridentities and set them as invisible and checked
                foreach (ServerIdentity serverIdentity in connectionProfile.ServerIdentities)
                {
                    serverIdentity.SetMetadata(METADATAKEY_IS_VISIBLE, false);
                    serverIdentity.SetMetadata(METADATAKEY_IS_CHECKED, true);
                }

                // 1b - For each check required service
                foreach (string service in Services)
                {
                    ServerIdentity serverIdentity = null;

                    // 1c - Find or create the server identity for the service
                    if (connectionProfile.ContainsServerIdentity(service))
                    {
                        serverIdentity = connectionProfile.GetServerIdentity(service);
                    }
                    else
                    {
                        // A profile missing a listed service gets a new identity for it, so every
                        // profile in the list holds one identity per service.
                        serverIdentity = new ServerIdentity(service);
                        connectionProfile.AddServerIdentity(serverIdentity);
                    }

                    if (serverIdentity != null)
                    {
                        // 1d - Mark server identity as visible and checked
                        serverIdentity.SetMetadata(METADATAKEY_IS_VISIBLE, true);
                        serverIdentity.SetMetadata(METADATAKEY_IS_CHECKED, true);
                    }
                }
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Clears the flag on every profile, then sets it on the current selection, so at most one
        /// profile carries it. That is the flag SelectConnectionProfile looks for after a reload.
        /// </summary>
        private void cbConnectionProfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 1 - Go through all profiles and set them as not selected
            foreach (ConnectionProfile connectionProfile in ConnectionProfiles)
            {
                connectionProfile.SetMetadata("IS_SELECTED", false);
            }

            // 2 - Finally mark the selected connection profile as selected
            if (SelectedConnectionProfile != null)
            {
                SelectedConnectionProfile.SetMetadata("IS_SELECTED", true);
            }
        }

        /// <summary>
        /// The editor shares this window's service and receives Services as its required services.
        /// The editor saves through that service on OK.
        /// </summary>
        private void ProfilesEditorButton_Click(object sender, RoutedEventArgs e)
        {
            ConnectionProfilesEditor connectionEditor = new ConnectionProfilesEditor(Services)
                                                        {
                                                            ConnectionProfilesService = ConnectionProfilesService,
                                                            Title = RALROVO.Dialogs.Wpf.Resources.ConnectionProfilesEditor.Title,
                                                            Owner = this
                                                        };

            bool? result = connectionEditor.ShowDialog();
            // Only a true result reloads; a cancel or a null result keeps the current list and
            // selection.
            if (result.HasValue && result.Value)
            {
                LoadConnectionProfiles();
                SelectConnectionProfile();
            }

        }
        #endregion

        /// <summary>
        /// Checkbox changes can alter the checked state that the OK condition reads, so the command
        /// is asked to re-evaluate.
        /// </summary>
        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            OKCommand.RaiseCanExecuteChanged();
        }
    }

    public static class ServerIdentityExtension
    {
        /// <summary>
        /// Returns true only when the profile has an identity for the service, that identity has
        /// the checked key, and its value is true. Every other case returns false, including a
        /// missing identity or a missing key.
        /// </summary>
        public static bool IsServerIdentityChecked(this ConnectionProfile connectionProfile, string service)
        {
            if (connectionProfile.ContainsServerIdentity(service))
            {
                ServerIdentity serverIdentity =
                    connectionProfile.GetServerIdentity(service);
                if (serverIdentity.ContainsMetadataKey(ConnectionDialog.METADATAKEY_IS_CHECKED))
                {
                    return (bool)serverIdentity.GetMetadata(ConnectionDialog.METADATAKEY_IS_CHECKED);
                }
            }

            return false;
        }
    }
}
