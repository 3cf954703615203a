/*
 * Finds each type in the running assembly that implements IRequirement and has a public
 * parameterless constructor, creates one of each, runs its Check, and publishes the checked list
 * through a static collection. Constructing any instance replaces that collection, so all users
 * see the most recent run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using WpfSetup.Model.Requirements;

namespace WpfSetup.Controller
{
    public class RequirementsController
    {
        /// <summary>
        /// Null until the first RequirementsController is constructed.
        /// </summary>
        private static ObservableCollection<IRequirement> _Requirements;
        public static ObservableCollection<IRequirement> Requirements
        {
            get { return _Requirements; }
            set { _Requirements = value; }
        }

        public RequirementsController()
        {
            Requirements = GetRequirements();
        }

        /// <summary>
        /// Vráti zoznam požiadaviek a ich ovreenie
        /// </summary>
        /// <returns></returns>
        private ObservableCollection<IRequirement> GetRequirements()
        {
            LogController.Info("Loading - Requirements");

            ObservableCollection<IRequirement> iRequirements = new ObservableCollection<IRequirement>();
            var ifaces = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.GetInterfaces().Contains(typeof(IRequirement)) && t.GetConstructor(Type.EmptyTypes) != null);

            foreach (var iface in ifaces)
            {
                // Types come in GetTypes order, which the runtime does not specify, so the list
                // order is not fixed.
                IRequirement requirement = Activator.CreateInstance(iface) as IRequirement;
                // Checks run synchronously one after another, so the constructor lasts as long as
                // all the checks together.
                requirement.Check();
                iRequirements.Add(requirement);
            }
            return iRequirements;
        }
    }
}
