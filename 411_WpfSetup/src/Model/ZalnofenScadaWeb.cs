using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Localizations;
using Converters = WpfSetup.Helpers.Converters;

namespace WpfSetup.Model
{
    /// <summary>
    /// Extension of Product. Life of Zalnofen SCADA Web Client = Domain Server. Zalnofen SCADA Web Client is interface for operator
    /// </summary>
    public class ZalnofenScadaWeb : ProductBase, IConfigurationBackup, IProductDependency, IWebService
    {
        /// <summary>
        /// Name of product displayed in Setup
        /// </summary>
        public const string _Name = "Zalnofen SCADA Web";

        /// <summary>
        /// Alert displayed on GUI hover
        /// </summary>
        private string _Hint = "Hello, I am Zalnofen SCADA Web!";

        /// <summary>
        /// Defines if this <see cref="ProductBase"/> need to be installed
        /// </summary>
        private bool _Selected;

        /// <summary>
        /// Determines if product can be installed.
        /// </summary>
        private bool _CanInstall = true;

        /// <summary>
        /// Determines installation priority in queue
        /// </summary>
        private InstallationPriority _Priority = InstallationPriority.WebClient;

        /// <summary>
        /// Determines if product can be uninstalled.
        /// </summary>
        private bool _CanUninstall = true;

        /// <summary>
        /// Actual <see cref="ProductBase"/> state - what should happen with <see cref="ProductBase"/> after finised setup process
        /// </summary>
        private InstallationState _ProcessAction;

        /// <summary>
        /// Actual installation action of <see cref="ProductBase"/>
        /// </summary>
        private InstallationAction _InstallationAction;

        /// <summary>
        /// List of data types required on target system
        /// </summary>
        private List<Type> _RequirementsTypes;

        private List<Backup.FileConfiguration> _Configurations;

        private OperationResult _BackupConfigurationResult;

        private bool _FileHistory;

        private bool _StopWebSite;

        /// <summary>
        /// Name of the service in Windows
        /// </summary>
        public const string ServiceName = "";

        /// <summary>
        /// The part of the file that will be passed to <xref href="Or.Microsoft.Deployment.WindowsInstaller.Session"/> for registering MSI Feature
        /// </summary>
        public const string FeaturePartName = "ScadaGui";

        /// <summary>
        /// Name of folder where is <see cref="ProductBase"/> installed - child of <xref href="InstallationPath"/>
        /// </summary>
        public const string InstallationFolderName = @"Web Client\Zalnofen Scada Web";

        /// <summary>
        /// Name of web configuration file
        /// </summary>
        public const string ConfigurationFileName = "config.js";

        /// <summary>
        /// Name of Get Product
        /// </summary>
        public override string Name => GT._(_Name);

        public string Hint => GT._(_Hint);

        /// <summary>
        /// Where should be product placed in installation order.
        /// </summary>
        public override InstallationPriority Priority => _Priority;

        /// <summary>
        /// Original name of MSI file on Setup target (e.g. "ZalnofenScadaWeb.msi")
        /// </summary>
        public override string MsiSourceName => "ZalnofenSCADAMainComponents.msi";

        /// <summary>
        /// Path where is saved this version of Setup
        /// </summary>
        public override string InstallationPath =>
            (!string.IsNullOrEmpty(RootInstallationPath)) ? Path.Combine(RootInstallationPath, InstallationFolderName) : string.Empty;

        /// <summary>
        /// Define if this <see cref="ProductBase"/> need to be installed
        /// </summary>
        public bool Selected
        {
            get => _Selected;
            set
            {
                _Selected = value;
                RaisePropertyChanged("Selected");
                SetProcessAction(Converters.NullableBoolToInstallationState(value));
            }
        }

        /// <summary>
        /// Determines if product can be installed.
        /// </summary>
        public bool CanInstall => _CanInstall;

        /// <summary>
        /// Determines if product can be uninstalled.
        /// </summary>
        public bool CanUninstall => _CanUninstall;

