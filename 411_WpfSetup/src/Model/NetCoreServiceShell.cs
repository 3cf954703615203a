using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Localizations;
using WpfSetup.Model.Backup;

namespace WpfSetup.Model
{
    /// <summary>
    /// Extension of Product. .NetCore service shell registered as Windows service hosting the Domain Server
    /// </summary>
    public class NetCoreServiceShell : ProductBase, IProductDependency, IConfigurationBackup
    {
        public string Hint => GT._(_Hint);
        public override string Name => GT._(_Name);

        /// <summary>
        /// Actual <see cref="ProductBase"/> state - what should happen with <see cref="ProductBase"/> after finised setup process
        /// </summary>
        private InstallationState _ProcessAction;

        /// <summary>
        /// Determines installation priority in queue
        /// </summary>
        private readonly InstallationPriority _Priority = InstallationPriority.Service_Highest;

        /// <summary>
        /// Determines if product can be installed.
        /// </summary>
        private readonly bool _CanInstall = true;

        /// <summary>
        /// Determines if product can be uninstalled.
        /// </summary>
        private readonly bool _CanUninstall = true;

        /// <summary>
        /// Alert displayed on GUI hover
        /// </summary>
        private readonly string _Hint = "";

        /// <summary>
        /// Actual installation action of <see cref="ProductBase"/>
        /// </summary>
        private InstallationAction _InstallationAction;

        /// <summary>
        /// List of data types required on target system
        /// </summary>
        private readonly List<Type> _RequirementsTypes;

        private readonly List<FileConfiguration> _Configurations;

        private OperationResult _BackupConfigurationResult;

        /// <summary>
        /// Name of product displayed in Setup
        /// </summary>
        public const string _Name = ".NetCore - Service Shell";

        /// <summary>
        /// Installation folder else IIS WebSite Name
        /// </summary>
        public const string InstanceName = "ZalnofenDomainServer2";

        /// <summary>
        /// Name of service to be registered to Service Manager
        /// </summary>
        public const string ServiceName = "NetCoreServiceShell_ZalnofenDomainServer2";

        /// <summary>
        /// Name of the configuration file App.config
        /// </summary>
        public const string ConfigFileName = "RALROVO.NetCoreServiceShell.exe.config";

        /// <summary>
        /// Name of service bin programm exe
        /// </summary>
        public const string ServiceExecutionName = "RALROVO.NetCoreServiceShell.exe";
        
        /// <summary>
        /// The part of the file that will be passed to <xref href="Or.Microsoft.Deployment.WindowsInstaller.Session"/> for registering MSI Feature
        /// </summary>
        public const string FeaturePartName = "NetCoreServiceShell";

        /// <summary>
        /// Name of folder where is <see cref="ProductBase"/> installed - child of <xref href="InstallationPath"/>
        /// </summary>
        public const string InstallationFolderName = "NetCoreServiceShell";

        public override InstallationPriority Priority => _Priority;

        /// <summary>
        /// Original name of MSI file on Setup target (e.g. "ZalnofenScadaWeb.msi")
        /// </summary>
        public override string MsiSourceName => "ZalnofenSCADAMainComponents.msi";

        /// <summary>
        /// Path where is saved this version of Setup
        /// </summary>
        public override string InstallationPath =>
            (!string.IsNullOrEmpty(RootInstallationPath)) ? Path.Combine(RootInstallationPath, "NetCoreServiceShell") : string.Empty;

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
        public List<FileConfiguration> Configurations => _Configurations;

        public OperationResult BackupConfigurationResult
        {
            get => _BackupConfigurationResult;
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged("BackupConfigurationResult");

            }
        }

