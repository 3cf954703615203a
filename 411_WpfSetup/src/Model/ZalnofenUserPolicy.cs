/*
 * Models one setup product, a domain server running as a Windows service, so the setup UI and
 * installer can check its requirements, install it, upgrade it and back it up. After the package
 * is laid down, PostInstallInternal rewrites appsettings.json, runs the database scripts and
 * starts the service. It then creates a default domain over an HTTP client on localhost, signs in
 * as the domain admin, and adds a short-URL user and two groups. Finally it writes the domain id
 * into the config and the registry. Upgrade keeps the password pepper and default domain by
 * parking them in the registry between PreUpgradeInternal and PostUpgradeInternal. The install
 * helpers share the lazily created _Domain2Client, the _Token and _Domain fields filled by
 * AuthenticateAccount, and the per-process ServiceAccountPassword.
 */
using RALROVO.Domain2.Auth.UsrPwd.Shared.DataModel;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WpfSetup.Commands;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Localizations;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Requirements;
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{
    /// <summary>
    /// Properties that the setup UI binds to raise change notifications on set; the rest are
    /// read-only views over fields filled in the constructor.
    /// </summary>
    public class ZalnofenUserPolicy : ProductBase, IProduct, IProductDependencyMaster, IProductDependencyStandaloneMaster, IService, ILogging, IConfigurationBackup, IProjectBackup
    {

        #region Private

        private string _Hint = "Salut, Zalnofen User Policy, NTMU :)";
        private InstallationPriority _Priority = InstallationPriority.Service_High;

        #endregion Private

        #region GUIVisible

        public override string Name => GT._(_Name);

        public string Hint => GT._(_Hint);

        public override InstallationPriority Priority => _Priority;

        public override string MsiSourceName => "ZalnofenSCADAMainComponents.msi";

        private ServiceModel _ServiceModel;
        public ServiceModel ServiceModel => _ServiceModel;

        private SeviceLogModel _SeviceLogModel;
        public SeviceLogModel SeviceLogModel => _SeviceLogModel;

        /// <summary>
        /// Yields an empty string rather than a relative path when no root is set; with a root of
        /// C:\Root it yields C:\Root\Zalnofen DS2.
        /// </summary>
        public override string InstallationPath => !String.IsNullOrEmpty(RootInstallationPath) ? Path.Combine(RootInstallationPath, InstallationFolderName) : string.Empty;

        private bool _Selected;
        /// <summary>
        /// Selecting or deselecting the product also recomputes its installation state, so toggling
        /// this property has side effects beyond the UI binding.
        /// </summary>
        public bool Selected
        {
            get => _Selected;
            set
            {
                _Selected = value;
                RaisePropertyChanged(nameof(Selected));
                // Listeners are notified of the new value before DetermineInstallationState runs
                // with it.
                DetermineInstallationState(value);
            }
        }

        private ValidityStatus _ValidityStatus;
        public ValidityStatus ValidityStatus
        {
            get => _ValidityStatus;
            set
            {
                _ValidityStatus = value;
                RaisePropertyChanged(nameof(ValidityStatus));
            }
        }

        private InstallationAction _InstallationAction;
        public override InstallationAction InstallationAction
        {
            get => _InstallationAction;
            set
            {
                _InstallationAction = value;
                RaisePropertyChanged(nameof(InstallationAction));
            }
        }

        private bool _CanInstall = true;
        public bool CanInstall => _CanInstall;

        private bool _CanUninstall = true;
        public bool CanUninstall => _CanUninstall;

        private InstallationState _ProcessAction = InstallationState.NotDetermined;
        /// <summary>
        /// Unlike the neighbouring properties, setting this raises no change notification, so a
        /// bound view won't refresh when it changes.
        /// </summary>
        public InstallationState ProcessAction
        {
            get => _ProcessAction;
            set => _ProcessAction = value;
        }

        private List<Type> _RequirementsTypes;
        public override List<Type> RequirementsTypes => _RequirementsTypes;
        private List<IRequirement> _RequirementsInstances;
        public List<IRequirement> RequirementsInstances => _RequirementsInstances;

        private List<FileConfiguration> _Configurations;
        public List<FileConfiguration> Configurations => _Configurations;

        private OperationResult _BackupConfigurationResult;
        public OperationResult BackupConfigurationResult
        {
            get => _BackupConfigurationResult;
            set
            {
                _BackupConfigurationResult = value;
                RaisePropertyChanged(nameof(BackupConfigurationResult));
            }
        }

        private string _ProjectDirectory;
        public string ProjectDirectory => _ProjectDirectory;

        private OperationResult _BackupProjectResult;
        public OperationResult BackupProjectResult
        {
            get => _BackupProjectResult;
            set
            {
                _BackupProjectResult = value;
                RaisePropertyChanged(nameof(BackupProjectResult));
            }
        }

        #endregion GUIVisible

        public const string _Name = "Zalnofen User Policy";

        //Service Name
        public const string ServiceName = "NetCoreServiceShell_ZalnofenDomainServer2";
        public const string FeaturePartName = "DomainServerTwo";
        private const string ServiceAccountLogin = "ds2service";
        /// <summary>
        /// Generated once per process, so ChangeConfigFile writes the same value into
        /// appsettings.json that CreateDefaultDomain later sends. Each installer run produces a
        /// different value, and PostUpgradeInternal overwrites the stored one.
        /// </summary>
        private static readonly string ServiceAccountPassword = Guid.NewGuid().ToString("N");
        public const string InstallationFolderName = "Zalnofen DS2";
        public const string ServiceExecutionName = "RALROVO.NetCoreServiceShell.exe";
        public const string LoggingFolderName = "Zalnofen DS2 Log";

        public const int ServicePort = 18502;

        /// <summary>
        /// The domain is created under this id and AuthenticateAccount signs in against it, so both
        /// calls must keep using the same constant.
        /// </summary>
        public const string DefaultDomainId = "DEFAULT_DOMAIN";
        public const string DefaultDomainName = "Default";
        /// <summary>
        /// Both are set only by a successful AuthenticateAccount and are then read by the thread
        /// that adds the short-URL user and the groups; they stay unset if sign-in fails.
        /// </summary>
        private Guid _Domain;
        private string _Token;

        #region Commands

        private SetProductSingleAddCommand _SetProductSingleAddCommand;
        public ICommand SetProductSingleAdd => _SetProductSingleAddCommand;

        private SetProductSingleRemoveCommand _SetProductSingleRemoveCommand;
        public ICommand SetProductSingleRemove => _SetProductSingleRemoveCommand;

        #endregion Commands

        public ZalnofenUserPolicy()
        {
            //Definition of service
            _ServiceModel = new ServiceModel(ServiceName, ServiceExecutionName);

            //Definition of logging
            _SeviceLogModel = new SeviceLogModel(Path.Combine(RootInstallationPath, LoggingFolderName), string.Empty, ".log");
            _CurrentInstallationState = IsProductInstalled();

            //Commands definition
            _SetProductSingleAddCommand = new SetProductSingleAddCommand();
            _SetProductSingleRemoveCommand = new SetProductSingleRemoveCommand();

            NetCoreServiceShell netCoreServiceShell = new NetCoreServiceShell();
            ZalnofenUserPolicyWeb zalnofenUserPolicyWeb = new ZalnofenUserPolicyWeb();
            // Regular dependencies come first as a shell service and a web part, while the
            // database server is tracked separately as a standalone dependency.
            _Dependencies = new List<IProductDependency> { netCoreServiceShell, zalnofenUserPolicyWeb };

            MariaDB mariaDB = new MariaDB();
            _StandaloneDependencies = new List<IProductDependencyStandalone> { mariaDB };

            //Define requirements
            _RequirementsTypes = new List<Type>
            {
                typeof(IsUserAdministratorCheck),
                typeof(DotNetCoreCheck),
                typeof(UniversalCRuntimeCheck),
                typeof(DotNetFrameworkCheck),
                typeof(IISVersionCheck),
                typeof(Port18502Check)
            };
            // Matches on the exact runtime type, so only requirement objects whose class is one of
            // the six listed types are picked up; subclasses of them are not.
            _RequirementsInstances = RequirementsController.Requirements.Where(a => _RequirementsTypes.Contains(a.GetType())).ToList();

            // Configuration backup
            _Configurations = new List<FileConfiguration>
            {
                new FileConfiguration("appsettings.json", ""),
                new FileConfiguration("web.config", "")
            };

            // With a root of C:\Root this resolves to C:\Root\Zalnofen DS2 Database
            // Warehouse\domainserverdb2, the directory BackupProject hands to the backup
            // controller.
            _ProjectDirectory = Path.Combine(RootInstallationPath, "Zalnofen DS2 Database Warehouse", "domainserverdb2");
        }

        #region ProductBase Interface

        public override string GetFeatureName() => FeaturePartName;

        /// <summary>
        /// Reports true only for the Installed state; NotDetermined and every other state count as
        /// not installed.
        /// </summary>
        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed)
                return true;
            else
                return false;
        }

        #endregion ProductBase Interface

        #region IService

        public string GetServiceName() => ServiceName;

        #endregion IService

        #region Install

        protected override OperationResult PreInstallInternal()
        {
            return OperationResult.ResultOK;
        }

        /// <summary>
        /// The order matters: the config gets its credentials before the service starts, and the
        /// domain must exist before sign-in. Sign-in must succeed before users and groups are
        /// added, and the config is edited only while the service is stopped.
        /// </summary>
        protected override OperationResult PostInstallInternal()
        {
            // Must run before the service starts, because it writes the service account login and
            // password that CreateDefaultDomain then presents to the running service.
            ChangeConfigFile();

            DomainServerDatabaseController dbController = new DomainServerDatabaseController(Name);
            bool executeResult = dbController.ExecuteUpdateScripts();

            ServiceController.StartService(ServiceName);
            // Gives the freshly started service time to start listening; CreateDefaultDomain also
            // retries on failure, so the pause mainly saves early failed attempts.
            Thread.Sleep(3000);

            bool success = false;
            // Each remote call runs on its own new thread, which has no WPF synchronization
            // context, so the blocking waits inside do not depend on the caller's context. Join
            // still holds the caller until the call finishes.
            Thread thread = new Thread(() =>
            {
                success = CreateDefaultDomain();
            });
            thread.Start();
            thread.Join();

            Thread.Sleep(3000);

            // Only domain creation decides the outcome here; a failed sign-in or failed user and
            // group creation still lead to ResultOK.
            if (success == true)
            {
                // Stays default(Guid) when sign-in fails, and that value is what gets written to
                // the config and registry below.
                Guid operationResult = default;
                Thread thread2 = new Thread(() =>
                {
                    operationResult = AuthenticateAccount();
                });
                thread2.Start();
                thread2.Join();

                // _Token is non-empty only after a successful AuthenticateAccount, so users and
                // groups are added only when the admin could sign in.
                if (!string.IsNullOrEmpty(_Token))
                {
                    Thread thread3 = new Thread(() =>
                    {
                        bool success_short_url = AddShortUrlUser(_Token, _Domain);
                        bool success_scada_admins = AddDefaultGroups("ScadaAdmins", _Token, _Domain);
                        bool success_all_users = AddDefaultGroups("AllUsers", _Token, _Domain);
                    });
                    thread3.Start();
                    thread3.Join();
                }

                bool success2 = UpdateDomainServerSystemGroups();

                // The service is stopped while appsettings.json is edited and started again
                // afterwards, so it next runs with the new authDefaultDomain value.
                ServiceController.StopService(ServiceName);
                JsonController configController = new JsonController(Path.Combine(InstallationPath, "appsettings.json"));
                configController.ChangePropertyValue("authConfig.authDefaultDomain", operationResult.ToString());
                configController.Save();

                RegistryController.WriteToProductRegistry(Name, "Default Domain", operationResult.ToString());
                RegistryController.WriteToProductRegistry(Name, "Domain Admin Login", DomainAdminUsername);
                // The admin login is stored as entered, while the password is passed through
                // PasswordHash.Encrypt before it reaches the registry.
                RegistryController.WriteToProductRegistry(Name, "Domain Admin Password", PasswordHash.Encrypt(DomainAdminPassword, true));

                ServiceController.StartService(ServiceName);
                return OperationResult.ResultOK;
            }
            else
            {
                LogController.Error("Cannot communicate with Domain Server 2.");
                // Reported as a critical error, which is stronger than the plain Error severity
                // used when the upgrade cannot find its config file.
                return new OperationResult(Name, false, "Cannot setup default domain.", OperationResultSeverity.CriticalError, ActionStepType.NotSet);
            }
        }

        #endregion Install

        #region Uninstall

        protected override OperationResult PreUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        protected override OperationResult PostUninstallInternal()
        {
            return OperationResult.ResultOK;
        }

        #endregion Uninstall

        #region Upgrade

        /// <summary>
        /// Saves the current pepper from the installed config into the registry so that
        /// PostUpgradeInternal can write the same value back. A fresh install generates a new one
        /// in ChangeConfigFile instead.
        /// </summary>
        protected override OperationResult PreUpgradeInternal()
        {
            JsonController configController = new JsonController(Path.Combine(InstallationPath, "appsettings.json"));
            string passwordpepper = configController.GetPropertyValue("authModulesConfig.authUsrPwdPepper");
            RegistryController.WriteToProductRegistry(Name, "Password Pepper", passwordpepper);

            return OperationResult.ResultOK;
        }

        /// <summary>
        /// Repeats the database and group updates of a fresh install, but rebuilds appsettings.json
        /// from registry values instead of provisioning a domain. Any exception is logged and
        /// turned into a generic error result.
        /// </summary>
        protected override OperationResult PostUpgradeInternal()
        {
            try
            {
                DomainServerDatabaseController dbController = new DomainServerDatabaseController(Name);
                bool executeResult = dbController.ExecuteUpdateScripts();

                bool success2 = UpdateDomainServerSystemGroups();

                LogController.Action(Name, "Changing config file.");
                string loggingPath = Path.Combine(RootInstallationPath, LoggingFolderName);
                // CreateDirectory does nothing if the log folder already exists, so rerunning the
                // upgrade is harmless here.
                Directory.CreateDirectory(loggingPath.ToString());

                JsonController configController = new JsonController(Path.Combine(InstallationPath, "appsettings.json"));
                // If appsettings.json is absent, nothing is written and the service is not
                // restarted; an Error-severity result is returned instead.
                if (configController.FileExist)
                {
                    // The pepper and default domain come back from the registry values written by
                    // PreUpgradeInternal and PostInstallInternal. The service account password is
                    // this run's new value, so the config and the running service agree for the
                    // rest of the session.
                    Dictionary<string, string> replaceData = new Dictionary<string, string>
                    {
                        { "logging.file.path", Path.Combine(loggingPath.ToString(), "DS2_dailyLog.log") },
                        { "storeModulesConfig.connectionStringMariaDb", StaticPaths.MariaDatabase_DS2_ConnectionString},
                        { "authModulesConfig.authUsrPwdPepper",  RegistryController.GetFromProductRegistry(Name, "Password Pepper")},
                        { "authModulesConfig.authServiceAccountUsername", ServiceAccountLogin},
                        { "authModulesConfig.authServiceAccountPassword", ServiceAccountPassword},
                        { "engineConfig.saveMonitoringToStatServer", "false" },
                        {  "authConfig.authDefaultDomain", RegistryController.GetFromProductRegistry(Name, "Default Domain") }
                    };

                    configController.ChangePropertyValue(replaceData);
                    configController.Save();

                    ServiceController.StartService(ServiceName);

                    return OperationResult.ResultOK;
                }

                return new OperationResult(Name, false, "Cannot change settings.", OperationResultSeverity.Error, ActionStepType.NotSet);
            }
            catch (Exception ex)
            {
                LogController.Error(Name, ex);
                return OperationResult.ResultGenericError;
            }
        }

        #endregion Upgrade

        #region IProductDependencyMaster

        private List<IProductDependency> _Dependencies;
        public List<IProductDependency> Dependencies => _Dependencies;

        private List<IProductDependencyStandalone> _StandaloneDependencies;
        public List<IProductDependencyStandalone> StandaloneDependencies => _StandaloneDependencies;

        #endregion IProductDependencyMaster

        /// <summary>
        /// Writes the settings for a fresh install. Each call generates a new pepper from
        /// Guid.NewGuid() in its hyphenated form, while the service account password comes from the
        /// static field. authDefaultDomain is left untouched here because the domain id is known
        /// only after provisioning.
        /// </summary>
        private void ChangeConfigFile()
        {
            LogController.Action(Name, "Changing config file.");
            string loggingPath = Path.Combine(RootInstallationPath, LoggingFolderName);
            Directory.CreateDirectory(loggingPath.ToString());

            JsonController configController = new JsonController(Path.Combine(InstallationPath, "appsettings.json"));

            Dictionary<string, string> replaceData = new Dictionary<string, string>
                    {
                        { "logging.file.path", Path.Combine(loggingPath.ToString(), "DS2_dailyLog.log") },
                        { "storeModulesConfig.connectionStringMariaDb", StaticPaths.MariaDatabase_DS2_ConnectionString},
                        { "authModulesConfig.authUsrPwdPepper",  Guid.NewGuid().ToString()},
                        { "authModulesConfig.authServiceAccountUsername", ServiceAccountLogin},
                        { "authModulesConfig.authServiceAccountPassword", ServiceAccountPassword},
                        { "engineConfig.saveMonitoringToStatServer", "false" }
                    };
            configController.ChangePropertyValue(replaceData);
            configController.Save();
        }

        #region Internal

        /// <summary>
        /// Shared by the four remote helpers and created lazily by whichever of them runs first;
        /// every creation uses the same localhost URI, so the first one wins.
        /// </summary>
        private RALROVO.Domain2.ServerAccess.Domain2Client _Domain2Client;

        /// <summary>
        /// Asks the service to create the DEFAULT_DOMAIN domain with one DOMAIN_ADMIN user built
        /// from the values entered in the setup UI. It returns true only when a response arrives
        /// with a zero result code.
        /// </summary>
        private bool CreateDefaultDomain()
        {
            LogController.Action(Name, "Creating default domain");

            if (_Domain2Client == null)
            {
                _Domain2Client = new RALROVO.Domain2.ServerAccess.Domain2Client(new Uri($@"http://localhost:{ServicePort}/"), null);
            }

            SetDomainRequest request = new SetDomainRequest();
            request.AppId = 0;
            request.OperType = 0;
            // Authenticates as the service account, so the login and password must equal the
            // values ChangeConfigFile wrote into the config the service reads.
            request.SetAuthInfo(new AuthInfo
            {
                Type = AuthInfo.AuthInfoKeys_Type.USR_PWD_SERVICE_ACCOUNT,
                AuthData = new AuthData()
                {
                    Login = ServiceAccountLogin,
                    Password = ServiceAccountPassword
                }
            });
            // The admin user gets a USR_PWD credential with only a password; its login is carried
            // in UserInfoBaseData instead of AuthData.
            request.SetDomainInfo(new DomainInfoFull
            {
                DomainInfoDetail = new DomainInfoDetail
                {
                    DomainName = DefaultDomainId,
                    Name = DefaultDomainName
                },
                AdminInfo = new System.Collections.Generic.List<UserInfoFull>
                {
                    new UserInfoFull
                    {
                        UserInfoBase = new UserInfoBase
                        {
                            DomainInfoRole = new DomainInfoRole
                            {
                                Role = DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN
                            },
                            UserInfoBaseData = new UserInfoBaseData
                            {
                                Login = DomainAdminUsername,
                                Description = "Domain administrator account."
                            }
                        },
                        AuthInfo = new System.Collections.Generic.List<AuthInfo>
                        {
                            new AuthInfo
                            {
                                Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                                AuthData= new AuthData
                                {
                                    Password = DomainAdminPassword
                                }
                            }
                        }
                    }
                }
            });

            // Retrying communication with Domain Server 2
            int i = 1;
            SetDomainResponse response;
            // Only exceptions trigger a retry. With an attempt count of 3, calls are made at i =
            // 1, 2 and 3 with a 2-second pause after the first two failures; after the third
            // failure response is set to null and the loop ends. A count below 1 is never reached
            // by i, so the loop then ends only on a call that doesn't throw.
            while (true)
            {
                LogController.Info($"Trying to communicate with Domain Server 2. - [{i}]");
                try
                {
                    // Blocking on Result wraps any failure in an AggregateException, which the
                    // catch below still handles as an Exception.
                    response = _Domain2Client.SetDomainAsync(request).Result;
                }
                catch (Exception ex)
                {
                    LogController.Error("Default domain was not created.", ex);
                    if (i == StaticPaths.DomainServer2ConnectionAttemptCount)
                    {
                        response = null;
                        break;
                    }
                    Thread.Sleep(2000);
                    i++;
                    continue;
                }
                break;
            }

            // A response with a non-zero result code is not retried; it is reported as failure
            // straight away.
            if (response != null && response.GlobalResult.Result == 0)
            {
                LogController.Info($"Default domain setup complete.");
                return true;
            }
            else
            {
                LogController.Error($"Default domain setup completed with errors.");
                return false;
            }
        }

        /// <summary>
        /// Signs in as the domain admin and returns the domain's Guid, storing the token and domain
        /// in fields as a side effect. Both failure paths return default(Guid) and leave _Token
        /// unset, which is what PostInstallInternal checks.
        /// </summary>
        private Guid AuthenticateAccount()
        {
            LogController.Action(Name, "Authenticating service account.");

            if (_Domain2Client == null)
                _Domain2Client = new RALROVO.Domain2.ServerAccess.Domain2Client(new Uri($@"http://localhost:{ServicePort}/"), null);

            AuthRequest request = new AuthRequest();
            request.AppId = 0;
            request.SetAuthInfo(new AuthInfo
            {
                Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                AuthData = new AuthData()
                {
                    Domain = DefaultDomainId,
                    Login = DomainAdminUsername,
                    Password = DomainAdminPassword
                }
            });

            // Unlike CreateDefaultDomain, this call has no retry; an exception here is logged and
            // treated as a failed sign-in.
            AuthResponse result;
            try
            {
                // Any exception from the request is treated the same as a rejected sign-in: it is
                // logged and default(Guid) is returned.
                result = _Domain2Client.AuthenticateAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogController.Error("Service account cannot be authenticated.", ex);
                return default;
            }

            // The Guid returned here is the value PostInstallInternal writes into
            // authConfig.authDefaultDomain and the registry.
            if (result.GlobalResult.Result == 0)
            {
                LogController.Info($"Service account authentication complete.");
                _Token = result.Token;
                _Domain = result.Domain;
                return result.Domain;
            }
            else
            {
                LogController.Error($"Service account cannot be authenticated.");
                return default;
            }
        }

        /// <summary>
        /// Creates a STANDARD user in the given domain, using the caller's token and a login and
        /// password taken from StaticPaths. It returns whether the server answered with a zero
        /// result code.
        /// </summary>
        private bool AddShortUrlUser(string token, Guid domain)
        {
            LogController.Info("Inserting short URL support to domain.");

            if (_Domain2Client == null)
            {
                _Domain2Client = new RALROVO.Domain2.ServerAccess.Domain2Client(new Uri($@"http://localhost:{ServicePort}/"), null);
            }

            SetUserRequest request = new SetUserRequest();
            request.AppId = 0;
            request.OperType = 0;
            request.Token = token;
            request.Domain = domain;
            request.SetUserInfo(new UserInfoFull()
            {
                UserInfoBase = new UserInfoBase
                {
                    DomainInfoRole = new DomainInfoRole
                    {
                        Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD
                    },
                    UserInfoBaseData = new UserInfoBaseData
                    {
                        Login = StaticPaths.DomainServer2ShortUrlLogin,
                        Description = "Default user used for creating short URL addresses"
                    }
                },
                AuthInfo = new System.Collections.Generic.List<AuthInfo>
                {
                    new AuthInfo()
                    {
                        Type = AuthInfo.AuthInfoKeys_Type.USR_PWD,
                        AuthData= new AuthData
                        {
                            Password = StaticPaths.DomainServer2ShortUrlPassword
                        }
                    }
                }
            });

            SetUserResponse result = _Domain2Client.SetUserAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();

            if (result.GlobalResult.Result == 0)
            {
                LogController.Info($"Short URL account authentication complete.");
                return true;
            }
            else
            {
                LogController.Error($"Short URL account cannot be authenticated.");
                return false;
            }
        }

        /// <summary>
        /// Creates one STANDARD group with the given name in the domain and reports success by the
        /// zero result code. PostInstallInternal calls it once for ScadaAdmins and once for
        /// AllUsers.
        /// </summary>
        private bool AddDefaultGroups(string groupName, string token, Guid domain)
        {
            if (_Domain2Client == null)
                _Domain2Client = new RALROVO.Domain2.ServerAccess.Domain2Client(new Uri($@"http://localhost:{ServicePort}/"), null);

            SetGroupRequest request = new SetGroupRequest();
            request.AppId = 0;
            request.OperType = 0;
            request.Token = token;
            request.Domain = domain;
            request.SetGroupInfo(new GroupInfo()
            {
                DomainInfoRole = new DomainInfoRole
                {
                    Role = DomainInfoRole.DomainInfoRoleKeys_Role.STANDARD
                },
                GroupDetail = new GroupDetail
                {
                    Name = groupName
                }
            });

            SetGroupResponse response = _Domain2Client.SetGroupAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();

            // Success and failure are both logged at Info level, so a failed group shows up only
            // by its message text.
            if (response.GlobalResult.Result == 0)
            {
                LogController.Info($"Domain Server group {groupName} creation - Success");
                return true;
            }
            else
            {
                LogController.Info($"Domain Server group {groupName} creation - Error");
                return false;
            }
        }

        #endregion Internal

        #region CustomActions

        #region Install

        /// <summary>
        /// Validated by the Required attribute; the value is later used as the admin login for
        /// domain creation and sign-in, and is stored in the registry.
        /// </summary>
        [Required(ErrorMessage = "Please specify Admin Username")]
        [TextBoxSettings("Domain Admin Username", @"Hint ... Hint ... !", 1, "domain.admin", ElementUsage = ElementUsage.Installation)]
        public string DomainAdminUsername
        {
            get => _DomainAdminUsername;

            set
            {
                _DomainAdminUsername = value;
                RaisePropertyChanged(nameof(DomainAdminUsername));
            }
        }

        /// <summary>
        /// Needs 8 to 50 characters, including a lowercase letter, an uppercase letter, a digit,
        /// and an underscore or another non-word character. For example, Abcdef1! passes, while
        /// abcdefg1 fails because it has no capital and no symbol.
        /// </summary>
        [Required(ErrorMessage = "Please specify Admin Password")]
        [StringLength(50, MinimumLength = 8, ErrorMessage = "Password must contain at last 8 chars")]
        [RegularExpression(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*(_|[^\w])).+$" ,ErrorMessage ="Password must contain: \r\n - At least one non alphanumeric character \r\n - At least one number \r\n - At least one capital letter")]
        [PasswordBoxSettings("Domain Admin Password", @"123456?!", 1, ElementUsage = ElementUsage.Installation)]
        public string DomainAdminPassword
        {
            get => _DomainAdminPassword;

            set
            {
                _DomainAdminPassword = value;
                RaisePropertyChanged(nameof(DomainAdminPassword));
            }
        }

        private string _DomainAdminUsername;
        private string _DomainAdminPassword;

        #endregion Install

        #region BackupConfiguration

        /// <summary>
        /// The in-progress status is published first so bound views update while each listed file
        /// is backed up in turn. The final status is Complete only if every file result reports
        /// success.
        /// </summary>
        public void BackupConfiguration()
        {
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;
            List<OperationResult> results = new List<OperationResult>();
            BackupController bc = new BackupController(RootInstallationPath, InstallationPath, Name);
            foreach (var configuration in Configurations)
            {
                results.Add(bc.BackupFile(configuration));
            }

            // All returns true for an empty sequence, so an empty Configurations list would report
            // the backup as complete.
            if (results.All(r => r.Result))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }

        #endregion BackupConfiguration

        #region BackupProject

        /// <summary>
        /// Backs up the whole ProjectDirectory in one call and publishes the controller's result
        /// as-is, rather than mapping it to the fixed complete or error results used for
        /// configuration backup.
        /// </summary>
        public void BackupProject()
        {
            BackupProjectResult = OperationResult.ResultBackupInProgress;
            BackupController backupController = new BackupController(RootInstallationPath, InstallationPath, Name);
            OperationResult result = backupController.BackupDirectory(ProjectDirectory);
            BackupProjectResult = result;
        }

        #endregion BackupProject

        #endregion CustomActions
    }
}
