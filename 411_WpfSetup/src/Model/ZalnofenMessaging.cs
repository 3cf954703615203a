/*
 * Models the messaging server for the setup framework. It supplies the names, paths and priority
 * the framework reads through the ProductBase overrides, and it fills in the install, uninstall
 * and upgrade hooks. After install or upgrade, three appSettings in the server config are
 * rewritten from product registry values. Then the server executable is run with install-service
 * arguments and that config path, and the service is started. Before uninstall or upgrade, the
 * same executable is run with uninstall arguments. BackupConfiguration copies each file in
 * Configurations through BackupController and reports one combined result through property change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Localizations;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Service;
using ServiceController = WpfSetup.Controller.ServiceController;

namespace WpfSetup.Model
{
    public class ZalnofenMessaging : ProductBase, IProductDependency, IService, IConfigurationBackup
    {
        public const string _Name = "Zalnofen Messaging";

        private string _Hint = "Salut, Zalnofen :)";

        private readonly InstallationPriority _Priority = InstallationPriority.Service_Low;

        private readonly ServiceModel _ServiceModel;

        private readonly bool _CanInstall = true;

        private readonly bool _CanUninstall = true;

        private bool _Selected;

        private ValidityStatus _ValidityStatus;

        private InstallationState _ProcessAction;

        private InstallationAction _InstallationAction;

        private readonly List<Type> _RequirementsTypes;

        private readonly List<FileConfiguration> _Configurations;

        private OperationResult _BackupConfigurationResult;

        public const string FeaturePartName = "Messaging";

        public const string InstallationFolderName = "Zalnofen Messaging";

        public const string InstanceName = "ZalnofenMessaging";

        public const string ServiceName = "ZalnofenMessagingServer_ZalnofenMessaging";
        /// <summary>
        /// Every hook resolves this file and ServiceExecutionName under InstallationPath\Server, so
        /// both must match what the MSI lays down in that folder.
        /// </summary>
        public const string ConfigFileName = "RALROVO.AlarmServer.Messaging.Host.exe.config";

        public const string ServiceExecutionName = "RALROVO.AlarmServer.Messaging.Host.exe";

        public override string Name
        {
            get
            {
                return GT._(_Name);
            }
        }

        public string Hint
        {
            get
            {
                return GT._(_Hint);
            }
        }

        public override InstallationPriority Priority
        {
            get
            {
                return _Priority;
            }
        }

        public override string MsiSourceName
        {
            get
            {
                return "ZalnofenSCADAAlarmServerComponents.msi";
            }
        }

        public ServiceModel ServiceModel
        {
            get
            {
                return _ServiceModel;
            }
        }

        /// <summary>
        /// Joins RootInstallationPath with InstallationFolderName. An unset root returns an empty
        /// string, so the Path.Combine calls in the hooks then build relative paths such as
        /// "Server\&lt;exe&gt;".
        /// </summary>
        public override string InstallationPath
        {
            get
            {
                if (!string.IsNullOrEmpty(RootInstallationPath))
                    return Path.Combine(RootInstallationPath, InstallationFolderName);

                return string.Empty;
            }
        }

        public bool Selected
        {
            get
            {
                return _Selected;
            }

            // Raises its own change notification first, then maps the bool to an InstallationState
            // through Converters.NullableBoolToInstallationState and passes it to
            // SetProcessAction.
            set
            {
                _Selected = value;
                RaisePropertyChanged(nameof(Selected));
                SetProcessAction(Converters.NullableBoolToInstallationState(value));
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
                RaisePropertyChanged(nameof(ValidityStatus));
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
                RaisePropertyChanged(nameof(InstallationAction));
            }
        }

        public override List<Type> RequirementsTypes
        {
            get
            {
                return _RequirementsTypes;
            }
        }

        public List<FileConfiguration> Configurations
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
                RaisePropertyChanged(nameof(BackupConfigurationResult));
            }
        }

        /// <summary>
        /// The installed state is queried once here and stored in _CurrentInstallationState, which
        /// GetIsInstalled later reads. The service model pairs the fixed service name with the
        /// executable name.
        /// </summary>
        public ZalnofenMessaging()
        {
            _ServiceModel = new ServiceModel(ServiceName, ServiceExecutionName);
            _ProcessAction = InstallationState.NotDetermined;
            _CurrentInstallationState = IsProductInstalled();

            // Each entry pairs a config file name with the subfolder it sits in.
            // BackupConfiguration walks this list, so adding an entry here also adds it to the
            // backup.
            _Configurations = new List<FileConfiguration>
            {
                new FileConfiguration("RALROVO.AlarmServer.Messaging.Editor.exe.config", "Editor"),
                new FileConfiguration(ConfigFileName, "Server"),
            };
        }

        public string GetServiceName()
        {
            return ServiceName;
        }

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }

        /// <summary>
        /// Returns true only for InstallationState.Installed. Every other state, including
        /// NotDetermined, counts as not installed.
        /// </summary>
        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed)
                return true;

            return false;
        }

        protected override OperationResult PreInstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// The config file is rewritten before the service is registered, so the service is
        /// installed against the already-updated settings. ChangeConfigFile catches its own errors
        /// and returns false instead of throwing.
        /// </summary>
        protected override OperationResult PostInstallInternal()
        {
            bool configOk = ChangeConfigFile();

            try
            {
                // Produces a command line of the form --installService --instanceName
                // ZalnofenMessaging --configFile "<path>", with "--" before each key and a space
                // between key and value, run from the Server folder.
                string retString = ServiceController.RunServiceExecutable(
                                                     Path.Combine(InstallationPath, "Server"),
                                                     Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                                                     new Dictionary<string, string> { { "installService", string.Empty }, { "instanceName", InstanceName }, { "configFile", Path.Combine(InstallationPath, "Server", ConfigFileName).Escape() } },
                                                     "--", " ");

                // An empty string from RunServiceExecutable is treated as success, and only then
                // is the service started. Any other returned text yields ResultCannotStartService
                // and skips the start.
                if (retString == string.Empty)
                {
                    LogController.Info("Installing service complete - SUCCESS: ZalnofenMessagingServer_ZalnofenMessaging");
                    ServiceController.StartService(ServiceName);
                    return OperationResult.ResultOK;
                }
                LogController.Warning("Installing service complete, but cannot be started: ZalnofenMessagingServer_ZalnofenMessaging");
                return OperationResult.ResultCannotStartService;
            }
            catch (Exception ex)
            {
                // Exceptions thrown while running the executable or starting the service are
                // logged under the product name and mapped to ResultGenericError.
                LogController.Error(Name, ex);
                return OperationResult.ResultGenericError;
            }
        }

        /// <summary>
        /// Runs the service executable with uninstallService and instanceName but no configFile.
        /// This must happen in the pre-uninstall step, while the executable under
        /// InstallationPath\Server still exists.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            string retString = ServiceController.RunServiceExecutable(
                    Path.Combine(InstallationPath, "Server"),
                    Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                    new Dictionary<string, string> { { "uninstallService", string.Empty }, { "instanceName", InstanceName } },
                    "--", " ");

            if (retString == string.Empty)
                return OperationResult.ResultOK;

            return OperationResult.ResultServiceNotRemoved;
        }

        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Unregisters the existing service instance before the upgrade replaces files. Any
        /// non-empty output from the executable is reported as ResultCannotStartService.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            string retString = ServiceController.RunServiceExecutable(
                    Path.Combine(InstallationPath, "Server"),
                    Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                    new Dictionary<string, string> { { "uninstallService", string.Empty }, { "instanceName", InstanceName } },
                    "--", " ");

            if (retString == string.Empty)
            {
                return OperationResult.ResultOK;
            }
            else
            {
                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Repeats the PostInstallInternal sequence of config rewrite, registration and start. It
        /// has no try/catch, so an exception from running the executable or starting the service
        /// reaches the caller.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {
            bool configOk = ChangeConfigFile();

            string retString = ServiceController.RunServiceExecutable(
                Path.Combine(InstallationPath, "Server"),
                Path.Combine(InstallationPath, "Server", ServiceExecutionName),
                new Dictionary<string, string> { { "installService", string.Empty }, { "instanceName", InstanceName }, { "configFile", Path.Combine(InstallationPath, "Server", ConfigFileName).Escape() } },
                "--", " ");

            if (retString == string.Empty)
            {
                LogController.Info("Installing service complete - SUCCESS: ZalnofenMessagingServer_ZalnofenMessaging");
                ServiceController.StartService(ServiceName);
                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Warning("Installing service complete, but cannot be started: ZalnofenMessagingServer_ZalnofenMessaging");
                return OperationResult.ResultCannotStartService;
            }
        }

        /// <summary>
        /// Reads the login and the stored password from the product registry and passes the
        /// password through PasswordHash.Decrypt. It then sets the value attributes of the
        /// messagingClientId, asAuthUser and asAuthPasswd entries. Returns true after saving, or
        /// false on any exception.
        /// </summary>
        private bool ChangeConfigFile()
        {
            try
            {
                var messagingClientName = RegistryController.GetFromProductRegistry("Zalnofen User Policy", "Domain Admin Login");
                var password =
                    PasswordHash.Decrypt(RegistryController.GetFromProductRegistry("Zalnofen User Policy", "Domain Admin Password"), true);
                var configFilePath = Path.Combine(InstallationPath, "Server", ConfigFileName);
                var xDoc = XDocument.Load(configFilePath);

                // The XPath is evaluated from the document node, so it matches every add element
                // under configuration/appSettings. The query is lazy and is re-run for each of the
                // three assignments below.
                var elements = xDoc.XPathSelectElements("configuration/appSettings/add");

                // First() throws if no add element has this key or if the match has no value
                // attribute. An add element without a key attribute causes a
                // NullReferenceException. The catch below turns both cases into false.
                elements.Where(a => a.Attribute("key").Value == "messagingClientId").Attributes("value").First().Value =
                    "messaging_client";
                elements.Where(a => a.Attribute("key").Value == "asAuthUser").Attributes("value").First().Value =
                    messagingClientName;
                elements.Where(a => a.Attribute("key").Value == "asAuthPasswd").Attributes("value").First().Value =
                    password;

                // The save happens only after all three assignments succeed. A failure on any key
                // leaves the file on disk unchanged.
                xDoc.Save(configFilePath);

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// The result is set to in progress before any copy, so bound views see the change. Every
        /// file is attempted even after one fails. The result is complete only if every BackupFile
        /// result has Result true; an empty list also counts as complete.
        /// </summary>
        public void BackupConfiguration()
        {
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;
            List<OperationResult> operationResults = new List<OperationResult>();

            BackupController backupController = new BackupController(RootInstallationPath, InstallationPath, Name);

            foreach (FileConfiguration fileconfig in Configurations)
            {
                operationResults.Add(backupController.BackupFile(fileconfig));
            }

            if (operationResults.All(r => r.Result))
            {
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            }
            else
            {
                BackupConfigurationResult = OperationResult.ResultBackupError;
            }
        }
    }
}
