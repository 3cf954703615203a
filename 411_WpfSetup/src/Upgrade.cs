/*
 * View model behind the upgrade window. It holds the product groups, lists the installed ones, and
 * exposes a command that receives this instance to start the inherited upgrade.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WpfSetup.Commands;
using WpfSetup.Model;

namespace WpfSetup
{
    /// <summary>The upgrade window's model: the groups with an installed product are upgraded.</summary>
    public class Upgrade : ActionCollector
    {
        private readonly ObservableCollection<ProductGroupBase> _Products = SetupProducts.CreateGroups();

        public override ObservableCollection<ProductGroupBase> Products => _Products;

        /// <summary>
        /// Built anew on each read from the groups whose IsGroupAnyInstalled is true, so later
        /// changes do not show in a list already taken.
        /// </summary>
        public List<ProductGroupBase> InstalledGroups => _Products.Where(g => g.IsGroupAnyInstalled).ToList();

        public ICommand StartUpgradeCommand { get; }

        public Upgrade()
        {
            StartUpgradeCommand = new StartUpgradeCommand(this);
        }

        /// <summary>
        /// The new modifier hides the inherited StartUpgrade, and only the base-qualified call
        /// reaches it; an unqualified call here would invoke this method again.
        /// </summary>
        public new async void StartUpgrade()
        {
            await base.StartUpgrade();
        }
    }
}
