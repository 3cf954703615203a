/*
 * Builds the SimpleParser part of the real-time communications image during deploy. It makes one
 * channel section per configured channel for each link, serial, TCP and UDP, and appends these to
 * the image's channel list. SetupSimpleParser creates one SimpleParserDeploy for each link
 * protocol, and Deploy sends it to the matching per-link routine. The base helper's hooks then
 * fill in the driver section, the group addresses and the variable addresses. Problems found in
 * the settings are reported against the controller, channel, device or data point and set
 * ContainsError, and in most cases deploy carries on so that every problem is reported in one run.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class SetupImage
    {
        #region SimpleParser

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupSimpleParser(DeployTaskParameters deployParams)
        {
            // The outer catch handles any exception other than the channel setup exception. It
            // reports it through EmitTrace rather than EmitError, and still marks the deploy as
            // failed.
            try
            {
                //SERIAL
                try
                {
                    // Each link protocol has its own try block, so a setup exception on the serial
                    // link still lets TCP and UDP be deployed. The exception stops only the rest
                    // of that one link's channels, because AddRange never runs for it.
                    SimpleParserDeploy simpleParserDeploy = new SimpleParserDeploy(SerialLineLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(simpleParserDeploy.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, string.Format(GT._("SimpleParser(serial) deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }

                //TCP
                try
                {
                    SimpleParserDeploy simpleParserDeploy = new SimpleParserDeploy(TcpLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(simpleParserDeploy.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, string.Format(GT._("SimpleParser(TCP) deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }

                //UDP
                try
                {
                    SimpleParserDeploy simpleParserDeploy = new SimpleParserDeploy(UdpLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(simpleParserDeploy.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, string.Format(GT._("SimpleParser(UDP) deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, string.Format(GT._("SimpleParser deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }

        }

        /// <summary>
        /// The base helper supplies m_StructuresContainer, m_DeployParams and the shared device and
        /// serial-port routines. This class overrides DriverFactory, CreateGroupAddress and
        /// CreateVariableAddress, which are base-class hooks, and Deploy.
        /// </summary>
        internal class SimpleParserDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Chooses the branch in Deploy. It is compared with == against the three link protocol
            /// keys.
            /// </summary>
            Protocol m_LinkProtocol;

            /// <summary>
            /// The base helper gets the link protocol together with SimpleParserProtocol.Key, so it
            /// works on this protocol's channels over the chosen link.
            /// </summary>
            public SimpleParserDeploy(Protocol linkProtocol, DeployTaskParameters deployParams) : base(linkProtocol, SimpleParserProtocol.Key, deployParams)
            {                
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Each channel in the container gets a section, including channels with no devices,
            /// which get an empty one. Only devices whose role is Data are deployed into it.
            /// </summary>
            ChannelSection[] DeployTcp()
            {
                List<ChannelSection> result = new List<ChannelSection>();

                // Maps each endpoint already seen to its driver section, so devices that share an
                // endpoint on one channel share one driver section.
                Dictionary<System.Net.EndPoint, DriverSection> processedEndPoints = new Dictionary<System.Net.EndPoint, DriverSection>();

                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    // The channel id comes from the current hardware channel id generator for this
                    // channel.
                    TcpChannelSection tcpChannel = new TcpChannelSection(m_DeployParams.Image, 3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                // If the endpoint was seen earlier on this channel, only the
                                // variable groups are added. The protocol checks and the command
                                // table are built when the endpoint is first met (DriverFactory),
                                // its endpoint with a 4 second timeout and the device's channel id.
                                m_Channel = channel;
                                // DriverFactory has no channel parameter and reads m_Channel
                                // instead. That field must therefore be set before every call to
                                // DeployCallbackDevice.
                                DeployCallbackDevice(ChannelProperties.CommunicationProtocol.Get(channel), null, null, tcpChannel, processedEndPoints, device);
                            }
                        }
                    }
                    // Endpoints are de-duplicated only within a channel. Clearing here gives the
                    // same endpoint on the next channel its own driver section.
                    processedEndPoints.Clear();
                    result.Add(tcpChannel);
                }

                return result.ToArray();
            }

            /// <summary>
            /// The channel whose TCP or UDP endpoints DeployTcp or DeployUdp is deploying.
            /// </summary>
            Item m_Channel;

            /// <summary>
            /// The driver section of a new endpoint of the channel at hand: the channel's CRC and
            /// command checks, then its command table.
            /// </summary>
            protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
            {
                // Set by DeployTcp or DeployUdp just before the device callback. A stale value
                // would build the table for the wrong channel.
                Item channel = m_Channel;
                var protoDefinitions = (SimpleParserProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

                SimpleParserCommand[] commandDefinitions = SimpleParserProtocol.DefinitionsProperty.Get(protoDefinitions);

                // Groups the Initialization commands by Order and counts them separately. If two
                // commands share an Order, there are fewer groups than commands: orders 1, 2, 2
                // give 2 groups against 3 commands, and an error is raised.
                var commandGroups = from x in commandDefinitions where x.Type == SimpleParserCommandType.Initialization group x by x.Order;
                var commandCnt = from x in commandDefinitions where x.Type == SimpleParserCommandType.Initialization select x;
                if (commandGroups.Count() != commandCnt.Count())
                {
                    // The error is only reported, and the driver section is still created below.
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel }, GT._("Channel has invalid order of initialization commands"));
                }

                // The channel's error data point is passed as the station address, and its
                // priority-refresh data point as the ack address. DeploySerial uses the same
                // mapping.
                return CreateSection(channel, image, fqChannelErrorName, fqChannelPrioRefreshName);
            }

            /// <summary>
            /// The driver section of a channel: its CRC (only none is accepted: another is reported, but
            /// still passed to the section), its mode and its command table.
            /// </summary>
            SimpleParserSection CreateSection(Item channel, SharkExecutableImage image, FqNameAndOffset stationAddress, FqNameAndOffset ackAddress)
            {
                // The channel's protocol settings must be a SimpleParserProtocol, because the cast
                // throws otherwise.
                var protoDefinitions = (SimpleParserProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

                var crcAlg = SimpleParserProtocol.CrcAlgorithmProperty.Get(protoDefinitions);
                if (crcAlg != RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser.SimpleParserCrc.None)
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel }, GT._("Unsupported CRC algorithm"));
                }

                // The protocol mode and the command list are both read from the same protocol
                // settings object as the CRC.
                var simpleParserMode = SimpleParserProtocol.ProtocolModeProperty.Get(protoDefinitions);
                SimpleParserCommand[] commandDefinitions = SimpleParserProtocol.DefinitionsProperty.Get(protoDefinitions);

                var cds = new SimpleParserSection(image, stationAddress, ackAddress, 2 /*c_ValidityMask1*/)
                {
                    CrcAlgorithm = crcAlg,
                    Mode = simpleParserMode
                };

                // Every command is copied in its configured order, with Order converted to int.
                // Command indices in CreateGroupAddress refer to positions in this list.
                for (int i = 0; i < commandDefinitions.Length; i++)
                {
                    SimpleParserCommandDefinition cd = new SimpleParserCommandDefinition()
                    {
                        Type = commandDefinitions[i].Type,
                        Command = commandDefinitions[i].Command,
                        Order = (int)commandDefinitions[i].Order,
                        ExpectedResponse = commandDefinitions[i].ExpectedResponse,
                        LengthOffset = commandDefinitions[i].LengthOffset
                    };

                    // A response longer than 100 characters is reported, but the command is still
                    // added. For example, a 101-character response gives an error plus a table
                    // entry.
                    if (cd.ExpectedResponse.Length > 100)
                    {
                        m_DeployParams.ContainsError = true;
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel }, SH.Format(GT._("Expected response for command '{0}' too length - maximal length 100 characters"), cd.Command));
                    }

                    cds.Commands.Add(cd);
                }
                return cds;
            }

            /// <summary>
            /// Same flow as DeployTcp, but builds UdpChannelSection objects and de-duplicates per
            /// channel on IP endpoints.
            /// </summary>
            ChannelSection[] DeployUdp()
            {
                List<ChannelSection> result = new List<ChannelSection>();

                Dictionary<System.Net.EndPoint, DriverSection> processedIpAddreses = new Dictionary<System.Net.EndPoint, DriverSection>();

                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    // The channel id comes from the same generator as for TCP channels.
                    UdpChannelSection udpChannel = new UdpChannelSection(m_DeployParams.Image, 3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {

                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                // As DeployTcp, with UDP endpoints.
                                m_Channel = channel;
                                DeployCallbackDevice(ChannelProperties.CommunicationProtocol.Get(channel), null, null, udpChannel, processedIpAddreses, device);
                            }
                        }
                    }
                    // Cleared for each channel, for the same reason as in DeployTcp.
                    processedIpAddreses.Clear();
                    result.Add(udpChannel);
                }

                return result.ToArray();
            }

            /// <summary>
            /// Serial channels get exactly one driver section each, built directly by CreateSection
            /// rather than through the device callback. Their variable groups are attached straight
            /// from the channel.
            /// </summary>
            public ChannelSection[] DeploySerial()
            {
                List<ChannelSection> result = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    // Port resources are keyed as "serial:" followed by the port number. A second
                    // channel on the same port fails here (reported) and gets no section. The
                    // channel id is the FNV-1 32-bit hash of the channel name, so renaming a
                    // channel changes its id.
                    SerialChannelSection cs = DeploySerialPortChannel(channel);
                    // A null section means the port could not be set up. That channel is skipped,
                    // and the error has already been reported.
                    if (cs != null)
                    {

                        // Looks up the full names of the channel's Error and PriorityRefresh
                        // attribute data points. These become the station and ack addresses at
                        // offset 0.
                        string stationAddrFullName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        string ackAddrFullName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                        cs.ClientDriverSection = CreateSection(channel, m_DeployParams.Image,
                            new FqNameAndOffset(stationAddrFullName, 0), new FqNameAndOffset(ackAddrFullName, 0));

                        // Variable groups are built against the new driver section and added only
                        // after the section is assigned. The group and variable hooks below run
                        // for each data point in them.
                        cs.ClientDriverSection.AddVariableGroups(GetChannelVariableGroups(channel, cs.ClientDriverSection));
                        result.Add(cs);
                    }
                }
                return result.ToArray();
            }

            /// <summary>
            /// Returns null for any link protocol other than serial, TCP or UDP.
            /// </summary>
            public override ChannelSection[] Deploy()
            {                
                if (m_LinkProtocol == SerialLineLinkProtocol.Key)
                    return DeploySerial();
                if (m_LinkProtocol == TcpLinkProtocol.Key)
                    return DeployTcp();
                if (m_LinkProtocol == UdpLinkProtocol.Key)
                    return DeployUdp();
                return null;
            }

            /// <summary>
            /// Builds the group address from three places: the device's key settings, the group's
            /// command index, the listen-only flag, and four group key values.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                SimpleParserGroupParameters groupParams = (SimpleParserGroupParameters)DataPointProperties.GroupParameters.Get(group);
                SimpleParserDeviceParameters deviceParams = (SimpleParserDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                SimpleParserProtocol protocolParams = (SimpleParserProtocol)ChannelProperties.CommunicationProtocol.Get(channel);
                SimpleParserCommand[] commandDefinitions = SimpleParserProtocol.DefinitionsProperty.Get(protocolParams);
                
                // The key count is read from the device parameters. The command index and the
                // listen-only flag are read from the group parameters.
                UInt32 keysCnt = SimpleParserDeviceParameters.KeysCountProperty.Get(deviceParams);
                UInt32 cmdIdx = SimpleParserGroupParameters.CommandIndexProperty.Get(groupParams);
                bool listen = SimpleParserGroupParameters.OnlyListenProperty.Get(groupParams);
                
                string keyValue = SimpleParserDeviceParameters.KeyValueProperty.Get(deviceParams);
                string key1Value = SimpleParserGroupParameters.Key1ValueProperty.Get(groupParams);
                string key2Value = SimpleParserGroupParameters.Key2ValueProperty.Get(groupParams);
                string key3Value = SimpleParserGroupParameters.Key3ValueProperty.Get(groupParams);
                string key4Value = SimpleParserGroupParameters.Key4ValueProperty.Get(groupParams);
                // Always holds five strings: the device key first, then group keys 1 to 4,
                // whatever the key count.
                string[] keys = new string[] { keyValue, key1Value, key2Value, key3Value, key4Value };
                
                // A count above 4 gives a warning, not an error, and is clamped. For example, a
                // count of 6 becomes 4.
                if (keysCnt > 4)
                {
                    DeployTask.EmitWarning(m_DeployParams.Controller, new Item[] { channel, device, group }, GT._("Maximal number of keys for this channel is four"));
                    keysCnt = 4;
                }
                // The index must point into the channel's command list, and that command must be
                // Read or Write. Initialization and other types are rejected.
                if (cmdIdx >= commandDefinitions.Length)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, group }, GT._("Selected command for group is invalid"));
                    m_DeployParams.ContainsError = true;
                }
                else if (commandDefinitions[cmdIdx].Type != SimpleParserCommandType.Read && commandDefinitions[cmdIdx].Type != SimpleParserCommandType.Write)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, group }, GT._("Selected command's type have to be read or write"));
                    m_DeployParams.ContainsError = true;
                }    


                // The count passed is the key count plus one, so a clamped 4 becomes 5. The group
                // address is returned even after an error, with cmdIdx cast to byte.
                return new SimpleParserGroupAddress(variableGroup, (byte)(keysCnt+1), (byte)cmdIdx, listen, keys);
            }

            /// <summary>
            /// Builds the variable address for one data point. Its type comes from the assigned ST
            /// elementary type, and its parsing comes from the point's parser type: String uses a
            /// format string, and Binary uses offsets and byte order.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                SimpleParserDeviceParameters deviceParams = (SimpleParserDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                UInt32 keysCnt = SimpleParserDeviceParameters.KeysCountProperty.Get(deviceParams);

                // The data point's fully qualified name is built with offset 0.
                var fqAndOffset = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);

                var pointParams = (SimpleParserDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                var groupParams = (SimpleParserGroupParameters)DataPointProperties.GroupParameters.Get(group);
                var groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                string[] mappedfqNames = null;
                // Write-only points take the reverse user-mapped names, and read-only points take
                // the forward ones. Any other group type leaves mappedfqNames null.
                if (groupType == GroupTypeEnum.WriteOnly)
                {
                    // Takes the first binding whose key is this data point.
                    mappedfqNames = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.RevUserMappedVariableFqNames).First();
                }
                if (groupType == GroupTypeEnum.ReadOnly)
                {
                    mappedfqNames = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.FwdUserMappedVariableFqNames).First();
                }

                LibraryElementReference typeReference = DataPointProperties.TypeProperty.Get(dataPoint);

                // A missing or non-elementary type is reported, and null is returned instead of an
                // address.
                if (typeReference == null || !(typeReference.Element is ElementaryType))
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { dataPoint }, GT._("Unknown or invalid assigned ST type"));
                    return null;
                }

                LibraryElement dataPointType = typeReference.Element;

                // The size is in bits, so a 32-bit type gives a byteCount of 4. Signedness is
                // passed on to the binary parameters.
                bool signed = BackendHelpers.IsTypeSigned(dataPointType as ElementaryType);
                int size = BackendHelpers.GetTypeSize(dataPointType as ElementaryType);
                int byteCount = size / 8;

                IOBinaryParsingBaseParameters.VariableType dataPointValueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

                VariableParserType varDataType = SimpleParserDataPointParameters.VariableParserTypeProperty.Get(pointParams);
                

                // The VM uid of the built-in type is stored in the address as a byte.
                BuiltInTypeVmUids? t = VmHelpers.GetBuiltInTypeUid(typeReference);

                // Created with 0 and an empty array. The switch then fills in the parser-specific
                // parts.
                var variableAddress = new SimpleParserVariableAddress(variableGroup, fqAndOffset,
                    mappedfqNames, (byte)t.Value, varDataType, 0, new string[] { });

                // Empty by default. Only String sets a format string.
                variableAddress.FormatString = "";

                switch (varDataType)
                {
                    case VariableParserType.String:
                        {
                            string fmtString = "";
                            fmtString = SimpleParserDataPointParameters.FormatStringProperty.Get(pointParams);

                            //format_string: group_number(6-16)[,hex/bin/oct]
                            string fmtStringToCheck = fmtString;
                            // A null or empty format string is an error, and the address keeps the
                            // empty string.
                            if (fmtStringToCheck != null && fmtStringToCheck != "")
                            {
                                // With a comma, the text after it must be hex, bin or oct, and a
                                // base is rejected for REAL and LREAL types. Only the part before
                                // the comma is then checked as the group number.
                                int commaIndex = fmtStringToCheck.IndexOf(",");
                                if (commaIndex >= 0)
                                {
                                    if (commaIndex == 0 || commaIndex == fmtStringToCheck.Length - 1)
                                    {
                                        m_DeployParams.ContainsError = true;
                                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Invalid format of format string, group_number[,hex/bin/oct]"));
                                    }

                                    // For example, "8,hex" splits into "8" and "hex", the base is
                                    // accepted, and "8" goes on to the group-number check.
                                    var baseSplit = fmtStringToCheck.Split(new char[] { ',' });
                                    if (baseSplit[1] != "hex" && baseSplit[1] != "bin" && baseSplit[1] != "oct")
                                    {
                                        m_DeployParams.ContainsError = true;
                                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Invalid format of format string, base have to be one of hex, bin or oct specifier"));
                                    }
                                    else if (t == BuiltInTypeVmUids.RealTypeUid || t == BuiltInTypeVmUids.LrealTypeUid)
                                    {
                                        m_DeployParams.ContainsError = true;
                                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Invalid format of format string, base can be specified only for integer types"));
                                    }
                                    fmtStringToCheck = baseSplit[0];
                                }
                                int groupIndex = 0;
                                // NumberStyles.None rejects signs and whitespace, so "-7" or " 8"
                                // counts as an invalid group number. Values 0 to 5 are rejected as
                                // reserved, for example "3".
                                if (Int32.TryParse(fmtStringToCheck, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out groupIndex))
                                {
                                    if (groupIndex <= 5)
                                    {
                                        m_DeployParams.ContainsError = true;
                                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Invalid format of format string, group number 1..5 are reserved for key values, please specify value in range 6..16"));
                                    }
                                }
                                else
                                {
                                    m_DeployParams.ContainsError = true;
                                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Invalid format of format string, group number invalid"));
                                }


                                // The original string, base included, is stored even when one of
                                // the checks above reported an error.
                                variableAddress.FormatString = fmtString;
                            }
                            else
                            {
                                m_DeployParams.ContainsError = true;
                                DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Format string cannot be empty"));
                            }

                        }
                        break;

                    // Builds the binary parameters from the point's data offset, bit offset and
                    // received byte count, using the comm value type and the signedness of the ST
                    // type.
                    case VariableParserType.Binary:
                        {
                            UInt16 dataOffset = SimpleParserDataPointParameters.DataOffsetProperty.Get(pointParams);
                            byte bitOffset = SimpleParserDataPointParameters.BitOffsetProperty.Get(pointParams);
                            UInt16 byteCountRecv = SimpleParserDataPointParameters.ByteCountProperty.Get(pointParams);

                            var arrayTypeLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);
                            var commValueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

                            IOBinaryParsingBaseParameters binpar = new IOBinaryParsingBaseParameters(commValueType, dataOffset, bitOffset, byteCountRecv, 0, signed);
                            variableAddress.Binary = binpar;
                            // MaxOffset takes the point's write offset gap.
                            variableAddress.MaxOffset = SimpleParserDataPointParameters.WriteOffsetGapProperty.Get(pointParams);
                            // The configured byte order is transformed together with the received
                            // byte count, not the ST type's byte count.
                            variableAddress.MultiByteOrder = TransformByteOrder(SimpleParserDataPointParameters.ByteOrderProperty.Get(pointParams), byteCountRecv);
                        }
                        break;

                    default:
                        // Any parser type other than String or Binary is reported. The partly
                        // filled address is still returned.
                        m_DeployParams.ContainsError = true;
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Unsupported variable parser type"));
                        break;
                }

                return variableAddress;
            }
        }

        #endregion

    }
}
