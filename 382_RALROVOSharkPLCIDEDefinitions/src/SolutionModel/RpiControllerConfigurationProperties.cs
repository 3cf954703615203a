/*
 * Registers default configuration properties for the Rpi parameter type and five UniPi variants.
 * Each field either overrides a base ControllerConfigurationProperties property for the type keys
 * listed in its Definition attributes, or, for UnipiSpecific, defines a new one. The factory
 * lambda gives each item its default value. The variants differ mainly in which network interfaces
 * are pre-filled, and every type key gets exactly one AdvancedNetwork override. The get and set
 * parameter tasks read UnipiSpecific for the same five UniPi keys.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Extension of convenient navigation to application model properties that contains
	/// configuration parameters for Raspberry Devices.
	/// </summary>
	public static class RpiControllerConfigurationProperties
	{
		#region Definitions

		/// <summary>
		/// Type of Raspberry Pi configuration parameters.
		/// </summary>
		public const string RpiParametersTypeKey = @"config.param.Rpi";

		/// <summary>
		/// Any new UniPi key needs a Definition on the shared properties, on UnipiSpecific and on
		/// one AdvancedNetwork variant. It also needs a check in both parameter tasks, or its SSH
		/// settings are neither read nor written.
		/// </summary>
		public const string UniPiParametersTypeKey = @"config.param.UniPi";

		public const string UniPiParametersWithWifiTypeKey = @"config.param.UniPiWifi";

		public const string UniPiParametersWithWifiSecEthTypeKey = @"config.param.UniPiWifiSecondEth";

		public const string UniPiParametersWithSecEthTypeKey = @"config.param.UniPiSecondEth";

		public const string UniPiParametersWithWifiLteTypeKey = @"config.param.UniPiWifiLte";

		/// <summary>
		/// Defines property ({<see cref="ControllerConfigurationParameters.TypeId"/>, {ControllerConfigurationProperties.RuntimeProperty}}).
		/// </summary>
		[ItemDefinition]
		[Definition(RpiParametersTypeKey)] /* Type Id of Raspberry configuration parameters. */
		[Definition(UniPiParametersTypeKey)] /* UniPi */
		[Definition(UniPiParametersWithWifiTypeKey)]
		[Definition(UniPiParametersWithSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiLteTypeKey)]
		public static readonly PropertyDefinitionBase<RuntimePartParameters>
		RuntimeProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.RuntimeProperty, default(RuntimePartParameters),
			(x) =>
			{
				// The factory runs per item, so each configuration gets its own instance rather
				// than sharing one default object.
				return new RuntimePartParameters();
			});

		/// <summary>
		/// Defines property <c>{<see cref="ControllerConfigurationParameters.TypeId"/>, {ControllerConfigurationProperties.DateTimeProperty}}</c>.
		/// </summary>
		[ItemDefinition]
		[Definition(RpiParametersTypeKey)] /* Type Id of Raspberry configuration parameters. */
		[Definition(UniPiParametersTypeKey)] /* UniPi */
		[Definition(UniPiParametersWithWifiTypeKey)]
		[Definition(UniPiParametersWithSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiLteTypeKey)]
		public static readonly PropertyDefinitionBase<DateTimeParameters>
		DateTimeProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.DateTimeProperty, default(DateTimeParameters),
			(x) =>
			{
				// Same pattern as RuntimeProperty, shared by all six type keys.
				return new DateTimeParameters();
			});

		/// <summary>
		/// Defines property <c>{<see cref="ControllerConfigurationParameters.TypeId"/> , {ControllerConfigurationProperties.StorageProperty}</c>.
		/// </summary>
		[ItemDefinition]
		[Definition(RpiParametersTypeKey)] /* Type Id of Raspberry configuration parameters. */
		[Definition(UniPiParametersTypeKey)] /* UniPi */
		[Definition(UniPiParametersWithWifiTypeKey)]
		[Definition(UniPiParametersWithSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiLteTypeKey)]
		public static readonly PropertyDefinitionBase<StorageParameters>
		StorageProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.StorageProperty, default(StorageParameters),
			(x) =>
			{
				// Same pattern again; storage defaults carry no type-specific setup here.
				return new StorageParameters();
			});

		/// <summary>
		/// Defines property <c>{<see cref="ControllerConfigurationParameters.TypeId"/>, {ControllerConfigurationProperties.AdvancedNetworkProperty}}</c>.
		/// </summary>
		[ItemDefinition]
		[Definition(RpiParametersTypeKey)] /* Type Id of Raspberry configuration parameters. */
		[Definition(UniPiParametersTypeKey)] /* UniPi */
		public static readonly PropertyDefinitionBase<AdvancedNetworkParameters>
		AdvancedNetworkProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty, default(AdvancedNetworkParameters),
			(x) =>
			{
				// Used for the Rpi and plain UniPi keys. The name is "anp_" plus the item's
				// TypeId, so a TypeId of "config.param.UniPi" gives "anp_config.param.UniPi". No
				// NICs are set here, so the list stays as the constructor leaves it.
				return new AdvancedNetworkParameters(@"anp_" + (x as ItemParameters).TypeId);
			});

		/// <summary>
		/// Wifi-only variant: the network defaults start with a single wlan interface named wlan0.
		/// </summary>
		[ItemDefinition]
		[Definition(UniPiParametersWithWifiTypeKey)]
		public static readonly PropertyDefinitionBase<AdvancedNetworkParameters>
		AdvancedNetworkWithWifiProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty, default(AdvancedNetworkParameters),
			(x) =>
			{
				AdvancedNetworkParameters anp = new AdvancedNetworkParameters(@"anp_" + (x as ItemParameters).TypeId);
				// wlan0 is created with constructor defaults only; its enabled state and IP mode
				// are not set here.
				AdvancedNetworkParameters.Nics.Set(anp, new NetworkInterfaceParameters[] { new NetworkInterfaceParameters("networkinterface.type.wlan", "wlan0") });
				return anp;
			});

		/// <summary>
		/// Second-Ethernet variant: eth1 is the only pre-filled NIC.
		/// </summary>
		[ItemDefinition]
		[Definition(UniPiParametersWithSecEthTypeKey)]
		public static readonly PropertyDefinitionBase<AdvancedNetworkParameters>
		AdvancedNetworkWithSecEthProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty, default(AdvancedNetworkParameters),
			(x) =>
			{
				AdvancedNetworkParameters anp = new AdvancedNetworkParameters(@"anp_" + (x as ItemParameters).TypeId);
				var secondEthernet = new NetworkInterfaceParameters("networkinterface.type.nic", "eth1");
				// Without these two calls, eth1 would keep whatever enabled state and IP mode
				// NetworkInterfaceParameters defaults to; here it starts enabled and using DHCP.
				NetworkInterfaceParameters.EnabledProperty.Set(secondEthernet, true);
				NetworkInterfaceParameters.IpModeProperty.Set(secondEthernet, NicIpMode.Dhcp);
				AdvancedNetworkParameters.Nics.Set(anp, new NetworkInterfaceParameters[] { secondEthernet });
				return anp;
			});
		/// <summary>
		/// Combines the two variants above: eth1 is set up exactly as in the second-Ethernet case,
		/// and wlan0 is added after it.
		/// </summary>
		[ItemDefinition]
		[Definition(UniPiParametersWithWifiSecEthTypeKey)]
		public static readonly PropertyDefinitionBase<AdvancedNetworkParameters>
		AdvancedNetworkWithWifiSecEthProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty, default(AdvancedNetworkParameters),
			(x) =>
			{
				AdvancedNetworkParameters anp = new AdvancedNetworkParameters(@"anp_" + (x as ItemParameters).TypeId);
				var secondEthernet = new NetworkInterfaceParameters("networkinterface.type.nic", "eth1");
				NetworkInterfaceParameters.EnabledProperty.Set(secondEthernet, true);
				NetworkInterfaceParameters.IpModeProperty.Set(secondEthernet, NicIpMode.Dhcp);
				// Array order is eth1 first, then wlan0.
				AdvancedNetworkParameters.Nics.Set(anp, new NetworkInterfaceParameters[] { secondEthernet, new NetworkInterfaceParameters("networkinterface.type.wlan", "wlan0") });
				return anp;
			});

		/// <summary>
		/// Wifi-plus-LTE variant: wlan0 and a gsm interface gsm0, both left at constructor
		/// defaults.
		/// </summary>
		[ItemDefinition]
		[Definition(UniPiParametersWithWifiLteTypeKey)]
		public static readonly PropertyDefinitionBase<AdvancedNetworkParameters>
		AdvancedNetworkWithWifiLteProperty = PropertyDefinitions.OverrideSimple(ControllerConfigurationProperties.AdvancedNetworkProperty, default(AdvancedNetworkParameters),
			(x) =>
			{
				AdvancedNetworkParameters anp = new AdvancedNetworkParameters(@"anp_" + (x as ItemParameters).TypeId);
				AdvancedNetworkParameters.Nics.Set(anp, new NetworkInterfaceParameters[] { 
					new NetworkInterfaceParameters("networkinterface.type.wlan", "wlan0"),
					new NetworkInterfaceParameters("networkinterface.type.gsm", "gsm0")
				});
				return anp;
			});

		/// <summary>
		/// DefineSimple adds a new property instead of overriding a base one. The Rpi key is left
		/// out, so only the five UniPi configurations carry this group. The get and set tasks read
		/// it with UnipiSpecific.Get.
		/// </summary>
		[ItemDefinition]
		[Definition(UniPiParametersTypeKey)] /* UniPi */
		[Definition(UniPiParametersWithWifiTypeKey)]
		[Definition(UniPiParametersWithSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiSecEthTypeKey)]
		[Definition(UniPiParametersWithWifiLteTypeKey)]
		public static readonly PropertyDefinitionBase<UnipiSpecificParameters>
			UnipiSpecific = PropertyDefinitions.DefineSimple(@"UnipiSpecific",
				default(UnipiSpecificParameters), (x) => new UnipiSpecificParameters());
		#endregion
	}
}
