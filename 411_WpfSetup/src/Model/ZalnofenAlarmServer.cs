/*
 * Describes the alarm server product to the setup application: its licence, prerequisite checks,
 * dependent products, Windows service, config files and backup targets, plus the pre and post
 * steps for install, uninstall and upgrade. The constructor fixes the service identity,
 * dependencies, requirement checks, config list and project folder, and reads the current
 * installation state once. PreInstallInternal loads the licence into LicenceFileService, and
 * PostInstallInternal later copies it out, creates the warehouse folders, rewrites the server
 * config file, then registers and starts the service through its own executable. Upgrade
 * unregisters the service in PreUpgradeInternal and repeats that setup afterwards, while uninstall
 * only unregisters it. Backups report progress through bindable result properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using WpfSetup.Commands;
using WpfSetup.Controller;
using WpfSetup.Controller.TimerEvents;
using WpfSetup.Helpers;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Requirements;
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{
    /// <summary>
    /// Among the setters, Selected, ValidityStatus, InstallationAction, LicensePath and the two
    /// backup results raise PropertyChanged. ProcessAction and LicenceFileService do not.
    /// </summary>
    public class ZalnofenAlarmServer : ProductBase, IProduct, IProductDependencyMaster, ILicensed, IService, IConfigurationBackup, IProjectBackup
    {
        /// <summary>
        /// Used localized for display through Name and raw in the LicenceValid attribute on
        /// LicensePath, which needs a constant.
        /// </summary>
        public const string _Name = "Zalnofen SCADA Alarm Server";
        private const string _Hint = "Zalnofen SCADA Alarm ... eeeee ... Server";
        private const InstallationPriority _Priority = InstallationPriority.Service_Normal;

        /// <summary>
        /// Built once in the constructor from ServiceName and ServiceExecutionName, so it describes
        /// the service registered as "ZalnofenAlarmServer_ZalnofenAlarmServer".
        /// </summary>
        private readonly ServiceModel _ServiceModel;

        private bool _Selected;
        private ValidityStatus _ValidityStatus;

        private InstallationAction _InstallationAction;

        private const bool _CanInstall = true;
        private const bool _CanUninstall = true;

        private const bool _IsLicensed = true;
        /// <summary>
        /// Feeds both LicenceProductId and the LicenceValid attribute, so the licence check and the
        /// interface report the same id.
        /// </summary>
        private const string _LicenceProductId = "ZalnofenAlarmServer";
        private string _LicensePath;

        /// <summary>
        /// Starts as NotDetermined, set in the constructor.
        /// </summary>
        private InstallationState _ProcessAction;

        public override string Name
        {
            get
            {
                return Localizations.GT._(_Name);
            }
        }

        public string Hint
        {
            get
            {
                return Localizations.GT._(_Hint);
            }
        }

        public override InstallationPriority Priority
        {
            get
            {
                return _Priority;
            }
        }

        public override string MsiSourceName => "ZalnofenSCADAAlarmServerComponents.msi";

        public ServiceModel ServiceModel
        {
            get
            {
                return _ServiceModel;
            }
        }

        public override string InstallationPath
        {
            get
            {
                // This yields the folder under the root, for example "C:\Zalnofen" gives
                // "C:\Zalnofen\Zalnofen Alarm Server". With no root it returns an empty string rather
                // than a relative path.
                if (!string.IsNullOrEmpty(RootInstallationPath))
                    return System.IO.Path.Combine(RootInstallationPath, InstallationFolderName);
                else
                    return string.Empty;
            }
        }

        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;
                RaisePropertyChanged("Selected");

                // The notification is raised before DetermineInstallationState runs, so bindings
                // already hold the new selection when the planned state is recomputed.
                DetermineInstallationState(value);
            }
        }

        public ValidityStatus ValidityStatus
        {
            get
            {
                return _ValidityStatus;
            }
            set
            {
                _ValidityStatus = value;
                RaisePropertyChanged("ValidityStatus");
            }
        }

        public override InstallationAction InstallationAction
        {
            get
            {
                return _InstallationAction;
            }
            set
            {
                _InstallationAction = value;
                RaisePropertyChanged("InstallationAction");
            }
        }

        public bool CanInstall
        {
            get
            {
                return _CanInstall;
            }
        }

        public bool CanUninstall
        {
            get
            {
                return _CanUninstall;
            }
        }

        public bool IsLicensed
        {
            get
            {
                return _IsLicensed;
            }
        }

        public string LicenceProductId
        {
            get
            {
                return _LicenceProductId;
            }
        }

        /// <summary>
        /// The path must be non-empty, and LicenceValid checks it against this product's name and
        /// licence id with CheckUpdateLimit and CheckProductId switched on. In this class the value
        /// is read only when PreInstallInternal or PreUpgradeInternal initialise the licence
        /// service.
        /// </summary>
        [Required(ErrorMessage = "Please select license file.")]
        [LicenceValid(CheckUpdateLimit = true,
            CheckProductId = true,
            ProductName = _Name,
            LicenceProductId = _LicenceProductId)]
        [LicenseSelectSettings("License File",
            "Insert?!",
            1,
            LicenceToolType.ZalnofenLicenceTool,
            ElementUsage = ElementUsage.All)]
        public string LicensePath
        {
            get
            {
                return _LicensePath;
            }
            set
            {
                _LicensePath = value;
                RaisePropertyChanged("LicensePath");
            }
        }

        /// <summary>
        /// Null until PreInstallInternal or PreUpgradeInternal assigns a MemoryLicenceFileService.
        /// PostInstallInternal and PostUpgradeInternal both call it, so they rely on their pre step
        /// having run first.
        /// </summary>
        public ILicenceFileService LicenceFileService { get; set; }

        public InstallationState ProcessAction
        {
            get
            {
                return _ProcessAction;
            }
            set
            {
                // No change notification is raised here, unlike most setters in this class.
                _ProcessAction = value;
            }
        }

        private List<IProductDependency> _Dependencies;
        /// <summary>
        /// Holds the two dependent products created in the constructor.
        /// </summary>
        public List<IProductDependency> Dependencies
        {
            get
            {
                return _Dependencies;
            }
        }

        private readonly List<Type> _RequirementsTypes;
        public override List<Type> RequirementsTypes
        {
            get
            {
                return _RequirementsTypes;
            }
        }

        private List<IRequirement> _RequirementsInstances;
        public List<IRequirement> RequirementsInstances
        {
            get
            {
                return _RequirementsInstances;
            }
        }

        private readonly List<FileConfiguration> _Configurations;
        public List<FileConfiguration> Configurations
        {
            get
            {
                return _Configurations;
            }
        }

        private OperationResult _BackupConfigurationResult;
        public OperationResult BackupConfigurationResult
        {
            get
            {
                return _BackupConfigurationResult;
            }
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged("BackupConfigurationResult");
            }
        }

        private readonly string _ProjectDirectory;
        public string ProjectDirectory
        {
            get
            {
                return _ProjectDirectory;
            }
        }

        private OperationResult _BackupProjectResult;

        public OperationResult BackupProjectResult
        {
            get
            {
                return _BackupProjectResult;
            }
            set
            {
                _BackupProjectResult = value;
                RaisePropertyChanged("BackupProjectResult");
            }
        }

        public ZalnofenAlarmServer()
        {
            _ProcessAction = InstallationState.NotDetermined;
            _ServiceModel = new ServiceModel(ServiceName, ServiceExecutionName);

            _CurrentInstallationState = IsProductInstalled();

            _SetProductSingleAddCommand = new SetProductSingleAddCommand();
            _SetProductSingleRemoveCommand = new SetProductSingleRemoveCommand();

            ZalnofenMessaging zalnofenMessaging = new ZalnofenMessaging();
            AlarmServerBridge alarmServerBridge = new AlarmServerBridge();
            _Dependencies = new List<IProductDependency>
            {
                zalnofenMessaging,
                alarmServerBridge
            };

            _RequirementsTypes = new List<Type>()
            {
                typeof(IsUserAdministratorCheck),
                typeof(DotNetFrameworkCheck),
                typeof(VisualCppRedistributable12),
                typeof(Port8511Check)
            };
            // Picks the shared check instances whose runtime type equals one of the four listed
            // types. A subclass does not match, and a listed type with no registered instance is
            // simply absent. ToList makes this a snapshot taken at construction.
            _RequirementsInstances = RequirementsController.Requirements.Where(a => _RequirementsTypes.Contains(a.GetType())).ToList();

            // The host config comes second and is labelled "Server". PostInstallInternal edits
            // that same file, so a configuration backup captures the rewritten settings.
            _Configurations = new List<FileConfiguration>
            {
                new FileConfiguration("RALROVO.AlarmServer.Editor.exe.config", "Editor"),
                new FileConfiguration(ConfigFileName,"Server"),
                new FileConfiguration("RALROVO.AlarmServer.Browser.exe.config", "Browser"),
            };

            // Computed once, so later changes to RootInstallationPath are not seen. For example,
            // "C:\Zalnofen" gives "C:\Zalnofen\Alarm Server Warehouse". Path.Combine throws if
            // RootInstallationPath is null at this point.
            _ProjectDirectory = System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName);
        }

        public const string FeaturePartName = "AlarmServer";
        public const string InstanceName = "ZalnofenAlarmServer";
        /// <summary>
        /// Evaluates to "ZalnofenAlarmServer_ZalnofenAlarmServer", the name used to start the
        /// service and set its recovery.
        /// </summary>
        public const string ServiceName = InstanceName + "_ZalnofenAlarmServer";
        public const string ConfigFileName = "RALROVO.AlarmServer.Host.exe.config";
        public const string ServiceExecutionName = "RALROVO.AlarmServer.Host.exe";
        public const string InstallationFolderName = "Zalnofen Alarm Server";

        /// <summary>
        /// ProjectDirectory, the History folder holding history.db, and the clients folders all sit
        /// under this folder in the root.
        /// </summary>
        public const string WarehouseFolderName = "Alarm Server Warehouse";

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }
        /// <summary>
        /// Only the Installed state counts. Every other state, including NotDetermined, gives
        /// false.
        /// </summary>
        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed)
                return true;
            return false;
        }
        public string GetServiceName()
        {
            return ServiceName;
        }

        /// <summary>
        /// Creates a fresh in-memory licence service from LicensePath so PostInstallInternal can
        /// copy the licence later. Any exception from Initialize reaches the caller; otherwise the
        /// method returns ResultOK.
        /// </summary>
        protected override OperationResult PreInstallInternal()
        {
            LicenceFileService = new MemoryLicenceFileService();
            LicenceFileService.Initialize(LicensePath);
            return OperationResult.ResultOK;
        }

        protected override OperationResult PostInstallInternal()
        {
            try
            {
                bool domainServerSystemGroupsResult = UpdateDomainServerSystemGroups();

                // The licence goes into the Server subfolder, next to the host executable and its
                // config.
                bool licenceToInstalPathResult = LicenceFileService.CopyLicenceToDirectory(System.IO.Path.Combine(InstallationPath, "Server"));

                // CreateDirectory also creates missing parents and does nothing for folders that
                // already exist. The first call therefore makes the warehouse root and History,
                // and a repeat install does not fail here.
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName, "History"));
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName, "clients"));
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName, "clients", "messaging"));

                string pathConfigFile = System.IO.Path.Combine(InstallationPath, "Server", ConfigFileName);
                // The config file must already exist in the Server folder. A missing or malformed
                // file throws, and the catch turns that into ResultGenericError.
                XDocument configFile = XDocument.Load(pathConfigFile);
                // Matches a listener named circular under any source, and only the first match is
                // rewritten. A config without one keeps its own log path.
                var circular = configFile.XPathSelectElement("configuration/system.diagnostics/sources/source/listeners/*[@name='circular']");
                if (circular != null)
                {
                    string pathLogs = System.IO.Path.Combine(RootInstallationPath, "Alarm Server Logs");
                    System.IO.Directory.CreateDirectory(pathLogs);
                    // For example, the root "C:\Zalnofen" gives "C:\Zalnofen\Alarm Server
                    // Logs\AS.log".
                    circular.Attribute("initializeData").Value = System.IO.Path.Combine(pathLogs, "AS.log");
                }

                // Each key must appear in appSettings. First() throws when a key is missing, and
                // the catch below turns that into ResultGenericError before the service is
                // registered. Only the first match of a duplicated key is changed. For example,
                // the root "C:\Zalnofen" sets historyDatabaseFile to "C:\Zalnofen\Alarm Server
                // Warehouse\History\history.db".
                IEnumerable<XElement> configFileElements = configFile.XPathSelectElements("configuration/appSettings/add");
                (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "historyDatabaseFile" select configFileElement).First().Attribute("value").Value = System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName, "History", "history.db");
                (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "fileSystemStorageRoot" select configFileElement).Attributes("value").First().Value = System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName);
                (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "ServerMonitoringUserName" select configFileElement).Attributes("value").First().Value = "Admin";
                (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "ServerMonitoringPassword" select configFileElement).Attributes("value").First().Value = Guid.NewGuid().ToString("N");
                
                // Saved to the path it was loaded from, before registration, so the service reads
                // the rewritten values when it starts. The monitoring password is a new GUID in
                // "N" format: 32 hex digits without hyphens.
                configFile.Save(System.IO.Path.Combine(InstallationPath, "Server", ConfigFileName));

                string resultError = string.Empty;

                // Registers the service by running the host executable from the Server folder with
                // installService, instanceName and the escaped configFile path, passing "--" and "
                // " as the last two arguments. An empty returned string counts as success.
                resultError = WpfSetup.Controller.ServiceController.RunServiceExecutable(
                            workingDirectory: System.IO.Path.Combine(InstallationPath, "Server"),
                            executableFile: System.IO.Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                            new Dictionary<string, string>() { { "installService", string.Empty }, { "instanceName", InstanceName }, { "configFile", PathHelpers.Escape(System.IO.Path.Combine(InstallationPath, "Server", ConfigFileName)) } }, "--", " ");

                if (resultError == string.Empty)
                {
                    LogController.Info($"Installing service complete - SUCCESS: {ServiceName}");
                    
                    // ResultOK follows once these calls finish without throwing. An exception from
                    // either is caught below as ResultGenericError.
                    WpfSetup.Controller.ServiceController.StartService(ServiceName: ServiceName);
                    WpfSetup.Controller.ServiceController.SetRecovery(serviceName: ServiceName);

                    return OperationResult.ResultOK;
                }
                else
                {
                    // Any non-empty output from the executable is treated as a failed
                    // registration. The service is not started, and ResultCannotStartService is
                    // returned.
                    LogController.Warning($"Installing service complete, but cannot be started: {ServiceName}");
                    return OperationResult.ResultCannotStartService;
                }
            }
            catch (Exception e)
            {
                // Covers every earlier step, so a failure anywhere from the group update onwards
                // returns ResultGenericError instead of throwing.
                LogController.Error(Name, e);
                return OperationResult.ResultGenericError;
            }
        }

        /// <summary>
        /// Unregisters the instance named InstanceName through the host executable. Non-empty
        /// output becomes ResultServiceNotRemoved, and exceptions are not caught here.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            string resultError = WpfSetup.Controller.ServiceController.RunServiceExecutable(
                           workingDirectory: System.IO.Path.Combine(InstallationPath, "Server"),
                           executableFile: System.IO.Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                           new Dictionary<string, string>() { { "uninstallService", string.Empty }, { "instanceName", InstanceName } }, "--", " ");

            if (resultError == string.Empty)
                return OperationResult.ResultOK; else
                return OperationResult.ResultServiceNotRemoved;
        }

        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Loads the licence first, as PreInstallInternal does, because PostUpgradeInternal copies
        /// it. It then unregisters the existing service so the later step can register it again.
        /// Non-empty output returns ResultCannotStartService.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            LicenceFileService = new MemoryLicenceFileService();
            LicenceFileService.Initialize(LicensePath);

            string resultError = WpfSetup.Controller.ServiceController.RunServiceExecutable(
                           workingDirectory: System.IO.Path.Combine(InstallationPath, "Server"),
                           executableFile: System.IO.Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                           new Dictionary<string, string>() { { "uninstallService", string.Empty }, { "instanceName", InstanceName } }, "--", " ");

            if (resultError == string.Empty)
                return OperationResult.ResultOK; else
                return OperationResult.ResultCannotStartService;
        }

        /// <summary>
        /// Repeats PostInstallInternal's config rewrite and service registration, with three
        /// differences. The licence is copied to InstallationPath rather than its Server subfolder,
        /// no warehouse folders are created, and nothing is caught, so a missing config file or
        /// appSettings key throws to the caller.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {
            bool licenceToInstalPathResult = LicenceFileService.CopyLicenceToDirectory(InstallationPath);

            bool domainServerSystemGroupsResult = UpdateDomainServerSystemGroups();

            string pathConfigFile = System.IO.Path.Combine(InstallationPath, "Server", ConfigFileName);
            XDocument configFile = XDocument.Load(pathConfigFile);
            var circular = configFile.XPathSelectElement("configuration/system.diagnostics/sources/source/listeners/*[@name='circular']");
            if (circular != null)
            {
                string pathLogs = System.IO.Path.Combine(RootInstallationPath, "Alarm Server Logs");
                System.IO.Directory.CreateDirectory(pathLogs);
                circular.Attribute("initializeData").Value = System.IO.Path.Combine(pathLogs, "AS.log");
            }

            // The same edits as on install: First() throws when a key is missing, and a new random
            // monitoring password is written on every upgrade.
            IEnumerable<XElement> configFileElements = configFile.XPathSelectElements("configuration/appSettings/add");
            (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "historyDatabaseFile" select configFileElement).First().Attribute("value").Value = System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName, "History", "history.db");
            (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "fileSystemStorageRoot" select configFileElement).Attributes("value").First().Value = System.IO.Path.Combine(RootInstallationPath, WarehouseFolderName);
            (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "ServerMonitoringUserName" select configFileElement).Attributes("value").First().Value = "Admin";
            (from configFileElement in configFileElements where configFileElement.Attribute("key").Value == "ServerMonitoringPassword" select configFileElement).Attributes("value").First().Value = Guid.NewGuid().ToString("N");
            
            configFile.Save(System.IO.Path.Combine(InstallationPath, "Server", ConfigFileName));

            string resultError = string.Empty;

            // Registers the service again with the same arguments as on install. An empty result
            // leads to start and recovery setup, as in PostInstallInternal.
            resultError = WpfSetup.Controller.ServiceController.RunServiceExecutable(
                        workingDirectory: System.IO.Path.Combine(InstallationPath, "Server"),
                        executableFile: System.IO.Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                        new Dictionary<string, string>() { { "installService", string.Empty }, { "instanceName", InstanceName }, { "configFile", PathHelpers.Escape(System.IO.Path.Combine(InstallationPath, "Server", ConfigFileName)) } }, "--", " ");

            if (resultError == string.Empty)
            {
                LogController.Info($"Installing service complete - SUCCESS: {ServiceName}");

                WpfSetup.Controller.ServiceController.StartService(ServiceName: ServiceName);
                WpfSetup.Controller.ServiceController.SetRecovery(serviceName: ServiceName);

                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning($"Installing service complete, but cannot be started: {ServiceName}");
                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Setting the in-progress value first lets bound views show it while files are copied.
        /// Each file is attempted even after a failure.
        /// </summary>
        public void BackupConfiguration()
        {
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;

            List<OperationResult> results = new List<OperationResult>();

            // Built from the root, the installation folder and the localized product name.
            BackupController backupController = new BackupController(RootInstallationPath, InstallationPath, this.Name);

            foreach (FileConfiguration file in Configurations)
            {
                results.Add(backupController.BackupFile(file));
            }

            // Complete only when every file's Result is true. One failed file makes the whole
            // backup report ResultBackupError.
            if (results.All(r => r.Result))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }

        /// <summary>
        /// Backs up the whole warehouse folder fixed at construction and exposes the controller's
        /// result unchanged, so it never reports an aggregate of its own.
        /// </summary>
        public void BackupProject()
        {
            BackupProjectResult = OperationResult.ResultBackupInProgress;

            BackupController backupController = new BackupController(RootInstallationPath, InstallationPath, this.Name);

            var result = backupController.BackupDirectory(ProjectDirectory);
            BackupProjectResult = result;
        }

        #region command methods
        /// <summary>
        /// Created in the constructor and exposed only as ICommand for binding.
        /// </summary>
        private SetProductSingleAddCommand _SetProductSingleAddCommand;
        public ICommand SetProductSingleAdd
        {
            get
            {
                return _SetProductSingleAddCommand;
            }
        }

        private SetProductSingleRemoveCommand _SetProductSingleRemoveCommand;
        public ICommand SetProductSingleRemove
        {
            get
            {
                return _SetProductSingleRemoveCommand;
            }
        }
        #endregion
    }
}
