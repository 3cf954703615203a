/*
 * Describes one installable product, installed from an MSI package, that carries a Windows
 * service, and drives that service through the setup lifecycle. The install and upgrade hooks
 * first rewrite the service's XML configuration. They fill it with domain values from the product
 * registry and with log paths under the installation root. They then run the service executable
 * with an install switch and start the service when that run reports no error. Uninstall and
 * pre-upgrade run the same executable with an uninstall switch, so an upgrade removes the
 * registered service in its pre step and registers it again in its post step. A separate backup
 * routine copies two configuration files and publishes its progress through a notifying result
 * property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Localizations;
using WpfSetup.Model;
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{
    /// <summary>
    /// Definition and behavior of Winodws Service installation.
    /// </summary>
    public class AlarmServerBridge : ProductBase, IProductDependency, IService, ILogging, IConfigurationBackup
    {
        /// <summary>
        /// Displayed name of the product.
        /// </summary>
        public const string _Name = "Alarm Server Bridge";

        /// <summary>
        /// Hint displayed as a tooltip information while mouse hovers the product panel.
        /// </summary>
        private const string _Hint = "Eh? Data ... What? Haaa .. Bridge! Like ... ?";

        /// <summary>
        /// Execution priority.
        /// </summary>
        private const InstallationPriority _Priority = InstallationPriority.Service_Normal;

        /// <summary>
        /// Service data.
        /// </summary>
        private readonly ServiceModel _ServiceModel;

        /// <summary>
        /// It is possible curentlly to install the product.
        /// </summary>
        private const bool _CanInstall = true;

        /// <summary>
        /// It is possible curentlly to uninstall the product.
        /// </summary>
        private const bool _CanUninstall = true;

        /// <summary>
        /// Backs ProcessAction; the constructor sets it to NotDetermined, and after that only
        /// callers change it through the setter.
        /// </summary>
        private InstallationState _ProcessAction;

        /// <summary>
        /// Backs InstallationAction; the setter raises a change notification so bound views
        /// refresh.
        /// </summary>
        private InstallationAction _InstallationAction;

        private readonly List<Type> _RequirementsTypes;
        private readonly SeviceLogModel _SeviceLogModel;
        /// <summary>
        /// The configuration files that BackupConfiguration copies; the constructor fills it with
        /// two entries.
        /// </summary>
        private readonly List<Model.Backup.FileConfiguration> _Configurations;
        private OperationResult _BackupConfigurationResult;

        /// <summary>
        /// Service name
        /// </summary>
        public const string InstanceName = "AlarmServerBridge";

        /// <summary>
        /// MSI parrt of feature name search
        /// </summary>
        public const string FeaturePartName = "AlarmServerToDomainServerTwo";

        /// <summary>
        /// Name used to start the service after registration and returned by GetServiceName; it is
        /// distinct from InstanceName, which is what the executable receives.
        /// </summary>
        public const string ServiceName = "ZalnofenDomainServerBridge_AlarmServerBridge";

        /// <summary>
        /// Filename of service executable.
        /// </summary>
        public const string ServiceExecutionName = "RALROVO.Domain2.Domain1Bridge.Host.exe";

        /// <summary>
        /// Installation destination folder name. It is a subfolder of the 'Application' folder.
        /// </summary>
        public const string InstallationFolderName = "Alarm Server Bridge";

        /// <summary>
        /// Configuration filename located in the 'Alarm Server Bridge' folder within the 'Application' folder.
        /// </summary>
        public const string ConfigFileName = "RALROVO.Domain2.Domain1Bridge.Host.exe.config";

        /// <summary>
        /// Logging folder located in the 'Application' folder.
        /// </summary>
        public const string LoggingFolderName = "Alarm Server Bridge Logs";

        /// <summary>
        /// File name written into the config's ClientRequestsLog setting, inside the logging folder
        /// under the installation root.
        /// </summary>
        public const string ClientRequestsLogFileName = "ds1BridgeClients.log";

        #region Overrides

        public override string Name
        {
            get { return GT._(_Name); }
        }

        public string Hint
        {
            get { return GT._(_Hint); }
        }

        public override InstallationPriority Priority
        {
            get { return _Priority; }
        }

        public override string MsiSourceName
        {
            get { return "ZalnofenSCADAAlarmServerComponents.msi"; }
        }

        public ServiceModel ServiceModel
        {
            get { return _ServiceModel; }
        }

        public override string InstallationPath
        {
            // Empty while no root is known; otherwise the product subfolder, e.g. a root of
            // D:\Apps gives D:\Apps\Alarm Server Bridge.
            get { return string.IsNullOrEmpty(RootInstallationPath) ? 
                    string.Empty
                    : Path.Combine(RootInstallationPath, InstallationFolderName); 
            }
        }

        public bool CanInstall
        {
            get { return _CanInstall; }
        }

        public bool CanUninstall
        {
            get { return _CanUninstall; }
        }

        public InstallationState ProcessAction
        {
            get
            {
                return _ProcessAction;
            }

            set
            {
                _ProcessAction = value;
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
                RaisePropertyChanged(nameof(InstallationAction)); // Notify UI
            }
        }

        public override List<Type> RequirementsTypes
        {
            get 
            {
                return _RequirementsTypes;
            }
        }

        public SeviceLogModel SeviceLogModel
        {
            get
            {
                return _SeviceLogModel;
            }
        }

        public List<Model.Backup.FileConfiguration> Configurations 
        {
            get 
            {
                return _Configurations;
            }
        }

        public OperationResult BackupConfigurationResult 
        {
            get 
            {
                return _BackupConfigurationResult;
            }

            set 
            {
                _BackupConfigurationResult = value;
                // Raising the notification on every assignment lets a bound view follow the backup
                // from in-progress to its final state.
                RaisePropertyChanged(nameof(BackupConfigurationResult));
            }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public AlarmServerBridge()
        {
            _ProcessAction = InstallationState.NotDetermined;

            _ServiceModel = new ServiceModel(
                serviceName: ServiceName,
                executibleName: ServiceExecutionName);
            // An empty file name makes the log model pick the newest .log file in the logging
            // folder; that folder is combined from RootInstallationPath as it stands when the
            // constructor runs.
            _SeviceLogModel = new SeviceLogModel(Path.Combine(RootInstallationPath, LoggingFolderName), string.Empty, ".log");

            // The state is stored once here, in the base field that CurrentInstallationState and
            // GetIsInstalled read.
            _CurrentInstallationState = IsProductInstalled(); // Determine by process
            // Two files are backed up: the host configuration named here and this service's own
            // ConfigFileName.
            _Configurations = new List<Model.Backup.FileConfiguration>() 
            {
                new Model.Backup.FileConfiguration(fileName: "RALROVO.Domain2.Host.exe.config", backupFolderSufix: string.Empty),
                new Model.Backup.FileConfiguration(fileName: ConfigFileName, backupFolderSufix: string.Empty)
            };
        }

        #region IService

        /// <summary>
        /// Returns ServiceName, not InstanceName.
        /// </summary>
        public string GetServiceName()
        {
            return ServiceName;
        }

        #endregion

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }

        /// <summary>
        /// True only when the current installation state is Installed; NotDetermined or any other
        /// state yields false.
        /// </summary>
        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Nothing to prepare, so the pre-install step always succeeds.
        /// </summary>
        protected override OperationResult PreInstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Service installation
        /// </summary>
        /// <returns></returns>
        protected override OperationResult PostInstallInternal()
        {
            // Any exception, whether from the config rewrite or from the service executable
            // helper, is logged under the product name and reported as a generic error.
            try
            {
                // The config is rewritten before the service is registered, so the executable is
                // handed the updated file.
                bool configure = ChangeConfigFile();

                // Runs the service executable from its own folder with installService, the
                // instance name and the escaped config path; Path.Combine over a one-element array
                // returns InstallationPath unchanged.
                string result = ServiceController.RunServiceExecutable(
                                                            Path.Combine(new string[] { InstallationPath }),
                                                            Path.Combine(InstallationPath, ServiceExecutionName),
                                                            new Dictionary<string, string> { { "installService", string.Empty },
                                                                                             { "instanceName", InstanceName }, 
                                                                                             { "configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName)) }
                                                            },
                                                            "--",
                                                            " ");
                // An empty string from the helper means success; any other text is taken as
                // failure, and then no start is attempted.
                if (result == string.Empty)
                {
                    LogController.Info("Installing service complete - SUCCESS: ZalnofenDomainServerBridge_AlarmServerBridge");
                    ServiceController.StartService(ServiceName);
                    return OperationResult.ResultOK;
                }
                else
                {
                    LogController.Warning("Installing service complete, but cannot be started: ZalnofenDomainServerBridge_AlarmServerBridge");
                    return OperationResult.ResultCannotStartService;
                }
            }
            catch (Exception e)
            {
                LogController.Error(Name, e);
                return OperationResult.ResultGenericError;
            }
        }

        /// <summary>
        /// Unregisters the service instance by running the installed executable, so that executable
        /// must still exist under InstallationPath. Any non-empty reply maps to
        /// ResultServiceNotRemoved, and unlike PostInstallInternal, exceptions are not caught here.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            string result = ServiceController.RunServiceExecutable(
                                                            Path.Combine(new string[] { InstallationPath }),
                                                            Path.Combine(InstallationPath, ServiceExecutionName),
                                                            new Dictionary<string, string> { { "uninstallService", string.Empty },
                                                                                             { "instanceName", InstanceName } },
                                                            "--",
                                                            " ");
            if (result == string.Empty)
                return OperationResult.ResultOK;
            else
                return OperationResult.ResultServiceNotRemoved;
        }

        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Removes the registered service before the upgrade, with the same call as
        /// PreUninstallInternal, so that PostUpgradeInternal can register it again.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            string result = ServiceController.RunServiceExecutable(
                                                            Path.Combine(new string[] { InstallationPath }),
                                                            Path.Combine(InstallationPath, ServiceExecutionName),
                                                            new Dictionary<string, string> { { "uninstallService", string.Empty },
                                                                                             { "instanceName", InstanceName } },
                                                            "--",
                                                            " ");
            if (result == string.Empty)
                return OperationResult.ResultOK;
            else
                return OperationResult.ResultServiceNotRemoved;
        }

        /// <summary>
        /// Same steps as PostInstallInternal but without its exception handler: a failure while
        /// editing the config is absorbed inside ChangeConfigFile, while an exception from the
        /// executable helper reaches the caller.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {
            bool configure = ChangeConfigFile();

            string result = ServiceController.RunServiceExecutable(
                                                            Path.Combine(new string[] { InstallationPath }),
                                                            Path.Combine(InstallationPath, ServiceExecutionName),
                                                            new Dictionary<string, string> { { "installService", string.Empty },
                                                                                             { "instanceName", InstanceName }, 
                                                                                             { "configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName)) }
                                                            },
                                                            "--",
                                                            " ");
            if (result == string.Empty)
            {
                LogController.Info("Installing service complete - SUCCESS: ZalnofenDomainServerBridge_AlarmServerBridge");
                ServiceController.StartService(ServiceName);
                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning("Installing service complete, but cannot be started: ZalnofenDomainServerBridge_AlarmServerBridge");
                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Fills the service config with values from the product registry and with log paths under
        /// the installation root, then saves it in place. Any exception returns false, and because
        /// saving is the last step, a failure before it leaves the file on disk as it was.
        /// </summary>
        private bool ChangeConfigFile()
        {
            try
            {
                string DefaultDomain = RegistryController.GetFromProductRegistry("Zalnofen User Policy", "Default Domain");
                string domainAdminLogin = RegistryController.GetFromProductRegistry("Zalnofen User Policy", "Domain Admin Login");
                // The stored password passes through PasswordHash.Decrypt before it is written
                // into the config.
                string domainAdminPassword = PasswordHash.Decrypt(RegistryController.GetFromProductRegistry("Zalnofen User Policy", "Domain Admin Password"), true);
                // The log folder is created before the config points at it; CreateDirectory does
                // nothing when the folder already exists.
                Directory.CreateDirectory(Path.Combine(RootInstallationPath, LoggingFolderName));
                XDocument configurationDocument = XDocument.Load(Path.Combine(InstallationPath, ConfigFileName));

                // Descendants yields every element below each appSettings node, not only direct
                // children. Each of those must carry a key attribute, or the lookups below throw
                // and the method returns false.
                IEnumerable<XElement> AppSettingsElements = configurationDocument
                                                                                .Root
                                                                                .Descendants("appSettings") // It should always exist
                                                                                .Descendants(); // get all keys

                // Change Domain values
                AppSettingsElements.Where(a => a.Attribute("key").Value == "Bridge.Engine.DS2DomainName")
                    .Attributes("value").First().Value = "DEFAULT_DOMAIN";
                // Each update sets the first value attribute of the matching key; First throws
                // when the key is absent, which aborts the whole rewrite before anything is saved.
                AppSettingsElements.Where(a => a.Attribute("key").Value == "Bridge.Engine.DS2DomainGuid")
                    .Attributes("value").First().Value = DefaultDomain;
                AppSettingsElements.Where(a => a.Attribute("key").Value == "Bridge.Engine.PersistentTokens.DS2Passsword")
                    .Attributes("value").First().Value = domainAdminPassword;

                // Change user name
                AppSettingsElements.Where(a => a.Attribute("key").Value == "Bridge.Engine.PersistentTokens.DS2User.IisFrontend")
                    .Attributes("value").First().Value = domainAdminLogin;
                // Receives the same login from the registry as the entry above.
                AppSettingsElements.Where(a => a.Attribute("key").Value == "Bridge.Engine.PersistentTokens.DS2User.ShortUrl")
                    .Attributes("value").First().Value = domainAdminLogin;

                // Change logging file path
                AppSettingsElements.Where(a => a.Attribute("key").Value == "Bridge.Engine.ClientRequestsLog")
                    .Attributes("value").First().Value = Path.Combine(RootInstallationPath, LoggingFolderName, ClientRequestsLogFileName);

                // Change log file path of the diagnostics listener
                var logFileListenerElement = configurationDocument
                                                            .XPathSelectElement("configuration/system.diagnostics/sources/source/listeners/*[@name='LogFileListener']");
                // The diagnostics listener is optional: when the XPath finds no match, the
                // listener's file setting is left unchanged.
                if (logFileListenerElement != null)
                {
                    string loggingFolder = Path.Combine(RootInstallationPath, LoggingFolderName);
                    Directory.CreateDirectory(loggingFolder);
                    // The listener must have an initializeData attribute, otherwise the null
                    // attribute throws and the method returns false.
                    logFileListenerElement.Attribute("initializeData").Value = Path.Combine(loggingFolder, "ds1Bridge.log");
                }

                configurationDocument.Save(Path.Combine(InstallationPath, ConfigFileName));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Publishes ResultBackupInProgress first, then backs up every entry of Configurations even
        /// after an earlier one fails. It ends with ResultBackupComplete only when all results
        /// succeeded, and with ResultBackupError otherwise.
        /// </summary>
        public void BackupConfiguration()
        {
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;

            var results = new List<OperationResult>();
            BackupController backupCtrl = new BackupController(
                RootInstallationPath,
                InstallationPath,
                Name);

            foreach (var configuration in Configurations)
            {
                results.Add(backupCtrl.BackupFile(configuration));
            }

            // With the two configured files, one failed copy is enough to report an error.
            if (results.All(r => r.Result))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }

    }
}
