/*
 * Attaches property-grid presentation data to network interface items and their settings through
 * private static MetadataDefinition fields that nothing in this class reads. The first seven
 * fields map a string type id to a group caption. The next block gives each
 * NetworkInterfaceParameters property definition a display name and a sort position. The last
 * field maps the WifiSecurityType values to labels. Every caption goes through GT._ so it can be
 * translated. The first Create argument picks the item, property or type a field describes, and
 * its Definition attribute names that target's kind: ItemParameters, PropertyDefinitionBase or
 * Type.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	static class NetworkInterfaceParametersMetadata
	{
		/// <summary>
		/// Each interface type id gets only a PropertyGridGroupName caption. All seven ids share
		/// the "networkinterface.type." prefix and differ only in the suffix, so the suffix alone
		/// decides which kind of interface a caption belongs to.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition nicMeta = MetadataDefinition.Create("networkinterface.type.nic",
			MetadataProperties.PropertyGridGroupName, GT._("Network Card"));

		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition wlanMeta = MetadataDefinition.Create("networkinterface.type.wlan",
			MetadataProperties.PropertyGridGroupName, GT._("Wireless Card"));

		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition aliasMeta = MetadataDefinition.Create("networkinterface.type.alias",
			MetadataProperties.PropertyGridGroupName, GT._("Alias"));

		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition vlanMeta = MetadataDefinition.Create("networkinterface.type.vlan",
			MetadataProperties.PropertyGridGroupName, GT._("VLAN"));

		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition n2nMeta = MetadataDefinition.Create("networkinterface.type.n2n",
			MetadataProperties.PropertyGridGroupName, GT._("N2N VPN"));

		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition openvpnMeta = MetadataDefinition.Create("networkinterface.type.openvpn",
			MetadataProperties.PropertyGridGroupName, GT._("OpenVPN"));


		[ItemDefinition]
		[Definition(typeof(ItemParameters))]
		readonly static MetadataDefinition gsmMeta = MetadataDefinition.Create("networkinterface.type.gsm",
			MetadataProperties.PropertyGridGroupName, GT._("Mobile Network"));

		/// <summary>
		/// The name is shown but marked read-only in the grid. Its order of 1 is the lowest in this
		/// file, where orders otherwise run from 5 to 64, so it ranks ahead of every other
		/// interface setting.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition identificationMeta = MetadataDefinition.Create(NetworkInterfaceParameters.IdentificationProperty,
			MetadataProperties.DisplayName, GT._("Name"),
			MetadataProperties.ReadOnlyInPropertyGrid, true,
			MetadataProperties.PropertyGridOrder, 1);

		/// <summary>
		/// Orders from here step by 5 (5, 10, 15 and so on up to 45). A new entry can take an
		/// unused value such as 12 without renumbering the rest.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition enableMeta = MetadataDefinition.Create(NetworkInterfaceParameters.EnabledProperty,
			MetadataProperties.DisplayName, GT._("Enabled"),
			MetadataProperties.PropertyGridOrder, 5);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition ipModeMeta = MetadataDefinition.Create(NetworkInterfaceParameters.IpModeProperty,
			MetadataProperties.DisplayName, GT._("IP Configuration"),
			MetadataProperties.PropertyGridOrder, 10);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition ipAddressMeta = MetadataDefinition.Create(NetworkInterfaceParameters.IpAddressProperty,
			MetadataProperties.DisplayName, GT._("IP Address"),
			MetadataProperties.PropertyGridOrder, 15);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition netMaskMeta = MetadataDefinition.Create(NetworkInterfaceParameters.NetmaskProperty,
			MetadataProperties.DisplayName, GT._("Netmask"),
			MetadataProperties.PropertyGridOrder, 20);

		/// <summary>
		/// Parent identification (25) and VLAN tag (30) follow the address block ending with
		/// Netmask at 20.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition parentInterfaceMeta = MetadataDefinition.Create(NetworkInterfaceParameters.ParentInterfaceIdentificationProperty,
			MetadataProperties.DisplayName, GT._("Parent Identification"),
			MetadataProperties.PropertyGridOrder, 25);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition vlanTagMeta = MetadataDefinition.Create(NetworkInterfaceParameters.VlanTagProperty,
			MetadataProperties.DisplayName, GT._("VLAN Tag"),
			MetadataProperties.PropertyGridOrder, 30);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition n2nSupernodeMeta = MetadataDefinition.Create(NetworkInterfaceParameters.N2nSupernodeUrlProperty,
			MetadataProperties.DisplayName, GT._("Supernode URL"),
			MetadataProperties.PropertyGridOrder, 35);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition networkNameMeta = MetadataDefinition.Create(NetworkInterfaceParameters.NetworkNameProperty,
			MetadataProperties.DisplayName, GT._("Network Name"),
			MetadataProperties.PropertyGridOrder, 40);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition wifiEssidMeta = MetadataDefinition.Create(NetworkInterfaceParameters.WifiEssid,
			MetadataProperties.DisplayName, GT._("WI-FI ESSID"),
			MetadataProperties.PropertyGridOrder, 45);

		/// <summary>
		/// Order 47 sits between the ESSID (45) and Password (60), so the security choice ranks
		/// directly after the ESSID. Its selectable labels come from the WifiSecurityType entry at
		/// the end of this class.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition wifiSecurityMeta = MetadataDefinition.Create(NetworkInterfaceParameters.WifiSecurity,
			MetadataProperties.DisplayName, GT._("WI-FI Security"),
			MetadataProperties.PropertyGridOrder, 47);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition passwordMeta = MetadataDefinition.Create(NetworkInterfaceParameters.PasswordProperty,
			MetadataProperties.DisplayName, GT._("Password"),
			MetadataProperties.PropertyGridOrder, 60);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition apnMeta = MetadataDefinition.Create(NetworkInterfaceParameters.APN,
			MetadataProperties.DisplayName, GT._("APN"),
			MetadataProperties.PropertyGridOrder, 64);

		/// <summary>
		/// Declaration order is not display order. PIN Code has 61, Phone Number 62 and APN 64, so
		/// after Password (60) they rank PIN, phone, APN, even though APN is declared first.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition phoneNumberMeta = MetadataDefinition.Create(NetworkInterfaceParameters.PhoneNumber,
			MetadataProperties.DisplayName, GT._("Phone Number"),
			MetadataProperties.PropertyGridOrder, 62);

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		readonly static MetadataDefinition pinCodeMeta = MetadataDefinition.Create(NetworkInterfaceParameters.PinCode,
			MetadataProperties.DisplayName, GT._("PIN Code"),
			MetadataProperties.PropertyGridOrder, 61);

        /// <summary>
        /// This entry is attached to the WifiSecurityType enum type itself rather than to one
        /// property. The dictionary is typed Dictionary&lt;object, String&gt;, so its keys are
        /// boxed enum values. It has four entries, each pairing one listed security type with its
        /// translated label.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
		readonly static MetadataDefinition m_WifiSecurityTypeMeta = MetadataDefinition.Create(typeof(WifiSecurityType),
            MetadataBaseProperties.LocalizationDictionary,
            new Dictionary<object, String>
            {
                { WifiSecurityType.Open, GT._("Open") },
                { WifiSecurityType.Wep, GT._("WEP") },
                { WifiSecurityType.WpaPersonal, GT._("WPA (Personal)") },
                { WifiSecurityType.Wpa2Personal, GT._("WPA2 (Personal)") }
            });
	}
}
