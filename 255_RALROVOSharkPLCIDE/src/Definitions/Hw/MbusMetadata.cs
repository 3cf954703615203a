/*
 * Declares localization and property-grid metadata for BACnet client settings. It covers display
 * labels for enum members, display names, hints and sort orders for single properties, and group
 * captions for parameter types and for each network address type. Every entry is a private static
 * readonly MetadataDefinition built by MetadataDefinition.Create from a target (a Type, a property
 * definition or a string key), followed by alternating key/value pairs such as DisplayName and
 * PropertyGridOrder. The class declares no methods; all entries come into being together when its
 * static fields initialize, and each carries [ItemDefinition] plus a [Definition] naming the kind
 * of target it describes. Every user-visible string is wrapped in GT._ so it can be translated.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.Clients;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Bacnet.Ede.Common;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.Clients;
using RALROVO.SharkPLC.IDE.Definitions.Devices;
using System;
using System.Collections.Generic;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using MetadataBaseProperties = RALROVO.ApplicationModel.Definitions.MetadataBaseProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// A static class with no methods and no mutable state; its only content is the metadata fields
    /// below, grouped in regions for group, data point, network address and device parameters.
    /// </summary>
    internal static class MbusMetadata
    {
        #region BacnetGroupParameters

        #region GroupAction

        /// <summary>
        /// Gives GroupAction members their display text, but only GroupAction.None has an entry,
        /// shown as "Access Object Property". The dictionary uses index initializers, so a repeated
        /// key would replace the earlier label instead of throwing as Add would.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition GroupActionEnum_Metadata
            = MetadataDefinition.Create(typeof(ExecutableImage.Communications.Drivers.Client.Bacnet.GroupAction),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    [ExecutableImage.Communications.Drivers.Client.Bacnet.GroupAction.None] = GT._("Access Object Property"),
                }
            );

        /// <summary>
        /// Display name and sort position for the group action property; order 0 places it ahead of
        /// the query mode entry, which uses 10.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition GroupActionPropertyMetadata
            = MetadataDefinition.Create(BacnetGroupParameters.GroupActionProperty,
                DisplayName, GT._("Group Action"),
                PropertyGridOrder, 0);

        #endregion

        #region BacnetGroupQueryMode

        /// <summary>
        /// Labels both query modes, SingleQuery and MultipleQuery, with translatable captions.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetGroupQueryModeEnum_Metadata
            = MetadataDefinition.Create(typeof(BacnetGroupQueryMode),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    [BacnetGroupQueryMode.SingleQuery] = GT._("Single query"),
                    [BacnetGroupQueryMode.MultipleQuery] = GT._("Multiple query"),
                }
            );

        /// <summary>
        /// Query mode follows group action in the grid because its order, 10, is greater than 0.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition GroupQueryPropertyMetadata
            = MetadataDefinition.Create(BacnetGroupParameters.GroupQueryModeProperty,
                DisplayName, GT._("Query Mode"),
                PropertyGridOrder, 10);

        #endregion

        #endregion

        #region BacnetDataPointParameters

        #region BacnetObject
        /// <summary>
        /// Labels the BacnetObject members offered for the object type, fifteen entries in all,
        /// ending with Custom.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetObjectEnum_Metadata
            = MetadataDefinition.Create(typeof(BacnetObject),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    [BacnetObject.AnalogInput] = GT._("Analog Input"),
                    [BacnetObject.AnalogOutput] = GT._("Analog Output"),
                    [BacnetObject.AnalogValue] = GT._("Analog Value"),
                    [BacnetObject.BinaryInput] = GT._("Binary Input"),
                    [BacnetObject.BinaryOutput] = GT._("Binary Output"),
                    [BacnetObject.BinaryValue] = GT._("Binary Value"),
                    [BacnetObject.Calendar] = GT._("Calendar"),
                    [BacnetObject.Device] = GT._("Device"),
                    [BacnetObject.Loop] = GT._("Loop"),
                    [BacnetObject.MultistateInput] = GT._("Multistate Input"),
                    [BacnetObject.MultistateOutput] = GT._("Multistate Output"),
                    [BacnetObject.MultistateValue] = GT._("Multistate Value"),
                    [BacnetObject.NotificationClass] = GT._("Notification Class"),
                    [BacnetObject.Schedule] = GT._("Schedule"),
                    [BacnetObject.Custom] = GT._("Custom"),
                }
            );

        /// <summary>
        /// Object Type comes first among the data point properties with order 10. The values step
        /// up by 5 through 50, so Custom Object Type at 15 lands between this property and Object
        /// Instance at 20.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition ObjectTypePropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.ObjectTypeProperty,
                DisplayName, GT._("Object Type"),
                PropertyGridOrder, 10);
        #endregion

        /// <summary>
        /// Order 15 keeps the custom object type directly below Object Type, whose labels include
        /// the Custom member.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition CustomObjectTypePropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.CustomObjectTypeProperty,
                DisplayName, GT._("Custom Object Type"),
                PropertyGridOrder, 15);

        /// <summary>
        /// Object Instance takes order 20, after both object type entries.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition ObjectInstancePropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.ObjectInstanceProperty,
                DisplayName, GT._("Object Instance"),
                PropertyGridOrder, 20);

        #region BacnetProperty
        /// <summary>
        /// Labels values offered for the property identifier; PresentValue is captioned "Present
        /// Value".
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetPropertyEnum_Metadata
            = MetadataDefinition.Create(typeof(BacnetProperty),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    [BacnetProperty.PresentValue] = GT._("Present Value"),
                    [BacnetObject.Custom] = GT._("Custom"),
                }
            );

        /// <summary>
        /// Property ID sits at 25 with Custom Property ID at 30, the same pairing as Object Type
        /// and Custom Object Type at 10 and 15.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition PropertyIdPropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.PropertyIdProperty,
                DisplayName, GT._("Property ID"),
                PropertyGridOrder, 25);
        #endregion

        /// <summary>
        /// Order 30 places the custom identifier directly below Property ID and above Priority at
        /// 35.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition CustomPropertyIdPropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.CustomPropertyIdProperty,
                DisplayName, GT._("Custom Property ID"),
                PropertyGridOrder, 30);

        #region BacnetPriorityLevel
        /// <summary>
        /// Captions for seventeen BacnetPriorityLevel members. None reads as "Not Specified", the
        /// named levels get descriptive text, and Prio3 and Prio9 through Prio13 are shown as plain
        /// "Priority N" labels.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetPriorityLevelEnum_Metadata
            = MetadataDefinition.Create(typeof(BacnetPriorityLevel),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    [BacnetPriorityLevel.None] = GT._("Not Specified"),
                    [BacnetPriorityLevel.ManualLifeSafety] = GT._("Manual Life Safety"),
                    [BacnetPriorityLevel.AutomaticLifeSafety] = GT._("Automatic Life Safety"),
                    [BacnetPriorityLevel.Prio3] = GT._("Priority 3"),
                    [BacnetPriorityLevel.CriticalEquipmentControlMan] = GT._("Critical Equipment Control Manual"),
                    [BacnetPriorityLevel.CriticalEquipmentControlAuto] = GT._("Critical Equipment Control Automatic"),
                    [BacnetPriorityLevel.MinimumOnOff] = GT._("Minimum On-Off"),
                    [BacnetPriorityLevel.ManualOperatorSwitch] = GT._("Manual Operator Switch"),
                    [BacnetPriorityLevel.ManualOperatorUnit] = GT._("Manual Operator Unit"),
                    [BacnetPriorityLevel.Prio9] = GT._("Priority 9"),
                    [BacnetPriorityLevel.Prio10] = GT._("Priority 10"),
                    [BacnetPriorityLevel.Prio11] = GT._("Priority 11"),
                    [BacnetPriorityLevel.Prio12] = GT._("Priority 12"),
                    [BacnetPriorityLevel.Prio13] = GT._("Priority 13"),
                    [BacnetPriorityLevel.SpecificCommandControl] = GT._("Specific Command Control"),
                    [BacnetPriorityLevel.ProgramControl] = GT._("Program Control"),
                    [BacnetPriorityLevel.SystemControl] = GT._("System Control"),
                }
            );

        /// <summary>
        /// Priority appears at order 35, between Custom Property ID (30) and Value Type (40).
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition PriorityPropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.PriorityProperty,
                DisplayName, GT._("Priority"),
                PropertyGridOrder, 35);
        #endregion

        /// <summary>
        /// Value Type takes order 40, one step before Array Index.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition ValueTypePropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.ValueTypeProperty,
                DisplayName, GT._("Value Type"),
                PropertyGridOrder, 40);

        /// <summary>
        /// Besides the name and order 45, attaches a Hint whose text tells the user to keep -1 when
        /// the array index is unused.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition ArrayIndexPropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.ArrayIndexProperty,
                DisplayName, GT._("Array Index"),
                Hint, GT._("Keep -1 for unused"),
                PropertyGridOrder, 45);

        /// <summary>
        /// Carries a display name and order 50 like its neighbours, but also sets
        /// HideInPropertyGrid to true. The four arguments after the property follow the same
        /// name/value pairing as the earlier entries.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition StrictTypingPropertyMetadata
            = MetadataDefinition.Create(BacnetDataPointParameters.StrictTypingProperty,
                DisplayName, GT._("Strict Type Check"),
                PropertyGridOrder, 50, HideInPropertyGrid, true);

        #endregion

        #region BacnetNetworkAddress

        /// <summary>
        /// Metadata for the BacnetNetworkAddress type itself: it is hidden from the property grid,
        /// and its AvailableTypeIds come from NetworkAddressTypeKeys.Keys.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetNetworkAddressMetadata
            = MetadataDefinition.Create(typeof(BacnetNetworkAddress),
                HideInPropertyGrid, true, AvailableTypeIds, NetworkAddressTypeKeys.Keys);

        /// <summary>
        /// Labels all ten NetworkAddressType members. MasterSlave is displayed as "MS/TP", and the
        /// others use captions close to their member names.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetNetworkAddressTypeEnum_Metadata
            = MetadataDefinition.Create(typeof(NetworkAddressType),
                MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
                {
                    [NetworkAddressType.Ethernet] = GT._("Ethernet"),
                    [NetworkAddressType.Arcnet] = GT._("Arcnet"),
                    [NetworkAddressType.MasterSlave] = GT._("MS/TP"),
                    [NetworkAddressType.LonTalkDomainBroadcast] = GT._("LonTalk Domain broadcast"),
                    [NetworkAddressType.LonTalkMulticast] = GT._("LonTalk Multicast"),
                    [NetworkAddressType.LonTalkUnicast] = GT._("LonTalk Unicast"),
                    [NetworkAddressType.LonTalkNeuronId] = GT._("LonTalk NeuronId"),
                    [NetworkAddressType.Broadcast] = GT._("Broadcast"),
                    [NetworkAddressType.IPv4] = GT._("IPv4"),
                    [NetworkAddressType.None] = GT._("None"),
                }
            );


        /// <summary>
        /// This and the nine entries after it target string keys rather than types. Each key is
        /// "networkaddresstype." followed by a NetworkAddressType member name, and each entry gives
        /// that address type a group caption. The keys are plain strings, not nameof expressions,
        /// so renaming an enum member leaves its key unchanged.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrEthernet = MetadataDefinition.Create("networkaddresstype.Ethernet",
            PropertyGridGroupName, GT._("BACnet - parameters for Ethernet"));

        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrArcnet = MetadataDefinition.Create("networkaddresstype.Arcnet",
           PropertyGridGroupName, GT._("BACnet - parameters for Arcnet"));

        /// <summary>
        /// The MasterSlave key pairs with an "MS/TP" caption, matching the enum label given above.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrMstp = MetadataDefinition.Create("networkaddresstype.MasterSlave",
           PropertyGridGroupName, GT._("BACnet - parameters for MS/TP"));

        /// <summary>
        /// The LonTalk keys use the full member names while their captions shorten them; for
        /// example, LonTalkDomainBroadcast is captioned "LonTalk Broadcast".
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrLTBroadcast = MetadataDefinition.Create("networkaddresstype.LonTalkDomainBroadcast",
           PropertyGridGroupName, GT._("BACnet - parameters for LonTalk Broadcast"));

        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrLTMulti = MetadataDefinition.Create("networkaddresstype.LonTalkMulticast",
            PropertyGridGroupName, GT._("BACnet - parameters for LonTalk Multicast"));

        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrLTUni = MetadataDefinition.Create("networkaddresstype.LonTalkUnicast",
           PropertyGridGroupName, GT._("BACnet - parameters for LonTalk Unicast"));

        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrLTNeuron = MetadataDefinition.Create("networkaddresstype.LonTalkNeuronId",
           PropertyGridGroupName, GT._("BACnet - parameters for LonTalk NeuronId"));

        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrBroadcast = MetadataDefinition.Create("networkaddresstype.Broadcast",
           PropertyGridGroupName, GT._("BACnet - parameters for Broadcast"));

        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrIPv4 = MetadataDefinition.Create("networkaddresstype.IPv4",
           PropertyGridGroupName, GT._("BACnet - parameters for IPv4"));

        /// <summary>
        /// None also gets a caption, so each of the ten members labelled above has a matching group
        /// key.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Parameters) })]
        static readonly MetadataDefinition bacnetNetAddrNone = MetadataDefinition.Create("networkaddresstype.None",
           PropertyGridGroupName, GT._("BACnet - parameters for None"));

        #region PropertyMetadatas

        /// <summary>
        /// Of the entries that set PropertyGridGroupOrder, Network has the smallest value, 1,
        /// against 10 for Network Address Type and 20 for Device object instance. The address
        /// fields below use PropertyGridOrder instead.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressNetworkPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.NetworkProperty,
                DisplayName, GT._("Network"),
                PropertyGridGroupOrder, 1);

        /// <summary>
        /// Group has only a display name; no order key is set for it.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressGroupPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.GroupProperty,
                DisplayName, GT._("Group"));

        /// <summary>
        /// MAC Address, Neuron ID, Subnet, Slave Address and IP Address all use order 2, while Node
        /// and Port use 3. Each order-2 field therefore sorts ahead of Node and Port.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressMacPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.MacAddressProperty,
                DisplayName, GT._("MAC Address"),
                PropertyGridOrder, 2);

        /// <summary>
        /// Neuron ID shares order 2 with the other primary address fields.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressNeuronPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.NeuronIdProperty,
                DisplayName, GT._("Neuron ID"),
                PropertyGridOrder, 2);

        /// <summary>
        /// Subnet takes order 2, ahead of Node at 3.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressSubnetPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.SubnetProperty,
                DisplayName, GT._("Subnet"),
                PropertyGridOrder, 2);

        /// <summary>
        /// Node at 3 sorts after the order-2 fields.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressNodePropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.NodeProperty,
                DisplayName, GT._("Node"),
                PropertyGridOrder, 3);

        /// <summary>
        /// Slave Address uses order 2 like the other primary address fields.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressSlaveAddressPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.SlaveAddressProperty,
                DisplayName, GT._("Slave Address"),
                PropertyGridOrder, 2);

        /// <summary>
        /// IP Address takes order 2, ahead of Port at 3.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition IPAddressPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.IPAddressProperty,
                DisplayName, GT._("IP Address"),
                PropertyGridOrder, 2);

        /// <summary>
        /// Port at 3 sorts after IP Address at 2.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition PortPropertyMetadata
            = MetadataDefinition.Create(BacnetNetworkAddress.PortProperty,
                DisplayName, GT._("Port"),
                PropertyGridOrder, 3);

        /// <summary>
        /// The device's network address property is hidden from the grid and gets no display name
        /// or order.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressPropertyMetadata
            = MetadataDefinition.Create(BacnetDeviceParameters.NetworkAddressProperty,
                HideInPropertyGrid, true);

        /// <summary>
        /// Network Address Type is shown with group order 10, after Network at 1.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition NetworkAddressTypePropertyMetadata
            = MetadataDefinition.Create(BacnetDeviceParameters.NetworkAddressTypeProperty,
                DisplayName, GT._("Network Address Type"),
                PropertyGridGroupOrder, 10);

        #endregion

        #endregion

        #region BacnetDeviceParameters

        /// <summary>
        /// Device object instance uses group order 20, the highest PropertyGridGroupOrder set in
        /// this class.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(PropertyDefinitionBase) })]
        static readonly MetadataDefinition DeviceObjectInstancePropertyMetadata
            = MetadataDefinition.Create(BacnetDeviceParameters.DeviceObjectInstanceProperty,
                DisplayName, GT._("Device object instance"),
                PropertyGridGroupOrder, 20);

        #endregion

        #region Mbus group localization

        /// <summary>
        /// Group caption for the device parameters type. The four type entries here each set only
        /// PropertyGridGroupName.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetDeviceParametersMetadata
            = MetadataDefinition.Create(typeof(BacnetDeviceParameters),
                PropertyGridGroupName, GT._("BACnet device parameters"));

        /// <summary>
        /// Group caption for the data point parameters, whose properties are ordered 10 to 50
        /// above.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetDataPointMetadata
            = MetadataDefinition.Create(typeof(BacnetDataPointParameters),
                PropertyGridGroupName, GT._("BACnet datapoint parameters"));

        /// <summary>
        /// Group caption for the group parameters, whose two properties are ordered 0 and 10.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetGroupParametersMetadata
            = MetadataDefinition.Create(typeof(BacnetGroupParameters),
                PropertyGridGroupName, GT._("BACnet group parameters"));

        /// <summary>
        /// Group caption for BacnetProtocol, set in the same way as the three parameter types.
        /// </summary>
        [ItemDefinition]
        [Definition(new[] { typeof(Type) })]
        static readonly MetadataDefinition BacnetProtocolMetadata
            = MetadataDefinition.Create(typeof(BacnetProtocol),
                PropertyGridGroupName, GT._("BACnet protocol parameters"));
        #endregion
    }
}