        /// <summary>
        /// Actual <see cref="ProductBase"/> state - what should happen with <see cref="ProductBase"/> after finised setup process
        /// </summary>
        public InstallationState ProcessAction
        {
            get => _ProcessAction;
            set => _ProcessAction = value;
        }

        /// <summary>
        /// Actual installation action of <see cref="ProductBase"/>
        /// </summary>
        public override InstallationAction InstallationAction
        {
            get => _InstallationAction;
            set
            {
                _InstallationAction = value;
                RaisePropertyChanged("InstallationAction");
            }
        }

        /// <summary>
        /// Set of Type containing dependency of install to run
        /// </summary>
        public override List<Type> RequirementsTypes => _RequirementsTypes;

        /// <summary>
        /// List of configuration to be saved on backup
        /// </summary>
        public List<Backup.FileConfiguration> Configurations => _Configurations;

        public OperationResult BackupConfigurationResult
        {
            get => _BackupConfigurationResult;
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged("BackupConfigurationResult");
            }
        }

        public IProductConfigurationService ConfigurationService { get; private set; }

        [AttributesLib.CheckBoxSettings("File History", "....", 10, true)]
        public bool FileHistory
        {
            get => _FileHistory;
            set
            {
                _FileHistory = value;
                RaisePropertyChanged("FileHistory");
            }
        }

        [AttributesLib.CheckBoxSettings("Stop Web Sites", "....", 10, true)]
        public bool StopWebSite
        {
            get => _StopWebSite;
            set
            {
                _StopWebSite = value;
                RaisePropertyChanged("StopWebSite");
            }
        }





        public ZalnofenScadaWeb()
        {
            _ProcessAction = InstallationState.NotDetermined;
            _CurrentInstallationState = IsProductInstalled();

            // The empty subfolder means config.js sits in the install root, while web.config is
            // backed up from the api subfolder.
            _Configurations = new List<Backup.FileConfiguration>
            {
                new Backup.FileConfiguration(ConfigurationFileName, ""),new Backup.FileConfiguration("web.config", "api")
            };

            // Must run after InstallationPath can be resolved; the setter raises a property
            // change, so the UI sees the detected value.
            FileHistory = TryGetFileHistoryOption();
            StopWebSite = true;

            // Only a free port 80 is required, matching the port the IIS site is bound to in
            // PostInstallInternal.
            _RequirementsTypes = new List<Type>() { typeof(Requirements.Port80Check) };
        }
        /// <summary>
        /// Reads the history storage choice back from an installed config.js so the checkbox
        /// reflects the previous install; the file is read with InstallationPath, which is empty
        /// when RootInstallationPath is not set.
        /// </summary>
        private bool TryGetFileHistoryOption()
        {
            try
            {
                string configFilePath = Path.Combine(InstallationPath, ConfigurationFileName);
                if (File.Exists(configFilePath))
                {
                    string fileText = File.ReadAllText(configFilePath);
                    // The commented-out line in config.js is taken to mean the database history
                    // provider was switched off, so file history is reported as not chosen; any
                    // other content, a missing file or a read error all default to file history.
                    if (fileText.Contains("//RALROVOVisionConfig.DefaultHistoryProviderId = \"7fa3f8d7-d73d-4d6f-9e30-e424690a22b4\";"))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }

        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed)
                return true;
            else
                return false;
        }

        public string GetServiceName()
        {
            return ServiceName;
        }

        protected override OperationResult PreInstallInternal()
        {
            // The configuration service is created here and used in PostInstallInternal, so the
            // post step depends on this pre step having run first.
            ConfigurationService = new ScadaWebClientConfigurationService(ConfigurationFileName, FileHistory ? DatabaseType.FileStorage : DatabaseType.ZalnofenDB);
            // The history choice is stored in the product registry so later runs can see whether
            // file or database history was picked.
            if (FileHistory)
                RegistryController.WriteToProductRegistry(Name, "HistoryType", "File");
            else
                RegistryController.WriteToProductRegistry(Name, "HistoryType", "Database");

            return OperationResult.ResultOK;
        }

