/*
 * Supplies the configuration defaults for controllers whose parameter type is
 * config.param.moxa_uc7112plus. It overrides the generic runtime, date/time, storage and network
 * properties with factories that build fresh default objects. It also adds a MoxaSpecific property
 * holding the SSH and Telnet switches. A separate metadata class controls how these appear in the
 * property grid. The get and set parameter tasks read and write that MoxaSpecific object.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel 
{
    public static class FentevoControllerConfigurationProperties
    {
        /// <summary>
        /// Must equal the parameter key given to both platforms in Platforms, or these definitions
        /// would not bind to them.
        /// </summary>
        public const string MoxaRuntimeParametersTypeKey = "config.param.moxa_uc7112plus";

        /// <summary>
        /// The runtime part with its default services (this generation's runtime part has no switches keeping the
        /// IP address, node name and TCP port).
        /// </summary>
        [ItemDefinition]
        [Definition(MoxaRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty =
          PropertyDefinitions.OverrideSimple(
            ControllerConfigurationProperties.RuntimeProperty,
            null,
            x => new RuntimePartParameters());

        /// <summary>
        /// As with the other overrides, the second argument is null and the factory returns a new,
        /// empty object for each item.
        /// </summary>
        [ItemDefinition]
        [Definition(MoxaRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty =
          PropertyDefinitions.OverrideSimple(
            ControllerConfigurationProperties.DateTimeProperty,
            null,
            x => new DateTimeParameters());

        [ItemDefinition]
        [Definition(MoxaRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty =
          PropertyDefinitions.OverrideSimple(
            ControllerConfigurationProperties.StorageProperty,
            null,
            x => new StorageParameters());

        /// <summary>
        /// Builds the default network layout: two DHCP NICs joined by a bridge.
        /// </summary>
        [ItemDefinition]
        [Definition(MoxaRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty =
          PropertyDefinitions.OverrideSimple(
            ControllerConfigurationProperties.AdvancedNetworkProperty,
            null,
            x =>
            {
                // The id is derived from the owning item's TypeId; for an item with TypeId T the
                // result is "anp_T". The lambda relies on x being ItemParameters.
                var result = new AdvancedNetworkParameters("anp_" + (x as ItemParameters).TypeId);

                // eth0 is the only interface marked as default.
                var eth0 = new NetworkInterfaceParameters(
                    "networkinterface.type.nic",
                    "eth0");
                NetworkInterfaceParameters.IsDefaultProperty.Set(eth0, true);
                NetworkInterfaceParameters.IpModeProperty.Set(eth0, NicIpMode.Dhcp);
                NetworkInterfaceParameters.EnabledProperty.Set(eth0, true);
                // FixedProperty is set on both NICs, while the bridge leaves it at its own
                // default.
                NetworkInterfaceParameters.FixedProperty.Set(eth0, true);

                // eth1 matches eth0 except that IsDefaultProperty is left unset.
                var eth1 = new NetworkInterfaceParameters(
                    "networkinterface.type.nic",
                    "eth1");
                NetworkInterfaceParameters.IpModeProperty.Set(eth1, NicIpMode.Dhcp);
                NetworkInterfaceParameters.EnabledProperty.Set(eth1, true);
                NetworkInterfaceParameters.FixedProperty.Set(eth1, true);

                // The bridge takes no IP mode of its own here and only lists its member
                // interfaces.
                var br0 = new NetworkInterfaceParameters(
                    "networkinterface.type.bridge",
                    "br0");
                NetworkInterfaceParameters.EnabledProperty.Set(br0, true);
                // Members are referenced by name, so these strings must match the NIC names given
                // above.
                NetworkInterfaceParameters.ReferencedInterfaces.Set(br0, new[] { "eth0", "eth1" });

                // The list order is eth0, eth1, br0.
                AdvancedNetworkParameters.Nics.Set(result, new[] { eth0, eth1, br0 });

                return result;
            });



        /// <summary>
        /// Unlike the overrides above, this defines a new property with its own persistence flags.
        /// Its value is created on demand by the factory, and the parameter tasks fill and read it.
        /// </summary>
        [ItemDefinition]
        [Definition(MoxaRuntimeParametersTypeKey)]
        public static readonly PropertyDefinitionBase<MoxaSpecificParameters> MoxaSpecific =
        PropertyDefinitions.DefineSimple<MoxaSpecificParameters>(
          "MoxaSpecific",
          null, // no default value
          x => new MoxaSpecificParameters(),
          PropertyFlags.None | PropertyFlags.IsPersistent | PropertyFlags.NoProjectToController | PropertyFlags.AssociatedBuildResult
          );

    }

    /// <summary>
    /// Display metadata for the Moxa settings; it changes how they are shown and has no effect on
    /// stored values.
    /// </summary>
    static class FentevoControllerConfigurationPropertiesMetadata
    {
        /// <summary>
        /// Puts properties of MoxaSpecificParameters under a translated "Moxa specific" group in
        /// the property grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition moxaSpecificMeta =
        MetadataDefinition.Create(typeof(MoxaSpecificParameters),
            MetadataProperties.PropertyGridGroupName, RALROVO.Core.Gettext.GT._("Moxa specific"));

        /// <summary>
        /// Hides the MoxaSpecific container property itself from the grid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition moxaSpec =
        MetadataDefinition.Create(FentevoControllerConfigurationProperties.MoxaSpecific, MetadataProperties.HideInPropertyGrid, true);

        /// <summary>
        /// Gives the SSH flag a translated display name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition moxaSpecSshEnable =
        MetadataDefinition.Create(MoxaSpecificParameters.SshServerEnableProperty,
             MetadataProperties.DisplayName, RALROVO.Core.Gettext.GT._("SSH Enabled"));


        /// <summary>
        /// Gives the Telnet flag a translated display name.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition moxaSpecTelnetEnable =
        MetadataDefinition.Create(MoxaSpecificParameters.TelnetServerEnableProperty,
            MetadataProperties.DisplayName, RALROVO.Core.Gettext.GT._("Telnet Enabled"));
    }
}
