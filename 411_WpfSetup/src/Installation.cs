/*
 * View model behind the installation window. It holds the product groups and two commands that
 * each receive this instance. ActionExecuted runs the installation, which the inherited
 * StartInstallation carries out.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using WpfSetup.Commands;
using WpfSetup.Model;

namespace WpfSetup
{
    /// <summary>The installation window's model: groups to add or remove, the directory, the start.</summary>
    public class Installation : ActionCollector
    {
        /// <summary>
        /// The groups are fetched once per instance at construction, and Products returns that same
        /// collection on every read.
        /// </summary>
        private readonly ObservableCollection<ProductGroupBase> _Products = SetupProducts.CreateGroups();

        public override ObservableCollection<ProductGroupBase> Products => _Products;

        public ICommand StartInstallCommand { get; }

        public ICommand SetInstallationDirectoryCommand { get; }

        public Installation()
        {
            StartInstallCommand = new StartInstallCommand(this);
            SetInstallationDirectoryCommand = new SetInstallationDirectoryCommand(this);
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first incomplete await, so whatever
        /// invokes it does not wait for the installation to end.
        /// </summary>
        public async void ActionExecuted()
        {
            await StartInstallation();
        }
    }
}
