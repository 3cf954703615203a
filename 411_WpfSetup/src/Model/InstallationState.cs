namespace WpfSetup.Model
{
    /// <summary>
    /// Represents states, what could happen with a product instalaltion (more convinient than bool)
    /// </summary>
    public enum InstallationState
    {
        /// <summary>
        /// NotDetermined is the default before the real state has been read.
        /// </summary>
        NotDetermined,
        NotInstalled,
        Installed,
        PreparedForInstallation,
        InstallationInProcess,
        PreparedForUninstall,
        Uninstalled
    }
}
