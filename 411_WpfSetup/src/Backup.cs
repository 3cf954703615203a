/*
 * Model for the backup window. It collects the installed products that support at least one kind
 * of backup and points each one at the installation directory. It runs every backup kind a product
 * supports when StartBackup is called. The two commands are built last, on the finished model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Commands;
using WpfSetup.Controller;
using WpfSetup.Model;

namespace WpfSetup
{
    /// <summary>
    /// The backup window's model: the installed products that can back up their configuration,
    /// project or data storage, each with its results, and the installation directory whose
    /// _BACKUP folder receives the copies.
    /// </summary>
    public class Backup : PropertyChangedNotifierBase
    {
        public string InstallationDirectory { get; }

        public List<ProductBase> Products { get; }

        public ICommand StartBackupCommand { get; }

        public ICommand OpenBackupFolderCommand { get; }

        /// <summary>
        /// If the product is installed, the directory comes from the registry; otherwise the
        /// default installation path is used. Products from every setup group are flattened into
        /// one list.
        /// </summary>
        public Backup() : this(RegistryController.GetIsInstalled()
            ? RegistryController.GetRegistryDirectoryInstallation()
            : StaticPaths.ZalnofenScadaDefaultInstallationPath,
            SetupProducts.CreateGroups().SelectMany(g => g.Products).ToList())
        {
        }

        public Backup(string installationDirectory, IEnumerable<ProductBase> products)
        {
            InstallationDirectory = installationDirectory;
            // A product is kept only if it implements one or more backup interfaces and reports
            // Installed. Anything else is dropped, so StartBackupCommand stays disabled when
            // nothing is left.
            Products = products
                .Where(p => p is IConfigurationBackup || p is IProjectBackup || p is IDataStorageBackup)
                .Where(p => p.IsProductInstalled() == InstallationState.Installed)
                .ToList();
            // Sets the root path on the product objects that were passed in, so callers sharing
            // those objects see the change.
            foreach (ProductBase product in Products)
                product.RootInstallationPath = installationDirectory;
            StartBackupCommand = new StartBackupCommand(this);
            OpenBackupFolderCommand = new OpenBackupFolderCommand(this);
        }

        public void StartBackup()
        {
            // Products run one after another. Each product's backups run in a fixed order
            // (configuration, project, data storage), and only those whose interfaces it
            // implements.
            foreach (ProductBase product in Products)
            {
                LogController.Action(LogController.BackupActionName, product.Name);
                (product as IConfigurationBackup)?.BackupConfiguration();
                (product as IProjectBackup)?.BackupProject();
                (product as IDataStorageBackup)?.BackupDataStorage();
            }
        }
    }
}
