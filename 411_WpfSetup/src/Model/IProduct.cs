/*
 * Contract for an installable product. It carries identity and hint text, install priority, path
 * and MSI source, selection and validity, and the pending InstallationAction with the current
 * process state. It also has paired pre- and post-steps for install, uninstall and upgrade, each
 * returning an OperationResult.
 */
using System;
using WpfSetup.Controller;

namespace WpfSetup.Model
{
    public interface IProduct
    {
        string Name { get; }

        string Hint { get;}

        InstallationPriority Priority { get; }
                
        String InstallationPath { get; }

        string MsiSourceName { get; }

        bool Selected { get; set; }

        ValidityStatus ValidityStatus { get; set; }

        bool CanInstall { get; }

        bool CanUninstall { get; }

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
