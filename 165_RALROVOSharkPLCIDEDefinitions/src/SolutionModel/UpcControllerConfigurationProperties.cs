/*
 * Supplies UPC-specific overrides of three shared controller configuration properties: runtime,
 * date/time and storage. All three are keyed to the same definition key as the UPC001 platform's
 * configuration entry. Each override is a static readonly field built once, when the class
 * initialises, through PropertyDefinitions.OverrideSimple. The base property from
 * ControllerConfigurationProperties is passed in, along with a factory lambda. The factory ignores
 * its argument and returns a freshly constructed parameters object, so every call yields a new
 * default instance rather than a shared one.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using CommonProps = RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Holds only static property definitions; the attributes on each field let the composition
    /// model find them by key.
    /// </summary>
    public static class UpcControllerConfigurationProperties
    {
        /// <summary>
        /// Must match the configuration key string passed to ResourcePlatform for UPC001, or these
        /// overrides would be filed under a different definition.
        /// </summary>
        public const string UpcRuntimeParametersTypeKey = "config.param.upc";

        /// <summary>
        /// ItemDefinition marks the field for discovery, and Definition ties it to the UPC key.
        /// </summary>
        [ItemDefinition, Definition(UpcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty = PropertyDefinitions.OverrideSimple(
                                                                                CommonProps.ControllerConfigurationProperties.RuntimeProperty,
                                                                                null,
                                                                                x =>
                                                                                {
                                                                                    // A new instance on each call keeps separate items
                                                                                    // from sharing one mutable parameters object.
                                                                                    return new RuntimePartParameters();
                                                                                });

        /// <summary>
        /// Follows the same override pattern as RuntimeProperty, applied to the shared
        /// DateTimeProperty.
        /// </summary>
        [ItemDefinition, Definition(UpcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty = PropertyDefinitions.OverrideSimple(
                                                                                                         CommonProps.ControllerConfigurationProperties.DateTimeProperty,
                                                                                                         null,
                                                                                                         x =>
                                                                                                         {
                                                                                                             // Yields a fresh default DateTimeParameters for each
                                                                                                             // call.
                                                                                                             return new DateTimeParameters();
                                                                                                         });

        /// <summary>
        /// Follows the same override pattern, applied to the shared StorageProperty.
        /// </summary>
        [ItemDefinition, Definition(UpcRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty = PropertyDefinitions.OverrideSimple(
                                                                                                  CommonProps.ControllerConfigurationProperties.StorageProperty,
                                                                                                  null,
                                                                                                  x =>
                                                                                                  {
                                                                                                      // Yields a fresh default StorageParameters for each
                                                                                                      // call.
                                                                                                      return new StorageParameters();
                                                                                                  });
    }
}
