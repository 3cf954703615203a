/*
 * View model behind the uninstall window. It holds the product groups, lists the installed ones,
 * and starts the inherited UninstallAll through a command that receives this instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Commands;
using WpfSetup.Model;

namespace WpfSetup
{
    /// <summary>The uninstall window's model: every group with an installed product is removed.</summary>
    public class Uninstall : ActionCollector
    {
        private readonly ObservableCollection<ProductGroupBase> _Products = SetupProducts.CreateGroups();

        public override ObservableCollection<ProductGroupBase> Products => _Products;

        /// <summary>
        /// Filtered afresh on every read, so the list is a snapshot of the groups with any
        /// installed product at that moment, not a live view.
        /// </summary>
        public List<ProductGroupBase> InstalledGroups => _Products.Where(g => g.IsGroupAnyInstalled).ToList();

        public ICommand StartUninstallCommand { get; }

        public Uninstall()
        {
            StartUninstallCommand = new StartUninstallCommand(this);
        }

        /// <summary>
        /// As an async void method it returns at the first incomplete await, and the caller gets no
        /// task to wait on.
        /// </summary>
        public async void StartUninstallAll()
        {
            await UninstallAll();
        }
    }
}