        public NetCoreServiceShell()
        {
            _ProcessAction = InstallationState.NotDetermined;
            _CurrentInstallationState = IsProductInstalled();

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
        /// Points the log listener named "circular" at a log folder beside the install folders, for
        /// example RootInstallationPath\NetCoreServiceShell Logs\ncss.log, creating the folder if
        /// needed.
        /// </summary>
        private void ChangeConfigFile()
        {
            // in this method a system path is imported into the client config file
            // path for log file
            var configFile = XDocument.Load(Path.Combine(InstallationPath, ConfigFileName));

            // When no such listener exists the file is still loaded and saved again, with no
            // change to the log path.
            var source = configFile.XPathSelectElement("configuration/system.diagnostics/sources/source/listeners/*[@name='circular']");

            if (source != null)
            {
                var path = Path.Combine(RootInstallationPath, "NetCoreServiceShell Logs");
                Directory.CreateDirectory(path);

                source.Attribute("initializeData").Value = Path.Combine(path, "ncss.log");
            }

            configFile.Save(Path.Combine(InstallationPath, ConfigFileName));
        }

        protected override OperationResult PreInstallInternal()
        {
            return OperationResult.ResultOK;
        }

        protected override OperationResult PostInstallInternal()
        {
            // in method ChangeConfigFile is a system path is imported into the client config file
            ChangeConfigFile();
            
            // Arguments are passed with a "--" prefix and a space separator, for example
            // "--instanceName ZalnofenDomainServer2"; the installService switch is passed with an
            // empty value.
            var res = ServiceController.RunServiceExecutable(
                Path.Combine(new[] {InstallationPath}),
                ServiceExecutionName, new Dictionary<string, string>
                {
                    {"installService", string.Empty},
                    {"instanceName", InstanceName},
                    {"configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName))},
                    {"serviceHostFilePath", PathHelpers.Escape(Path.Combine(RootInstallationPath, "Zalnofen DS2", GetDomainServerStartupFile()))},
                }, "--", " ");

            // Any non-empty output from the executable is treated as a failure.
            if (string.IsNullOrEmpty(res))
                return OperationResult.ResultOK;
            else
                return OperationResult.ResultCannotStartService;

          
        }

        protected override OperationResult PreUninstallInternal()
        {
            // If the service is not registered there is nothing to unregister, so the step
            // succeeds.
            if (ServiceController.IsServiceExists(ServiceName))
            {
                var res = ServiceController.RunServiceExecutable(
                    InstallationPath,
                    Path.Combine(InstallationPath, ServiceExecutionName), new Dictionary<string, string>
                    {
                        {"uninstallService", string.Empty},
                        {"instanceName", InstanceName},
                        {"configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName))},
                        {"serviceHostFilePath", PathHelpers.Escape(Path.Combine(RootInstallationPath, "Zalnofen DS2", GetDomainServerStartupFile()))}
                    }, "--", " ");

                if (string.IsNullOrEmpty(res))
                    return OperationResult.ResultOK;
                else
                    return OperationResult.ResultCannotStartService;

            }
            else
                return OperationResult.ResultOK;
        }

        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// The old service registration is removed before the upgrade so that PostUpgradeInternal
        /// can register it again with the new files.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            if (ServiceController.IsServiceExists(ServiceName))
            {
                var res = ServiceController.RunServiceExecutable(
                    InstallationPath,
                    Path.Combine(InstallationPath, ServiceExecutionName), new Dictionary<string, string>
                    {
                        {"uninstallService", string.Empty},
                        {"instanceName", InstanceName},
                        {"configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName))},
                        {"serviceHostFilePath", PathHelpers.Escape(Path.Combine(RootInstallationPath, "Zalnofen DS2", GetDomainServerStartupFile()))}
                    }, "--", " ");

                if (string.IsNullOrEmpty(res))
                    return OperationResult.ResultOK;
                else
                    return OperationResult.ResultCannotStartService;

            }
            else
                return OperationResult.ResultOK;
        }

        protected override OperationResult PostUpgradeInternal()
        {
            // in method ChangeConfigFile is a system path is imported into the client config file
            ChangeConfigFile();
            
            var res = ServiceController.RunServiceExecutable(
                Path.Combine(new[] { InstallationPath }),
                ServiceExecutionName, new Dictionary<string, string>
                {
                    {"installService", string.Empty},
                    {"instanceName", InstanceName},
                    {"configFile", PathHelpers.Escape(Path.Combine(InstallationPath, ConfigFileName))},
                    {"serviceHostFilePath", PathHelpers.Escape(Path.Combine(RootInstallationPath, "Zalnofen DS2", GetDomainServerStartupFile()))},
                }, "--", " ");

            if (string.IsNullOrEmpty(res))
                return OperationResult.ResultOK;
            else
                return OperationResult.ResultCannotStartService;
        }

        /// <summary>
        /// The exe host is preferred over the dll when both are present; an empty string means that
        /// neither was found.
        /// </summary>
        private string GetDomainServerStartupFile()
        {
            if (File.Exists(Path.Combine(RootInstallationPath, "Zalnofen DS2", "RALROVO.NetCore.Domain2.Host.exe")))
            {
                return "RALROVO.NetCore.Domain2.Host.exe";
            }
            else if (File.Exists(Path.Combine(RootInstallationPath, "Zalnofen DS2", "RALROVO.NetCore.Domain2.Host.dll")))
            {
                return "RALROVO.NetCore.Domain2.Host.dll";
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Every configured file is backed up even when an earlier one fails; the result is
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
