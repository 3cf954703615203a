/*
 * Defines constant status texts for installation progress and outcomes. They cover the overall
 * result, the service removal and installation steps, a running installation and each completed
 * operation kind.
 */
namespace WpfSetup.Collector
{
    public static class InstallationStatusMessages
    {
        public const string InstallationStatus_Success = "Success";
        public const string InstallationStatus_Error = "Error";

        public const string InstallationStatus_RemovingServices = "Removing services ...";
        public const string InstallationStatus_InstallingServices = "Installing services ...";

        public const string InstallationStatus_InstallationInProgress = "Installation in progress ...";
        public const string InstallationStatus_InstallationComplete = "Installation Complete";

        public const string InstallationStatus_UpgradeComplete = "Upgrade Complete";
        public const string InstallationStatus_UninstallationComplete = "Uninstallation Complete";
        /// <summary>
        /// The MSI pair reports the outcome of the MSI package step separately from the general
        /// Success and Error values above.
        /// </summary>
        public const string InstallationStatus_MsiSetupComplete = "MSI Setup Complete";
        public const string InstallationStatus_MsiSetupError = "MSI Setup Error";
    }
}
