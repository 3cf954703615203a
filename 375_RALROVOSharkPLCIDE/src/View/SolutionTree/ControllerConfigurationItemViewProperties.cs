/*
 * Registers property grid entries for controller configuration nodes in the solution tree. The
 * generator returns the single Configuration entry only when every selected target is a
 * ControllerConfigurationItemView; otherwise it returns an empty array. The entry reads its value
 * from the node's controller, and its setter ignores assignments.
 */
namespace RALROVO.SharkPLC.IDE.View.SolutionTree
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View.SimplePropertyGrid;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Views.SolutionTree;
    using System.Linq;
    public static class ControllerConfigurationItemViewProperties
    {
        /// <summary>
        /// The getter resolves the parameters through the target's Controller on each read rather
        /// than holding them on the view.
        /// </summary>
        public static readonly TemporaryPropertyDefinition<ControllerConfigurationParameters, ControllerConfigurationItemView> ConfigurationProperty = new TemporaryPropertyDefinition<ControllerConfigurationParameters, ControllerConfigurationItemView>(
            "ControllerConfigurationItemViewProperties.ConfigurationProperty",
            target => ControllerProperties_Configuration.Configuration.Get(target.Controller),
            (target, value) => { });
        /// <summary>
        /// These are static arrays shared by all calls, so the generator returns the same instances
        /// instead of allocating new ones.
        /// </summary>
        private static readonly PropertyDefinitionBase[] m_EmptyProperties = new PropertyDefinitionBase[0];
        private static readonly PropertyDefinitionBase[] m_ControllerConfigurationItemViewProperties = new PropertyDefinitionBase[] { ConfigurationProperty };
        [ItemDefinition]
        [Definition(typeof(ControllerConfigurationItemView))]
        private static SimplePropertyGridPart m_ControllerConfigurationItemViewParts = SimplePropertyGridEntryGenerator.Create((targetsource, target) =>
        {
            // All() is true for an empty selection, so when there are no targets the Configuration
            // entry is still returned.
            if (!target.All(t => t is ControllerConfigurationItemView)) return m_EmptyProperties;
            return m_ControllerConfigurationItemViewProperties;
        });
    }
}
