/*
 * Steps before and after install, uninstall and upgrade, plus backup states, with explicit values;
 * NotSet is 0, the default.
 */
namespace WpfSetup.Model
{
    public enum ActionStepType
    {
        NotSet = 0,
        PreInstall = 1,
        PostInstall = 2,
        PreUninstall = 3,
        PostUninstall = 4,
        PreUpgrade = 5,
        PostUpgrade = 6,
        BackupRunning = 7,
        BackupComplete = 8,
        BackupWarning = 9,
        BackupError = 10

    }
}
