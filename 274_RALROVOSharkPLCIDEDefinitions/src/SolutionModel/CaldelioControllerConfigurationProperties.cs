/*
 * Overrides the defaults of five shared controller configuration properties for this platform
 * family's configuration type key. Each override is registered under that key, so only items of
 * that type get these defaults, while other types keep the base definitions. Object defaults come
 * from factories called with the item. The boolean instead takes a constant.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class CaldelioControllerConfigurationProperties
    {
        /// <summary>
        /// Configuration type key that all overrides below are registered under; the platforms in
        /// CaldelioWplcPlatforms pass the same string.
        /// </summary>
        public const string WplcRuntimeParametersTypeKey = "config.param.caldelio_wplc";


        /// <summary>
        /// New runtime parameters get all three constructor flags set to true. What each flag
        /// controls is decided by RuntimePartParameters.
        /// </summary>
        [ItemDefinition]
        [Definition(WplcRuntimeParametersTypeKey)]
        public static readonly
            PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty =
                PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.RuntimeProperty,
                    (RuntimePartParameters)null,
                    x => new RuntimePartParameters(true, true, true));
        [ItemDefinition]
        [Definition(WplcRuntimeParametersTypeKey)]
        public static readonly
            PropertyDefinitionBase<DateTimeParameters> DateTimeProperty =
                PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.DateTimeProperty,
                    (DateTimeParameters)null,
                    x => new DateTimeParameters());
        [ItemDefinition]
        [Definition(WplcRuntimeParametersTypeKey)]
        public static readonly
            PropertyDefinitionBase<StorageParameters> StorageProperty =
                PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.StorageProperty,
                    (StorageParameters)null,
                    x => new StorageParameters());
        /// <summary>
        /// A plain false default, with no factory.
        /// </summary>
        [ItemDefinition]
        [Definition(WplcRuntimeParametersTypeKey)]
        public static readonly
            PropertyDefinitionBase<bool> EnableDotnetProperty =
                PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.EnableDotnetProperty,
                    false);
        [ItemDefinition]
        [Definition(WplcRuntimeParametersTypeKey)]
        public static readonly
            PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty =
                PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty,
                    (AdvancedNetworkParameters)null, x =>
                    {
                        // The id is derived from the item's type id, so TypeId "x" gives "anp_x".
                        // The factory requires x to be ItemParameters, otherwise the member access
                        // throws.
                        var instance = new AdvancedNetworkParameters($"anp_{(x as ItemParameters).TypeId}");
                        // Exactly one interface is preset, of type networkinterface.type.nic and
                        // named ethX2.
                        AdvancedNetworkParameters.Nics.Set(instance,
                            new[] { new NetworkInterfaceParameters("networkinterface.type.nic", "ethX2") });
                        return instance;
                    });
    }
}
