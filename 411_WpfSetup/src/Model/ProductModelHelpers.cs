/*
 * Constant registry key names and values for recording product state. They cover installing,
 * installed and uninstalling flags with the True and False strings those flags hold, install and
 * upgrade timestamps, and MSI package and product versions. They also cover settings such as the
 * installation root, default domain and projects folder.
 */
namespace WpfSetup.Model
{
    public static class ProductModelHelpers
    {
        public const string RegistryKey_ProductInstalled = "Installed";
        public const string RegistryKey_ProductInstalling = "Installing";
        public const string RegistryKey_ProductUninstalling = "Uninstalling";

        public const string RegistryKey_ProductBase = "Zalnofen SCADA";
        public const string RegistryKey_Manufacturer = "Caldelio Control System s.r.o.";

        /// <summary>
        /// Flags are stored as text, so code reading them must compare with these exact strings,
        /// including case.
        /// </summary>
        public const string RegistryValue_True = "True";
        public const string RegistryValue_False = "False";

        public const string RegistryKey_ProductInstalledDateTime = "Installed Date";
        public const string RegistryKey_ProductUpgradedDateTime = "Upgraded Date";
        public const string RegistryKey_MsiPackageVersion = "Msi Package Version";
        public const string RegistryKey_MsiPackageName = "Msi Package Name";
        public const string RegistryKey_ProductVersion = "Version";

        public const string RegistryKey_ScadaInstallationDirectoryRoot = "Installation Path Root";
        public const string RegistryKey_ScadaMsiPackageSourceVersion = "Source Package Version";
        public const string RegistryKey_DomainServer2_DefaultDomainGuid = "Default Domain";
        public const string RegistryKey_ScadaServer_ProjectsPath = "Projects Root Folder";

    }
}