        protected override OperationResult PostInstallInternal()
        {
            try
            {
                var ret = false;
                // Sites on port 80 are stopped before the new site is created so the new binding
                // on port 80 is not blocked; the result is kept and only reported at the end.
                if (StopWebSite)
                    ret = InternetInformationServiceController.StopSitesByPort(80);
                var iisController = new InternetInformationServiceController();
                var appPool = iisController.CreateNewApplicationPool();

                // If no application pool could be created, no site is created either, but the
                // configuration is still copied.
                if (appPool != null)
                {
                    var site = iisController.CreateNewSite("ZalnofenScada_Web", InstallationPath, "*", "80", "*");
                    if (site != null)
                    {
                        // The api folder becomes its own application under the new pool, separate
                        // from the static client at the site root.
                        iisController.ConvertDirectoryToAplication(site, appPool, "/api", Path.Combine(InstallationPath, "api"));
                    }
                }

                // Throws if PreInstallInternal did not set ConfigurationService; the exception is
                // reported as an IIS setup failure.
                ConfigurationService.CopyConfigurationToDirectory(InstallationPath);

                // A failed stop of other sites is reported only after the site and configuration
                // are already in place, so this result does not mean nothing was installed.
                if (StopWebSite)
                {
                    if (ret)
                    {
                        return OperationResult.ResultOK;
                    }
                    else
                    {
                        return OperationResult.ResultCannotStopIISSite;
                    }
                }
                return OperationResult.ResultOK;
            }
            catch (Exception e)
            {
                LogController.Error(Name, e);
                return OperationResult.ResultSetupIISSiteFailed;
            }
        }

        protected override OperationResult PreUninstallInternal()
        {
            var iisController = new InternetInformationServiceController();

            // Both removals are always attempted; the result is OK only when both succeed.
            var vDirRemovedResult = iisController.RemoveVirtualDirectory("ZalnofenScada_Web", "/");
            var siteRemovedResult = iisController.RemoveSite("ZalnofenScada_Web");

            if (vDirRemovedResult && siteRemovedResult)
                return OperationResult.ResultOK;


            else
            {
                return OperationResult.ResultCannotRemoveIISSite;

            }
        }

        protected override OperationResult PostUninstallInternal()
        {

            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Repeats the pre-install steps so that PostUpgradeInternal has a configuration service
        /// built with the current history choice.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            ConfigurationService = new ScadaWebClientConfigurationService(ConfigurationFileName, FileHistory ? DatabaseType.FileStorage : DatabaseType.ZalnofenDB);
            if (FileHistory)
                RegistryController.WriteToProductRegistry(Name, "HistoryType", "File");
            else
                RegistryController.WriteToProductRegistry(Name, "HistoryType", "Database");

            return OperationResult.ResultOK;
        }

        /// <summary>
        /// On upgrade the IIS site is not recreated; only the configuration is regenerated into the
        /// install folder.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {

            var copyConfig = ConfigurationService.CopyConfigurationToDirectory(InstallationPath);
            if (copyConfig)
            {
                return OperationResult.ResultOK;
            }
            else
            {
                return OperationResult.ResultCannotGenerateConfiguration;
            }
        }

        /// <summary>
        /// Every configured file is backed up even when an earlier one fails; the overall result is
        /// complete only when all of them succeed.
        /// </summary>
        public void BackupConfiguration()
        {

            BackupConfigurationResult = OperationResult.ResultBackupInProgress;
            var backupResult = new List<OperationResult>();
            var backupController = new BackupController(RootInstallationPath, InstallationPath, Name);

            foreach (var conf in Configurations)
            {
                backupResult.Add(backupController.BackupFile(conf));
            }

            if (backupResult.All(r => r.Result))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }
    }
}
