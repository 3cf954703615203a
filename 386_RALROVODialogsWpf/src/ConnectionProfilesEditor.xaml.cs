/*
 * Edits connection profiles in memory and writes them through IConnectionProfilesService when OK
 * is pressed. Loading takes every profile from the service and collects the service names used
 * across all of them, but it lists only profiles not marked as recently used. The services offered
 * for a new identity are the required services plus those collected names, matched
 * case-insensitively, minus the services the selected profile already has. That set is recomputed
 * whenever the selection changes or an identity is added or removed. Removed and renamed profiles
 * are queued in a list that is handed to the service for removal before the whole collection is
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using RALROVO.Controls.Wpf;
using RALROVO.Dialogs.Wpf.Validators;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace RALROVO.Dialogs.Wpf
{
    /// <summary>
    /// Interaction logic for ConnectionProfilesEditor.xaml
    /// </summary>
    public partial class ConnectionProfilesEditor : IconlessWindow
    {
        #region Members

        /// <summary>
        /// Created once and then cleared and refilled, so bindings and the sorted default view stay
        /// attached to one instance.
        /// </summary>
        private ObservableCollection<ConnectionProfile> m_ConnectionProfiles;
        private IConnectionProfilesService m_ConnectionProfilesService;
        /// <summary>
        /// Service names from the constructor. They are always offered first in the available
        /// services, and their casing wins over other spellings.
        /// </summary>
        private IEnumerable<string> m_RequiredServices;
        /// <summary>
        /// Filled by LoadConnectionProfiles and read by MergeAndUpdateAvailableServices, which is
        /// why the service setter loads before it selects a profile.
        /// </summary>
        private IEnumerable<string> m_CurrentServices;
        /// <summary>
        /// Profiles removed, or renamed, during this session. OK passes them to the service for
        /// removal before saving.
        /// </summary>
        private List<ConnectionProfile> m_ConnectionProfilesToRemove;

        #endregion

        #region DependencyPropertyDefinition

        /// <summary>
        /// A selection change first rebuilds the available services for the new profile. It then
        /// refreshes the commands whose enabled state depends on the selection.
        /// </summary>
        public static readonly DependencyProperty SelectedConnectionProfileProperty =
                DependencyProperty.Register("SelectedConnectionProfile",
                                            typeof(ConnectionProfile),
                                            typeof(ConnectionProfilesEditor),
                                            new UIPropertyMetadata(null,
                                                (DependencyObject sender, DependencyPropertyChangedEventArgs e) =>
                                                {
                                                    ConnectionProfilesEditor connectionProfilesEditor = sender as ConnectionProfilesEditor;
                                                    if (sender == null) return;

                                                    // Update available services
                                                    connectionProfilesEditor.MergeAndUpdateAvailableServices();

                                                    // Fire commands
                                                    connectionProfilesEditor.OKCommand.RaiseCanExecuteChanged();
                                                    // Rename and remove are enabled only while a profile
                                                    // is selected.
                                                    connectionProfilesEditor.RenameConnectionProfileCommand.RaiseCanExecuteChanged();
                                                    connectionProfilesEditor.RemoveConnectionProfileCommand.RaiseCanExecuteChanged();
                                                }));

        /// <summary>
        /// Default null. MergeAndUpdateAvailableServices sets it to the first available service
        /// whenever any exist.
        /// </summary>
        public static readonly DependencyProperty SelectedServiceProperty =
                DependencyProperty.Register("SelectedService",
                                            typeof(string),
                                            typeof(ConnectionProfilesEditor),
                                            new UIPropertyMetadata(null));
        #endregion

        #region Properties

        public ObservableCollection<ConnectionProfile> ConnectionProfiles
        {
            get { return m_ConnectionProfiles; }
            private set { m_ConnectionProfiles = value; }
        }

        /// <summary>
        /// Loads before it selects, because the selection callback merges services using
        /// m_CurrentServices from the load.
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
        /// Services that can still be added to the selected profile, rebuilt in place by
        /// MergeAndUpdateAvailableServices.
        /// </summary>
        public ObservableCollection<string> AvailableServices { get; private set; }

        public ConnectionProfile SelectedConnectionProfile
        {
            get { return (ConnectionProfile)GetValue(SelectedConnectionProfileProperty); }
            set { SetValue(SelectedConnectionProfileProperty, value); }
        }


        /// <summary>
        /// The service selected in the combobox for adding new identity types
        /// </summary>
        public string SelectedService
        {
            get { return (string)GetValue(SelectedServiceProperty); }
            set { SetValue(SelectedServiceProperty, value); }
        }
        #endregion

        #region Contructor

        /// <summary>
        /// Commands exist before InitializeComponent, so the markup's bindings and the selection
        /// callback find them.
        /// </summary>
        public ConnectionProfilesEditor(IEnumerable<string> services)
        {
            // Set the services to use
            m_RequiredServices = services;

            // Initialize commands
            InitializeCommands();

            // Set the default values
            InitializeDefaultValues();

            // Initialize window
            InitializeComponent();
        }

        #endregion
        #region Methods

        private void InitializeDefaultValues()
        {
            ConnectionProfiles = new ObservableCollection<ConnectionProfile>();
            // Sorting applies only to the default view. ConnectionProfiles keeps its insertion
            // order, so index 0 used elsewhere is the first item inserted, not the first shown.
            CollectionViewSource.GetDefaultView(ConnectionProfiles).SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

            AvailableServices = new ObservableCollection<string>();
            // An empty property name sorts the strings by their own value.
            CollectionViewSource.GetDefaultView(AvailableServices).SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));

            m_ConnectionProfilesToRemove = new List<ConnectionProfile>();
        }

        /// <summary>
        /// A null service skips loading entirely, leaving m_CurrentServices unset.
        /// </summary>
        private void LoadConnectionProfiles()
        {
            if (ConnectionProfilesService != null)
            {
                // Clear contents first
                ConnectionProfiles.Clear();

                // Store all unique current services
                Dictionary<string, string> currentServices = new Dictionary<string, string>();

                // Add all connection profiles
                foreach (ConnectionProfile connectionProfile in ConnectionProfilesService.GetConnectionProfiles())
                {
                    // Every profile contributes its services, including recently used profiles
                    // that are then left out of the list.
                    foreach (ServerIdentity serverIdentity in connectionProfile.ServerIdentities)
                    {
                        // Names are deduplicated by their lower-case form, and the first spelling
                        // seen is kept. For example, "Ftp" then "FTP" gives one entry, "Ftp".
                        string service = serverIdentity.Service.ToLowerInvariant();
                        if (!currentServices.ContainsKey(service)) currentServices.Add(service, serverIdentity.Service);
                    }

                    // Don't show recently used profiles
                    if (!connectionProfile.ContainsMetadataKey("RECENTLYUSED") || !(bool)connectionProfile.GetMetadata("RECENTLYUSED"))
                		ConnectionProfiles.Add(connectionProfile);
                }

                // Keeps the distinct original spellings for later merging.
                m_CurrentServices = currentServices.Values;
            }
        }

        /// <summary>
        /// Required services go in before current ones, so a required spelling wins a
        /// case-insensitive clash. For example, required {"Mail"}, current {"mail","Files"} and a
        /// selected profile holding "FILES" gives {"Mail","Files"}, minus "files", which leaves
        /// ["Mail"] with SelectedService "Mail".
        /// </summary>
        private void MergeAndUpdateAvailableServices()
        {
            // Merge the current services with the required services
            Dictionary<string, string> availableServicesDictionary = new Dictionary<string, string>();

            // First add all required services
            foreach (string requiredService in m_RequiredServices)
            {
                string requiredServiceLowerCase = requiredService.ToLowerInvariant();
                if (!availableServicesDictionary.ContainsKey(requiredServiceLowerCase))
                {
                    availableServicesDictionary.Add(requiredServiceLowerCase, requiredService);
                }
            }

            // Followed by current services
            foreach (string currentService in m_CurrentServices)
            {
                string currentServiceLowerCase = currentService.ToLowerInvariant();
                if (!availableServicesDictionary.ContainsKey(currentServiceLowerCase))
                {
                    availableServicesDictionary.Add(currentServiceLowerCase, currentService);
                }
            }

            // Remove any existing IDs from the selected connection profile
            if (SelectedConnectionProfile != null)
            {
                // Removal is also case-insensitive, so the service of an existing identity is
                // never offered again, whatever its casing.
                foreach (ServerIdentity currentServerIdentity in SelectedConnectionProfile.ServerIdentities)
                {
                    string currentServiceLowerCase = currentServerIdentity.Service.ToLowerInvariant();

                    if (availableServicesDictionary.ContainsKey(currentServiceLowerCase))
                    {
                        availableServicesDictionary.Remove(currentServiceLowerCase);
                    }
                }
            }

            // Finnaly update the available combo selection
            AvailableServices.Clear();
            foreach (string service in availableServicesDictionary.Values)
            {
                AvailableServices.Add(service);
            }

            // When nothing is left, SelectedService keeps its previous value.
            if (AvailableServices.Count > 0)
            {
                SelectedService = AvailableServices[0];  
            }

            // Adding needs a non-empty list, so its enabled state must be refreshed after every
            // rebuild.
            AddServerIdentityCommand.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Picks the first profile in insertion order. An empty collection leaves the selection
        /// unchanged.
        /// </summary>
        private void SelectConnectionProfile()
        {
            if (ConnectionProfiles == null) return;
            if (ConnectionProfiles.Count > 0)
            {
                SelectedConnectionProfile = ConnectionProfiles[0];                
            }
        }
        #endregion
       
        #region Commands
        /// <summary>
        /// OK Command
        /// </summary>
        public DelegateCommand<object> OKCommand { get; private set; }

        /// <summary>
        /// AddConnectionProfile Command
        /// </summary>
        public DelegateCommand<object> AddConnectionProfileCommand { get; private set; }

        /// <summary>
        /// RenameConnectionProfile Command
        /// </summary>
        public DelegateCommand<object> RenameConnectionProfileCommand { get; private set; }

        /// <summary>
        /// RemoveConnectionProfile Command
        /// </summary>
        public DelegateCommand<object> RemoveConnectionProfileCommand { get; private set; }

        /// <summary>
        /// AddServerIdentity Command
        /// </summary>
        public DelegateCommand<object> AddServerIdentityCommand { get; private set; }

        /// <summary>
        /// RemoveServerIdentity Command
        /// </summary>
        public DelegateCommand<object> RemoveServerIdentityCommand { get; private set; }
        
        
        private void InitializeCommands()
        {
            OKCommand = new DelegateCommand<object>(OKCommandExecute, OKCommandCanExecute);
            AddConnectionProfileCommand = new DelegateCommand<object>(AddConnectionProfileCommandExecute, AddConnectionProfileCommandCanExecute);
            RenameConnectionProfileCommand = new DelegateCommand<object>(RenameConnectionProfileCommandExecute, RenameConnectionProfileCommandCanExecute);
            RemoveConnectionProfileCommand = new DelegateCommand<object>(RemoveConnectionProfileCommandExecute, RemoveConnectionProfileCommandCanExecute);
            AddServerIdentityCommand = new DelegateCommand<object>(AddServerIdentityCommandExecute, AddServerIdentityCommandCanExecute);
            RemoveServerIdentityCommand = new DelegateCommand<object>(RemoveServerIdentityCommandExecute, RemoveServerIdentityCommandCanExecute);
        }

        // OK command
        private void OKCommandExecute(object parameter)
        {
            // Remove and then save profiles
            ConnectionProfilesService.RemoveConnectionProfiles(m_ConnectionProfilesToRemove);
            // Removal runs before saving. A renamed profile sits both in the removal list and in
            // the saved collection, so it is removed first and then saved.
            ConnectionProfilesService.SaveConnectionProfiles(ConnectionProfiles);

            // Closes the editor with a true result, which makes ConnectionDialog reload its list
            // from the service.
            DialogResult = true;
        }
        private bool OKCommandCanExecute(object parameter)
        {
            return true;
        }

        // AddConnectionProfile command
        private void AddConnectionProfileCommandExecute(object parameter)
        {
            // The validator gets the current collection so that a name already in it can be
            // refused.
            StringInputDialog dialog = new StringInputDialog()
                                           {
                                               Title = RALROVO.Dialogs.Wpf.Resources.ConnectionProfilesEditor.AddConnectionProfile,
                                               Label = RALROVO.Dialogs.Wpf.Resources.ConnectionProfilesEditor.Name,
                                           };

            // Only allowed to add a name which isnt currently used
            dialog.ValidationRules.Add(new ConnectionProfileNameValidator(ConnectionProfiles));

            // Just for the layout
            dialog.Owner = this;

            // ShowDialog returns a nullable bool; comparing with true treats both false and null
            // as cancel.
            if (dialog.ShowDialog() == true)
            {
                ConnectionProfile connectionProfile = new ConnectionProfile();
                connectionProfile.Name = dialog.Value;
                ConnectionProfiles.Add(connectionProfile);
                // Selecting the new profile, which has no identities yet, triggers the callback,
                // so every merged service becomes available to add.
                SelectedConnectionProfile = connectionProfile;
            }
        }
        private bool AddConnectionProfileCommandCanExecute(object parameter)
        {
            return true;
        }

        // RenameConnectionProfile command
        private void RenameConnectionProfileCommandExecute(object parameter)
        {
            // The dialog opens with the current name filled in.
            StringInputDialog dialog = new StringInputDialog()
            {
                Title = RALROVO.Dialogs.Wpf.Resources.ConnectionProfilesEditor.RenameConnectionProfile,
                Label = RALROVO.Dialogs.Wpf.Resources.ConnectionProfilesEditor.Name,
                Value = SelectedConnectionProfile.Name,
            };

            // Only allowed to add a name which isnt currently used
            dialog.ValidationRules.Add(new ConnectionProfileNameValidator(ConnectionProfiles));

            // Just for the layout
            dialog.Owner = this;
            if (dialog.ShowDialog() == true)
            {
                // The rename changes the profile object in place. Because the same object is also
                // queued for removal, OK removes it and then saves it with the new name.
                SelectedConnectionProfile.Name = dialog.Value;

                // Need to remove and re-add ConnectionProfile name changes since the load function
                // does not return updated profile if the name of it has been changed            
                m_ConnectionProfilesToRemove.Add(SelectedConnectionProfile);
            }

        }
        private bool RenameConnectionProfileCommandCanExecute(object parameter)
        {
            if (SelectedConnectionProfile != null) return true;
            return false;
        }

        // RemoveConnectionProfile command
        private void RemoveConnectionProfileCommandExecute(object parameter)
        {
            // The profile is queued before it is dropped from the collection, so OK still removes
            // it from the service.
            m_ConnectionProfilesToRemove.Add(SelectedConnectionProfile);
            ConnectionProfiles.Remove(SelectedConnectionProfile);
            // When profiles remain, the first one in insertion order is selected, which reruns the
            // selection callback.
            if (ConnectionProfiles.Count > 0)
            {
                SelectedConnectionProfile = ConnectionProfiles[0];
            }
        }
        private bool RemoveConnectionProfileCommandCanExecute(object parameter)
        {
            if (SelectedConnectionProfile != null) return true;
            return false;
        }

        // AddServerIdentity command
        private void AddServerIdentityCommandExecute(object parameter)
        {
            // Adds an identity for the service chosen in the combo box. Rebuilding afterwards
            // drops that service from the offered list.
            SelectedConnectionProfile.AddServerIdentity(new ServerIdentity(SelectedService));
            MergeAndUpdateAvailableServices();
            
        }
        private bool AddServerIdentityCommandCanExecute(object parameter)
        {
            // Needs a selected profile to add to and at least one service still available.
            if (SelectedConnectionProfile != null && AvailableServices.Count > 0) return true;
            return false;
        }

        // RemoveServerIdentity command
        private void RemoveServerIdentityCommandExecute(object parameter)
        {
            // The identity comes from the command parameter; a parameter of any other type becomes
            // null through the as cast.
            SelectedConnectionProfile.RemoveServerIdentity(parameter as ServerIdentity);
            MergeAndUpdateAvailableServices();
        }

        private bool RemoveServerIdentityCommandCanExecute(object parameter)
        {
            return true;
        }
        #endregion
    }
}
