/*
 * A deploy task writes Enocean communication channels into the executable image for three link
 * protocols in turn: serial, TCP and UDP. Each pass builds an EnoceanDeploy helper on
 * RealTimeChannelDeployHelper. The helper's Deploy picks a section builder from the link protocol,
 * and that builder walks the channels and their data-role devices. While building, the base calls
 * back into DriverFactory, CreateGroupAddress and CreateVariableAddress, which turn Enocean group
 * and data point parameters into image addresses. A setup failure in one protocol is reported
 * against the controller and flags the deploy, while the later protocols still run.
 */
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
    static class SetupImage
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupEnocean(DeployTaskParameters deployParams)
        {
            // Any exception other than RealTimeChannelSetupImageException ends the remaining
            // protocol passes at once and lands in the outer handler.
            try
            {
                try
                {
                    // Serial goes first; the returned channel sections are appended to the image's
                    // real-time channel list after any that are already there.
                    EnoceanDeploy helper = new EnoceanDeploy(SerialLineLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(helper.Deploy());
                }
                catch (RealTimeChannelSetupImageException exception)
                {
                    // The error is attached to the controller item itself, with the exception
                    // message inserted into the localized text.
                    DeployTask.EmitError(deployParams.Controller, new Item[] {deployParams.Controller},
                        SH.Format(GT._("Enocean(serial) deploy error: {0}"), exception.Message));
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
                // The exception is recorded only as a trace, not an error entry, but ContainsError
                // is still set so the deploy counts as failed.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("Enocean deploy unhandled exception: {0}"), e.Message));
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// The helper is bound to one link protocol, with Enocean as the communication protocol.
        /// The base supplies m_StructuresContainer (channels, their devices and channel attributes)
        /// and m_DeployParams.
        /// </summary>
        internal class EnoceanDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Kept so Deploy can choose a builder; the base receives the same value.
            /// </summary>
            private Protocol m_LinkProtocol;

            public EnoceanDeploy(Protocol linkProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, EnoceanProtocol.Key, deployParams)
            {
                this.m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Creates one EnoceanDevice in the image for each data-role device of the channel.
            /// Devices is indexed here without the ContainsKey check used by the TCP and UDP
            /// builders, so the channel must have an entry.
            /// </summary>
            private List<EnoceanDevice> GetChannelDevice(Item channel)
            {
                List<EnoceanDevice> rez = new List<EnoceanDevice>();
                foreach (var device in m_StructuresContainer.Devices[channel])
                    if (DeviceProperties.DeviceRoleProperty.Get(device) ==
                        DeviceRole.Data)
                    {
                        // The cast requires every data-role device on this channel to carry
                        // EnoceanDeviceParameters.
                        EnoceanDeviceParameters param = (EnoceanDeviceParameters) DeviceProperties.DeviceParameters.Get(device);
                        EnoceanDevice dev = new EnoceanDevice(m_DeployParams.Image);
                        rez.Add(dev);
                    }

                return rez;
            }

            /// <summary>
            /// One TCP channel section per channel; devices at the same endpoint share one driver
            /// section and endpoint (the base's DeployCallbackDevice, through DriverFactory).
            /// </summary>
            private ChannelSection[] DeployTcp()
            {
                List<ChannelSection> rez = new List<ChannelSection>();
                // Cleared after each channel, so sharing of driver sections never crosses channels.
                Dictionary<EndPoint, DriverSection> dictionary = new Dictionary<EndPoint, DriverSection>();
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    // The section is built even when the channel has no devices, so the result
                    // holds one section per channel.
                    TcpChannelSection channelSection = new TcpChannelSection(m_DeployParams.Image,
                        3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));
                    // Casting the channel's protocol to EnoceanProtocol throws
                    // InvalidCastException for any other protocol object; its protocol type is
                    // copied to each Enocean driver section of this channel.
                    EnoceanProtocol protocol = (EnoceanProtocol) (ChannelProperties.CommunicationProtocol.Get(channel));
                    EnoceanProtocolType protocolType = EnoceanProtocol.ProtocolTypeProperty.Get(protocol);

                    // A channel absent from Devices still yields an empty section. For each
                    // data-role device, the base's DeployCallbackDevice returns a driver section,
                    // and only an EnoceanSection receives the protocol type.
                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                        foreach (var device in m_StructuresContainer.Devices[channel])
                            if (DeviceProperties.DeviceRoleProperty.Get(device) ==
                                DeviceRole.Data)
                            {
                                // The endpoint has the default 4 second timeout and carries the
                                // device ID from the channel ID generator.
                                if (DeployCallbackDevice(protocol, null, null, channelSection, dictionary, device) is EnoceanSection driverSection)
                                    driverSection.ProtocolType = protocolType;
                            }

                    dictionary.Clear();
                    rez.Add(channelSection);
                }

                return rez.ToArray();
            }

            /// <summary>
            /// The Enocean driver section of a new TCP endpoint, with the channel's error and
            /// priority-refresh attribute points.
            /// </summary>
            protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
            {
                // The trailing argument 2 matches the one used for the serial driver section in
                // DeploySerial.
                return new EnoceanSection(image, fqChannelErrorName, fqChannelPrioRefreshName, 2);
            }

            /// <summary>
            /// Walks the channels like DeployTcp and creates a UDP channel section with the same
            /// arguments. For data-role devices it reads the channel's attribute names and the
            /// device's ID from the channel's ID generator.
            /// </summary>
            private ChannelSection[] DeployUdp()
            {
                List<ChannelSection> rez = new List<ChannelSection>();
                Dictionary<IPAddress, DriverSection> dictionary = new Dictionary<IPAddress, DriverSection>();
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    UdpChannelSection channelSection = new UdpChannelSection(m_DeployParams.Image,
                        3, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                        foreach (var device in m_StructuresContainer.Devices[channel])
                            if (DeviceProperties.DeviceRoleProperty.Get(device) ==
                                DeviceRole.Data)
                            {
                                string digitalAttributeName =
                                    RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                                        m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                                string analogAttributeName =
                                    RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                                        m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                                uint deviceId = HwChannelIdGenerators.Current.Get(channel).ChannelId(device);
                            }

                    dictionary.Clear();
                    rez.Add(channelSection);
                }

                return rez.ToArray();
            }

            /// <summary>
            /// Creates a serial channel section for each channel that obtains its port. Each
            /// section gets one Enocean driver section, whose error and priority-refresh points are
            /// the channel's attributes at offset 0.
            /// </summary>
            public ChannelSection[] DeploySerial()
            {
                List<ChannelSection> rez = new List<ChannelSection>();
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    // Claims the controller's COM port under the key "serial:" plus the port
                    // number, for example "serial:3". A port already claimed by another channel
                    // makes this one fail: it is left out of the image entirely (an error
                    // emitted), and the remaining channels are still processed.
                    SerialChannelSection channelSection = DeploySerialPortChannel(channel);
                    if (channelSection == null)
                        continue;
                    // ChannelAttributes must hold an entry for the channel; the Error and
                    // PriorityRefresh roles give the two point names used below.
                    string digitalAttributeName =
                        RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                            m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                    string analogAttributeName =
                        RealTimeChannelDeployHelper.GetChannelAttributeFullName(
                            m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);


                    // Same cast as in DeployTcp; here the protocol type goes onto the single
                    // driver section created below.
                    EnoceanProtocol protocol = (EnoceanProtocol) (ChannelProperties.CommunicationProtocol.Get(channel));
                    EnoceanProtocolType protocolType = EnoceanProtocol.ProtocolTypeProperty.Get(protocol);
                    List<EnoceanDevice> enoceanDevice = GetChannelDevice(channel);

                    EnoceanSection driverSection = new EnoceanSection(m_DeployParams.Image,
                        new FqNameAndOffset(digitalAttributeName, 0), new FqNameAndOffset(analogAttributeName, 0), 2) { ProtocolType = protocolType };
                    channelSection.DriverSection = driverSection;

                    // A channel without devices gets a driver section with no groups instead of failing.
                    driverSection.AddVariableGroups(GetChannelVariableGroups(channel, driverSection));

                    rez.Add(channelSection);
                }

                return rez.ToArray();
            }

            /// <summary>
            /// Dispatches on the link protocol given at construction: serial uses DeploySerial, TCP
            /// and UDP both use DeployTcp, and any other protocol returns null.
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
            /// The base calls this for each variable group. The group's Enocean parameters supply
            /// the action, telegram type and RPS telegram type, and the owning device's parameters
            /// supply the ID number stamped on the address. Both casts require Enocean parameter
            /// objects on the group and the device.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel,
                VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                EnoceanGroupParameters p = (EnoceanGroupParameters) DataPointProperties.GroupParameters.Get(group);
                var dp = (EnoceanDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                // Set id device
                uint idDevice = EnoceanDeviceParameters.IdNumberProperty.Get(dp);

                EnoceanAction action = EnoceanGroupParameters.ActionProperty.Get(p);
                EnoceanTelegramType telegramType = EnoceanGroupParameters.TelegramTypeProperty.Get(p);
                EnoceanRpsType rpsType = EnoceanGroupParameters.RpsTypeProperty.Get(p);

                return new EnoceanGroupAddress(variableGroup, action) { IdNumber = idDevice, TelegramType = telegramType, RpsTelegramType = rpsType };
            }

            /// <summary>
            /// The base calls this for each data point. It combines the variable name at offset 0,
            /// the user-mapped variable names for the point's direction, the binary parsing layout,
            /// the write offset gap, the byte-order table and the RPS button flag into an
            /// EnoceanVariableAddress.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                FqNameAndOffset variable =
                    RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);
                EnoceanDataPointParameters p = (EnoceanDataPointParameters) DataPointProperties.DataPointParameters.Get(dataPoint);
                EnoceanGroupParameters gp = (EnoceanGroupParameters) DataPointProperties.GroupParameters.Get(group);

                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);


                // Read-only points take the reverse-mapped names and write-only points the forward
                // ones, while any other group type leaves the array null. First throws
                // InvalidOperationException when Bindings has no entry for the data point.
                string[] userMappedVariableFqNames = null;
                if (groupType == GroupTypeEnum.ReadOnly)
                {
                    userMappedVariableFqNames =
                        m_DeployParams.Bindings.Where(y => y.Key == dataPoint)
                                              .Select(y => y.Value.RevUserMappedVariableFqNames)
                                              .First();
                }

                if (groupType == GroupTypeEnum.WriteOnly)
                {
                    userMappedVariableFqNames =
                        m_DeployParams.Bindings.Where(y => y.Key == dataPoint)
                                              .Select(y => y.Value.FwdUserMappedVariableFqNames)
                                              .First();
                }

                // These four values, together with the signedness from the ST type, form the
                // layout handed to IOBinaryParsingBaseParameters.
                ushort dataOffset = EnoceanDataPointParameters.DataOffsetProperty.Get(p);
                byte bitOffset = EnoceanDataPointParameters.BitOffsetProperty.Get(p);
                ushort byteCount = EnoceanDataPointParameters.ByteCountProperty.Get(p);
                uint arrayLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);

                LibraryElementReference typeReference = DataPointProperties.TypeProperty.Get(dataPoint);
                // An error is emitted here and execution continues with an unsigned, zero-sized
                // type.
                if (typeReference == null || !(typeReference.Element is ElementaryType))
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] {dataPoint},
                        GT._("Unknown or invalid assigned ST type"));
                // The size is GetTypeSize divided by 8, so a type reported as 32 gives 4.
                // Signedness comes from BackendHelpers only when the element is an ElementaryType.
                LibraryElement libraryElement = typeReference?.Element;
                bool signed = libraryElement is ElementaryType && BackendHelpers.IsTypeSigned(libraryElement as ElementaryType);
                int dataTypeSize = libraryElement is ElementaryType ? BackendHelpers.GetTypeSize(libraryElement as ElementaryType) / 8 : 0;

                ushort writeOffsetGap = EnoceanDataPointParameters.WriteOffsetGapProperty.Get(p);

                // If TransformByteOrder rejects the byte order or byte count with
                // ArgumentException, the error is attached to the channel, device and data point,
                // and the deploy is flagged. The initial eight-byte array is then kept.
                byte[] frameDiscriminator = new byte[8];
                try
                {
                    frameDiscriminator = RealTimeChannelDeployHelper.TransformByteOrder(EnoceanDataPointParameters.ByteOrderProperty.Get(p), byteCount);
                }
                catch (ArgumentException ex)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[]
                    {
                        channel, device, dataPoint
                    }, ex.Message);
                    m_DeployParams.ContainsError = true;
                }


                // The parsing value type comes from the data point's communication value type, not
                // from its ST type; only signedness is taken from the ST type.
                IOBinaryParsingBaseParameters.VariableType valueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                IOBinaryParsingBaseParameters parameters = new IOBinaryParsingBaseParameters(valueType, dataOffset, bitOffset, byteCount,
                    arrayLength, signed);

                var isButton = EnoceanDataPointParameters.RpsButtonProperty.Get(p);

                // The address is returned even after a type or byte-order error was reported for
                // this data point.
                return new EnoceanVariableAddress(variableGroup, variable, userMappedVariableFqNames,
                    parameters,
                    writeOffsetGap, frameDiscriminator,
                    isButton);
            }
        }
    }
}
