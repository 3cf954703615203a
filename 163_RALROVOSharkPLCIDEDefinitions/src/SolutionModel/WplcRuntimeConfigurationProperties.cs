/*
 * Registers overrides, under the Oblerio configuration type key, for four shared controller
 * properties: runtime, date-time, storage and advanced network. Each override gives the type's
 * default as its plain value and supplies a factory. Three of the factories return new empty
 * parameter objects. The network factory builds named parameters with one preset interface.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Overrides the shared controller properties for the Oblerio configuration type. Each default
    /// factory builds new parameters per item, so items never share one instance.
    /// </summary>
    public static class WplcRuntimeConfigurationProperties
    {
        /// <summary>
        /// IdekitPlatforms passes this same key as the configuration type for both Oblerio
        /// platforms, which ties these overrides to them.
        /// </summary>
        public const string WplcRuntimeParametersTypeKey = "config.param.idekit_wplc";

        [ItemDefinition, Definition(WplcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty     = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.RuntimeProperty, default(RuntimePartParameters), x => new RuntimePartParameters());
        [ItemDefinition, Definition(WplcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty       = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.DateTimeProperty, default(DateTimeParameters), x => new DateTimeParameters());
        [ItemDefinition, Definition(WplcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty         = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.StorageProperty, default(StorageParameters), x => new StorageParameters());
        [ItemDefinition, Definition(WplcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty, default(AdvancedNetworkParameters), x =>
        {
            // The name is "anp_" followed by the item's type id, so parameters made for different
            // item types get different names.
            var parameters = new AdvancedNetworkParameters("anp_" + (x as ItemParameters).TypeId);
            // Sets the interface list to a single entry of type networkinterface.type.nic named
            // ethX2.
            AdvancedNetworkParameters.Nics.Set(parameters, new[] { new NetworkInterfaceParameters("networkinterface.type.nic", "ethX2") });
            return parameters;
        });
    }
}
