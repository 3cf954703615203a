/*
 * Contract for a dependency that has its own MSI source and can be installed alone. It carries the
 * same priority, action state and pre- and post-step hooks as IProduct, but has no selection,
 * validity or installation path.
 */
namespace WpfSetup.Model
{
    public interface IProductDependencyStandalone
    {


        string Name { get; }

        string Hint { get; }

        InstallationPriority Priority { get; }

        bool CanInstall { get; }

        bool CanUninstall { get;}

        string MsiSourceName { get; }

        InstallationState ProcessAction { get; set; }

        void SetProcessAction(InstallationState action);

        InstallationAction InstallationAction { get; set; }


        OperationResult PreInstall();

        OperationResult PostInstall();

        OperationResult PreUninstall();

        OperationResult PostUninstall();

        OperationResult PreUpgrade();

        OperationResult PostUpgrade();

        string GetServiceName();

        string GetFeatureName();

        bool GetIsInstalled();
    }
}
