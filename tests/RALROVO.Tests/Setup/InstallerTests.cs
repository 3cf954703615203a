using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Win32;
using WpfSetup.Controller;
using WpfSetup.Model;
using WpfSetup.Model.Backup;
using WpfSetup.Model.Requirements;
using Xunit;

namespace RALROVO.Tests.Setup
{
    /// <summary>
    /// The installer 411 (WPF, not run here): its requirement checks, backup, configuration files
    /// and licence validation, created as its windows' models create them. WpfSetup.exe refers to
    /// WPF, which Mono lacks: loaded into the tests' domain it would make every later scan of the
    /// loaded assemblies' types (RalrovoXmlSerializer's) fail, so the jobs run in a domain of their own.
    /// Mono still adds WpfSetup.exe to this domain when it resolves the test assembly's references for
    /// the new one, so the serializer makes its scan first.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private readonly AppDomain _Domain;
        private readonly InstallerJobs _Jobs;

        public InstallerTests()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer).TypeHandle);
            _Domain = AppDomain.CreateDomain("WpfSetup tests", null, AppDomain.CurrentDomain.SetupInformation);
            _Jobs = (InstallerJobs)_Domain.CreateInstanceAndUnwrap(typeof(InstallerJobs).Assembly.FullName, typeof(InstallerJobs).FullName);
        }

        public void Dispose()
        {
            _Jobs.Dispose();
            AppDomain.Unload(_Domain);
        }

        [Fact] public void PortRequirement_FreePortPasses_PortHeldByAnotherProgramIsAnError() => _Jobs.Run(nameof(InstallerJobs.PortRequirement_FreePortPasses_PortHeldByAnotherProgramIsAnError));
        [Fact] public void PortRequirement_PortHeldByTheSuitesOwnInstalledSiteIsClaimed() => _Jobs.Run(nameof(InstallerJobs.PortRequirement_PortHeldByTheSuitesOwnInstalledSiteIsClaimed));
        [Fact] public void Backup_CopiesConfigurationAndProjectIntoTheRunFolder_MissingFileWarns() => _Jobs.Run(nameof(InstallerJobs.Backup_CopiesConfigurationAndProjectIntoTheRunFolder_MissingFileWarns));
        [Fact] public void Backup_FailedCopyIsAnErrorWithResultFalse() => _Jobs.Run(nameof(InstallerJobs.Backup_FailedCopyIsAnErrorWithResultFalse));
        [Fact] public void ConfigurationFile_ValuesAreReadChangedAndSaved() => _Jobs.Run(nameof(InstallerJobs.ConfigurationFile_ValuesAreReadChangedAndSaved));
        [Fact] public void WebClientConfiguration_CarriesInstallerVersionAndHistoryProvider() => _Jobs.Run(nameof(InstallerJobs.WebClientConfiguration_CarriesInstallerVersionAndHistoryProvider));
        [Fact] public void Licence_UnsignedFileIsRefused() => _Jobs.Run(nameof(InstallerJobs.Licence_UnsignedFileIsRefused));
        [Fact] public void ServiceExecutable_OutputLongerThanThePipeIsReadWhole() => _Jobs.Run(nameof(InstallerJobs.ServiceExecutable_OutputLongerThanThePipeIsReadWhole));
        [Fact] public void AlarmServer_EachInstallWritesItsOwnMonitoringPassword() => _Jobs.Run(nameof(InstallerJobs.AlarmServer_EachInstallWritesItsOwnMonitoringPassword));

        /// <summary>Each domain stands for one run of the installer.</summary>
        [Fact]
        public void UserPolicy_EachInstallerRunWritesItsOwnServiceAccountPassword()
        {
            using (var other = new InstallerTests())
                Assert.NotEqual(_Jobs.UserPolicyServiceAccountPassword(), other._Jobs.UserPolicyServiceAccountPassword());
        }
    }

    public class InstallerJobs : MarshalByRefObject, IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "wpfsetup-" + Guid.NewGuid().ToString("N"));

        /// <summary>Runs one job; a failure comes back as a plain exception, which crosses domains.</summary>
        public void Run(string job)
        {
            try
            {
                GetType().GetMethod(job).Invoke(this, null);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw new Exception(ex.InnerException.ToString());
            }
        }

        public InstallerJobs()
        {
            Directory.CreateDirectory(_Dir);
            WpfSetup.Helpers.LogController.LogFilePath = Path.Combine(_Dir, "WpfSetup.log");
            // Windows always has HKCU\Software; Mono's registry emulation makes it on demand.
            Registry.CurrentUser.CreateSubKey("Software")?.Dispose();
        }

        public void Dispose()
        {
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        public void PortRequirement_FreePortPasses_PortHeldByAnotherProgramIsAnError()
        {
            var check = new Port9876Check();
            var listener = new TcpListener(IPAddress.Loopback, 9876);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                check.Check(); // taken on this machine already: it can't pass
                Assert.NotEqual(RequirementResult.Success, check.Result);
                return;
            }
            try
            {
                check.Check();
                Assert.Equal(RequirementResult.Error, check.Result);
                Assert.Equal("Port 9876 is used by another application.", check.Hint);
            }
            finally
            {
                listener.Stop();
            }
            check.Check();
            Assert.Equal(RequirementResult.Success, check.Result);
        }

        public void PortRequirement_PortHeldByTheSuitesOwnInstalledSiteIsClaimed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 8686);
            listener.Start();
            try
            {
                Assert.True(RegistryController.WriteToProductRegistry("Zalnofen Database Adapter", "Installed", "True"));
                var check = new Port8686Check();
                check.Check();
                Assert.Equal(RequirementResult.Claimed, check.Result);
            }
            finally
            {
                listener.Stop();
                RegistryController.DeleteProductFromRegistry("Zalnofen Database Adapter");
            }
        }

        public void Backup_CopiesConfigurationAndProjectIntoTheRunFolder_MissingFileWarns()
        {
            string install = Path.Combine(_Dir, "Zalnofen Alarm Server");
            Directory.CreateDirectory(Path.Combine(install, "Server"));
            File.WriteAllText(Path.Combine(install, "Server", "server.config"), "<configuration />");
            string project = Path.Combine(_Dir, "Warehouse");
            Directory.CreateDirectory(Path.Combine(project, "history"));
            File.WriteAllText(Path.Combine(project, "history", "data.db"), "rows");

            var controller = new BackupController(_Dir, install, "Alarm Server");
            OperationResult file = controller.BackupFile(new FileConfiguration("server.config", "Server"));
            OperationResult missing = controller.BackupFile(new FileConfiguration("browser.config", "Browser"));
            OperationResult folder = controller.BackupDirectory(project);

            Assert.Equal(ActionStepType.BackupComplete, file.ActionStepType);
            Assert.True(File.Exists(Path.Combine(controller.BackupPath, "Server", "server.config")));
            Assert.StartsWith(Path.Combine(_Dir, "_BACKUP"), controller.BackupPath);
            Assert.Equal(ActionStepType.BackupWarning, missing.ActionStepType);
            Assert.Equal(ActionStepType.BackupComplete, folder.ActionStepType);
            Assert.Equal("rows", File.ReadAllText(Path.Combine(controller.BackupPath, "Warehouse", "history", "data.db")));
        }

        public void Backup_FailedCopyIsAnErrorWithResultFalse()
        {
            string install = Path.Combine(_Dir, "Db");
            Directory.CreateDirectory(install);
            File.WriteAllText(Path.Combine(install, "my.ini"), "[mysqld]");
            File.WriteAllText(Path.Combine(_Dir, "_BACKUP"), "a file where the backup folder goes");

            OperationResult result = new BackupController(_Dir, install, "Db").BackupFile(new FileConfiguration("my.ini", ""));

            Assert.False(result.Result);
            Assert.Equal(OperationResultSeverity.Error, result.OperationResultSeverity);
        }

        public void ConfigurationFile_ValuesAreReadChangedAndSaved()
        {
            string file = Path.Combine(_Dir, "appsettings.json");
            File.WriteAllText(file, "{ \"storeModulesConfig\": { \"connectionStringMariaDb\": \"old\" }, \"authConfig\": { \"authDefaultDomain\": \"\" } }");

            var json = new JsonController(file);
            Assert.True(json.FileExist);
            json.ChangePropertyValue(new Dictionary<string, string>
            {
                { "storeModulesConfig.connectionStringMariaDb", WpfSetup.Helpers.StaticPaths.MariaDatabase_DS2_ConnectionString },
                { "authConfig.authDefaultDomain", "domain-1" },
            });
            Assert.False(json.ChangePropertyValue("authConfig.missing", "x"));
            Assert.True(json.Save());

            var reread = new JsonController(file);
            Assert.Equal(WpfSetup.Helpers.StaticPaths.MariaDatabase_DS2_ConnectionString, reread.GetPropertyValue("storeModulesConfig.connectionStringMariaDb"));
            Assert.Equal("domain-1", reread.GetPropertyValue("authConfig.authDefaultDomain"));
            Assert.False(new JsonController(Path.Combine(_Dir, "none.json")).FileExist);
        }

        public void ServiceExecutable_OutputLongerThanThePipeIsReadWhole()
        {
            // seq prints about 580 kB, far more than a pipe holds, and ends at once
            Assert.EndsWith("\n100000\n", ServiceController.RunServiceExecutable(_Dir, "/usr/bin/seq", "100000"));
        }

        public void AlarmServer_EachInstallWritesItsOwnMonitoringPassword()
        {
            var passwords = new List<string>();
            // The constructor needs the installer's packages beside it, so the model is made bare.
            var product = (ZalnofenAlarmServer)FormatterServices.GetUninitializedObject(typeof(ZalnofenAlarmServer));
            try
            {
                foreach (string root in new[] { Path.Combine(_Dir, "first"), Path.Combine(_Dir, "second") })
                {
                    string server = Path.Combine(root, ZalnofenAlarmServer.InstallationFolderName, "Server");
                    Directory.CreateDirectory(server);
                    string config = Path.Combine(server, ZalnofenAlarmServer.ConfigFileName);
                    File.WriteAllText(config, "<configuration><appSettings><add key=\"historyDatabaseFile\" value=\"\" /><add key=\"fileSystemStorageRoot\" value=\"\" />"
                        + "<add key=\"ServerMonitoringUserName\" value=\"admin\" /><add key=\"ServerMonitoringPassword\" value=\"rw\" /></appSettings></configuration>");
                    product.RootInstallationPath = root;
                    product.LicenceFileService = new MemoryLicenceFileService();

                    product.PostInstall(); // no host executable here: only its registration fails

                    passwords.Add(XDocument.Load(config).XPathSelectElement("configuration/appSettings/add[@key='ServerMonitoringPassword']").Attribute("value").Value);
                }
            }
            finally
            {
                RegistryController.DeleteProductFromRegistry(product.Name);
            }
            Assert.NotEqual(passwords[0], passwords[1]);
        }

        /// <summary>The service account password the user policy's install step writes into the domain server's settings.</summary>
        public string UserPolicyServiceAccountPassword()
        {
            string install = Path.Combine(_Dir, ZalnofenUserPolicy.InstallationFolderName);
            Directory.CreateDirectory(install);
            string file = Path.Combine(install, "appsettings.json");
            File.WriteAllText(file, "{ \"logging\": { \"file\": { \"path\": \"\" } }, \"storeModulesConfig\": { \"connectionStringMariaDb\": \"\" }, \"engineConfig\": { \"saveMonitoringToStatServer\": \"\" },"
                + " \"authModulesConfig\": { \"authUsrPwdPepper\": \"\", \"authServiceAccountUsername\": \"\", \"authServiceAccountPassword\": \"\" } }");
            var product = (ZalnofenUserPolicy)FormatterServices.GetUninitializedObject(typeof(ZalnofenUserPolicy));
            product.RootInstallationPath = _Dir;

            typeof(ZalnofenUserPolicy).GetMethod("ChangeConfigFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(product, null);

            return new JsonController(file).GetPropertyValue("authModulesConfig.authServiceAccountPassword");
        }

        public void WebClientConfiguration_CarriesInstallerVersionAndHistoryProvider()
        {
            new ScadaWebClientConfigurationService("config.js", DatabaseType.FileStorage).CopyConfigurationToDirectory(_Dir);

            string config = File.ReadAllText(Path.Combine(_Dir, "config.js"));
            Assert.Contains("RALROVOVisionConfig.AppVersion = \"1.0.0.0\";", config);
            Assert.Contains("\nRALROVOVisionConfig.DefaultHistoryProviderId", config);
        }

        public void Licence_UnsignedFileIsRefused()
        {
            string licence = Path.Combine(_Dir, "licence.lic");
            byte[] body = System.Text.Encoding.UTF8.GetBytes("<license />");
            using (var writer = new BinaryWriter(File.Create(licence)))
            {
                writer.Write(body.Length);
                writer.Write(body);
                writer.Write(new byte[40]);
            }
            var attribute = new LicenceValid { CheckUpdateLimit = true, CheckProductId = true, LicenceProductId = "ZalnofenScadaServer" };

            Assert.False(new LicenceValidatorController(licence).Success);
            Assert.False(attribute.IsValid(licence));
            Assert.Equal(new DateTime(), new LicenceValidatorController(licence).GetUpdateLimit());
        }
    }
}
