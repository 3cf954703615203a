#region

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Linq;
using System.Net;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Enocean;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using ModbusDataPointParameters = RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusDataPointParameters;
using RALROVO.Core.Gettext;
#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Deploy-time hook that adds the protocol's real-time channels to the controller image, one
    /// pass per link type: serial, TCP, then UDP.
    /// </summary>
    static class SetupImage
    {
        /// <summary>
        /// Registered as the SetupImage task; the trailing key names RecompileCode, which this task
        /// is tied to.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupEnocean(DeployTaskParameters deployParams)
        {
            try
            {
                // Each link type has its own try block, so a channel setup failure on one link is
                // reported and the remaining link types still deploy.
                try
                {
                    EnoceanDeploy helper = new EnoceanDeploy(SerialLineLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(helper.Deploy());
                }
                catch (RealTimeChannelSetupImageException exception)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] {deployParams.Controller},
                        SH.Format(GT._("Enocean(serial) deploy error: {0}"), exception.Message));
                    // Setting ContainsError marks the whole deployment as failed even though the
                    // other link types go on.
                    deployParams.ContainsError = true;
                }

                try
                {
                    EnoceanDeploy helper = new EnoceanDeploy(TcpLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(helper.Deploy());
                }
                catch (RealTimeChannelSetupImageException exception)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] {deployParams.Controller},
                        SH.Format(GT._("Enocean(TCP) deploy error: {0}"), exception.Message));
                    deployParams.ContainsError = true;
                }

                try
                {
                    EnoceanDeploy helper = new EnoceanDeploy(UdpLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(helper.Deploy());
                }
                catch (RealTimeChannelSetupImageException exception)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] {deployParams.Controller},
                        SH.Format(GT._("Enocean(UDP) deploy error: {0}"), exception.Message));
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception e)
            {
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("Enocean deploy unhandled exception: {0}"), e.Message));
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Builds channel, driver, group and variable sections for one link protocol; the base
        /// helper supplies the collected channels, devices and attributes.
        /// </summary>
        internal class EnoceanDeploy : RealTimeChannelDeployHelper
        {
            private Protocol m_LinkProtocol;

            public EnoceanDeploy(Protocol linkProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, EnoceanProtocol.Key, deployParams)
            {
                this.m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Returns one EnoceanDevice per slave device on the channel; devices with any other
            /// role are skipped.
            /// </summary>
            private List<EnoceanDevice> GetChannelDevice(Item channel)
            {
                List<EnoceanDevice> rez = new List<EnoceanDevice>();
                // Indexes Devices directly, so a channel with no device entry throws
                // KeyNotFoundException, unlike the TCP path, which checks ContainsKey first.
                foreach (var device in m_StructuresContainer.Devices[channel])
                    if (DeviceProperties.DeviceRoleProperty.Get(device) ==
                        DeviceRole.Slave)
                    {
                        EnoceanDeviceParameters param = (EnoceanDeviceParameters) DeviceProperties.DeviceParameters.Get(device);
                        EnoceanDevice dev = new EnoceanDevice(m_DeployParams.Image);
                        rez.Add(dev);
                    }

                return rez;
            }

            /// <summary>
            /// One TCP channel section per channel; slave devices that share an IP address are
            /// meant to share one driver section and endpoint.
            /// </summary>
            private ChannelSection[] DeployTcp()
            {
                List<ChannelSection> rez = new List<ChannelSection>();
                Dictionary<Item, VariableGroup[]> deviceVariableGroups = GetDeviceVariableGroups();
                // Keyed by device IP address and cleared after each channel, so sharing of driver
                // sections never crosses channels.
                Dictionary<IPAddress, DriverSection> dictionary = new Dictionary<IPAddress, DriverSection>();
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    TcpChannelSection channelSection = new TcpChannelSection(m_DeployParams.Image,
                        3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                        foreach (var device in m_StructuresContainer.Devices[channel])
                            if (DeviceProperties.DeviceRoleProperty.Get(device) ==
                                DeviceRole.Slave)
                            {
                                string digitalAttributeName =
                                    RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                                        m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.DataI);
                                string analogAttributeName =
                                    RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                                        m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.AnalogI);
                                uint deviceId = HwChannelIdGenerators.Current.Get(channel).ChannelId(device);
                                IPAddress deviceIPAddress;
                                uint deviceTcpPort;
                                GetDeviceLinkTcpParameteres(device, out deviceIPAddress, out deviceTcpPort);

                                DriverSection driverSection = null;
                                // If the address already has a driver section, the device's
                                // variable groups are appended to it and no second endpoint is
                                // created.
                                if (dictionary.TryGetValue(deviceIPAddress, out driverSection))
                                {
                                    // Indexing deviceVariableGroups throws if a slave device has
                                    // no entry from GetDeviceVariableGroups.
                                    driverSection.VariableGroups.AddRange(deviceVariableGroups[device]);
                                }
                                else
                                {
                                    EnoceanProtocol protocol = (EnoceanProtocol) (ChannelProperties.CommunicationProtocol.Get(channel));
                                    EnoceanProtocolType protocolType = EnoceanProtocol.ProtocolTypeProperty.Get(protocol);

                                    driverSection = new EnoceanSection(m_DeployParams.Image, digitalAttributeName, analogAttributeName,
                                        2 /*in milliseconds*/, protocolType);
                                    driverSection.VariableGroups.AddRange(deviceVariableGroups[device]);
                                    // Local and remote port are both the device's TCP port; the
                                    // endpoint has a 4 second timeout and carries the device ID
                                    // from the channel ID generator.
                                    TcpUdpEndPoint endPoint = RealTimeChannelDeployHelper.CreateTcpUdpEndpoint(m_DeployParams.Image,
                                        deviceIPAddress, deviceTcpPort, deviceTcpPort, TimeSpan.FromSeconds(4),
                                        deviceId, driverSection);
                                    channelSection.EndPoints.Add(endPoint);
                                }
                            }

                    // Cleared so the next channel's devices do not join this channel's driver
                    // sections.
                    dictionary.Clear();
                    rez.Add(channelSection);
                }

                return rez.ToArray();
            }

            private ChannelSection[] DeployUdp()
            {
                List<ChannelSection> rez = new List<ChannelSection>();
                Dictionary<Item, VariableGroup[]> deviceVariableGroups = GetDeviceVariableGroups();
                Dictionary<IPAddress, DriverSection> dictionary = new Dictionary<IPAddress, DriverSection>();
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    UdpChannelSection channelSection = new UdpChannelSection(m_DeployParams.Image,
                        3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                        foreach (var device in m_StructuresContainer.Devices[channel])
                            if (DeviceProperties.DeviceRoleProperty.Get(device) ==
                                DeviceRole.Slave)
                            {
                                string digitalAttributeName =
                                    RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                                        m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.DataI);
                                string analogAttributeName =
                                    RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                                        m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.AnalogI);
                                uint deviceId = HwChannelIdGenerators.Current.Get(channel).ChannelId(device);
                            }

                    dictionary.Clear();
                    rez.Add(channelSection);
                }

                return rez.ToArray();
            }

            /// <summary>
            /// One serial channel section per channel, each with a single Enocean driver section
            /// holding all of the channel's variable groups.
            /// </summary>
            public ChannelSection[] DeploySerial()
            {
                List<ChannelSection> rez = new List<ChannelSection>();
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    SerialLineLinkProtocol link = (SerialLineLinkProtocol) (ChannelProperties.LinkProtocol.Get(channel));
                    SerialPortParameters serialPortParameters = RealTimeChannelDeployHelper.GetSerialPortParameters(m_DeployParams, channel);
                    // Claims the controller's COM port under the key "serial:" plus the port
                    // number, for example "serial:3". A port already claimed by another channel
                    // makes this one fail.
                    if (!ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(
                        HwResourceType.SerialPort, "serial:" + serialPortParameters.CommPortNumber, new Item[]
                        {
                            m_DeployParams.Controller,
                            channel
                        }))
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] {m_DeployParams.Controller, channel},
                            SH.Format(GT._("Port number {0} already used, please select other port"), serialPortParameters.CommPortNumber));
                        m_DeployParams.ContainsError = true;
                        // The clashing channel is left out of the image entirely, and the
                        // remaining channels are still processed.
                        continue;
                    }

                    SerialChannelSection channelSection = new SerialChannelSection(m_DeployParams.Image,
                        this.m_SchedulingPriority, serialPortParameters,
                        RealTimeChannelDeployHelper.GetStringFNV1Hash32(channel.GetName()));
                    string digitalAttributeName =
                        RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                            m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.DataI);
                    string analogAttributeName =
                        RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                            m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.AnalogI);


                    EnoceanProtocol protocol = (EnoceanProtocol) (ChannelProperties.CommunicationProtocol.Get(channel));
                    EnoceanProtocolType protocolType = EnoceanProtocol.ProtocolTypeProperty.Get(protocol);
                    List<EnoceanDevice> enoceanDevice = GetChannelDevice(channel);

                    channelSection.DriverSection = new EnoceanSection(m_DeployParams.Image, digitalAttributeName, analogAttributeName,
                        2 /* in milliseconds*/, protocolType);

                    Dictionary<Item, VariableGroup[]> deviceVariableGroups = GetChannelVariableGroups();
                    // A channel without collected variable groups gets a driver section with no
                    // groups instead of failing.
                    if (deviceVariableGroups.ContainsKey(channel))
                        channelSection.DriverSection.VariableGroups.AddRange(deviceVariableGroups[channel]);

                    rez.Add(channelSection);
                }

                return rez.ToArray();
            }

            /// <summary>
            /// Picks the builder that matches the link protocol given to the constructor; any other
            /// protocol returns null.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == SerialLineLinkProtocol.Key)
                    return DeploySerial();
                else if (m_LinkProtocol == TcpLinkProtocol.Key)
                    return DeployTcp();
                else if (m_LinkProtocol == UdpLinkProtocol.Key)
                    return DeployTcp();
                return null;
            }

            /// <summary>
            /// Builds a group address from the device's sensor ID number and the group's action,
            /// telegram type and RPS type.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel,
                VariableAddress[] variableAdresses)
            {
                EnoceanGroupParameters p = (EnoceanGroupParameters) DataPointProperties.GroupParameters.Get(group);
                var dp = (EnoceanDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                // Set id device
                uint idDevice = EnoceanDeviceParameters.IdNumberProperty.Get(dp);

                EnoceanAction action = EnoceanGroupParameters.ActionProperty.Get(p);
                EnoceanTelegramType telegramType = EnoceanGroupParameters.TelegramTypeProperty.Get(p);
                EnoceanRpsType rpsType = EnoceanGroupParameters.RpsTypeProperty.Get(p);

                return new EnoceanGroupAddress(m_DeployParams.Image, idDevice, action, telegramType, rpsType);
            }

            /// <summary>
            /// Builds one data point's address from its parsing layout, its bound user variables
            /// and its byte-order discriminator.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel)
            {
                FqNameAndOffset variable =
                    RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);
                EnoceanDataPointParameters p = (EnoceanDataPointParameters) DataPointProperties.DataPointParameters.Get(dataPoint);
                EnoceanGroupParameters gp = (EnoceanGroupParameters) DataPointProperties.GroupParameters.Get(group);

                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);


                string[] userMappedVariableFqNames = null;
                // Read groups take the reverse-mapped variable names and Write groups the
                // forward-mapped ones; any other group type leaves the names null.
                if (groupType == GroupTypeEnum.Read)
                {
                    // First() throws InvalidOperationException when no binding exists for the data
                    // point.
                    userMappedVariableFqNames =
                        m_DeployParams.Bindings.Where(y => y.DataPoint == dataPoint)
                                              .Select(y => y.RevUserMappedVariableFqNames)
                                              .First();
                }

                if (groupType == GroupTypeEnum.Write)
                {
                    userMappedVariableFqNames =
                        m_DeployParams.Bindings.Where(y => y.DataPoint == dataPoint)
                                              .Select(y => y.FwdUserMappedVariableFqNames)
                                              .First();
                }

                ushort dataOffset = EnoceanDataPointParameters.DataOffsetProperty.Get(p);
                byte bitOffset = EnoceanDataPointParameters.BitOffsetProperty.Get(p);
                ushort byteCount = EnoceanDataPointParameters.ByteCountProperty.Get(p);
                uint arrayLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);

                LibraryElementReference typeReference = DataPointProperties.TypeProperty.Get(dataPoint);
                // An error is emitted here, but execution continues, so a null type reference
                // fails on the next line.
                if (typeReference == null || !(typeReference.Element is ElementaryType))
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] {dataPoint},
                        GT._("Unknown or invalid assigned ST type"));
                LibraryElement libraryElement = typeReference.Element;
                bool signed = BackendHelpers.IsTypeSigned(libraryElement as ElementaryType);
                // GetTypeSize is divided by 8, which implies it returns bits; for example 32
                // becomes 4 bytes.
                int dataTypeSize = BackendHelpers.GetTypeSize(libraryElement as ElementaryType) / 8;

                ushort writeOffsetGap = EnoceanDataPointParameters.WriteOffsetGapProperty.Get(p);

                // Starts as 8 zero bytes, which stays in place if the byte-order transform throws.
                byte[] frameDiscriminator = new byte[8];
                try
                {
                    // The byte order is read through the Modbus data-point property.
                    frameDiscriminator = RealTimeChannelDeployHelper.TransformByteOrder(ModbusDataPointParameters.ByteOrderProperty.Get(p), byteCount);
                }
                catch (ArgumentException ex)
                {
                    // A bad byte order is reported against the channel, device and data point, and
                    // the address is still built.
                    DeployTask.EmitError(m_DeployParams.Controller, new[]
                    {
                        channel, device, dataPoint
                    }, ex.Message);
                    m_DeployParams.ContainsError = true;
                }


                IOBinaryParsingBaseParameters.VariableType valueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                IOBinaryParsingBaseParameters parameters = new IOBinaryParsingBaseParameters(valueType, dataOffset, bitOffset, byteCount,
                    arrayLength, signed);

                var isButton = EnoceanDataPointParameters.RpsButtonProperty.Get(p);

                return new EnoceanVariableAddress(m_DeployParams.Image, variable, userMappedVariableFqNames,
                    parameters,
                    writeOffsetGap, frameDiscriminator,
                    isButton);
            }
        }
    }
}
