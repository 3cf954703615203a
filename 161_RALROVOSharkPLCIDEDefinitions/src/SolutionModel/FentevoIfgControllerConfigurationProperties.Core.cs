/*
 * Declares controller configuration property overrides that apply to the Fentevo parameter types,
 * which are identified by two string keys. Each override passes the shared
 * ControllerConfigurationProperties definition to PropertyDefinitions.OverrideSimple, with null as
 * the second argument and a factory that builds the default value from the owning item. The
 * runtime, date-time and storage overrides apply to both keys and return new, empty parameter
 * objects. Advanced network settings have a separate override for each key: the ifg key gets a
 * single statically addressed eth0, and the ifg2eth key gets eth0 on DHCP plus a statically
 * addressed eth1. The platform entries in Fentevo1Platforms each select one of the two keys.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Overrides of the shared controller configuration properties for the two Fentevo parameter
  /// types. Each property applies only to the type keys listed in its Definition attributes.
  /// </summary>
  public static class FentevoIfgControllerConfigurationProperties
  {
    /// <summary>
    /// The Definition attributes below repeat this value as a literal rather than using the
    /// constant, so changing it here without changing those literals detaches the overrides from
    /// every platform built with this key.
    /// </summary>
    public const string FentevoIfgRuntimeParametersTypeKey = "config.param.fentevo.ifg";
    /// <summary>
    /// Used by the IGW100, IGW101, IGW300 and IGW301 platforms. Only this key receives the
    /// two-interface network default defined at the end of the class.
    /// </summary>
    public const string FentevoIfg2ethRuntimeParametersTypeKey = "config.param.fentevo.ifg2eth";

    /// <summary>
    /// Container of platform-specific parameters
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg" })]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg2eth" })]
    public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty =
      PropertyDefinitions.OverrideSimple(
        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerConfigurationProperties.RuntimeProperty, null,
        (x) => new RuntimePartParameters()
      );

    /// <summary>
    /// Date and Time setting parameters
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg" })]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg2eth" })]
    public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty =
      PropertyDefinitions.OverrideSimple(
        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerConfigurationProperties.DateTimeProperty,
        null,
        (x) => new DateTimeParameters()
      );

    /// <summary>
    /// External Data Storages settings parameters
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg" })]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg2eth" })]
    public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty =
      PropertyDefinitions.OverrideSimple(
        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerConfigurationProperties.StorageProperty,
        null,
        (x) => new StorageParameters()
      );

    /// <summary>
    /// Advanced network settings
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg" })]
    public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty =
      PropertyDefinitions.OverrideSimple(
        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerConfigurationProperties.AdvancedNetworkProperty, null,
        (x) =>
        {
          // This default has one interface, which serves as the default interface: it is fixed,
          // enabled, statically addressed and excluded from configuration export.
          NetworkInterfaceParameters nic0 = new NetworkInterfaceParameters(
            "networkinterface.type.nic",
            "eth0");
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.IsDefaultProperty.Set(nic0, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.FixedProperty.Set(nic0, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.EnabledProperty.Set(nic0, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.IpAddressProperty.Set(
            nic0, "192.168.1.10");
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.DontExportToConfigurationProperty.Set(
            nic0, true);

          // The container name is "anp_" followed by the owning item's TypeId, so a TypeId of "X"
          // gives "anp_X". The factory argument must be an ItemParameters, because for any other
          // object the as-cast yields null and reading TypeId throws.
          AdvancedNetworkParameters anParam = new AdvancedNetworkParameters(
            @"anp_" + (x as ItemParameters).TypeId);
          // The Nics list is a one-element array, so items of the ifg key start with exactly one
          // interface.
          AdvancedNetworkParameters.Nics.Set(anParam, new NetworkInterfaceParameters[] { nic0 });

          // The factory builds new objects on every call, so items never share one default
          // instance.
          return anParam;
        }
      );

    /// <summary>
    /// Advanced network settingsfor FentevoIfg2
    /// </summary>
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(new string[] { "config.param.fentevo.ifg2eth" })]
    public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkFentevoIfg2Property =
      PropertyDefinitions.OverrideSimple(
        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ControllerConfigurationProperties.AdvancedNetworkProperty, null,
        (x) =>
        {
          // Like the ifg default, eth0 is the default, fixed, enabled and export-excluded
          // interface, but here it gets its address by DHCP and is given no IP address.
          NetworkInterfaceParameters nic0 = new NetworkInterfaceParameters(
            "networkinterface.type.nic",
            "eth0");
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.IsDefaultProperty.Set(nic0, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.FixedProperty.Set(nic0, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.EnabledProperty.Set(nic0, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.IpModeProperty.Set(
              nic0, NicIpMode.Dhcp);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.DontExportToConfigurationProperty.Set(
            nic0, true);

          // eth1 is not marked as default. It is the only interface in either default whose export
          // exclusion is set to false.
          NetworkInterfaceParameters nic1 = new NetworkInterfaceParameters(
                  "networkinterface.type.nic",
                  "eth1");
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.FixedProperty.Set(nic1, true);
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.EnabledProperty.Set(nic1, true);
          // eth1 takes the same static address that the ifg key assigns to its single eth0.
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.IpAddressProperty.Set(
            nic1, "192.168.1.10");
          RALROVO.SharkPLC.IDE.Definitions.SolutionModel.NetworkInterfaceParameters.DontExportToConfigurationProperty.Set(
            nic1, false);

          AdvancedNetworkParameters anParam = new AdvancedNetworkParameters(
            @"anp_" + (x as ItemParameters).TypeId);
          // The interfaces are stored in the order eth0, eth1, with the default interface first.
          AdvancedNetworkParameters.Nics.Set(anParam, new NetworkInterfaceParameters[] { nic0, nic1 });

          return anParam;
        }
      );
  } // class FentevoIfgControllerConfigurationProperties
} // namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
