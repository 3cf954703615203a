using System;
using System.IO;

namespace WpfSetup.Helpers
{
    /// <summary>
    /// Fixed paths, registry keys and connection strings the installer works with. The database
    /// connection strings point at the local server the installer sets up.
    /// </summary>
    public static class StaticPaths
    {
        public static readonly string ZalnofenScadaDefaultInstallationPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Zalnofen");

        public static readonly string HelpFilesDirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Documentation");
        public static readonly string LicenceToolExecutiblePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceTool", "LicenceTool.exe");
        public static readonly string InstallerLib_Hosts =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "drivers", "etc", "hosts");

        public const string RegistryDotNetPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        public const string RegistryDotNetPathVersionMoreThanFour = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        public const string RegistryIISKey = @"SOFTWARE\Microsoft\InetStp";
        public const string RegistryIISComponentsKey = @"SOFTWARE\Microsoft\InetStp\Components";

        // The root password is the one MariaDB's service installation sets (MariaDB.PostInstallInternal);
        // ds2user is made by the CreateDS2User script, which is not in the parts, so its password is unknown.
        public const string MariaDatabaseConnectionString = "Server=127.0.0.1;Port=3306;Uid=root;Pwd=DB_ROOT_PASSWORD_PLACEHOLDER;";
        public const string MariaDatabase_DS2_ConnectionString = "Server=127.0.0.1;Port=3306;Database=domainserverdb2;Uid=ds2user;";
        public const string MariaDatabase_DS2_ConnectionString_RootAccount = "Server=127.0.0.1;Port=3306;Database=domainserverdb2;Uid=root;Pwd=DB_ROOT_PASSWORD_PLACEHOLDER;";

        public const int DomainServer2ConnectionAttemptCount = 10;
        // The account the user policy creates for short URL addresses and the SCADA server signs in with;
        // its password is a placeholder like the user policy's service-account password.
        public const string DomainServer2ShortUrlLogin = "shorturl";
        public const string DomainServer2ShortUrlPassword = "<short-url-password>";
    }
}
