/*
 * Deploys MTU devices reached over CAN, on plain or redundant CAN links, into the real-time
 * partition of the executable image. Deploy builds one CAN channel section per collected channel
 * and passes each device to DeployCanCallbackDevice. That method derives a CAN endpoint from the
 * channel's link protocol and the device address, then either creates an MtuCanSection driver and
 * CAN endpoint or adds the device's variable groups to the driver already made for an equal
 * endpoint in that channel. The overridden base hooks give group addresses a CAN identifier and
 * mux and give variable addresses the MTU CAN parsing parameters.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Client.Mtu;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;
using ST = RALROVO.SharkPLC.Compiler.STLib;
using WeakItem = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    partial class SetupImage
    {
        /// <summary>
        /// Helper class for deploying MTU CAN
        /// </summary>
        internal class MtuCanDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Unlike FentevoDeploy, Deploy does not check this key, so CAN and redundant CAN both go
            /// through DeployCan.
            /// </summary>
            private Protocol m_LinkProtocol;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="linkProtocol"></param>
            /// <param name="deployParams"></param>
            public MtuCanDeploy(Protocol linkProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, MtuCanProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Driver instantiation callback method for base class
            /// </summary>
            /// <returns></returns>
            protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
            {
                // Always builds an MtuCanSection, which the as-cast in DeployCanCallbackDevice
                // relies on; the final argument is fixed at 1.
                return new MtuCanSection(m_DeployParams.Image, fqChannelErrorName, fqChannelPrioRefreshName, 1);
            }

            /// <summary>
            /// Create MTU CAN driver section, endpoint and address dictionary entry for device reachable via CAN port
            /// </summary>
            protected DriverSection DeployCanCallbackDevice(Protocol communicationProtocol,
                PropertyDefinitionBase<TimeSpan> maxTlgDurationProp,
                PropertyDefinitionBase<TimeSpan> pauseBetweenTlgProp,
                ChannelSection channelSection,
                Dictionary<MtuCanEndpoint, DriverSection> addressDictionary,
                WeakItem device)
            {
                // Returns the driver section serving the device: a new one when its endpoint is
                // not yet in addressDictionary, otherwise the existing one with this device's
                // variable groups added.
                DriverSection driverSection = null;
                // The channel is taken from the device's parent item rather than passed in.
                WeakItem channel = device.Parent as WeakItem;

                // data pool variable names
                FqNameAndOffset fqChannelErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                FqNameAndOffset fqChannelPrioRefreshName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                // The endpoint id is produced for the device item, not for the channel.
                uint channelId = SolutionModel.HwChannelIdGenerators.Current.Get(channel).ChannelId(device);

                // retrieve device port
                DeviceParameters deviceLinkParameters = DeviceProperties.DeviceLinkParameters.Get(device);
                DeviceParameters deviceParameters = DeviceProperties.DeviceParameters.Get(device);

                // Used as the dictionary key that decides whether this device gets a new driver or
                // shares one.
                MtuCanEndpoint endpoint = new MtuCanEndpoint();
                Protocol protocol = ChannelProperties.LinkProtocol.Get(channel);
                // Plain CAN sets port and bit rate, and redundant CAN also enables redundancy on a
                // second port. Any other link protocol leaves the port parameters as
                // MtuCanEndpoint creates them.
                if (protocol is CanLinkProtocol)
                {
                    CanLinkProtocol canprotocol = (CanLinkProtocol)protocol;

                    endpoint.PortParameters.CanPortNumber = CanLinkProtocol.CanPortProperty.Get(canprotocol);
                    endpoint.PortParameters.BitRate = CanLinkProtocol.BitRateProperty.Get(canprotocol);
                }
                else if (protocol is CanLinkRedundancyProtocol)
                {
                    CanLinkRedundancyProtocol canrprotocol = (CanLinkRedundancyProtocol)protocol;
                    endpoint.PortParameters.CanPortNumber = CanLinkRedundancyProtocol.CanPortProperty.Get(canrprotocol);
                    endpoint.PortParameters.BitRate = CanLinkRedundancyProtocol.BitRateProperty.Get(canrprotocol);
                    endpoint.PortParameters.EnableRedundancy = true;
                    endpoint.PortParameters.CanRedundancyPortNumber = CanLinkRedundancyProtocol.CanPortRedundancyProperty.Get(canrprotocol);
                }

                endpoint.DeviceAddress = MtuCanDeviceParameters.DeviceAddressProperty.Get(deviceParameters);
                // retrieve max. telegran time-out and pause between telegrams
                TimeSpan maxTlgDurationProperty = maxTlgDurationProp != null ? maxTlgDurationProp.Get(communicationProtocol) : TimeSpan.FromSeconds(4);

                // The first device on an endpoint creates the driver, CAN endpoint and dictionary
                // entry; later devices on an equal endpoint in the same channel only add their
                // variable groups.
                if (!addressDictionary.TryGetValue(endpoint, out driverSection))
                {
                    bool integrationMode = Protocol.IntegrationDriverModeProperty.Get(communicationProtocol);
                    bool syncMode = Protocol.SyncModeProperty.Get(communicationProtocol);
                    // Without a property, the pause defaults to zero.
                    TimeSpan pauseBetweenTlgProperty = pauseBetweenTlgProp != null ? pauseBetweenTlgProp.Get(communicationProtocol) : TimeSpan.Zero;
                    // mark error if synchronous communication with MTU driver was set
                    if (syncMode)
                    {
                        m_DeployParams.ContainsError = true;
                        DeployTask.EmitError(m_DeployParams.Controller, new WeakItem[] { channel, device }, GT._("Sync mode cannot be used on TCP channel"));
                    }

                    // create client MTU driver section
                    MtuCanSection mtuSection = DriverFactory(m_DeployParams.Image, fqChannelErrorName, fqChannelPrioRefreshName, integrationMode) as MtuCanSection;

                    if (mtuSection != null)
                    {
                        // Master address comes from the channel's protocol and device address from
                        // the endpoint. Management frame period and timeout come from the first
                        // device's parameters and apply to every device sharing the driver.
                        mtuSection.MasterAddress = (uint)MtuCanProtocol.MasterAddressProperty.Get(communicationProtocol);
                        mtuSection.DeviceAddress = endpoint.DeviceAddress;
                        mtuSection.MgmFramePeriod = MtuCanDeviceParameters.MgmtFramePeriodProperty.Get(deviceParameters);
                        mtuSection.MgmTimeout = MtuCanDeviceParameters.MgmtTimeoutProperty.Get(deviceParameters);

                        // create and add variable groups
                        List<VariableGroup> groupList = GetDeviceVariableGroups(device, mtuSection);
                        mtuSection.AddVariableGroups(groupList);
                    }

                    // create CAN endpoint
                    CanEndPoint canEndpoint = new CanEndPoint(m_DeployParams.Image, channelId);
                    // The endpoint holds the driver and the same port parameters as the dictionary
                    // key.
                    canEndpoint.ClientDriverSection = mtuSection;
                    canEndpoint.CanPortParameters = endpoint.PortParameters;

                    // The endpoint is attached only when the section is a CanChannelSection, which
                    // is what DeployCan passes.
                    if (channelSection is CanChannelSection cs)
                        cs.AddEndpoints(new[] { canEndpoint });
                    // add driver section to address dictionary
                    driverSection = mtuSection;
                    // Registered so later devices on this channel find the driver instead of
                    // creating another.
                    addressDictionary.Add(endpoint, driverSection);
                }
                else
                {
                    // create and add variable groups
                    if (driverSection is ClientDriverSection clientDs)
                    {
                        // A shared driver collects the variable groups of every device on its
                        // endpoint.
                        List<VariableGroup> groupList = GetDeviceVariableGroups(device, clientDs);
                        clientDs.AddVariableGroups(groupList);
                    }
                }
                // DeployCan ignores the returned section.
                return driverSection;
            }

            /// <summary>
            /// CAN channels, driver sections and endpoints deployment
            /// </summary>
            private ChannelSection[] DeployCan()
            {
                // first parameters
                List<ChannelSection> channelSectionList = new List<ChannelSection>();
                // Endpoint-to-driver map for the current channel only.
                Dictionary<MtuCanEndpoint, DriverSection> driverSectionDictionary = new Dictionary<MtuCanEndpoint, DriverSection>();

                // for each channel
                foreach (WeakItem channel in m_StructuresContainer.Channels)
                {
                    // Same per-channel structure as FentevoDeploy.DeployUdp, with a CAN section
                    // and DeployCanCallbackDevice.
                    CanChannelSection canChannelSection = new CanChannelSection(m_DeployParams.Image
                                                                              , 0x2
                                                                              , RALROVO.SharkPLC.IDE.Definitions.SolutionModel.HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        // data pool variable names
                        FqNameAndOffset fqChannelErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset fqChannelPrioRefreshName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        // The as-cast gives null when the channel's protocol is not
                        // MtuCanProtocol, and that null is passed on as the communication
                        // protocol.
                        MtuCanProtocol communicationProtocol = ChannelProperties.CommunicationProtocol.Get(channel) as MtuCanProtocol;

                        foreach (WeakItem device in m_StructuresContainer.Devices[channel])
                        {
                            // The two nulls select the 4-second telegram duration and zero pause
                            // defaults in DeployCanCallbackDevice.
                            DeployCanCallbackDevice(communicationProtocol, null, null, canChannelSection, driverSectionDictionary, device);
                        }
                    }

                    // Cleared so drivers are never shared across channels.
                    driverSectionDictionary.Clear();
                    channelSectionList.Add(canChannelSection);
                }

                return channelSectionList.ToArray();
            }

            /// <summary>
            /// CAN channels, driver sections and endpoints deployment method invocation
            /// </summary>
            /// <returns></returns>
            public override ChannelSection[] Deploy()
            {
                return DeployCan();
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
                // Hard casts throw InvalidCastException when device or group parameters belong to
                // another protocol. The group address consists of the variable group plus the CAN
                // identifier and mux from the group parameters.
                MtuCanDeviceParameters deviceParameters = (MtuCanDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                MtuCanGroupParameters groupParameters = (MtuCanGroupParameters)DataPointProperties.GroupParameters.Get(group);
                ushort address = MtuCanDeviceParameters.DeviceAddressProperty.Get(deviceParameters);

                MtuCanGroupAddress cga = new MtuCanGroupAddress(variableGroup)
                {
                    CanIdentifier = MtuCanGroupParameters.CanIdentifierProperty.Get(groupParameters),
                    Mux = MtuCanGroupParameters.MuxProperty.Get(groupParameters)
                };

                return cga;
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
                // Same steps and checks as FentevoDeploy.CreateVariableAddress, but reading
                // MtuCanDataPointParameters. A non-elementary type yields null, while length and
                // range errors still yield an address.
                FqNameAndOffset fqDataPointName = CreateVariableFqNameAndOffset(dataPoint, 0);
                MtuCanDataPointParameters dataPointParameters = (MtuCanDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                MtuCanGroupParameters groupParameters = (MtuCanGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);
                string[] userMappedVarFwdFqNames = null;
                // Write-only groups take the reverse user-mapped names and read-only groups the
                // forward names; any other group type passes null.
                if (groupType == GroupTypeEnum.WriteOnly)
                    userMappedVarFwdFqNames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                if (groupType == GroupTypeEnum.ReadOnly)
                    userMappedVarFwdFqNames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                ushort dataOffset = MtuCanDataPointParameters.DataOffsetProperty.Get(dataPointParameters);
                byte bitOffset = MtuCanDataPointParameters.BitOffsetProperty.Get(dataPointParameters);
                ushort byteCount = MtuCanDataPointParameters.ByteCountProperty.Get(dataPointParameters);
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
                bool signedness = RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.IsTypeSigned(type as RALROVO.SharkPLC.Compiler.STLib.ElementaryType);
                // Integer division by 8, floored at 1: a size of 16 gives 2, and a size below 8
                // gives 1.
                int dataOffsetGap = RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeSize(type as RALROVO.SharkPLC.Compiler.STLib.ElementaryType) / 8;
                if (dataOffsetGap < 1)
                    dataOffsetGap = 1;
                // The base helper turns the configured byte order and byte count into the
                // permutation stored with the address.
                byte[] transformByteOrder = TransformByteOrder(MtuCanDataPointParameters.ByteOrderProperty.Get(dataPointParameters), byteCount);

                IOBinaryParsingBaseParameters.VariableType variableTypeProperty = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                IOBinaryParsingBaseParameters parametersNow = new IOBinaryParsingBaseParameters(variableTypeProperty, dataOffset, bitOffset, byteCount, arrayTypeLength, signedness);
                // Bit variables may have a zero multi-byte length; every other type needs a
                // positive one.
                if ((parametersNow.Type != IOBinaryParsingBaseParameters.VariableType.Bit) && (parametersNow.MultiByteLen <= 0))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, items, SH.Format("MultiByteLength have to be greater than zero"));
                }
                // The data must end within 602: offset 598 with length 4 passes, while offset 600
                // with length 4 is reported.
                if ((parametersNow.DataOffset + parametersNow.MultiByteLen) > 602)
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, items, SH.Format("DataOffset + MultiByteLength exceeds group data area size"));
                }
                return new MtuCanVariableAddress(variableGroup, fqDataPointName, userMappedVarFwdFqNames, parametersNow, transformByteOrder);
            }
        }
    }
}
