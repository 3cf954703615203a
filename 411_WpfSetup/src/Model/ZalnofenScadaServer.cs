/*
 * Models the server product for the setup wizard. It exposes the product's name, MSI source,
 * install path, license file and projects folder to the UI, raising change notifications, and it
 * runs the install, uninstall and upgrade hooks. The constructor reads the projects path from the
 * registry, builds the service and log models, declares the web product as a dependency, and picks
 * its entries from the shared requirement checks. PreInstall and PreUpgrade load the license into
 * a memory service that PostInstall and PostUpgrade later copy into the install folder. The post
 * steps rewrite the host config file, register the Windows service through its executable, and
 * start it when the executable's output looks successful. The backup methods hand the config file
 * and the project directory to BackupController and publish progress through bindable result
 * properties.
 */
using System;
using System.Linq;
using WpfSetup.Model.Service;
using WpfSetup.Model.Requirements;
using System.Xml.Linq;
using WpfSetup.Controller;
using WpfSetup.Commands;
using System.Windows.Input;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using WpfSetup.Model.Backup;
using WpfSetup.Localizations;
using WpfSetup.Helpers;

namespace WpfSetup.Model
{
    /// <summary>
    /// Base-class state such as RootInstallationPath, CurrentInstallationState and the Pre/Post
    /// template methods comes from ProductBase. This class only overrides the product-specific
    /// hooks and exposes the interface members.
    /// </summary>
    public class ZalnofenScadaServer : ProductBase, IProduct, ILicensed, IService, ILogging, IProductDependencyMaster, IConfigurationBackup, IProjectBackup, IProjectPathConfiguration
    {
        /// <summary>
        /// Holds the same text that Name passes through GT._ and that the LicenceValid attribute
        /// uses as ProductName.
        /// </summary>
        public const string _Name = "Zalnofen SCADA Server";
        private const string _Hint = "Kek";
        private const InstallationPriority _Priority = InstallationPriority.Service_Normal;

        public override string Name { get => GT._("Zalnofen SCADA Server"); }
        public string Hint { get { return GT._(_Hint); } }
        public override InstallationPriority Priority { get => InstallationPriority.Service_Normal; }
        public override string MsiSourceName { get => "ZalnofenSCADAMainComponents.msi"; }
        private readonly ServiceModel _ServiceModel;
        private readonly SeviceLogModel _SeviceLogModel;

        public ServiceModel ServiceModel => _ServiceModel;
        public SeviceLogModel SeviceLogModel => _SeviceLogModel;
        /// <summary>
        /// Empty when RootInstallationPath is null or empty, otherwise the root plus the product
        /// folder. For example, a root of D:\Apps gives D:\Apps\Zalnofen SCADA Server, the same
        /// folder name as InstallationFolderName.
        /// </summary>
        public override string InstallationPath { get => !string.IsNullOrEmpty(RootInstallationPath) ? Path.Combine(RootInstallationPath, "Zalnofen SCADA Server") : string.Empty; }

        private bool _Selected;
        /// <summary>
        /// Setting the value notifies bindings first and then passes the new value to
        /// DetermineInstallationState. That method runs on every assignment, including one that
        /// repeats the current value.
        /// </summary>
        public bool Selected
        {
            get => _Selected;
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
            get => _ValidityStatus;
            set { _ValidityStatus = value; RaisePropertyChanged("ValidityStatus"); }
        }

        private InstallationAction _InstallationAction;
        /// <summary>
        /// Only stores the value and notifies bindings; choosing the action is left to callers.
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

        private const bool _CanInstall = true;
        public bool CanInstall => _CanInstall;

        private const bool _CanUninstall = true;
        public bool CanUninstall => _CanUninstall;

        private List<IProductDependency> _Dependencies;
        public List<IProductDependency> Dependencies => _Dependencies;

        private const bool _IsLicensed = true;
        public bool IsLicensed => _IsLicensed;

