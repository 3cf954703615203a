/*
 * Describes the database adapter as an installable product: its package name, install folder,
 * requirement checks, the one config file it backs up, and the IIS site it runs under. The base
 * class drives the lifecycle through the Pre/Post hook overrides, and here only post-install and
 * pre-uninstall do work. After install, ChangeConfigFile rewrites Web.config to point storage and
 * logging at a folder under the root install path. IIS then gets an application pool, a site and a
 * Bin application. Before uninstall the site is removed. BackupConfiguration copies the listed
 * config files and reports progress through BackupConfigurationResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using WpfSetup.Commands;
using WpfSetup.Controller;
using WpfSetup.Localizations;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Requirements;

namespace WpfSetup.Model
{
    public class ZalnofenDatabaseAdapter : ProductBase, IProduct, IWebService, IConfigurationBackup
    {
        public const string _Name = "Zalnofen Database Adapter";
        public const string FeaturePartName = "SPDBA";
        private const string _Hint = "Eh?";
        private const InstallationPriority _Priority = InstallationPriority.Normal;
        public override string Name { get { return GT._(_Name); } }
        public string Hint { get { return GT._(_Hint); } }
        public override InstallationPriority Priority { get { return _Priority; } }
        public override string MsiSourceName { get { return "ZalnofenSCADADatabaseComponents.msi"; } }

        public const string InstallationFolderName = "Database Adapter";
        /// <summary>
        /// Empty while RootInstallationPath is unset; otherwise the adapter folder under it. For
        /// example, a root of Root gives Root\Database Adapter.
        /// </summary>
        public override string InstallationPath
        {
            get
            {
                if (!string.IsNullOrEmpty(RootInstallationPath))
                    return Path.Combine(RootInstallationPath, InstallationFolderName);
                else
                    return string.Empty;
            }
        }

        private bool _Selected;
        public bool Selected
        {
            get { return _Selected; }
            // After raising the change, hands the new value to DetermineInstallationState on every
            // set.
            set
            {
                _Selected = value;
                RaisePropertyChanged("Selected");
                DetermineInstallationState(value);
            }
        }

        private ValidityStatus _ValidityStatus;
        public ValidityStatus ValidityStatus
        {
            get { return _ValidityStatus; }
            set
            {
                _ValidityStatus = value;
                RaisePropertyChanged("ValidityStatus");
            }
        }

        private InstallationState _ProcessAction;
        public InstallationState ProcessAction
        {
            get { return _ProcessAction; }
            set { _ProcessAction = value; }
        }

        #region Configuration
        public const string ConfigFileName = "Web.config";

        #endregion


        #region Web Service
        public const string SiteName = "ZalnofenDatabaseAdapter";
        private const string LoggingFolderName = "Database Adapter Service";

        #endregion

        #region IProduct implementation

        #region Installation process
        /// <summary>
        /// Fixed in the constructor. Groups read it through RequirementsTypes to collect their
        /// shared checks.
        /// </summary>
        private readonly List<Type> _RequirementsTypes;
        private List<IRequirement> _RequirementsInstances;
        private readonly List<FileConfiguration> _Configurations;

        /// <summary>
        /// Never changed anywhere in this class, so CanInstall and CanUninstall stay true.
        /// </summary>
        private bool _CanInstall = true;
        private bool _CanUninstall = true;

        private InstallationAction _InstallationAction;

        public override InstallationAction InstallationAction
        {
            get { return _InstallationAction; }
            set
            {
                _InstallationAction = value;
                RaisePropertyChanged("InstallationAction");
            }
        }
        public override List<Type> RequirementsTypes { get { return _RequirementsTypes; } }
        public List<IRequirement> RequirementsInstances { get { return _RequirementsInstances; } }
        public List<FileConfiguration> Configurations { get { return _Configurations; } }

        public bool CanInstall { get { return _CanInstall; } }

        public bool CanUninstall { get { return _CanUninstall; } }

        private OperationResult _BackupConfigurationResult;
        public OperationResult BackupConfigurationResult
        {
            get { return _BackupConfigurationResult; }
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged("BackupConfigurationResult");
            }
        }


        #region Commands
        private readonly SetProductSingleAddCommand _SetProductSingleAddCommand;
        private readonly SetProductSingleRemoveCommand _SetProductSingleRemoveCommand;
        public ICommand SetProductSingleAdd { get { return _SetProductSingleAddCommand; } }
        public ICommand SetProductSingleRemove { get { return _SetProductSingleRemoveCommand; } }
        #endregion
        #endregion



        #endregion



        /// <summary>
        /// Captures the current installation state before anything else, then builds the commands.
        /// It binds requirement checks by matching the four types against instances already
        /// registered in RequirementsController.Requirements, and a type with no registered
        /// instance is left out of RequirementsInstances. RequirementsController has to be
        /// populated before this runs, or the list comes out empty.
        /// </summary>
        public ZalnofenDatabaseAdapter()
        {
            _CurrentInstallationState = IsProductInstalled();
            _SetProductSingleAddCommand = new SetProductSingleAddCommand();
            _SetProductSingleRemoveCommand = new SetProductSingleRemoveCommand();

            _RequirementsTypes = new List<Type>
            {
                typeof(IsUserAdministratorCheck),
                typeof(IISVersionCheck),
                typeof(IISAspDotNet45Check),
                typeof(Port8686Check)
            };

            _RequirementsInstances = RequirementsController.Requirements.Where(a => _RequirementsTypes.Contains(a.GetType())).ToList();

            _Configurations = new List<FileConfiguration> { new FileConfiguration("web.config", "") };
        }

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }

        /// <summary>
        /// True only for InstallationState.Installed; every other state yields false.
        /// </summary>
        public bool GetIsInstalled()
        {
            if (this.CurrentInstallationState == InstallationState.Installed)
                return true;
            return false;
        }

        public string GetServiceName()
        {
            return string.Empty;
        }


        #region Product - logic
        protected override OperationResult PreInstallInternal()
        {
            // ALWAYS RETURN No Errors!
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Loads the deployed config and points the KeyValuePersistentStorageRoot app setting at
        /// the logging folder under RootInstallationPath. When a LogFileListener is configured, it
        /// creates that folder and aims the log file there, then saves the file in place. With a
        /// root of Root both end up under Root\Database Adapter Service, with the log named
        /// adapter.log. Throws if the file is missing, or from First if no setting has that key.
        /// </summary>
        public bool ChangeConfigFile()
        {
            XDocument doc = XDocument.Load(Path.Combine(InstallationPath, ConfigFileName));

            // Takes every child element of every appSettings node, and the filter below reads each
            // one's key attribute.
            var appSettings = doc.Root.Descendants("appSettings").Descendants();
            appSettings.Where(a => a.Attribute("key").Value == "KeyValuePersistentStorageRoot").Attributes("value").First().Value = Path.Combine(RootInstallationPath, LoggingFolderName);

            XElement logFileListener = doc.XPathSelectElement(@"configuration/system.diagnostics/sources/source/listeners/*[@name='LogFileListener']");
            if (logFileListener != null)
            {
                string destinationPath = Path.Combine(RootInstallationPath, LoggingFolderName);
                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(destinationPath);
                logFileListener.Attribute("initializeData").Value = Path.Combine(destinationPath, "adapter.log");
            }

            doc.Save(Path.Combine(InstallationPath, ConfigFileName));
            return true;
        }

        /// <summary>
        /// Order matters: the config is rewritten first, the site is created only if the
        /// application pool was created, and Bin is converted only if the site exists. A null pool
        /// or site ends the IIS setup quietly, and the result is ResultOK whenever no exception
        /// escapes.
        /// </summary>
        protected override OperationResult PostInstallInternal()
        {
            bool configChangeResult = ChangeConfigFile();

            InternetInformationServiceController iisController = new InternetInformationServiceController();
            Microsoft.Web.Administration.ApplicationPool appPool = iisController.CreateNewApplicationPool();
            if (appPool != null)
            {
                Microsoft.Web.Administration.Site site = iisController.CreateNewSite(SiteName, InstallationPath, "*", "8686", "*");
                if (site != null)
                {
                    iisController.ConvertDirectoryToAplication(site, appPool, "/Bin", Path.Combine(InstallationPath, "Bin"));
                }
            }

            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Removes only the IIS site named SiteName. The application pool created in
        /// PostInstallInternal is not touched here.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            InternetInformationServiceController iisController = new InternetInformationServiceController();
            iisController.RemoveSite(SiteName);

            return OperationResult.ResultOK;
        }

        protected override OperationResult PostUninstallInternal()
        {
            // ALWAYS RETURN No Errors!
            return OperationResult.ResultOK;
        }

        protected override OperationResult PreUpgradeInternal()
        {
            // ALWAYS RETURN No Errors!
            return OperationResult.ResultOK;
        }

        protected override OperationResult PostUpgradeInternal()
        {
            // ALWAYS RETURN No Errors!
            return OperationResult.ResultOK;
        }
        #endregion

        /// <summary>
        /// Marks the backup as in progress, then backs up every entry of Configurations through a
        /// BackupController rooted at the install paths. It reports complete only if each result is
        /// true. An empty list counts as complete, and an exception from BackupFile leaves the
        /// status at in progress.
        /// </summary>
        public void BackupConfiguration()
        {
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;

            List<OperationResult> listResult = new List<OperationResult>();
            BackupController backupController = new BackupController(RootInstallationPath, InstallationPath, Name);
            foreach (FileConfiguration file in Configurations)
            {
                listResult.Add(backupController.BackupFile(file));
            }

            if (listResult.All(r => r.Result == true))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }
    }
}
