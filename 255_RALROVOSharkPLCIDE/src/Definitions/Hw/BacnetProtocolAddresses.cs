/*
 * Describes BACnet network addresses and turns a configured one into a runtime IBacnetAddress.
 * NetworkAddressTypeKeys holds the string type ids. BacnetNetworkAddress keeps one of them as
 * TypeId and persists it as the typeid attribute. Its static property definitions are attached by
 * Definition attributes to the ids whose address shape uses them. GetAddressForDevice switches on
 * TypeId and copies just the matching properties into the runtime address object.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Validations;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Services.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet;
using RALROVO.SharkPLC.ImageParser.Losi;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Core.Base;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Each key is the prefix "networkaddresstype." followed by a name. The enum constructor of
    /// BacnetNetworkAddress builds ids the same way, so the enum member names must equal these
    /// suffixes for its ids to reach a case in GetAddressForDevice.
    /// </summary>
    public static class NetworkAddressTypeKeys
    {
        public const string EthernetKey = "networkaddresstype.Ethernet";
        public const string ArcnetKey = "networkaddresstype.Arcnet";
        public const string MasterSlaveKey = "networkaddresstype.MasterSlave";
        public const string LonTalkDomainBroadcastKey = "networkaddresstype.LonTalkDomainBroadcast";
        public const string LonTalkMulticastKey = "networkaddresstype.LonTalkMulticast";
        public const string LonTalkUnicastKey = "networkaddresstype.LonTalkUnicast";
        public const string LonTalkNeuronIdKey = "networkaddresstype.LonTalkNeuronId";
        public const string BroadcastKey = "networkaddresstype.Broadcast";
        public const string IPv4Key = "networkaddresstype.IPv4";
        public const string NoneKey = "networkaddresstype.None";

        /// <summary>
        /// Lists all ten ids in declaration order, with None last.
        /// </summary>
        public static readonly string[] Keys = new[] {
            EthernetKey,
            ArcnetKey,
            MasterSlaveKey,
            LonTalkDomainBroadcastKey,
            LonTalkMulticastKey,
            LonTalkUnicastKey,
            LonTalkNeuronIdKey,
            BroadcastKey,
            IPv4Key,
            NoneKey
        };
    }

    public class BacnetNetworkAddress : Parameters, ITypedById
    {
        /// <summary>
        /// The discriminator GetAddressForDevice switches on. It is set only by the constructors
        /// and by ReadFrom.
        /// </summary>
        public string TypeId { get; private set; }

        #region Constructor

        /// <summary>
        /// A parameterless instance gets the None id, which GetAddressForDevice turns into
        /// BacnetAddressNone.
        /// </summary>
        public BacnetNetworkAddress() : this(NetworkAddressTypeKeys.NoneKey)
        {
        }

        /// <summary>
        /// The enum value's name is appended to the prefix, so NetworkAddressType.None yields
        /// exactly NoneKey.
        /// </summary>
        public BacnetNetworkAddress(NetworkAddressType networkAddressType) : this("networkaddresstype." + networkAddressType)
        {
        }

        public BacnetNetworkAddress(string typeid)
        {
            // Both this constructor and ReadFrom pass the id through InternSafe, so every path
            // stores it the same way.
            TypeId = typeid.InternSafe();
        }

        #endregion Constructor

        #region Reading/Writing

        protected override void ReadFrom(IReader reader)
        {
            // When the attribute is absent, the current TypeId is kept as the default, with null
            // replaced by an empty string.
            TypeId = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "typeid", TypeId ?? string.Empty).InternSafe();
        }

        protected override void WriteTo(IWriter writer)
        {
            // Only the type id is written here; the address values themselves are not written by
            // this method.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "typeid", TypeId);
        }

        #endregion Reading/Writing

        /// <summary>
        /// networkAddress must not be null, since TypeId is read without a check. Each case reads
        /// only the properties whose Definition attributes name its id. Adding a key therefore
        /// means adding both a case here and Definition attributes on the properties it reads.
        /// </summary>
        public static IBacnetAddress GetAddressForDevice(BacnetNetworkAddress networkAddress)
        {
            switch (networkAddress.TypeId)
            {
                case NetworkAddressTypeKeys.NoneKey:
                    {
                        return new BacnetAddressNone();
                    }

                case NetworkAddressTypeKeys.EthernetKey:
                    {
                        return new BacnetAddressEthernet
                        {
                            MacAddress = MacAddressProperty.Get(networkAddress),
                            Network = NetworkProperty.Get(networkAddress)
                        };
                    }

                // Arcnet and master-slave share one address shape: a network number plus a
                // one-byte slave address.
                case NetworkAddressTypeKeys.ArcnetKey:
                case NetworkAddressTypeKeys.MasterSlaveKey:
                    {
                        return new BacnetAddressArcnetOrMasterSlave
                        {
                            Network = NetworkProperty.Get(networkAddress),
                            Address = SlaveAddressProperty.Get(networkAddress),
                        };
                    }

                // For unicast, octet 1 is the subnet and octet 2 is the node.
                case NetworkAddressTypeKeys.LonTalkUnicastKey:
                    {
                        return new BacnetAddressLonTalk
                        {
                            Network = NetworkProperty.Get(networkAddress),
                            LonOctet1 = SubnetProperty.Get(networkAddress),
                            LonOctet2 = NodeProperty.Get(networkAddress)
                        };
                    }

                // Multicast fixes octet 1 at 0xFF and puts the group in octet 2, reusing the
                // unicast address type.
                case NetworkAddressTypeKeys.LonTalkMulticastKey:
                    {
                        return new BacnetAddressLonTalk
                        {
                            Network = NetworkProperty.Get(networkAddress),
                            LonOctet1 = 0xFF,
                            LonOctet2 = GroupProperty.Get(networkAddress)
                        };
                    }

                // Domain broadcast fixes octet 1 at 0x00 and puts the subnet in octet 2.
                case NetworkAddressTypeKeys.LonTalkDomainBroadcastKey:
                    {
                        return new BacnetAddressLonTalk
                        {
                            Network = NetworkProperty.Get(networkAddress),
                            LonOctet1 = 0x00,
                            LonOctet2 = SubnetProperty.Get(networkAddress)
                        };
                    }

                // The 64-bit neuron id and the one-byte subnet are copied over as they are stored.
                case NetworkAddressTypeKeys.LonTalkNeuronIdKey:
                    {
                        return new BacnetAddressLonTalkNeuronId
                        {
                            Network = NetworkProperty.Get(networkAddress),
                            NeuronId = NeuronIdProperty.Get(networkAddress),
                            Subnet = SubnetProperty.Get(networkAddress)
                        };
                    }

                // A broadcast carries only the network number.
                case NetworkAddressTypeKeys.BroadcastKey:
                    {
                        return new BacnetAddressBroadcast()
                        {
                            Network = NetworkProperty.Get(networkAddress)
                        };
                    }

                // Only IPv4 text is accepted. An entry that fails to parse, null included, throws
                // FormatException whose message is the property's name. So does one that parses to
                // IPv6, whose address bytes are sixteen rather than four.
                case NetworkAddressTypeKeys.IPv4Key:
                    {
                        var address = new BacnetAddressIPv4()
                        {
                            Network = NetworkProperty.Get(networkAddress)
                        };
                        if (!IPAddress.TryParse(IPAddressProperty.Get(networkAddress), out IPAddress ipAddress))
                        {
                            throw new FormatException(IPAddressProperty.Name);
                        }
                        var addressBytes = ipAddress.GetAddressBytes();
                        if (addressBytes.Length != 4)
                        {
                            throw new FormatException(IPAddressProperty.Name);
                        }
                        // Packs the bytes big-endian with the first octet highest, so bytes 1, 2,
                        // 3, 4 give 0x01020304.
                        address.IPv4 = ((uint)addressBytes[0] << 24) | ((uint)addressBytes[1] << 16) | ((uint)addressBytes[2] << 8) | addressBytes[3];
                        address.Port = PortProperty.Get(networkAddress);
                        return address;
                    }
            }
            // Ids matched by no case, and a null TypeId, end here and return null instead of
            // throwing, so callers must handle a null result.
            return null;
        }

        #region Properties

        #region Universal

        /// <summary>
        /// Attached to every id except None, which matches the cases above: each of them except
        /// None reads the network number. The default is 0.
        /// </summary>
        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.EthernetKey)]
        [Definition(NetworkAddressTypeKeys.ArcnetKey)]
        [Definition(NetworkAddressTypeKeys.MasterSlaveKey)]
        [Definition(NetworkAddressTypeKeys.LonTalkDomainBroadcastKey)]
        [Definition(NetworkAddressTypeKeys.LonTalkUnicastKey)]
        [Definition(NetworkAddressTypeKeys.LonTalkMulticastKey)]
        [Definition(NetworkAddressTypeKeys.LonTalkNeuronIdKey)]
        [Definition(NetworkAddressTypeKeys.BroadcastKey)]
        [Definition(NetworkAddressTypeKeys.IPv4Key)]
        public static readonly PropertyDefinitionBase<ushort> NetworkProperty = PropertyDefinitions.DefineSimple<ushort>("Bacnet.NetworkAddress.Network", 0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        /// <summary>
        /// A 64-bit value copied unchanged into the Ethernet address.
        /// </summary>
        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.EthernetKey)]
        public static readonly PropertyDefinitionBase<ulong> MacAddressProperty = PropertyDefinitions.DefineSimple("Bacnet.NetworkAddress.MacAddress", (ulong)0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.ArcnetKey)]
        [Definition(NetworkAddressTypeKeys.MasterSlaveKey)]
        public static readonly PropertyDefinitionBase<byte> SlaveAddressProperty = PropertyDefinitions.DefineSimple("Bacnet.NetworkAddress.SlaveAddress", (byte)0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        /// <summary>
        /// Serves three LonTalk forms in different roles: octet 1 for unicast, octet 2 for domain
        /// broadcast, and its own Subnet field for neuron id.
        /// </summary>
        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.LonTalkDomainBroadcastKey)]
        [Definition(NetworkAddressTypeKeys.LonTalkUnicastKey)]
        [Definition(NetworkAddressTypeKeys.LonTalkNeuronIdKey)]
        public static readonly PropertyDefinitionBase<byte> SubnetProperty = PropertyDefinitions.DefineSimple("Bacnet.NetworkAddress.Subnet", (byte)0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.LonTalkMulticastKey)]
        public static readonly PropertyDefinitionBase<byte> GroupProperty = PropertyDefinitions.DefineSimple("Bacnet.NetworkAddress.Group", (byte)0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.LonTalkUnicastKey)]
        public static readonly PropertyDefinitionBase<byte> NodeProperty = PropertyDefinitions.DefineSimple("Bacnet.NetworkAddress.Node", (byte)0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.LonTalkNeuronIdKey)]
        public static readonly PropertyDefinitionBase<ulong> NeuronIdProperty = PropertyDefinitions.DefineSimple("Bacnet.NetworkAddress.NeuronId", (ulong)0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        /// <summary>
        /// Kept as text with a null default. It is parsed only in GetAddressForDevice, so a
        /// malformed entry surfaces there as a FormatException.
        /// </summary>
        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.IPv4Key)]
        public static readonly PropertyDefinitionBase<string> IPAddressProperty = PropertyDefinitions.DefineSimple<string>("Bacnet.NetworkAddress.IPAddress", null, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        /// <summary>
        /// Used only for IPv4, where it is copied unchanged beside the packed address.
        /// </summary>
        [ItemDefinition]
        [Definition(NetworkAddressTypeKeys.IPv4Key)]
        public static readonly PropertyDefinitionBase<ushort> PortProperty = PropertyDefinitions.DefineSimple<ushort>("Bacnet.NetworkAddress.Port", 0, null, PropertyFlags.Visible | PropertyFlags.Editable | PropertyFlags.Browsable);

        #endregion Universal

        #endregion Properties
    }
}