        private const string _LicenceProductId = "ZalnofenSCADAServer";
        public string LicenceProductId => _LicenceProductId;

        private string _LicensePath;

        /// <summary>
        /// An empty path fails the Required check with the shown message. The LicenceValid
        /// attribute ties validation to this product's licence id, and LicenseSelectSettings
        /// describes how the file picker is shown.
        /// </summary>
        [Required(ErrorMessage = "Please select license file.")]
        [LicenceValid(CheckUpdateLimit = true, CheckProductId = true, ProductName = "Zalnofen SCADA Server", LicenceProductId = _LicenceProductId)]
        [LicenseSelectSettings("License file", "Insert?!", 1, LicenceToolType.ZalnofenLicenceTool)]
        public string LicensePath
        {
            get { return _LicensePath; }
            set 
            {
                _LicensePath = value;
                RaisePropertyChanged("LicensePath");
            }
        }

        /// <summary>
        /// Replaced by a new MemoryLicenceFileService in PreInstallInternal and PreUpgradeInternal.
        /// PostInstallInternal and PostUpgradeInternal dereference it, so a pre step must run on
        /// the same instance before the matching post step.
        /// </summary>
        public ILicenceFileService LicenceFileService { get; set; }

        private InstallationState _ProcessAction;
        /// <summary>
        /// Starts as NotDetermined in the constructor; unlike most properties here, setting it
        /// raises no change notification.
        /// </summary>
        public InstallationState ProcessAction
        {
            get => _ProcessAction;
            set => _ProcessAction = value;
        }


        /// <summary>
        /// Requirements for Service Server
        /// </summary>
        private readonly List<Type> _RequirementsTypes;
        /// <summary>
        /// Fixed in the constructor to seven check types.
        /// </summary>
        public override List<Type> RequirementsTypes => _RequirementsTypes;
        /// <summary>
        /// Filled from the shared RequirementsController.Requirements list by exact runtime type,
        /// so a subclass of a listed check does not match. A list with no matching checks gives an
        /// empty result.
        /// </summary>
        private readonly List<IRequirement> _RequirementsInstances;
        public List<IRequirement> RequirementsInstances => _RequirementsInstances;

        /// <summary>
        /// Configuration files to backup 
        /// </summary>
        private readonly List<FileConfiguration> _Configurations;
        /// <summary>
        /// Holds a single entry, the host config file, which BackupConfiguration iterates.
        /// </summary>
        public List<FileConfiguration> Configurations => _Configurations;

        private OperationResult _BackupConfigurationResult;
        public OperationResult BackupConfigurationResult
        {
            get => _BackupConfigurationResult;
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged("BackupConfigurationResult");
            }
        }

        /// <summary>
        /// Copied from ProjectFolderPath once in the constructor, so a folder chosen later in the
        /// UI does not change which directory BackupProject copies.
        /// </summary>
        private readonly string _ProjectDirectory;
        public string ProjectDirectory => _ProjectDirectory;

        private OperationResult _BackupProjectResult;
        public OperationResult BackupProjectResult
        {
            get => _BackupProjectResult;
            set
            {
                _BackupProjectResult = value;
                RaisePropertyChanged("BackupProjectResult");
            }
        }

        private string _ProjectFolderPath;

        /// <summary>
        /// Starts as the registry value or its default; ChangeConfigFile, the registry write and
        /// TryCreateProjectsBaseFolder all read the current value at install time.
        /// </summary>
        [FolderSelectSettings("Projects folder", "Insert?!", 2)]
        public string ProjectFolderPath
        {
            get { return _ProjectFolderPath; }
            set
            {
                _ProjectFolderPath = value;
                RaisePropertyChanged("ProjectFolderPath");
            }
        }

