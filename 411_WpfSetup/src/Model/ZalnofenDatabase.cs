/*
 * Models one installable product, a database server run as a Windows service, for a WPF setup
 * wizard. Its selection, validity, licence path and backup state are bindable properties that
 * raise change notifications. Installing loads the licence file in the pre-install step.
 * Post-install then copies the licence, points the service's XML config and admin script at local
 * folders, registers the service through its own executable and starts it. Upgrade unregisters the
 * service first and then repeats the same post-install work. LicenceFileService is shared between
 * the steps: the post-install and post-upgrade hooks rely on the matching pre hook having set it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using WpfSetup.Commands;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Requirements;
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{
    /// <summary>
    /// Combines the product, licence, service, logging and configuration-backup contracts in one
    /// class; the overridden Internal hooks below hold the per-step work for install, uninstall and
    /// upgrade.
    /// </summary>
    public class ZalnofenDatabase : ProductBase, IProduct, ILicensed, IService, ILogging, IConfigurationBackup
    {
        /// <summary>
        /// Must stay a compile-time constant because LicenceValid below takes it as an attribute
        /// argument; Name shows it through the localizer.
        /// </summary>
        public const string _Name = "Zalnofen Database";
        private const string _Hint = "Eh?";
        private const InstallationPriority _Priority = InstallationPriority.Service_Low;

        private readonly ServiceModel _ServiceModel;
        private readonly SeviceLogModel _SeviceLogModel;

        private bool _Selected = false;
        private ValidityStatus _ValidityStatus;
        private InstallationAction _InstallationAction;

        private const bool _CanInstall = true;
        private const bool _CanUninstall = true;

        private const bool _IsLicensed = true;
        /// <summary>
        /// Passed to the LicenceValid attribute with CheckProductId = true, so the licence file
        /// must name this product id to pass validation.
        /// </summary>
        private const string _LicenceProductId = "JalmeDor DB Server";
        private string _LicensePath;
        private InstallationState _ProcessAction;

        /// <summary>
        /// Used both to build ServiceModel and as the executable that registers or unregisters the
        /// service.
        /// </summary>
        public const string ServiceExecutionName = "RALROVO.Db.Server.Host.exe";
        /// <summary>
        /// The XML config rewritten after install and upgrade, and also the only file listed for
        /// configuration backup.
        /// </summary>
        public const string ConfigFileName = "RALROVO.Db.Server.Host.exe.config";

        /// <summary>
        /// Sent to the service executable as the instanceName argument on both install and
        /// uninstall.
        /// </summary>
        public const string InstanceName = "ZalnofenDB";
        /// <summary>
        /// Expands to "ZalnofenDB_ZalnofenDB".
        /// </summary>
        public const string ServiceName = InstanceName + "_" + InstanceName;
        /// <summary>
        /// Feature name returned by GetFeatureName.
        /// </summary>
        public const string FeaturePartName = "Database";
        /// <summary>
        /// The folder names below are combined with RootInstallationPath, not with
        /// InstallationPath.
        /// </summary>
        public const string InstallationFolderName = "Zalnofen Database";
        public const string LoggingFolderName = "Zalnofen Database Logs";

        /// <summary>
        /// Requirement types this product needs; the constructor maps them to shared requirement
        /// instances.
        /// </summary>
        private readonly List<Type> _RequirementsTypes;
        private List<IRequirement> _RequirementsInstances;

        /// <summary>
        /// Files copied by BackupConfiguration, one BackupFile call each.
        /// </summary>
        private readonly List<FileConfiguration> _Configurations;
        private OperationResult _BackupConfigurationResult;

        private readonly SetProductSingleAddCommand _SetProductSingleAddCommand;
        private readonly SetProductSingleRemoveCommand _SetProductSingleRemoveCommand;

        public override string Name => Localizations.GT._(_Name);
        public string Hint => Localizations.GT._(_Hint);

        public override InstallationPriority Priority => InstallationPriority.Service_Low;
        public override string MsiSourceName => "ZalnofenSCADADatabaseComponents.msi";

        public ServiceModel ServiceModel => _ServiceModel;
        public SeviceLogModel SeviceLogModel => _SeviceLogModel;

        /// <summary>
        /// Yields an empty string when no root is set; for a root of C:\Apps it gives
        /// C:\Apps\Zalnofen Database.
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

        public bool Selected
        {
            get { return _Selected; }
            // The notification is raised before DetermineInstallationState runs, and the new
            // selection is passed on so the installation state is recomputed from it.
            set
            {
                _Selected = value;
                RaisePropertyChanged(nameof(Selected));
                DetermineInstallationState(value);
            }
        }

        public ValidityStatus ValidityStatus
        {
            get { return _ValidityStatus; }
            set
            {
                _ValidityStatus = value;
                RaisePropertyChanged(nameof(ValidityStatus));
            }
        }

        public override InstallationAction InstallationAction
        {
            get { return _InstallationAction; }
            set
            {
                _InstallationAction = value;
                RaisePropertyChanged(nameof(InstallationAction));
            }
        }

        public bool CanInstall => true;

        public bool CanUninstall => true;

        public bool IsLicensed => true;

        public string LicenceProductId => _LicenceProductId;

        /// <summary>
        /// Required rejects an empty path, LicenceValid checks the product id but skips the update
        /// limit, and LicenseSelectSettings configures the file picker that fills this value.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Please select license file.")]
        [LicenceValid(CheckUpdateLimit = false, CheckProductId = true, ProductName = _Name, LicenceProductId = _LicenceProductId)]
        [LicenseSelectSettings("License File", "Insert?!", SelectStarters.ApplicationDirectory, LicenceToolType.JalmeDorLicenceTool)]
        public string LicensePath
        {
            get { return _LicensePath; }
            set
            {
                _LicensePath = value;
                RaisePropertyChanged(nameof(LicensePath));
            }
        }

        /// <summary>
        /// Assigned a fresh in-memory service in PreInstallInternal and PreUpgradeInternal, then
        /// read by the post hooks.
        /// </summary>
        public ILicenceFileService LicenceFileService { get; set; }


        public InstallationState ProcessAction
        {
            get { return _ProcessAction; }
            set { _ProcessAction = value; }
        }

        public override List<Type> RequirementsTypes => _RequirementsTypes;
        public List<IRequirement> RequirementsInstances => _RequirementsInstances;

        public List<FileConfiguration> Configurations => _Configurations;

        public OperationResult BackupConfigurationResult
        {
            get { return _BackupConfigurationResult; }
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged(nameof(BackupConfigurationResult));
            }
        }
        public ICommand SetProductSingleAdd => _SetProductSingleAddCommand;
        public ICommand SetProductSingleRemove => _SetProductSingleRemoveCommand;

        /// <summary>
        /// The service model, log model and installed state are all built here from values current
        /// at construction time.
        /// </summary>
        public ZalnofenDatabase()
        {
            _ProcessAction = InstallationState.NotDetermined;
            _ServiceModel = new ServiceModel(ServiceName, ServiceExecutionName);
            // The log folder path is computed once from RootInstallationPath as it is now; a later
            // change to the root does not update it.
            _SeviceLogModel = new SeviceLogModel(Path.Combine(RootInstallationPath, LoggingFolderName), string.Empty, ".log");
            // Installed state is probed once here and stored in the base-class field that
            // GetIsInstalled reads through CurrentInstallationState.
            _CurrentInstallationState = IsProductInstalled();
            _SetProductSingleAddCommand = new SetProductSingleAddCommand();
            _SetProductSingleRemoveCommand = new SetProductSingleRemoveCommand();

            this._RequirementsTypes = new List<Type>()
            {
                typeof(IsUserAdministratorCheck),
                typeof(DotNetFrameworkCheck),
                typeof(Port9876Check),
                typeof(Port11112Check)
            };
            // Filters the shared requirement instances by exact runtime type, so a subclass of a
            // listed check does not match; a type with no registered instance is simply absent.
            _RequirementsInstances = RequirementsController.Requirements
                .Where(a => _RequirementsTypes.Contains(a.GetType())).ToList();

            this._Configurations = new List<FileConfiguration>()
            {
                new FileConfiguration(ConfigFileName,string.Empty)
            };
        }

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }
        /// <summary>
        /// Only the Installed state counts; NotDetermined and every other state give false.
        /// </summary>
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


        /// <summary>
        /// Reads the licence into memory before files are laid down, so PostInstallInternal can
        /// copy it into the installed folder.
        /// </summary>
        protected override OperationResult PreInstallInternal()
        {
            LicenceFileService = new MemoryLicenceFileService();
            LicenceFileService.Initialize(LicensePath);
            return OperationResult.ResultOK;
        }
        protected override OperationResult PostInstallInternal()
        {
            LogController.Info("Installing started: " + Name);

            // Copies the licence held in memory into the installation folder.
            bool copyLicenceResult = LicenceFileService.CopyLicenceToDirectory(InstallationPath);

            // CreateDirectory does nothing when the folder already exists, so reinstalling over
            // existing data keeps it.
            string InfrastructureDataPath = Path.Combine(RootInstallationPath, "Zalnofen Database Warehouse");
            Directory.CreateDirectory(InfrastructureDataPath);

            // The path is built from InstallationFolderName, the same folder InstallationPath uses.
            XDocument configFile = XDocument.Load(Path.Combine(RootInstallationPath, InstallationFolderName, ConfigFileName));
            // Takes every child element of appSettings, which are the key/value entries the next
            // three lines search.
            var appSettings = configFile.Root.Descendants("appSettings").Descendants();
            // The three keys all point at the same warehouse folder; First throws if a key is
            // missing, and an entry with no key attribute throws while filtering.
            appSettings.Where(a => a.Attribute("key").Value == "InfrastructureDataPath").Attributes("value").First().Value = InfrastructureDataPath;
            appSettings.Where(a => a.Attribute("key").Value == "LogsPath").Attributes("value").First().Value = InfrastructureDataPath;
            appSettings.Where(a => a.Attribute("key").Value == "PermanentFilesPath").Attributes("value").First().Value = InfrastructureDataPath;

            // Matches any listener named circular under any trace source and uses the first one;
            // when none matches, the log folder is neither created nor written to the config.
            XElement LogPath = configFile.XPathSelectElement("configuration/system.diagnostics/sources/source/listeners/*[@name='circular']");
            if (LogPath != null)
            {
                var logPath = Path.Combine(RootInstallationPath, LoggingFolderName);
                Directory.CreateDirectory(logPath);
                // The matched listener must carry an initializeData attribute, otherwise this
                // assignment throws.
                LogPath.Attribute("initializeData").Value = Path.Combine(logPath, "torsarixserver.log");
            }
            // Saves to the same path it loaded from, replacing the shipped config.
            configFile.Save(Path.Combine(RootInstallationPath, InstallationFolderName, ConfigFileName));

            // Renames the admin page title by plain text replacement; if the old title is absent,
            // the file is written back unchanged.
            var text = File.ReadAllText(Path.Combine(RootInstallationPath, InstallationFolderName, "admin", "config.js"));
            text = text.Replace("Cymerex DB Administration", "Zalnofen DB Administration");
            File.WriteAllText(Path.Combine(RootInstallationPath, InstallationFolderName, "admin", "config.js"), text);

            // Produces arguments such as --installService --instanceName ZalnofenDB --configFile
            // <escaped path>, with "--" as the key prefix and a space between key and value.
            string processResult = ServiceController.RunServiceExecutable(InstallationPath, ServiceExecutionName, new Dictionary<string, string>(){
                                { "installService", string.Empty },
                                { "instanceName",InstanceName},
                                { "configFile",PathHelpers.Escape(
                                    Path.Combine(InstallationPath,ConfigFileName)) } },
                                "--", " ");
            // Any output from the executable, null or empty aside, is treated as failure; the
            // service is then left unstarted and ResultCannotStartService is returned.
            if (string.IsNullOrEmpty(processResult))
            {
                LogController.Info("Installing service complete - SUCCESS: " + ServiceName);
                ServiceController.StartService(ServiceName);
                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning("Installing service complete, but cannot be started: " + ServiceName);
                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Unregisters the service before its files are removed, passing the executable's full path
        /// rather than the bare name used on install.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            LogController.Info("Uninstalling started: " + Name);

            // Whatever the executable prints, this step returns ResultOK.
            string processResult = ServiceController.RunServiceExecutable(InstallationPath, Path.Combine(InstallationPath, ServiceExecutionName), new Dictionary<string, string>(){
                                { "uninstallService", string.Empty },
                                { "instanceName",InstanceName},
                                { "configFile",PathHelpers.Escape(
                                    Path.Combine(InstallationPath,ConfigFileName)) } },
                                "--", " ");

            LogController.Info("Uninstalling completed: " + Name);
            return OperationResult.ResultOK;

        }


        /// <summary>
        /// Nothing remains to do once the service is unregistered and files are removed.
        /// </summary>
        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Reloads the licence for PostUpgradeInternal, then unregisters the old service so the
        /// upgraded files can register it again.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            LicenceFileService = new MemoryLicenceFileService();
            LicenceFileService.Initialize(LicensePath);
            string processResult = ServiceController.RunServiceExecutable(InstallationPath, Path.Combine(InstallationPath, ServiceExecutionName), new Dictionary<string, string>(){
                                { "uninstallService", string.Empty },
                                { "instanceName",InstanceName},
                                { "configFile",PathHelpers.Escape(
                                    Path.Combine(InstallationPath,ConfigFileName)) } },
                                "--", " ");
            // Only an exact empty string counts as success here, so a null result fails, unlike
            // the IsNullOrEmpty check used after install.
            if (processResult == string.Empty)
                return OperationResult.ResultOK;
            else
                return OperationResult.ResultCannotStartService;
        }

        /// <summary>
        /// Repeats the post-install steps on the upgraded files, so a change to one of the two
        /// methods usually needs the same change in the other.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {

            bool copyLicenceResult = LicenceFileService.CopyLicenceToDirectory(InstallationPath);

            string InfrastructureDataPath = Path.Combine(RootInstallationPath, "Zalnofen Database Warehouse");
            Directory.CreateDirectory(InfrastructureDataPath);

            XDocument configFile = XDocument.Load(Path.Combine(RootInstallationPath, InstallationFolderName, ConfigFileName));
            var appSettings = configFile.Root.Descendants("appSettings").Descendants();
            appSettings.Where(a => a.Attribute("key").Value == "InfrastructureDataPath").Attributes("value").First().Value = InfrastructureDataPath;
            appSettings.Where(a => a.Attribute("key").Value == "LogsPath").Attributes("value").First().Value = InfrastructureDataPath;
            appSettings.Where(a => a.Attribute("key").Value == "PermanentFilesPath").Attributes("value").First().Value = InfrastructureDataPath;

            XElement LogPath = configFile.XPathSelectElement("configuration/system.diagnostics/sources/source/listeners/*[@name='circular']");
            
            if (LogPath != null)
            {
                var logPath = Path.Combine(RootInstallationPath, LoggingFolderName);
                Directory.CreateDirectory(logPath);
                LogPath.Attribute("initializeData").Value = Path.Combine(logPath, "torsarixserver.log");
            }
            configFile.Save(Path.Combine(RootInstallationPath, InstallationFolderName, ConfigFileName));

            var text = File.ReadAllText(Path.Combine(RootInstallationPath, InstallationFolderName, "admin", "config.js"));
            text = text.Replace("Cymerex DB Administration", "Zalnofen DB Administration");
            File.WriteAllText(Path.Combine(RootInstallationPath, InstallationFolderName, "admin", "config.js"), text);

            string processResult = ServiceController.RunServiceExecutable(InstallationPath, ServiceExecutionName, new Dictionary<string, string>(){
                                { "installService", string.Empty },
                                { "instanceName",InstanceName},
                                { "configFile",PathHelpers.Escape(
                                    Path.Combine(InstallationPath,ConfigFileName)) } },
                                "--", " ");

            if (string.IsNullOrEmpty(processResult))
            {
                LogController.Info("Installing service complete - SUCCESS: " + ServiceName);
                ServiceController.StartService(ServiceName);
                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning("Installing service complete, but cannot be started: " + ServiceName);
                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Sets the in-progress result first so bound views show it while the files are copied.
        /// </summary>
        public void BackupConfiguration()
        {
            this.BackupConfigurationResult = OperationResult.ResultBackupInProgress;
            List<OperationResult> results = new List<OperationResult>();
            // The controller is given both the root and the product folder along with the display
            // name for this backup run.
            BackupController controller = new BackupController(this.RootInstallationPath, this.InstallationPath, Name);
            foreach (FileConfiguration fileConfiguration in Configurations)
            {
                results.Add(controller.BackupFile(fileConfiguration));
            }
            // All is true on an empty list, so with no configurations the backup reports complete;
            // with the one config file here, that file's result decides the outcome.
            if (results.All(r => r.Result == true))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }

    }
}
