/*
 * Builds an installable group of products and, once at construction, gathers the union of the
 * requirement checks those products declare, alongside add and remove commands bound to the group.
 * The base class holds the product collection, and this subclass adds the Requirements list that
 * the UI can show for the whole group.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WpfSetup.Commands;
using WpfSetup.Controller;
using WpfSetup.Model.Requirements;

namespace WpfSetup.Model
{
    public class InstallProductGroup : ProductGroupBase
    {
        public GroupActionAddCommand _GroupActionAddCommand;
        public GroupActionRemoveCommand _GroupActionRemoveCommand;
        private ObservableCollection<IRequirement> _Requirements;

        public System.Windows.Input.ICommand GroupActionAddCommand { get { return _GroupActionAddCommand; } }
        public System.Windows.Input.ICommand GroupActionRemoveCommand { get { return _GroupActionRemoveCommand; } }

        public ObservableCollection<IRequirement> Requirements
        {
            get { return _Requirements; }
            set
            {
                _Requirements = value;
                RaisePropertyChanged("Requirements");
            }
        }

        /// <summary>
        /// Requirements merge in product order. Each product's matching checks are sorted by Name,
        /// then appended if not already present. For products needing X,Y and Y,Z the list ends as
        /// X, Y, Z. Products with null RequirementsTypes add nothing.
        /// </summary>
        public InstallProductGroup(List<ProductBase> products, string groupName, string groupTooltip)
            : base(products, groupName, groupTooltip)
        {
            _GroupActionAddCommand = new GroupActionAddCommand(this);
            _GroupActionRemoveCommand = new GroupActionRemoveCommand(this);

            _Requirements = new ObservableCollection<IRequirement>();

            foreach (ProductBase item in products)
            {
                if (item.RequirementsTypes != null)
                {
                    // Only checks already registered in RequirementsController.Requirements can
                    // appear, so a declared type with no registered instance is dropped.
                    List<IRequirement> requirementsPassed = RequirementsController.Requirements.Where(a => item.RequirementsTypes.Contains(a.GetType())).OrderBy(a => a.Name).ToList();
                    foreach (IRequirement requirements in requirementsPassed)
                    {
                        if (!Requirements.Contains(requirements))
                        {
                            Requirements.Add(requirements);
                        }
                    }
                }
            }
        }
    }
}
