/*
 * Models the IIS-hosted web client for the setup framework. The pre-install and pre-upgrade hooks
 * create a configuration service for config.js, which the post hooks later use to copy generated
 * settings into InstallationPath. After install, the code rewrites the forwarding entry in
 * domainApi\web.config and, if StopWebSite is set, stops sites on port 9696. It then creates an
 * application pool and a site on that port, turns domainApi into an application and copies the
 * configuration. Uninstall removes the site by name, and backup copies the two listed config files
 * the same way the messaging product does.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using WpfSetup.Controller;
using WpfSetup.Localizations;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Requirements;

namespace WpfSetup.Model
{
    public class ZalnofenUserPolicyWeb : ProductBase, IProductDependency, IWebService, IConfigurationBackup
    {
        public const string _Name = "Zalnofen User Policy Web";

        private readonly string _Hint = "Hello, I am Zalnofen GUID something something";

        private readonly InstallationPriority _Priority = InstallationPriority.WebClient;

        private readonly bool _CanInstall = true;

        private readonly bool _CanUninstall = true;

        private InstallationState _ProcessAction;

        private InstallationAction _InstallationAction;

        private readonly List<Type> _RequirementsTypes;

        private readonly List<FileConfiguration> _Configurations;

        private OperationResult _BackupConfigurationResult;

        private bool _StopWebSite;

        /// <summary>
        /// Left empty because this product has no service; GetServiceName returns this empty value.
        /// </summary>
        public const string ServiceName = "";

        public const string FeaturePartName = "DomainServerTwoGui";

        public const string InstallationFolderName = @"Web Client\Zalnofen User Policy Web";

        /// <summary>
        /// The same name is used when PostInstallInternal creates the site and when
        /// PreUninstallInternal removes it, so the two steps stay paired through this constant.
        /// </summary>
        private const string SiteName = "ZalnofenDomain_Web";

        public const string ConfigurationFileName = @"config.js";
        /// <summary>
        /// The path is relative to InstallationPath. It is the same file that Configurations lists
        /// as "web.config" in the "domainApi" folder for backup.
        /// </summary>
        public const string BumperConfigurationFileName = @"domainApi\web.config";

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
                return "ZalnofenSCADAMainComponents.msi";
            }
        }

        public override string InstallationPath
        {
            get
            {
                if (!string.IsNullOrEmpty(RootInstallationPath))
                    return Path.Combine(RootInstallationPath, InstallationFolderName);

                return string.Empty;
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

        public IProductConfigurationService ConfigurationService { get; private set; }

        /// <summary>
        /// Set to true in the constructor. When true, PostInstallInternal stops the sites bound to
        /// port 9696 before creating its own site, and a failed stop becomes the install result.
        /// </summary>
        [CheckBoxSettings("Stop Web Sites", "....", 10, true)]
        public bool StopWebSite
        {
            get
            {
                return _StopWebSite;
            }

            set
            {
                _StopWebSite = value;
                RaisePropertyChanged(nameof(StopWebSite));
            }
        }

        /// <summary>
        /// Port9696Check is the only requirement, matching the port the new site binds. StopWebSite
        /// is set through the property, so a change notification is raised during construction.
        /// </summary>
        public ZalnofenUserPolicyWeb()
        {
            _ProcessAction = InstallationState.NotDetermined;
            _CurrentInstallationState = IsProductInstalled();
            _RequirementsTypes = new List<Type>(){
                typeof(Port9696Check)
            };

            _Configurations = new List<FileConfiguration>
            {
                new FileConfiguration(ConfigurationFileName, ""),
                new FileConfiguration("web.config", @"domainApi")
            };

            StopWebSite = true;
        }

        public override string GetFeatureName()
        {
            return FeaturePartName;
        }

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
        /// Both post hooks call ConfigurationService. A post hook that runs without this pre hook
        /// finds it null: install then fails with ResultSetupIISSiteFailed, and upgrade throws.
        /// </summary>
        protected override OperationResult PreInstallInternal()
        {
            ConfigurationService = new DomainServerWebClientConfigurationService(ConfigurationFileName);
            return OperationResult.ResultOK;
        }

        protected override OperationResult PostInstallInternal()
        {
            try
            {
                // Runs before any IIS work. A missing web.config or a missing fwdItems element
                // throws here, and the catch below reports ResultSetupIISSiteFailed.
                ChangeBumperConfigurationFile();

                bool siteStoppedOk = false;

                if (StopWebSite)
                    siteStoppedOk = InternetInformationServiceController.StopSitesByPort(9696);

                InternetInformationServiceController iisController = new InternetInformationServiceController();

                // If no pool is returned, the site is not created. If no site is returned,
                // domainApi is not converted. In both cases the code still copies the
                // configuration and may still return OK.
                var applicationPool = iisController.CreateNewApplicationPool();

                if (applicationPool != null)
                {
                    // Binds the site on port 9696, passing "*" for the first and last binding
                    // arguments, with InstallationPath as the physical root.
                    var newSite = iisController.CreateNewSite(SiteName, InstallationPath, "*", "9696", "*");
                    if (newSite != null)
                    {
                        iisController.ConvertDirectoryToAplication(newSite, applicationPool, @"/domainApi", Path.Combine(InstallationPath, @"domainApi"));
                    }
                }

                ConfigurationService.CopyConfigurationToDirectory(InstallationPath);

                // With StopWebSite true, a failed stop turns the whole result into
                // ResultCannotStopIISSite, even though the site was created. With StopWebSite
                // false, the stop result is never checked.
                if (StopWebSite)
                {
                    if (siteStoppedOk)
                    {
                        return OperationResult.ResultOK;
                    }
                    return OperationResult.ResultCannotStopIISSite;
                }
                return OperationResult.ResultOK;
            }
            catch (Exception ex)
            {
                LogController.Error(Name, ex);
                return OperationResult.ResultSetupIISSiteFailed;
            }
        }

        /// <summary>
        /// Returns ResultCannotRemoveIISSite when RemoveSite reports false. It does not stop sites
        /// or touch files.
        /// </summary>
        protected override OperationResult PreUninstallInternal()
        {
            InternetInformationServiceController iisController = new InternetInformationServiceController();

            bool siteRemoved = iisController.RemoveSite(SiteName);

            if (siteRemoved)
                return OperationResult.ResultOK;

            return OperationResult.ResultCannotRemoveIISSite;
        }

        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        protected override OperationResult PreUpgradeInternal()
        {
            ConfigurationService = new DomainServerWebClientConfigurationService(ConfigurationFileName);
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// An upgrade leaves the existing IIS site as it is and refreshes only the two config
        /// files. There is no try/catch, so errors from the web.config rewrite reach the caller. A
        /// failed copy is reported as ResultCannotGenerateConfiguration.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {
            ChangeBumperConfigurationFile();

            bool confDone = ConfigurationService.CopyConfigurationToDirectory(InstallationPath);

            if (confDone)
            {
                return OperationResult.ResultOK;
            }
            else
            {
                return OperationResult.ResultCannotGenerateConfiguration;
            }
        }

        /// <summary>
        /// Takes the first fwdItems element found anywhere below configuration. RemoveAll clears
        /// both its child items and its attributes, and a single item for the /domainApi prefix is
        /// then added. The method returns true on every completed run; failures surface only as
        /// exceptions, such as a NullReferenceException when fwdItems is absent.
        /// </summary>
        private bool ChangeBumperConfigurationFile()
        {
            var configFilePath = Path.Combine(InstallationPath, BumperConfigurationFileName);

            var doc = XDocument.Load(configFilePath);

            var descendants = doc.Descendants("configuration").Descendants();
            var fwdNode = (from x in descendants
                           where x.Name == "fwdItems"
                           select x).FirstOrDefault();

            fwdNode.RemoveAll();
            fwdNode.Add(new XElement("item", new XAttribute("pathPrefix", "/domainApi"), new XAttribute("fwdPath", "http://localhost:18502/admin")));

            doc.Save(Path.Combine(InstallationPath, BumperConfigurationFileName));
            return true;
        }
        /// <summary>
        /// Works like the messaging product's backup: it tries every listed file and reports
        /// complete only if all of them succeed.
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
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }
    }
}
