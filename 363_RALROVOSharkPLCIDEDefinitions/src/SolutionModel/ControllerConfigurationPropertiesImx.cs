/*
 * Declares overrides of four controller configuration properties for the DualEthImx configuration
 * key. Each one takes the matching base property from ControllerConfigurationProperties and,
 * through OverrideSimple, supplies a factory for a fresh value.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  using ApplicationModel.Definitions.CompositionAttributes;
  using ApplicationModel.Infrastructure.Document;

  public static class ControllerConfigurationPropertiesImx
  {
    public const string SharkDualEthImxParametersTypeKey = "config.param.Shark.DualEthImx";

    /// <summary>
    /// Runtime, date-time and storage values are default-constructed objects.
    /// </summary>
    [Definition(SharkDualEthImxParametersTypeKey), ItemDefinition]
    public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty =
      PropertyDefinitions.OverrideSimple<RuntimePartParameters>(
        ControllerConfigurationProperties.RuntimeProperty, null, x => new RuntimePartParameters());

    [Definition(SharkDualEthImxParametersTypeKey), ItemDefinition]
    public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty =
      PropertyDefinitions.OverrideSimple<DateTimeParameters>(
        ControllerConfigurationProperties.DateTimeProperty, null, x => new DateTimeParameters());

    [Definition(SharkDualEthImxParametersTypeKey), ItemDefinition]
    public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty =
      PropertyDefinitions.OverrideSimple<StorageParameters>(
        ControllerConfigurationProperties.StorageProperty, null, (x) => new StorageParameters());

    [Definition(SharkDualEthImxParametersTypeKey), ItemDefinition]
    public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty =
      PropertyDefinitions.OverrideSimple<AdvancedNetworkParameters>(
        ControllerConfigurationProperties.AdvancedNetworkProperty, null,
        x =>
          {
            // The name is "anp_" plus the item's TypeId, e.g. TypeId T gives "anp_T". If x is not
            // ItemParameters, the as-cast yields null and reading TypeId throws.
            var n = new AdvancedNetworkParameters("anp_" + (x as ItemParameters).TypeId);
            // The default interface list holds a single entry of type "networkinterface.type.nic"
            // named "eth1".
            AdvancedNetworkParameters.Nics.Set(
              n, new[] { new NetworkInterfaceParameters("networkinterface.type.nic", "eth1") });
            return n;
          });
  }
}
