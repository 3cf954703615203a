/*
 * Defines the data model for a controller's network interfaces: eight type-key constants with a
 * mapping to short XML keys, a parameter class whose static property definitions are each tagged
 * with the interface types they belong to, and a container class holding a list of interface
 * objects. An interface object is built with one type key, and its values are read and written
 * through the static definitions (Get or Set with the instance) rather than through instance
 * fields. AdvancedNetworkParameters keeps the interface objects in its Nics property, and the
 * metadata class attaches translated labels and grid settings to that container and property.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

using CompositionAttributes = RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Предоставляет ключи типов сетевых интерфейсов.
    /// </summary>
    public static class NetworkInterfaceTypeKeys
    {
        /// <summary>
        /// Each value is the prefix "networkinterface.type." plus a short name. The constructors
        /// pass these values to ItemParameters as the type id, and the Definition attributes and
        /// the switch below refer to them, so changing a value changes all three together.
        /// </summary>
        public const string NetworkCard = "networkinterface.type.nic";
        public const string WirelessCard = "networkinterface.type.wlan";
        public const string Alias = "networkinterface.type.alias";
        public const string Vlan = "networkinterface.type.vlan";
        public const string N2n = "networkinterface.type.n2n";
        public const string OpenVpn = "networkinterface.type.openvpn";
        public const string Bridge = "networkinterface.type.bridge";
        public const string GSM = "networkinterface.type.gsm";

        /// <summary>
        /// Преобразует ключ типа интерфейса в ключ XML.
        /// </summary>
        /// <param name="typeKey">Ключ типа интерфейса.</param>
        /// <returns>Ключ XML или пустая строка для неизвестного типа.</returns>
        public static string ConvertTypeKeysToXmlKey(string typeKey)
        {
            // Starts empty, so any input that matches no case falls through the switch and comes
            // back as "". That includes null and a key that differs only in letter case, because a
            // string switch compares with exact ordinal equality.
            string xmlKey = "";
            // Each case returns the part after the last dot: "networkinterface.type.vlan" matches
            // Vlan and yields "vlan". A new type key needs its own case here, or it maps to "".
            switch (typeKey)
            {
                case NetworkCard:
                    xmlKey = "nic";
                    break;
                case WirelessCard:
                    xmlKey = "wlan";
                    break;
                case Alias:
                    xmlKey = "alias";
                    break;
                case Vlan:
                    xmlKey = "vlan";
                    break;
                case N2n:
                    xmlKey = "n2n";
                    break;
                case OpenVpn:
                    xmlKey = "openvpn";
                    break;
                case Bridge:
                    xmlKey = "bridge";
                    break;
                case GSM:
                    xmlKey = "gsm";
                    break;
            }
            return xmlKey;
        }

        /// <summary>
        /// Holds the same eight keys in declaration order, one for each switch case above, so a
        /// newly added type has to be added both here and in the switch.
        /// </summary>
        public static readonly string[] Keys = new string[]
        {
            NetworkCard,
            WirelessCard,
            Alias,
            Vlan,
            N2n,
            OpenVpn,
            Bridge,
            GSM
        };
    }

    /// <summary>
    /// Предоставляет параметры сетевого интерфейса.
    /// </summary>
    public sealed class NetworkInterfaceParameters : ItemParameters
    {
        /// <summary>
        /// Combines three flags with bitwise OR, and every property definition in this class passes
        /// this one value, so all of them carry the same persistence, browsing and undo settings.
        /// </summary>
        private const PropertyFlags DefaultFlags = PropertyFlags.Persistent | PropertyFlags.Browsable | PropertyFlags.Undoable;

        /// <summary>
        /// The parameterless constructor makes a wired network card, and its identification keeps
        /// the null default of IdentificationProperty.
        /// </summary>
        public NetworkInterfaceParameters()
            : base(NetworkInterfaceTypeKeys.NetworkCard)
        {
        }

        /// <summary>
        /// Passes the type id on as given, without checking it against Keys. The identification is
        /// then stored through its property definition, the same way as any other value of the
        /// item.
        /// </summary>
        public NetworkInterfaceParameters(string typeid, string identification)
            : base(typeid)
        {
            IdentificationProperty.Set(this, identification);
        }

        /// <summary>
        /// Tagged for all eight types, with a null default, so an interface created by the
        /// parameterless constructor has no identification until one is set.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<string> IdentificationProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.Identification", null, null, DefaultFlags);

        /// <summary>
        /// Tagged for all eight types, with a default of false, so a newly created interface starts
        /// out disabled.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<bool> EnabledProperty =
            PropertyDefinitions.DefineSimple<bool>("NetworkInterface.Enabled", false, null, DefaultFlags);

        /// <summary>
        /// Tagged for the network card, wireless, VLAN, OpenVPN and bridge types. Alias, N2n and
        /// GSM are not listed. The default mode is Static.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        public static readonly PropertyDefinitionBase<NicIpMode> IpModeProperty =
            PropertyDefinitions.DefineSimple<NicIpMode>("NetworkInterface.nicipmode", NicIpMode.Static, null, DefaultFlags);

        /// <summary>
        /// Tagged for every type except GSM, with a null default, so a fresh interface has no
        /// address even in Static mode.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        public static readonly PropertyDefinitionBase<string> IpAddressProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.address", null, null, DefaultFlags);

        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        public static readonly PropertyDefinitionBase<string> NetmaskProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.netmask", "255.255.255.0", null, DefaultFlags);

        /// <summary>
        /// Tagged only for Alias, VLAN and N2n. Its default is "" rather than the null used for
        /// Identification, so code that tests for "no parent" sees an empty string first.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        public static readonly PropertyDefinitionBase<string> ParentInterfaceIdentificationProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.ParentInterface", "", null, DefaultFlags);

        /// <summary>
        /// Tagged only for VLAN. Declaring it as ushort bounds the value to 0–65535, and no
        /// narrower range is enforced here. The default is 1.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        public static readonly PropertyDefinitionBase<ushort> VlanTagProperty =
            PropertyDefinitions.DefineSimple<ushort>("NetworkInterface.VlanTag", 1, null, DefaultFlags);

        /// <summary>
        /// Tagged only for N2n. The default is a complete URL string with the n2n scheme, a host
        /// and a port, so the field is never empty on a new item.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        public static readonly PropertyDefinitionBase<string> N2nSupernodeUrlProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.N2nSupernodeUrl", "n2n://1.1.1.1:7654/", null, DefaultFlags);

        /// <summary>
        /// Tagged only for N2n, with the default "network".
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        public static readonly PropertyDefinitionBase<string> NetworkNameProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.NetworkName", "network", null, DefaultFlags);

        /// <summary>
        /// A single definition shared by the wireless and N2n types, so both read and write the
        /// same property name. The default is "".
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        public static readonly PropertyDefinitionBase<string> PasswordProperty =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.Password", "", null, DefaultFlags);

        /// <summary>
        /// Tagged only for the wireless type, with the non-empty default "essid".
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        public static readonly PropertyDefinitionBase<string> WifiEssid =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.WifiEssid", "essid", null, DefaultFlags);

        /// <summary>
        /// Tagged only for the wireless type. The default is WifiSecurityType.Open, so a new
        /// wireless interface starts without a security mode selected.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        public static readonly PropertyDefinitionBase<WifiSecurityType> WifiSecurity =
            PropertyDefinitions.DefineSimple<WifiSecurityType>("NetworkInterface.WifiSecurity", WifiSecurityType.Open, null, DefaultFlags);

        /// <summary>
        /// Tagged only for GSM and defaults to null, like the phone number and PIN below, so all
        /// three are unset on a new GSM interface.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<string> APN =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.Apn", null, null, DefaultFlags);

        /// <summary>
        /// Tagged only for GSM, with a null default, and stored as a string so that any formatting
        /// characters are kept as entered.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<string> PhoneNumber =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.PhoneNumber", null, null, DefaultFlags);

        /// <summary>
        /// Tagged only for GSM, with a null default. It is stored as a string, not a number, so
        /// leading zeros are preserved.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<string> PinCode =
            PropertyDefinitions.DefineSimple<string>("NetworkInterface.PinCode", null, null, DefaultFlags);

        /// <summary>
        /// (written from its callers, the network tree, its commands and the solution fix that
        /// writes the interfaces as "Fixed" and "IsDefault" elements): an interface the platform gives (not
        /// removable), and the default one (it takes the legacy routing settings); both false by default.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<bool> FixedProperty =
            PropertyDefinitions.DefineSimple<bool>("NetworkInterface.Fixed", false, null, DefaultFlags);

        /// <summary>
        /// Tagged for the same eight types as FixedProperty. Each interface stores its own flag,
        /// and nothing in this class coordinates the value across interfaces.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<bool> IsDefaultProperty =
            PropertyDefinitions.DefineSimple<bool>("NetworkInterface.IsDefault", false, null, DefaultFlags);

        /// <summary>
        /// The identifications of the interfaces a bridge joins (the tree shows them as its
        /// children, AddNetworkInterfaceReference adds one); written as "ReferencedInterfaces" items.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        public static readonly PropertyDefinitionBase<IEnumerable<string>> ReferencedInterfaces =
            PropertyDefinitions.DefineSimple<IEnumerable<string>>("NetworkInterface.ReferencedInterfaces", null, null, DefaultFlags);

        /// <summary>
        /// (164's MK platforms set it on the interfaces they give): an interface kept out of the uploaded
        /// configuration (the device sets it up itself); false by default.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.NetworkCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.WirelessCard })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Alias })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Vlan })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.N2n })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.OpenVpn })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.Bridge })]
        [CompositionAttributes.Definition(new[] { NetworkInterfaceTypeKeys.GSM })]
        public static readonly PropertyDefinitionBase<bool> DontExportToConfigurationProperty =
            PropertyDefinitions.DefineSimple<bool>("NetworkInterface.DontExportToConfiguration", false, null, DefaultFlags);

        /// <summary>
        /// Reads FixedProperty for this instance, so callers can test the flag without naming the
        /// property definition.
        /// </summary>
        public bool IsFixedNetworkInterface => FixedProperty.Get(this);
    }

    /// <summary>
    /// Предоставляет расширенные параметры сети контроллера.
    /// </summary>
    public sealed class AdvancedNetworkParameters : ItemParameters
    {
        /// <summary>
        /// A separate constant with the same three flags as in NetworkInterfaceParameters. Editing
        /// one of the two does not change the other.
        /// </summary>
        private const PropertyFlags DefaultFlags = PropertyFlags.Persistent | PropertyFlags.Browsable | PropertyFlags.Undoable;

        /// <summary>
        /// The parameterless constructor uses the type id "config.param.Winruntime".
        /// </summary>
        public AdvancedNetworkParameters()
            : base("config.param.Winruntime")
        {
        }

        /// <summary>
        /// Accepts any type id and passes it on unchanged.
        /// </summary>
        public AdvancedNetworkParameters(string typeid)
            : base(typeid)
        {
        }

        /// <summary>
        /// Tagged by a type (typeof(AdvancedNetworkParameters)) rather than by a type-key string.
        /// The stored default is null, and the third argument is a lambda that ignores its input
        /// and builds a new empty array on every call, so no array instance is shared between
        /// items.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { typeof(AdvancedNetworkParameters) })]
        public static readonly PropertyDefinitionBase<IEnumerable<NetworkInterfaceParameters>> Nics =
            PropertyDefinitions.DefineSimple<IEnumerable<NetworkInterfaceParameters>>(
                "Controller.Configuration.Nics",
                null,
                x => new NetworkInterfaceParameters[0],
                DefaultFlags);
    }

    /// <summary>
    /// Предоставляет метаданные расширенных параметров сети.
    /// </summary>
    internal static class AdvancedNetworkParametersMetadata
    {
        /// <summary>
        /// Pairs the AdvancedNetworkParameters type with a flat key/value array, here a single pair
        /// that sets the property-grid group name. The GT._ translation runs once, when the static
        /// field is initialized, so the resulting string is fixed from then on.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { typeof(Type) })]
        private static readonly MetadataDefinition advancedNetworkMeta = MetadataDefinition.Create(
            typeof(AdvancedNetworkParameters),
            new object[]
            {
                MetadataProperties.PropertyGridGroupName, GT._("Advanced Network Configuration")
            });

        /// <summary>
        /// Sets a display name and HideInPropertyGrid = true for the Nics definition. The array
        /// alternates key and value, so an entry added with an odd count would shift every
        /// following pair out of step.
        /// </summary>
        [CompositionAttributes.ItemDefinition]
        [CompositionAttributes.Definition(new[] { typeof(PropertyDefinitionBase) })]
        private static readonly MetadataDefinition nicsMeta = MetadataDefinition.Create(
            AdvancedNetworkParameters.Nics,
            new object[]
            {
                MetadataProperties.DisplayName, GT._("Network Interfaces"),
                MetadataProperties.HideInPropertyGrid, true
            });
    }
}
