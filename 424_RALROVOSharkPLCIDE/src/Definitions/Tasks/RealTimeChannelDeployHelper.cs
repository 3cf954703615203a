using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Written from its callers (the real-time client drivers' deploy classes of 424 and of the hardware
    /// modules, which derive from it, and the channel-id generators, deploy tasks and grid rules that call its static
    /// helpers), as its sibling ServerDeployHelper does for the server drivers. It holds the controller's channels,
    /// devices, groups and data points of one link/communication protocol pair (RealTimeChannelDeployStructuresContainer)
    /// and builds their image parts: a serial channel section per serial channel, one TCP/UDP endpoint and driver
    /// section per distinct device endpoint (devices at the same endpoint share the driver), and a variable group per
    /// group item with the addresses the subclass creates for its group and data points.
    /// </summary>
    public abstract class RealTimeChannelDeployHelper
    {
        /// <summary>
        /// Results of TryTransformU32ByteOrder.
        /// </summary>
        public enum ByteOrderParserResult
        {
            Success,
            NegativeValue,
            InvalidLength,
            IndexTooHigh,
        }

        #region Safe protected fields

        protected RealTimeChannelDeployStructuresContainer m_StructuresContainer;
        protected DeployTaskParameters m_DeployParams;

        /// <summary>
        /// Set by drivers whose groups are deployed even without data points (a group may itself be a request).
        /// </summary>
        protected bool m_DontRemoveEmptyGroups;

        /// <summary>
        /// The order of a channel's variable groups, set by drivers that read them in a given order (323's M-Bus: by
        /// meter address, then telegram); null keeps the device order.
        /// </summary>
        protected Comparison<VariableGroup> m_GroupsComparison;

        #endregion (Safe protected fields)

        protected RealTimeChannelDeployHelper(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams)
        {
            m_StructuresContainer = RealTimeChannelDeployStructuresContainer.FillUpDeployContainer(linkProtocol, communicationProtocol, deployParams.Controller);
            m_DeployParams = deployParams;
        }

        public abstract ChannelSection[] Deploy();

        protected abstract GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints);

        protected abstract VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup);

        /// <summary>
        /// The driver section of one endpoint; drivers reached through DeployCallbackDevice override it.
        /// </summary>
        protected virtual DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
        {
            return null;
        }

        /// <summary>
        /// The endpoint a device is reached at; by default its TCP/UDP link parameters.
        /// </summary>
        protected virtual void GetDeviceEndpoint(DeployTaskParameters deployParams, Item device, bool forceDns,
            out EndPoint endPoint, out ushort localPort, out bool ssl, out bool certificateValidation)
        {
            GetDeviceEndpointSimple(deployParams, device, forceDns, out endPoint, out localPort, out ssl, out certificateValidation);
        }

        #region Channels, endpoints and groups

        /// <summary>
        /// The serial channel section of a serial channel, its port claimed on the controller; null (an error
        /// emitted) when the port is already used.
        /// </summary>
        protected SerialChannelSection DeploySerialPortChannel(Item channel)
        {
            var serialParams = GetSerialPortParameters(m_DeployParams, channel);
            if (!ControllerProperties.HwResources.Get(m_DeployParams.Controller)
                .TryToAlloc(HwResourceType.SerialPort, "serial:" + serialParams.CommPortNumber, new Item[] { m_DeployParams.Controller, channel }))
            {
                DeployTask.EmitError(m_DeployParams.Controller, new Item[] { m_DeployParams.Controller, channel },
                    SH.Format(GT._("Port number {0} already used, please select other port"), serialParams.CommPortNumber));
                m_DeployParams.ContainsError = true;
                return null;
            }

            var section = new SerialChannelSection(m_DeployParams.Image, Hw.Base.DeployDefinitions.ExecutableImageRealTimeSerialChannelSectionVersion,
                serialParams, GetStringFNV1Hash32(channel.GetName()));
            PrepareParameterMappingForSerialPort(section.ParametersMapping, m_DeployParams, channel);
            return section;
        }

        /// <summary>
        /// Deploys a device reached over TCP/UDP: one endpoint and driver section per distinct endpoint of the
        /// channel (devices resolving to a recorded endpoint share its driver). The telegram duration and pause
        /// of the endpoint are read from the protocol through the given properties; null keeps the endpoint's
        /// defaults. A client driver gets the device's variable groups; an integration driver's caller puts them
        /// under its integration device. Returns null when the device has no endpoint.
        /// </summary>
        protected DriverSection DeployCallbackDevice(Protocol communicationProtocol,
            PropertyDefinitionBase<TimeSpan> maxTelegramDurationProperty, PropertyDefinitionBase<TimeSpan> pauseBetweenTelegramsProperty,
            ChannelSection channelSection, Dictionary<EndPoint, DriverSection> addressDictionary, Item device)
        {
            var channel = ((TreeModel)device).Parent as Item;
            GetDeviceEndpoint(m_DeployParams, device, false, out var endPoint, out var localPort, out var ssl, out var certificateValidation);
            if (endPoint == null)
                return null;

            if (!addressDictionary.TryGetValue(endPoint, out var driverSection))
            {
                m_StructuresContainer.ChannelAttributes.TryGetValue(channel, out var channelAttributes);
                var integrationMode = communicationProtocol != null && Protocol.IntegrationDriverModeProperty.Get(communicationProtocol);
                driverSection = DriverFactory(m_DeployParams.Image,
                    GetAttributeFqName(channelAttributes, DataPointAttributeRole.Error),
                    GetAttributeFqName(channelAttributes, DataPointAttributeRole.PriorityRefresh),
                    integrationMode);

                var timeout = TimeSpan.FromSeconds(4);
                var pause = TimeSpan.Zero;
                if (communicationProtocol != null && maxTelegramDurationProperty != null)
                    timeout = maxTelegramDurationProperty.Get(communicationProtocol);
                if (communicationProtocol != null && pauseBetweenTelegramsProperty != null)
                    pause = pauseBetweenTelegramsProperty.Get(communicationProtocol);

                var channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(device);
                var endpoint = CreateTcpUdpEndpoint(channelSection, endPoint, localPort, timeout, pause, channelId, driverSection, ssl, certificateValidation);
                endpoint.ParametersMapping.Add(0, m_DeployParams.GetParameterFileId(device, "Ipv4", OemKeyDataType.IP4));
                endpoint.ParametersMapping.Add(1, m_DeployParams.GetParameterFileId(device, "Port", OemKeyDataType.UInt16));
                if (endpoint is TcpUdpDnsEndPoint)
                    endpoint.ParametersMapping.Add(2, m_DeployParams.GetParameterFileId(device, "Host", OemKeyDataType.IP4));

                if (channelSection is TcpChannelSection tcpSection)
                    tcpSection.AddEndpoints(new[] { endpoint });
                else if (channelSection is UdpChannelSection udpSection)
                    udpSection.AddEndpoints(new[] { endpoint });

                addressDictionary.Add(endPoint, driverSection);
            }

            if (driverSection is ClientDriverSection clientDriver)
                clientDriver.AddVariableGroups(GetDeviceVariableGroups(device, clientDriver));

            return driverSection;
        }

        /// <summary>
        /// The variable groups of every deployed device of a channel, in device order or m_GroupsComparison's.
        /// </summary>
        protected List<VariableGroup> GetChannelVariableGroups(Item channel, ClientDriverSectionBase driverSection)
        {
            var result = new List<VariableGroup>();
            if (m_StructuresContainer.Devices.TryGetValue(channel, out var devices))
            {
                foreach (var device in devices)
                    result.AddRange(GetDeviceVariableGroups(device, driverSection));
            }
            if (m_GroupsComparison != null)
                result.Sort(m_GroupsComparison);
            return result;
        }

        /// <summary>
        /// One variable group per group item of the device: read-only groups refresh at the group's interval,
        /// write-only groups write at it (only changes when the group parameters say so); the group's Error,
        /// Timestamp, CommunicationBlock and ForceComm attribute points are its status variables. A group whose
        /// data points give no address is left out unless m_DontRemoveEmptyGroups is set.
        /// </summary>
        protected List<VariableGroup> GetDeviceVariableGroups(Item device, ClientDriverSectionBase driverSection)
        {
            var result = new List<VariableGroup>();
            var channel = ((TreeModel)device).Parent as Item;
            if (!m_StructuresContainer.Groups.TryGetValue(device, out var groups))
                return result;

            foreach (var group in groups)
            {
                m_StructuresContainer.GroupAttributes.TryGetValue(group, out var attributes);
                var commError = GetAttributeFqName(attributes, DataPointAttributeRole.Error);
                var commTimestamp = GetAttributeFqName(attributes, DataPointAttributeRole.Timestamp);
                var commBlock = GetAttributeFqName(attributes, DataPointAttributeRole.CommunicationBlock);
                var forceComm = GetAttributeFqName(attributes, DataPointAttributeRole.ForceComm);
                var interval = DataPointProperties.IntervalProperty.Get(group);

                VariableGroup variableGroup;
                if (DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.WriteOnly)
                {
                    var groupParameters = DataPointProperties.GroupParameters.Get(group);
                    var changesOnly = groupParameters != null && GroupParameters.ChangesOnlyProperty.Get(groupParameters);
                    variableGroup = new WriteOnlyVariableGroup(driverSection, interval, changesOnly, commError, commTimestamp, commBlock, forceComm)
                    {
                        DoLogicalOrOverlapped = groupParameters != null && GroupParameters.DoLogicalOrOverlapped.Get(groupParameters),
                    };
                }
                else
                {
                    variableGroup = new ReadOnlyVariableGroup(driverSection, interval, commError, commTimestamp, commBlock, forceComm);
                }

                m_StructuresContainer.DataPoints.TryGetValue(group, out var dataPoints);
                dataPoints = dataPoints ?? new Item[0];
                var addresses = dataPoints.Select(dataPoint => CreateVariableAddress(dataPoint, group, device, channel, variableGroup))
                    .Where(address => address != null).ToArray();
                if (addresses.Length == 0 && !m_DontRemoveEmptyGroups)
                    continue;

                variableGroup.GroupAddress = CreateGroupAddress(group, device, channel, variableGroup, dataPoints);
                variableGroup.AddVariables(addresses);
                result.Add(variableGroup);
            }
            return result;
        }

        #endregion

        #region Static helpers

        /// <summary>
        /// FNV-1 32-bit hash of a name (channel ids made from channel and device names).
        /// </summary>
        public static uint GetStringFNV1Hash32(string name)
        {
            return ProtocolParser.GetStringFNV1Hash32(name);
        }

        /// <summary>
        /// The hardware variable of a data point: its channel, device and point names in the HW_hidden namespace,
        /// the name the deploy check binds it under (DataPointBinding.HwVariableFullName).
        /// </summary>
        public static FqNameAndOffset CreateVariableFqNameAndOffset(Item dataPoint, uint offset = 0)
        {
            var device = ((TreeModel)dataPoint).Parent as Item;
            var channel = ((TreeModel)device).Parent as Item;
            return CreateVariableFqNameAndOffset(channel, device, dataPoint, offset);
        }

        public static FqNameAndOffset CreateVariableFqNameAndOffset(Item channel, Item device, Item dataPoint, uint offset)
        {
            return new FqNameAndOffset(DeployDefinitions.GetFqVariableName("HW_hidden", channel.GetName(), device.GetName(), dataPoint.GetName()), offset);
        }

        /// <summary>
        /// The hardware variable of the attribute point of a role; empty when the channel or group has none.
        /// </summary>
        public static string GetChannelAttributeFullName(Dictionary<DataPointAttributeRole, Item> attributes, DataPointAttributeRole role)
        {
            if (attributes == null || !attributes.TryGetValue(role, out var dataPoint) || dataPoint == null)
                return "";
            return CreateVariableFqNameAndOffset(dataPoint).VariableFqName;
        }

        /// <summary>
        /// The hardware variable of the attribute point of a role among the given points (a device's children); empty
        /// when there are none or none has the role.
        /// </summary>
        public static string GetChannelAttributeFullName(IEnumerable<Item> dataPoints, DataPointAttributeRole role)
        {
            var dataPoint = dataPoints?.FirstOrDefault(x => x.IsItem("datapoint")
                && DataPointProperties.RoleProperty.Get(x) == DataPointRole.Attribute
                && DataPointProperties.AttributeRoleProperty.Get(x) == role);
            return dataPoint == null ? "" : CreateVariableFqNameAndOffset(dataPoint).VariableFqName;
        }

        public static FqNameAndOffset GetAttributeFqName(Dictionary<DataPointAttributeRole, Item> attributes, DataPointAttributeRole role)
        {
            return new FqNameAndOffset(GetChannelAttributeFullName(attributes, role), 0);
        }

        /// <summary>
        /// The serial port settings of a serial channel's link protocol.
        /// </summary>
        public static SerialPortParameters GetSerialPortParameters(DeployTaskParameters deployParams, Item channel)
        {
            var link = ChannelProperties.LinkProtocol.Get(channel);
            return new SerialPortParameters(
                SerialLineLinkProtocol.ComPortProperty.Get(link),
                (uint)SerialLineLinkProtocol.BaudRateProperty.Get(link),
                SerialLineLinkProtocol.DataBitsProperty.Get(link),
                SerialLineLinkProtocol.ParityProperty.Get(link),
                SerialLineLinkProtocol.StopBitsProperty.Get(link),
                SerialLineLinkProtocol.ModeProperty.Get(link),
                SerialLineLinkProtocol.FlowControlProperty.Get(link));
        }

        /// <summary>
        /// The serial channel's settings the parameter file may override, under the keys the alarm GSM channel
        /// gives its serial port (0x20 port, 0x21 baud rate, 0x22 data bits, 0x23 parity, 0x24 stop bits).
        /// </summary>
        public static void PrepareParameterMappingForSerialPort(OemParametersMapping mapping, DeployTaskParameters deployParams, Item channel)
        {
            mapping.Add(0x20, deployParams.GetParameterFileId(channel, "ComPort", OemKeyDataType.SignedInteger32));
            mapping.Add(0x21, deployParams.GetParameterFileId(channel, "Baudrate", OemKeyDataType.SignedInteger32));
            mapping.Add(0x22, deployParams.GetParameterFileId(channel, "Databits", OemKeyDataType.SignedInteger32));
            mapping.Add(0x23, deployParams.GetParameterFileId(channel, "Parity", OemKeyDataType.SignedInteger32));
            mapping.Add(0x24, deployParams.GetParameterFileId(channel, "Stopbits", OemKeyDataType.SignedInteger32));
        }

        /// <summary>
        /// The endpoint of a device from its TCP or UDP link parameters: an address gives an IP endpoint, a host
        /// name (or forceDns) a DNS endpoint; the local port is the UDP link's. With deploy parameters, a device
        /// without such parameters or with port 0 is reported as an error; without them (channel ids) it only has
        /// no endpoint.
        /// </summary>
        public static void GetDeviceEndpointSimple(DeployTaskParameters deployParams, Item device, bool forceDns,
            out EndPoint endPoint, out ushort localPort, out bool ssl, out bool certificateValidation)
        {
            endPoint = null;
            localPort = 0;
            ssl = false;
            certificateValidation = false;

            string host = null;
            uint port = 0;
            var linkParameters = DeviceProperties.DeviceLinkParameters.Get(device);
            if (linkParameters is DeviceTcpLinkParameters tcp)
            {
                host = DeviceTcpLinkParameters.DeviceIpAddressProperty.Get(tcp);
                port = DeviceTcpLinkParameters.DevicePortProperty.Get(tcp);
                ssl = DeviceTcpLinkParameters.UseSslProperty.Get(tcp);
                certificateValidation = DeviceTcpLinkParameters.ValidateCertificateProperty.Get(tcp);
            }
            else if (linkParameters is DeviceUdpLinkParameters udp)
            {
                host = DeviceUdpLinkParameters.DeviceIpAddressProperty.Get(udp);
                port = DeviceUdpLinkParameters.DevicePortProperty.Get(udp);
                localPort = (ushort)DeviceUdpLinkParameters.DeviceLocalPortProperty.Get(udp);
            }

            if (string.IsNullOrWhiteSpace(host) || port == 0 || port > ushort.MaxValue)
            {
                if (deployParams != null)
                {
                    DeployTask.EmitError(deployParams.Controller, new[] { ((TreeModel)device).Parent as Item, device }, GT._("Invalid device address or port"));
                    deployParams.ContainsError = true;
                }
                return;
            }

            if (!forceDns && IPAddress.TryParse(host, out var address))
                endPoint = new IPEndPoint(address, (int)port);
            else
                endPoint = new DnsEndPoint(host, (int)port);
        }

        /// <summary>
        /// The image endpoint of an IP or DNS endpoint with its driver section.
        /// </summary>
        public static TcpUdpEndPoint CreateTcpUdpEndpoint(ChannelSection channelSection, EndPoint endPoint, ushort localPort,
            TimeSpan timeout, TimeSpan pauseBetweenTelegrams, uint channelId, DriverSection driverSection,
            bool useSsl = false, bool certificateValidation = false)
        {
            switch (endPoint)
            {
                case IPEndPoint ip:
                    return new TcpUdpIPEndPoint(channelSection, channelId)
                    {
                        IPAddress = ip.Address, Port = (ushort)ip.Port, LocalPort = localPort, Timeout = timeout,
                        PauseBetweenTlgs = pauseBetweenTelegrams, UseSsl = useSsl, CertificateValidation = certificateValidation,
                        DriverSection = driverSection,
                    };
                case DnsEndPoint dns:
                    return new TcpUdpDnsEndPoint(channelSection, channelId)
                    {
                        Hostname = dns.Host, Port = (ushort)dns.Port, LocalPort = localPort, Timeout = timeout,
                        PauseBetweenTlgs = pauseBetweenTelegrams, UseSsl = useSsl, CertificateValidation = certificateValidation,
                        DriverSection = driverSection,
                    };
                default:
                    throw new ArgumentException("Invalid endpoint type");
            }
        }

        /// <summary>
        /// A byte order as the data points store it: one decimal digit per source byte, each the 1-based position the
        /// byte goes to (as ConversionUtils.ReorderBytes reads it: 4321 reverses four bytes; 0 keeps the order).
        /// Gives, for each of the 8 output bytes, the 0-based source byte it takes (RawParser.EmptyOrderIndex past
        /// byteCount); throws ArgumentException for an order that does not fit byteCount.
        /// </summary>
        public static byte[] TransformByteOrder(int byteOrder, int byteCount)
        {
            if (TryTransformU32ByteOrder(byteOrder, byteCount, out var packed) != ByteOrderParserResult.Success)
                throw new ArgumentException(SH.Format(GT._("Invalid byte order {0} for {1} bytes"), byteOrder, byteCount));

            var result = new byte[8];
            RawParser.GetPartOrder(result.AsSpan(0, byteCount), packed);
            for (var i = byteCount; i < result.Length; i++)
                result[i] = RawParser.EmptyOrderIndex;
            return result;
        }

        /// <summary>
        /// Checks a byte order (see TransformByteOrder) against byteCount (1..8) and packs it as the image's parsers
        /// read it (PackedOrder): nibble j is the source byte of output byte j, the unused nibbles 8.
        /// </summary>
        public static ByteOrderParserResult TryTransformU32ByteOrder(int byteOrder, int byteCount, out uint result)
        {
            result = 0;
            if (byteOrder < 0)
                return ByteOrderParserResult.NegativeValue;
            if (byteCount < 1 || byteCount > 8)
                return ByteOrderParserResult.InvalidLength;

            // The data points' default 12345678 (and e.g. 87654321) serves every size: the digits above byteCount
            // are passed over, so a 2-byte value takes 12 (or 21) from it.
            var digits = byteOrder == 0
                ? Enumerable.Range(1, byteCount).ToArray()
                : byteOrder.ToString(System.Globalization.CultureInfo.InvariantCulture).Select(c => c - '0').Where(d => d == 0 || d > 8 || d <= byteCount).ToArray();
            if (digits.Length != byteCount)
                return ByteOrderParserResult.InvalidLength;
            if (digits.Any(d => d < 1 || d > byteCount) || digits.Distinct().Count() != digits.Length)
                return ByteOrderParserResult.IndexTooHigh;

            result = 0x88888888u;
            for (var source = 0; source < digits.Length; source++)
            {
                var output = digits[source] - 1;
                result = (result & ~(0xFu << (4 * output))) | ((uint)source << (4 * output));
            }
            return ByteOrderParserResult.Success;
        }

        #endregion
    }
}
