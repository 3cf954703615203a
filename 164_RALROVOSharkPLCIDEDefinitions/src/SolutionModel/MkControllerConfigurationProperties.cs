/*
 * Overrides controller configuration properties under the two mk parameter type keys, giving each
 * override a factory that builds its default value. Runtime, date-time and storage settings get
 * fresh default objects under both keys. Two separate fields override the base advanced network
 * property: one under "config.param.mk" with a single NIC, and one under "config.param.mk2eth"
 * with two. The key that Platforms passes for each controller platform decides which of these
 * defaults that platform receives.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public static class MkControllerConfigurationProperties
    {
        /// <summary>
        /// This must equal the literal passed by the single-NIC mk entries in Platforms. The string
        /// is written out there, not taken from this constant.
        /// </summary>
        public const string MkRuntimeParametersTypeKey = "config.param.mk";
        /// <summary>
        /// This must equal the literal passed by the DMIDI02, DMIDI92 and DMAXI92 entries in
        /// Platforms.
        /// </summary>
        public const string Mk2ethRuntimeParametersTypeKey = "config.param.mk2eth";


        /// <summary>
        /// Runtime configuration
        /// </summary>
        /// 
        [ItemDefinition, Definition( MkRuntimeParametersTypeKey ), Definition( Mk2ethRuntimeParametersTypeKey )]
        public static readonly PropertyDefinitionBase<RuntimePartParameters> RuntimeProperty = PropertyDefinitions.OverrideSimple( ControllerConfigurationProperties.RuntimeProperty,
            null, ( x ) => new RuntimePartParameters() );

        /// <summary>
        /// DateTime configuration
        /// </summary>
        /// 
        [ItemDefinition, Definition( MkRuntimeParametersTypeKey ), Definition( Mk2ethRuntimeParametersTypeKey )]
        public static readonly PropertyDefinitionBase<DateTimeParameters> DateTimeProperty = PropertyDefinitions.OverrideSimple( ControllerConfigurationProperties.DateTimeProperty,
            null, ( x ) => new DateTimeParameters() );
       

        /// <summary>
        /// Storage cleaning
        /// </summary>
        /// 
        [ItemDefinition, Definition( MkRuntimeParametersTypeKey ), Definition( Mk2ethRuntimeParametersTypeKey )]
        public static readonly PropertyDefinitionBase<StorageParameters> StorageProperty = PropertyDefinitions.OverrideSimple( ControllerConfigurationProperties.StorageProperty,
            null, ( x ) => new StorageParameters() );

        /// <summary>
        /// Network... for MK only
        /// </summary>
        [ItemDefinition, Definition( MkRuntimeParametersTypeKey )]
        public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkProperty = PropertyDefinitions.OverrideSimple( ControllerConfigurationProperties.AdvancedNetworkProperty,
            null, ( x ) =>
            {
                // eth0 is the default, fixed and enabled interface, with the static address
                // 192.168.1.10. It is marked not to be exported to the configuration.
                NetworkInterfaceParameters nip1 = new NetworkInterfaceParameters( "networkinterface.type.nic", "eth0" );
                NetworkInterfaceParameters.IsDefaultProperty.Set( nip1, true );
                NetworkInterfaceParameters.FixedProperty.Set( nip1, true );
                NetworkInterfaceParameters.EnabledProperty.Set( nip1, true );
                NetworkInterfaceParameters.IpAddressProperty.Set( nip1, "192.168.1.10" );
                NetworkInterfaceParameters.DontExportToConfigurationProperty.Set( nip1, true );

                // The owner x is cast to ItemParameters, which throws InvalidCastException for any
                // other type. The id is "anp_" followed by that item's TypeId.
                AdvancedNetworkParameters anp = new AdvancedNetworkParameters( "anp_" + ((ItemParameters) x).TypeId );
                AdvancedNetworkParameters.Nics.Set( anp, new NetworkInterfaceParameters[] { nip1 } );

                return anp;
            } );

        /// <summary>
        /// Network... for MK 2 only
        /// </summary>
        [ItemDefinition, Definition( Mk2ethRuntimeParametersTypeKey )]
        public static readonly PropertyDefinitionBase<AdvancedNetworkParameters> AdvancedNetworkMk2Property = PropertyDefinitions.OverrideSimple( ControllerConfigurationProperties.AdvancedNetworkProperty,
            null, ( x ) =>
            {
                // eth0 is set up exactly as in the single-NIC default above, so a change to one
                // should usually be made in both.
                NetworkInterfaceParameters nip1 = new NetworkInterfaceParameters( "networkinterface.type.nic", "eth0" );
                NetworkInterfaceParameters.IsDefaultProperty.Set( nip1, true );
                NetworkInterfaceParameters.FixedProperty.Set( nip1, true );
                NetworkInterfaceParameters.EnabledProperty.Set( nip1, true );
                NetworkInterfaceParameters.IpAddressProperty.Set( nip1, "192.168.1.10" );
                NetworkInterfaceParameters.DontExportToConfigurationProperty.Set( nip1, true );

                // eth1 is not the default and gets its IP mode FromDevice, with no address set.
                // Unlike eth0, DontExportToConfiguration is false, so it is not marked to be kept
                // out of the exported configuration.
                NetworkInterfaceParameters nip2 = new NetworkInterfaceParameters( "networkinterface.type.nic", "eth1" );
                NetworkInterfaceParameters.IsDefaultProperty.Set( nip2, false );
                NetworkInterfaceParameters.FixedProperty.Set( nip2, true );
                NetworkInterfaceParameters.EnabledProperty.Set( nip2, true );
                NetworkInterfaceParameters.IpModeProperty.Set( nip2, NicIpMode.FromDevice );
                NetworkInterfaceParameters.DontExportToConfigurationProperty.Set( nip2, false );

                AdvancedNetworkParameters anp = new AdvancedNetworkParameters( "anp_" + ((ItemParameters) x).TypeId );
                // The array holds eth0 first and then eth1, and the eth0 entry is the one flagged
                // as default.
                AdvancedNetworkParameters.Nics.Set( anp, new NetworkInterfaceParameters[] { nip1, nip2 } );

                return anp;
            } );
    }
}
