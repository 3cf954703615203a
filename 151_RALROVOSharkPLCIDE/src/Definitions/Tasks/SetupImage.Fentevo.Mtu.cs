/*
 * Deploys MTU devices reached over UDP into the real-time partition of the executable image.
 * Deploy acts only for the UDP link protocol and builds one UDP channel section per collected
 * channel. It hands every device of the channel to the base helper's DeployCallbackDevice,
 * together with an endpoint-to-driver dictionary that is emptied between channels. The class
 * overrides the base helper's DriverFactory, CreateGroupAddress and CreateVariableAddress hooks,
 * which read the Fentevo MTU device and data point parameters. Problems are reported with
 * DeployTask.EmitError and recorded in m_DeployParams.ContainsError.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ST = RALROVO.SharkPLC.Compiler.STLib;
using WeakItem = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    partial class SetupImage
    {
        /// <summary>
        /// Helper class for deploying MTU devices
        /// </summary>
        internal class FentevoDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Link protocol this helper was built for. It is also passed to the base constructor
            /// together with FentevoMtuProtocol.Key, and Deploy compares it with
            /// UdpLinkProtocol.Key to decide whether to do anything.
            /// </summary>
            private Protocol m_LinkProtocol;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="linkProtocol"></param>
            /// <param name="deployParams"></param>
            public FentevoDeploy(Protocol linkProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, FentevoMtuProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Driver instantiation callback method for base class
            /// </summary>
            /// <param name="image"></param>
            /// <param name="fqChannelErrorName"></param>
            /// <param name="fqChannelPrioRefreshName"></param>
            /// <param name="integrationMode"></param>
            /// <returns></returns>
            protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
            {
                // The driver section is built on m_DeployParams.Image with the channel's error and
                // priority-refresh variable names; the final argument is fixed at 1 for every
                // section made here.
                return new FentevoMtuSection(m_DeployParams.Image, fqChannelErrorName, fqChannelPrioRefreshName, 1);
            }

            /// <summary>
            /// UDP channels, driver sections and endpoints deployment
            /// </summary>
            private ChannelSection[] DeployUdp()
            {
                // first parameters
                List<ChannelSection> channelSectionList = new List<ChannelSection>();
                // Keyed by endpoint. It is handed to DeployCallbackDevice for every device of the
                // current channel and cleared before the next channel, so its entries never carry
                // over from one channel to another.
                Dictionary<EndPoint, DriverSection> driverSectionDictionary = new Dictionary<EndPoint, DriverSection>();

                // for each channel
                foreach (WeakItem channel in m_StructuresContainer.Channels)
                {
                    // Every channel gets its own section, identified by the id its
                    // HwChannelIdGenerator produces for the channel item itself.
                    UdpChannelSection udpChannelSection = new UdpChannelSection(m_DeployParams.Image
                                                                              , 0x2
                                                                              , RALROVO.SharkPLC.IDE.Definitions.SolutionModel.HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    // A channel with no collected devices skips this block but still gets an empty
                    // section appended below.
                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        // data pool variable names
                        FqNameAndOffset fqChannelErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset fqChannelPrioRefreshName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        // The "as" cast gives null when the channel's communication protocol is
                        // not a FentevoMtuProtocol, and that null is passed on to
                        // DeployCallbackDevice.
                        FentevoMtuProtocol communicationProtocol = ChannelProperties.CommunicationProtocol.Get(channel) as FentevoMtuProtocol;

                        foreach (WeakItem device in m_StructuresContainer.Devices[channel])
                        {
                            // Each device goes to the base helper with this channel's section and
                            // the per-channel dictionary; the driver section it returns is not
                            // kept here.
                            DeployCallbackDevice(communicationProtocol, null, null, udpChannelSection, driverSectionDictionary, device);
                        }
                    }

                    driverSectionDictionary.Clear();
                    // Sections are appended in the order of m_StructuresContainer.Channels, and
                    // that order becomes the order of the returned array.
                    channelSectionList.Add(udpChannelSection);
                }

                return channelSectionList.ToArray();
            }

            /// <summary>
            /// UDP channels, driver sections and endpoints deployment method invocation
            /// </summary>
            /// <returns></returns>
            public override ChannelSection[] Deploy()
            {
                // Only the UDP link protocol is deployed; any other key returns null instead of an
                // array.
                if (m_LinkProtocol == UdpLinkProtocol.Key)
                {
                    return DeployUdp();
                }

                return null;
            }

            /// <summary>
            /// Construct group address for non variable free group
            /// </summary>
            /// <param name="group"></param>
            /// <param name="device"></param>
            /// <param name="variableGroup"></param>
            /// <returns></returns>
            protected override GroupAddress CreateGroupAddress(WeakItem group, WeakItem device, WeakItem channel, VariableGroup variableGroup, WeakItem[] mappedDatapoints)
            {
                // Hard cast: a device whose parameters are not FentevoMtuDeviceParameters throws
                // InvalidCastException. The group address carries only the variable group and this
                // 16-bit device address.
                FentevoMtuDeviceParameters fentevoMtuDeviceParameters = (FentevoMtuDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                UInt16 devaddr = FentevoMtuDeviceParameters.DeviceAddressProperty.Get(fentevoMtuDeviceParameters);

                return new FentevoMtuGroupAddress(variableGroup, devaddr);
            }

            /// <summary>
            /// Construct variable address
            /// </summary>
            /// <param name="dataPoint"></param>
            /// <param name="group"></param>
            /// <param name="device"></param>
            /// <param name="variableGroup"></param>
            /// <returns></returns>
            protected override VariableAddress CreateVariableAddress(WeakItem dataPoint, WeakItem group, WeakItem device, WeakItem channel, VariableGroup variableGroup)
            {
                // Builds the data point's address inside its group from its name, user-mapped
                // variables, parsing parameters and byte-order permutation. It first checks the ST
                // type and then the group data area.
                FqNameAndOffset fqDataPointName = CreateVariableFqNameAndOffset(dataPoint, 0);
                FentevoMtuDataPointParameters fentevoMtuDataPointParameters = (FentevoMtuDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                FentevoMtuGroupParameters fentevoMtuGroupParameters = (FentevoMtuGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);
                string[] userMappedVarFwdFqNames = null;
                // The user-mapped names depend on the group direction: a write-only group takes
                // the reverse names, a read-only group the forward names, and any other group type
                // leaves the array null.
                if (groupType == GroupTypeEnum.WriteOnly)
                    userMappedVarFwdFqNames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                if (groupType == GroupTypeEnum.ReadOnly)
                    userMappedVarFwdFqNames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                ushort dataOffset = FentevoMtuDataPointParameters.DataOffsetProperty.Get(fentevoMtuDataPointParameters);
                byte bitOffset = FentevoMtuDataPointParameters.BitOffsetProperty.Get(fentevoMtuDataPointParameters);
                ushort byteCount = FentevoMtuDataPointParameters.ByteCountProperty.Get(fentevoMtuDataPointParameters);
                uint arrayTypeLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);
                WeakItem[] items = new WeakItem[] { channel, device, dataPoint };
                // retrieve type signedness
                LibraryElementReference elementReference = DataPointProperties.TypeProperty.Get(dataPoint);
                // When this check fails, the error is recorded and no variable address is
                // returned.
                if (elementReference == null || !(elementReference.Element is ST.ElementaryType))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, items, GT._("Unknown or invalid assigned ST type"));
                    return null;
                }
                ST.LibraryElement type = elementReference.Element;
                // Signedness of the elementary type is determined by BackendHelpers and stored in
                // the parsing parameters built below.
                bool signedness = RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.IsTypeSigned(type as RALROVO.SharkPLC.Compiler.STLib.ElementaryType);
                // Integer division by 8, floored at 1: a size of 32 gives 4, while any size below
                // 8 gives 0 and is raised to 1.
                int dataOffsetGap = RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeSize(type as RALROVO.SharkPLC.Compiler.STLib.ElementaryType) / 8;
                if (dataOffsetGap < 1)
                    dataOffsetGap = 1;
                ushort writeOffsetGap = FentevoMtuDataPointParameters.WriteOffsetGapProperty.Get(fentevoMtuDataPointParameters);
                // The base helper's TransformByteOrder turns the configured byte order and byte
                // count into the permutation stored with the address.
                byte[] transformByteOrder = TransformByteOrder(FentevoMtuDataPointParameters.ByteOrderProperty.Get(fentevoMtuDataPointParameters), byteCount);

                IOBinaryParsingBaseParameters.VariableType variableTypeProperty = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                IOBinaryParsingBaseParameters parametersNow = new IOBinaryParsingBaseParameters(variableTypeProperty, dataOffset, bitOffset, byteCount, arrayTypeLength, signedness);
                // Unlike the type check above, this check and the next one record the error and
                // still return an address. Deployment is marked failed through ContainsError while
                // processing continues.
                if ((parametersNow.Type != IOBinaryParsingBaseParameters.VariableType.Bit) && (parametersNow.MultiByteLen <= 0))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, items, SH.Format("MultiByteLength have to be greater than zero"));
                }
                // The data point must end within the group data area of 602. Offset 598 with
                // MultiByteLen 4 ends at 602 and passes; offset 600 with MultiByteLen 4 reaches
                // 604 and is reported.
                if ((parametersNow.DataOffset + parametersNow.MultiByteLen) > 602)
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, items, SH.Format("DataOffset + MultiByteLength exceeds group data area size"));
                }
                return new FentevoMtuVariableAddress(variableGroup, fqDataPointName, userMappedVarFwdFqNames, parametersNow, transformByteOrder);
            }
        }
    }
}
