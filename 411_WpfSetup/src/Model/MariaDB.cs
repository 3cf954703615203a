/*
 * Installs, removes, updates and backs up the domain server's database component as one product in
 * the setup. ProductBase's public lifecycle methods call the Pre/Post hooks here. After the
 * package is installed, PostInstallInternal registers the database service with a data folder next
 * to the installation folder and starts it. It then writes two embedded SQL scripts to disk and
 * runs them over a connection string from StaticPaths. Uninstall removes the service first, then
 * deletes the data folder and those script copies. RunUpdateScripts and BackupConfiguration are
 * separate entry points that record their outcome in the registry or in a property that raises
 * change notifications.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using WpfSetup.Controller;
using WpfSetup.Helpers;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Service;

namespace WpfSetup.Model
{

    public class MariaDB : ProductBase, IProductDependencyStandalone, IService, IConfigurationBackup
    {
        #region ProductBase
        public const string _Name = "Domain server - Database";
        private const string _Hint = "Eh? Data ... What?";
        private const InstallationPriority _Priority = InstallationPriority.Database;

        /// <summary>
        /// Name passes the constant through the localization lookup. The base class uses Name as
        /// this product's registry key and log label, so that key follows whatever the lookup
        /// returns.
        /// </summary>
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
        public override string MsiSourceName
        {
            get
            {
                return "ZalnofenSCADADomainServerDatabase.msi";
            }
        }
        #endregion

        #region Service
        public const string InstanceName = "DS2Database";
        public const string FeaturePartName = "DomainServerTwoDatabase";
        /// <summary>
        /// ServiceName is the service that the install executable registers, that
        /// PostInstallInternal starts and that PreUninstallInternal removes. It is also handed,
        /// with ServiceDeamonName, to the ServiceModel.
        /// </summary>
        public const string ServiceName = "DS2Database";
        public const string ServiceExecutionName = "mysql_install_db.exe";
        public const string ServiceDeamonName = "mysqld.exe";
        public const string ScriptExecutionName = "mysql.exe";

        private readonly ServiceModel _ServiceModel;
        public ServiceModel ServiceModel
        {
            get { return _ServiceModel; }
        }
        #endregion
        #region Installation

        public const string InstallationFolderName = "Zalnofen DS2 Database";
        /// <summary>
        /// The program folder and the data folder are siblings under RootInstallationPath.
        /// Uninstall can therefore delete the data folder on its own, and backup reads each folder
        /// separately.
        /// </summary>
        public const string WarehouseFolderName = "Zalnofen DS2 Database Warehouse";
        public const string DefaultDatabaseName = "domainserverdb2";
        public override string InstallationPath
        {
            get
            {
                // Empty only when RootInstallationPath is null or empty. The base constructor
                // assigns that path from the registry or from a default, so empty here means that
                // source gave nothing.
                if (!string.IsNullOrEmpty(RootInstallationPath))
                    return Path.Combine(RootInstallationPath, InstallationFolderName);
                else
                    return string.Empty;
            }
        }
        private readonly bool _CanInstall = true;
        public bool CanInstall
        {
            get
            {
                return _CanInstall;
            }
        }

        private readonly bool _CanUninstall = true;
        public bool CanUninstall
        {
            get
            {
                return _CanUninstall;
            }
        }

        InstallationState _ProcessAction;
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

        InstallationAction _InstallationAction;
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
        #endregion
        #region Requirements

        readonly List<Type> _RequirementsTypes;

        public override List<Type> RequirementsTypes
        {
            get
            {
                return _RequirementsTypes;
            }
        }

        #endregion
        #region Backup and restore
        private readonly List<FileConfiguration> _Configurations;
        public List<FileConfiguration> Configurations
        {
            get { return _Configurations; }
        }

        OperationResult _BackupConfigurationResult;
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
        #endregion

        /// <summary>
        /// ProductBase's constructor has already run before this body, so RootInstallationPath,
        /// Version and the registry model are set. The installation state is read from the registry
        /// once, here. The six configuration names are backed up relative to the installation
        /// folder; their second argument is empty.
        /// </summary>
        public MariaDB()
        {
            _ProcessAction = InstallationState.NotDetermined;
            _ServiceModel = new ServiceModel(ServiceName, ServiceDeamonName);
            _CurrentInstallationState = this.IsProductInstalled();

            _Configurations = new List<FileConfiguration>()
            {
                new FileConfiguration("my-huge.ini", ""),
                new FileConfiguration("my-innodb-heavy-4G.ini", ""),
                new FileConfiguration("my-large.ini", ""),
                new FileConfiguration("my-medium.ini",""),
                new FileConfiguration("my-small.ini", ""),
                new FileConfiguration("wsrep.ini", "")
            };
        }

        #region Product
        public override string GetFeatureName()
        {
            return FeaturePartName;
        }
        /// <summary>
        /// Reports the state cached in the constructor rather than rereading the registry. Within
        /// the shown classes nothing else assigns that field, so the answer does not change after
        /// an install or uninstall on the same instance.
        /// </summary>
        public bool GetIsInstalled()
        {
            if (CurrentInstallationState == InstallationState.Installed)
                return true;
            else
                return false;
        }

        #endregion

        #region Service
        public string GetServiceName()
        {
            return ServiceName;
        }
        #endregion

        #region Installation
        protected override OperationResult PreInstallInternal()
        {
            return OperationResult.ResultOK;
        }
        protected override OperationResult PostInstallInternal()
        {
            try
            {
                // Registers the database service by running the install executable from the bin
                // folder. The escaped data directory, the service name and a root password go in
                // as named arguments, together with the installation path and the two trailing
                // strings.
                string serviceResult = ServiceController.RunServiceExecutable(
                    InstallationPath,
                    Path.Combine(InstallationPath, "bin", ServiceExecutionName),
                    new Dictionary<string, string>() {
                    { "datadir", PathHelpers.Escape(Path.Combine(RootInstallationPath, WarehouseFolderName)) },
                    { "service", ServiceName },
                    { "password", "DB_ROOT_PASSWORD_PLACEHOLDER" }
                    }, "--", " ");

                // Success is judged only by the last space-separated word of the output. "Service
                // created successfull" passes. "Service created successfull " ends in an empty
                // token, and "successfull\r\n" keeps its line break, so both fail and the service
                // is reported as not startable.
                if (serviceResult.Split(' ').Last() == "successfull")
                {
                    LogController.Info("Installing service complete - SUCCESS: " + ServiceName);

                    // The service must be running before the scripts, because both scripts open
                    // connections to it.
                    ServiceController.StartService(ServiceName);

                    // Both scripts run even if the first fails, because each result is held in its
                    // own variable before the combined check.
                    bool resultCreate = CreateEmptyDatabase();
                    bool resultCreateDefUser = CreateDefaultUser();

                    if (resultCreate && resultCreateDefUser)
                        return OperationResult.ResultOK;

                    // A failure in either script is reported as critical even though the service
                    // itself was installed and started.
                    return new OperationResult(Name, false, "Database structure was not set.", OperationResultSeverity.CriticalError, ActionStepType.NotSet);
                }
                else
                {
                    LogController.Warning("Installing service complete, but cannot be started: " + ServiceName);
                    return OperationResult.ResultCannotStartService;
                }
            }
            catch (Exception ex)
            {
                // Any exception reaches this point, including one raised while copying an embedded
                // script to disk inside the helpers below. It becomes a critical generic error
                // instead of escaping.
                LogController.Error(Name, ex);
                return new OperationResult(Name, false, "Database structure generic error.", OperationResultSeverity.CriticalError, ActionStepType.NotSet);
            }
        }

        protected override OperationResult PreUninstallInternal()
        {
            // The existence check lets uninstall continue when the service was never registered or
            // is already gone. A text file path under the root folder is passed along to the
            // controller.
            if (ServiceController.IsServiceExists(ServiceName))
                ServiceController.UninstallService(ServiceName, Path.Combine(RootInstallationPath,
                    "DS2Database.txt"));

            // The result is OK whether or not a service was found.
            return OperationResult.ResultOK;

        }

        protected override OperationResult PostUninstallInternal()
        {
            try
            {
                // The recursive delete removes the whole data folder with every database file in
                // it, so the data is gone after uninstall unless it was backed up first.
                string warehousePath = Path.Combine(RootInstallationPath, WarehouseFolderName);
                if (Directory.Exists(warehousePath))
                    Directory.Delete(warehousePath, true);

                // These are the script copies that CreateEmptyDatabase and CreateDefaultUser write
                // during install.
                string DS2ScriptPath = Path.Combine(RootInstallationPath, "CreateDB.sql");
                if (File.Exists(DS2ScriptPath))
                    File.Delete(DS2ScriptPath);

                string DS2UserPath = Path.Combine(RootInstallationPath, "CreateUser.sql");
                if (File.Exists(DS2UserPath))
                    File.Delete(DS2UserPath);

                return OperationResult.ResultOK;
            }
            catch (Exception exc)
            {
                // Any I/O exception, such as a file that is still locked, is logged and turned
                // into a generic error. Deletions that already succeeded are not undone.
                LogController.Error(Name, exc);
                return OperationResult.ResultGenericError;
            }
        }
        protected override OperationResult PreUpgradeInternal()
        {
            return OperationResult.ResultOK;
        }
        protected override OperationResult PostUpgradeInternal()
        {
            return OperationResult.ResultOK;
        }
        bool CreateEmptyDatabase()
        {
            // The embedded script is first written to CreateDB.sql under the root folder,
            // overwriting any earlier copy, and then read back as text. The copy sits outside the
            // try, so an I/O failure there propagates to PostInstallInternal's catch instead of
            // returning false.
            string scriptpath = Path.Combine(RootInstallationPath, "CreateDB.sql");

            using (Stream readStream = EmbedResourceReader.ReadEmbedResourceStream("WpfSetup.Resources.Scripts.EmtyDB_171027.sql"))
            using (FileStream writeStream = new FileStream(scriptpath, FileMode.Create, FileAccess.Write))
            {
                readStream.CopyTo(writeStream);
            }

            MySqlConnection conn = null;
            try
            {
                // Uses the general connection string, not the root-account one that
                // RunUpdateScripts uses.
                conn = new MySqlConnection(StaticPaths.MariaDatabaseConnectionString);
                MySqlScript script = new MySqlScript(conn, File.ReadAllText(Path.Combine(RootInstallationPath, "CreateDB.sql")));
                conn.Open();
                // A failure while opening the connection or running any statement of the script is
                // logged and turns into false. Statements executed before the failure are not
                // rolled back here.
                int count = script.Execute();

                return true;
            }
            catch (Exception ex)
            {
                LogController.Error("Cannot create DS2 database structure.DS2Database", ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        bool CreateDefaultUser()
        {
            // Follows the same sequence as CreateEmptyDatabase, but with the user-creation script
            // written to CreateUser.sql.
            string scriptpath = Path.Combine(RootInstallationPath, "CreateUser.sql");
            using (Stream readStream = EmbedResourceReader.ReadEmbedResourceStream("WpfSetup.Resources.Scripts.CreateDS2User.sql"))
            using (FileStream writeStream = new FileStream(scriptpath, FileMode.Create, FileAccess.Write))
            {
                readStream.CopyTo(writeStream);
            }

            MySqlConnection conn = null;
            try
            {
                conn = new MySqlConnection(StaticPaths.MariaDatabaseConnectionString);
                MySqlScript script = new MySqlScript(conn, File.ReadAllText(Path.Combine(RootInstallationPath, "CreateUser.sql")));
                conn.Open();
                int count = script.Execute();

                return true;
            }
            catch (Exception ex)
            {
                LogController.Error("Cannot create DS2 service user. DS2Database", ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion

        #region Database

        /// <summary>
        /// Runs each embedded update script in sequence over a single root-account connection. The
        /// connection opens on first use and stays open across scripts. After each script succeeds,
        /// a registry value named after its version is set to True. Nothing is rethrown to the
        /// caller.
        /// </summary>
        public void RunUpdateScripts(IEnumerable<string> scriptPaths)
        {
            MySqlConnection conn = null;
            string scriptPath = string.Empty;
            string scriptVersion = string.Empty;

            try
            {
                conn = new MySqlConnection(StaticPaths.MariaDatabase_DS2_ConnectionString_RootAccount);

                foreach (string sp in scriptPaths)
                {
                    scriptPath = sp;
                    // The version is the fifth dot-separated part of the resource name: for a name
                    // shaped like A.B.C.D.V.sql it is V.
                    scriptVersion = sp.Split('.')[4];

                    string readStream = EmbedResourceReader.ReadEmbedResourceString(sp);
                    MySqlScript script = new MySqlScript(conn, readStream); 
                    // The connection is opened only once, before the first script, and reused for
                    // the rest.
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    script.Execute();

                    RegistryController.WriteToProductRegistry(Name, scriptVersion, "True");
                }
            }
            catch (Exception ex)
            {
                // The first failure ends the loop. That script's version is written as False,
                // later scripts never run, and versions written earlier keep True.
                LogController.Error(string.Format("Update script on path: {0} cannot be executed.", scriptPath) + ServiceName, ex);
                RegistryController.WriteToProductRegistry(Name, scriptVersion, "False");
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion

        #region Backup and restore
        public void BackupConfiguration()
        {
            // In-progress is set first so observers see it before any copy starts.
            BackupConfigurationResult = OperationResult.ResultBackupInProgress;

            List<OperationResult> operationsRes = new List<OperationResult>();

            // The six configuration files come from the installation folder, while my.ini is taken
            // from the data folder through a second controller, giving seven results in total.
            BackupController configurationController = new BackupController(RootInstallationPath, InstallationPath, InstallationFolderName);
            foreach (FileConfiguration configuration in Configurations)
            {
                operationsRes.Add(configurationController.BackupFile(configuration));
            }
            BackupController controllerDatabase = new BackupController(RootInstallationPath, Path.Combine(RootInstallationPath, WarehouseFolderName), WarehouseFolderName);
            operationsRes.Add(controllerDatabase.BackupFile(new FileConfiguration("my.ini","")));

            // Every backup runs even after one fails, and the outcome is Complete only when all
            // seven report success.
            if (operationsRes.All(r => r.Result))
                BackupConfigurationResult = OperationResult.ResultBackupComplete;
            else
                BackupConfigurationResult = OperationResult.ResultBackupError;
        }
        #endregion
    }
}
