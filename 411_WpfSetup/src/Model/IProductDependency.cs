using System.Collections.Generic;
using WpfSetup.Controller;

namespace WpfSetup.Model
{
    /// <summary>
    /// Represents all components which must be included in the reuqired product installation
    /// All components stil exists in the products collection, and are installationalso independently
    /// </summary>
    public interface IProductDependency
    {

        string Name { get; }

        string Hint { get; }

        InstallationPriority Priority { get; }

        bool CanInstall { get; }

        bool CanUninstall { get;}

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

    /// <summary>
    /// A product that carries dependent components which are installed along with it.
    /// </summary>
    public interface IProductDependencyMaster
    {
        List<IProductDependency> Dependencies { get; }
    }
}