        #region Shortcut references
        /// <summary>
        /// InstanceName is passed to the service executable as its instance argument, while
        /// ServiceName is the name used to start the service and in log messages.
        /// </summary>
        public const string FeaturePartName = "ScadaServer";
        public const string InstanceName = "ZalnofenSCADAServer";
        public const string ServiceName = "ZalnofenSCADA_ZalnofenSCADAServer";
        public const string ConfigFileName = "RALROVO.SCADA.Server.Host.exe.config";
        public const string ServiceExecutionName = "RALROVO.SCADA.Server.Host.exe";
        public const string InstallationFolderName = "Zalnofen SCADA Server";
        public const string LoggingFolderName = "Zalnofen SCADA Server Logs";
        #endregion

        /// <summary>
        /// The order matters here: the projects path is read before _ProjectDirectory copies it.
        /// The log model and the initial installation state are computed from RootInstallationPath
        /// as it stands at construction.
        /// </summary>
        public ZalnofenScadaServer()
        {
            _ProjectFolderPath = RegistryConfigurationController.GetProjectPathOrDefault();
            _ProcessAction = InstallationState.NotDetermined;

            _ServiceModel = new ServiceModel(ServiceName, ServiceExecutionName);
            _SeviceLogModel = new SeviceLogModel(Path.Combine(RootInstallationPath, LoggingFolderName), string.Empty, ".log");
            _CurrentInstallationState = IsProductInstalled();

            m_SetProductSingleAddCommand = new SetProductSingleAddCommand();
            m_SetProductSingleRemoveCommand = new SetProductSingleRemoveCommand();

            // The web product is created here only as a dependency entry; it is the single element
            // of Dependencies.
            IProductDependency dependencyWebServer = new ZalnofenScadaWeb() as IProductDependency;
            _Dependencies = new List<IProductDependency>() { dependencyWebServer };

            //Requirements
            var requirementsTypesList = new List<Type>
            {
                typeof(IsUserAdministratorCheck),
                typeof(DotNetFrameworkCheck),
                typeof(IISVersionCheck),
                typeof(IISAspDotNet45Check),
                typeof(Port8520Check),
                typeof(VisualCppRedistributable12),
                typeof(VisualCppRedistributable15)
            };
            _RequirementsTypes = requirementsTypesList;
            // Reuses existing check instances from the shared controller instead of creating new
            // ones from the type list.
            _RequirementsInstances = RequirementsController.Requirements
                .Where(a => _RequirementsTypes.Contains(a.GetType()))
                .ToList();

            _ProjectDirectory = ProjectFolderPath;

            // The second argument is passed through to FileConfiguration unchanged.
            _Configurations = new List<FileConfiguration>
            {
                new FileConfiguration(ConfigFileName, "")
            };
        }

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }

        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed) return true;

            return false;
        }

        public string GetServiceName()
        {
            return ServiceName;
        }

        /// <summary>
        /// Loads the installed config, overwrites existing values and saves only at the end, so an
        /// exception part-way leaves the file on disk untouched. Every lookup ends in First(),
        /// which throws InvalidOperationException when a key or element is missing, so entries are
        /// never added, only updated. An appSettings element without a key attribute throws
        /// NullReferenceException in the filter.
        /// </summary>
        private void ChangeConfigFile()
        {
            var xmlDoc = XDocument.Load(Path.Combine(InstallationPath, ConfigFileName));

            // Descendants of appSettings covers every nested add element, whatever its depth.
            IEnumerable<XElement> appSettings = xmlDoc.Root.Descendants("appSettings");
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "FileSystemBaseDir")
                .Attributes("value").First().Value = ProjectFolderPath;

            var persistentStorageUri = new Uri(Path.Combine(RegistryConfigurationController.GetProjectPathRootOrDefault(),
                "structured-storage-central.sqlite")).AbsoluteUri;
            var projectStorageUri = new Uri(Path.Combine(RegistryConfigurationController.GetProjectPathRootOrDefault(),
                "structured-storage-project.sqlite")).AbsoluteUri;

            appSettings.Descendants().Where(a => a.Attribute("key").Value == "EventLog.WriteEvent.Login")
                .Attributes("value").First().Value = "true";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "EventLog.WriteEvent.Logout")
                .Attributes("value").First().Value = "true";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "EventLog.WriteEvent.ChangePwd")
                .Attributes("value").First().Value = "true";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "SingleStructuredStorageCentralUri")
                .Attributes("value").First().Value = persistentStorageUri;
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "SingleStructuredStorageProjectUri")
                .Attributes("value").First().Value = projectStorageUri;
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "StructuredStorageLogOperations")
                .Attributes("value").First().Value = "true";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "StructuredStorageEngineLog")
                .Attributes("value").First().Value = "true";

            // Three audit slots are each written as a Type/Url pair; slots 1 and 3 receive the
            // same type value and the same database file name.
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "Audit1Type")
                .Attributes("value").First().Value = "4FE6A906-01E5-4529-8CA6-B294CB92A806";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "Audit1Url")
                .Attributes("value").First().Value = "events.db";

            appSettings.Descendants().Where(a => a.Attribute("key").Value == "Audit2Type")
                .Attributes("value").First().Value = "0975AAAE-2B29-434A-AFDF-2FFC300000A2"
                ;
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "Audit2Url")
                .Attributes("value").First().Value = "eventsQueue.db";

            appSettings.Descendants().Where(a => a.Attribute("key").Value == "Audit3Type")
                .Attributes("value").First().Value = "4FE6A906-01E5-4529-8CA6-B294CB92A806";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "Audit3Url")
                .Attributes("value").First().Value = "events.db";

            appSettings.Descendants().Where(a => a.Attribute("key").Value == "DomainServer.InitMaxTimeSeconds")
                .Attributes("value").First().Value = "120";
            appSettings.Descendants().Where(a => a.Attribute("key").Value == "DomainServer.InitDefaultDomain")
                .Attributes("value").First().Value = "DEFAULT_DOMAIN";

            // This section stores its settings as element text rather than key/value attributes,
            // so each value is written through the Value of the first matching child element.
            IEnumerable<XElement> appSettingsNetCore = xmlDoc.Root.Descendants("appSettingsNetCore");
            var domainWrapperClient = appSettingsNetCore.Descendants("domainWrapperClient");
            domainWrapperClient.Descendants("DSType").First().Value = "DS2";
            domainWrapperClient.Descendants("DSUri").First().Value = "http://localhost:18502";
            domainWrapperClient.Descendants("persistentTokens").First().Value = "short_url";
            // Both token mappings come from StaticPaths, not from literals in this file.
            domainWrapperClient.Descendants("persistentTokenMapping_ShortUrl").First().Value = StaticPaths.DomainServer2ShortUrlLogin;
            domainWrapperClient.Descendants("persistentTokenMapping_ShortUrlPassword").First().Value = StaticPaths.DomainServer2ShortUrlPassword;


            var logging = appSettingsNetCore.Descendants("logging");

            var console = logging.Descendants("console").First();
            console.Descendants("disabled").First().Value = "true";

            var file = logging.Descendants("file").First();
            file.Descendants("disabled").First().Value = "false";
            // This is the same folder given to the log model in the constructor and created in
            // PostInstallInternal.
            file.Descendants("path").First().Value = Path.Combine(RootInstallationPath, LoggingFolderName, "scada_server_.log");
            file.Descendants("newFileOnStart").First().Value = "true";

            var rotate = file.Descendants("rotate").First();
            rotate.Descendants("interval").First().Value = "day";
            // With 30 files of at most 250 MB each, the 7500 MB total cap equals 30 × 250.
            rotate.Descendants("maxFileSizeMB").First().Value = "250";
            rotate.Descendants("maxTotalSizeMB").First().Value = "7500";
            rotate.Descendants("maxFileCount").First().Value = "30";

            var levels = logging.Descendants("levels").First();
            levels.Descendants("default").First().Value = "warning";

            // Takes every descendant of system.serviceModel, keeps the binding elements, and
            // selects the one named DataTransferBinding. A binding without a name attribute, or a
            // missing target, throws.
            var serviceModel = xmlDoc.Root.Descendants("system.serviceModel").Descendants();

            var bindings = serviceModel.Where(a => a.Name == "binding");
            var binding = bindings.Where(a => a.Attribute("name").Value == "DataTransferBinding").First();
            // maxReceivedMessageSize is the WCF message limit in bytes, so this allows about 477
            // MiB per message.
            binding.Attribute("maxReceivedMessageSize").Value = "500000000";

            // Runs before the save, so the projects folder exists by the time the service is
            // registered with this config.
            TryCreateProjectsBaseFolder();

            xmlDoc.Save(Path.Combine(InstallationPath, ConfigFileName));
        }

        /// <summary>
        /// CreateDirectory also creates any missing parent folders. Both branches log the path, so
        /// the install log shows which case applied.
        /// </summary>
        private void TryCreateProjectsBaseFolder()
        {
            if (!Directory.Exists(ProjectFolderPath))
            {
                Directory.CreateDirectory(ProjectFolderPath);
                LogController.Info("Created projects base directory on path " + ProjectFolderPath + ".");
            }
            else
            {
                LogController.Info("Projects base directory exist on path " + ProjectFolderPath + ".");
            }
        }


        /// <summary>
        /// A fresh license service is built on every install, so license state from an earlier
        /// attempt on this instance is discarded.
        /// </summary>
        protected override OperationResult PreInstallInternal()
        {
            LicenceFileService = new MemoryLicenceFileService();
            LicenceFileService.Initialize(LicensePath);
            return OperationResult.ResultOK;
        }
        /// <summary>
        /// The config is rewritten and the license copied before the executable registers the
        /// service, because its output is then checked for the licensing message. The return values
        /// of the domain-group update and the license copy do not affect the result.
        /// </summary>
        protected override OperationResult PostInstallInternal()
        {
            ChangeConfigFile();

            //Registry projects
            RegistryController.WriteToProductRegistry(Name, "Projects Root Folder", ProjectFolderPath);

            bool updateDomainServerSystemGroupsResult = UpdateDomainServerSystemGroups();

            bool licenceCopyResult = LicenceFileService.CopyLicenceToDirectory(InstallationPath);

            // Creating a folder that already exists does nothing, so repeated installs do not fail
            // here.
            Directory.CreateDirectory(Path.Combine(RootInstallationPath, LoggingFolderName));

            // installService is sent with an empty value. The config path, whose folder name
            // contains spaces, goes through PathHelpers.Escape before being passed.
            string msg = ServiceController.RunServiceExecutable(InstallationPath, Path.Combine(InstallationPath, ServiceExecutionName),
                new Dictionary<string, string>
                {
                    {"installService", string.Empty},
                    {"instanceName", InstanceName},
                    {"configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName))}
                }, "--", " ");

            // Registration counts as successful when the executable prints nothing or reports the
            // licensing message. Any other output skips StartService and returns
            // ResultCannotStartService.
            if (msg.Contains("Module licensed successfully: RALROVO.SCADA.Server.Host") || 
                string.IsNullOrEmpty(msg))
            {
                LogController.Info(
                    $"Installing service complete - SUCCESS: {ServiceName}");

                ServiceController.StartService(ServiceName);

                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning(
                    $"Installing service complete, but cannot be started: {ServiceName}");

                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Unregisters the service instance by name before the MSI removes the files, using the
        /// same output test as install. Unrecognised output returns ResultServiceNotRemoved.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            string msg = ServiceController.RunServiceExecutable(InstallationPath, Path.Combine(InstallationPath, ServiceExecutionName),
                new Dictionary<string, string>
                {
                    {"uninstallService", string.Empty},
                    {"instanceName", InstanceName},
                }, "--", " ");

            if (msg.Contains("Module licensed successfully: RALROVO.SCADA.Server.Host") || 
                string.IsNullOrEmpty(msg))
                return OperationResult.ResultOK;
            else
                return OperationResult.ResultServiceNotRemoved;
        }

        /// <summary>
        /// Nothing remains to clean up after removal; the result is always OK.
        /// </summary>
        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }


        /// <summary>
        /// Loads the license and unregisters the old service instance before the MSI upgrade. The
        /// executable's output is not checked, so this step always returns OK.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            //Prepare licence
            LicenceFileService = new MemoryLicenceFileService();
            LicenceFileService.Initialize(LicensePath);

            string msg = ServiceController.RunServiceExecutable(InstallationPath, Path.Combine(InstallationPath, ServiceExecutionName),
                new Dictionary<string, string>
                {
                    {"uninstallService", string.Empty},
                    {"instanceName", InstanceName},
                }, "--", " ");

            return OperationResult.ResultOK;
        }


        /// <summary>
        /// Repeats the post-install steps, except that the log folder is not created, then
        /// re-registers the service unregistered in PreUpgradeInternal.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {
            ChangeConfigFile();

            //Registry projects
            RegistryController.WriteToProductRegistry(Name, "Projects Root Folder", ProjectFolderPath);

            bool updateDomainServerSystemGroupsResult = UpdateDomainServerSystemGroups();

            bool licenceCopyResult = LicenceFileService.CopyLicenceToDirectory(InstallationPath);

            // Blocks the calling thread for 3000 ms before the executable is run again.
            System.Threading.Thread.Sleep(3000);

            string msg = ServiceController.RunServiceExecutable(InstallationPath, Path.Combine(InstallationPath, ServiceExecutionName),
                new Dictionary<string, string>
                {
                    {"installService", string.Empty},
                    {"instanceName", InstanceName},
                    {"configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName))}
                }, "--", " ");

            // Accepts the shorter substring "Module licensed successfully", without the module
            // name that the install check requires.
            if (msg == string.Empty || msg.Contains("Module licensed successfully"))
            {
                LogController.Info(
                    $"Installing service complete - SUCCESS: {ServiceName}");

                ServiceController.StartService(ServiceName);

                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning(
                    $"Installing service complete, but cannot be started: {ServiceName}");

                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Backup configuration files like RALROVO.SCADA.Server.Host.exe.config
        /// </summary>
        public void BackupConfiguration()
        {
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;
            List<OperationResult> backupResult = new List<OperationResult>();
            BackupController backup = new BackupController(RootInstallationPath, InstallationPath, Name);
            foreach (FileConfiguration config in Configurations)
            {
                backupResult.Add(backup.BackupFile(config));
            }

            if (backupResult.All(r => r.Result)) BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else BackupConfigurationResult = OperationResult.ResultBackupError;
        }

        /// <summary>
        /// Backup App projects
        /// </summary>
        public void BackupProject()
        {
            // The result returned by BackupDirectory is published as is; the directory used is the
            // one captured at construction.
            BackupProjectResult = OperationResult.ResultBackupInProgress;
            BackupController backup = new BackupController(RootInstallationPath, InstallationPath, Name);

            var result = backup.BackupDirectory(ProjectDirectory);

            BackupProjectResult = result;
        }

        /// <summary>
        /// Both commands are created once in the constructor and exposed as ICommand for binding.
        /// </summary>
        public ICommand SetProductSingleAdd => m_SetProductSingleAddCommand;
        private readonly SetProductSingleAddCommand m_SetProductSingleAddCommand;

        public ICommand SetProductSingleRemove => m_SetProductSingleRemoveCommand;
        private readonly SetProductSingleRemoveCommand m_SetProductSingleRemoveCommand;
    }
}
