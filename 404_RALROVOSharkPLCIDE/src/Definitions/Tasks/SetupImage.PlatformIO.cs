/*
 * Builds the PlatformIO client-driver part of a deploy image for controller channels that use I2C,
 * OneWire, SPI or GPIO links. The task method creates one PlatformIODeployV5p helper per link
 * protocol, lets it dispatch to the matching Deploy* method, and adds the returned channel
 * sections to the image's real-time communications. Each Deploy* method reserves the channel's bus
 * on the controller, creates the channel and PlatformIO sections, registers devices with their
 * packed register configuration, then builds variable groups whose group and variable addresses
 * come from the CreateGroupAddress and CreateVariableAddress overrides.
 * ConstructConfigurationFixedData turns assigned hardware property values into byte blocks per
 * register, for whole devices and for single groups. Most problems are reported through DeployTask
 * and flagged in ContainsError while processing goes on.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using System;
using Item = RALROVO.ApplicationModel.Infrastructure.Document.Item;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.PlatformIO;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Backend;
using System.Collections.Generic;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Static holder for the deploy task method and its two helper classes; it keeps no state of
    /// its own, so every piece of state lives in the helper instances and in the shared
    /// DeployTaskParameters.
    /// </summary>
    internal static class SetupImage
    {
        /// <summary>
        /// The Task attribute carries this task's name and the name of the RecompileCode task. Each
        /// of the four link protocols gets a fresh PlatformIODeployV5p, so the device address table
        /// of one protocol never carries over to the next, and each helper only sees the channels
        /// of its own protocol through the base class.
        /// </summary>
        [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        private static void SetupPlatformIO(DeployTaskParameters deployParams)
        {
            // The outer handler catches anything the per-protocol handler lets through; it emits a
            // trace rather than an error, and because it wraps the whole loop, the protocols not
            // yet processed when it fires are skipped for this deploy.
            try
            {
                // These four keys are exactly the ones PlatformIODeployV5p.Deploy dispatches on,
                // so Deploy never takes its null branch from this loop. They are processed in the
                // listed order, I2C first and GPIO last.
                foreach (SolutionModel.Protocol protocol in new SolutionModel.Protocol[] { Hw.I2CLinkProtocol.Key, Hw.OneWireLinkProtocol.Key, Hw.SPILinkProtocol.Key, Hw.GPIOLinkProtocol.Key})
                {
                    // A RealTimeChannelSetupImageException raised while building one protocol's
                    // channels is reported against the controller together with the protocol name,
                    // and the loop then moves on to the next protocol instead of stopping.
                    try
                    {
                        // The helper is held as the base RealTimeChannelDeployHelper; Deploy is an
                        // override, so the V5p class picks the Deploy* method for this protocol
                        // from the key passed in.
                        RealTimeChannelDeployHelper platformIODeploy = new PlatformIODeployV5p(protocol, deployParams);
                        // Channels are added only after Deploy has returned the complete array for
                        // the protocol, so an exception thrown part way through adds none of that
                        // protocol's sections to the image.
                        deployParams.Image.RealTimePartitionCommunications.AddChannels(platformIODeploy.Deploy());
                    }
                    catch (RealTimeChannelSetupImageException exc)
                    {
                        DeployTask.EmitError(deployParams.Controller, new[] { deployParams.Controller }, SH.Format(GT._("PlatformIO({0}) deploy error: {1}"), protocol.Name, exc.Message));
                        // Setting ContainsError marks the whole deploy as failed even though the
                        // remaining protocols still run and may add their own sections.
                        deployParams.ContainsError = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("PlatformIO deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }
        
        /// <summary>
        /// Older PlatformIO deploy helper that stores device settings in the section's
        /// DeviceConfiguration dictionary keyed by the device address number and rebuilds the
        /// device address inside every group address. It follows the same order as the V5p class:
        /// Deploy dispatches on the protocol key, each Deploy* fills one section per channel, and
        /// group and variable addresses come from the Create* overrides below.
        /// </summary>
        internal class PlatformIODeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// The link protocol key this instance was created for; Deploy compares it with the Hw
            /// protocol keys to choose the bus handler, so it must be one of the four keys for
            /// Deploy to return sections.
            /// </summary>
            SolutionModel.Protocol m_LinkProtocol;

            /// <summary>
            /// Initializes a new instance of the <see cref="PlatformIODeploy"/> class.
            /// </summary>
            /// <param name="linkProtocol">The protocol preset.</param>
            /// <param name="deployParams">The deploy parameters.</param>
            public PlatformIODeploy(SolutionModel.Protocol linkProtocol, DeployTaskParameters deployParams) : base(linkProtocol, Hw.PlatformIOProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            #region I2C deploy
            /// <summary>
            /// Builds one I2C channel section per channel of this protocol. A channel whose bus
            /// cannot be reserved is skipped with an error, so the returned array can be shorter
            /// than the channel list, or empty when no channel succeeds.
            /// </summary>
            public ChannelSection[] DeployI2C()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (I2CLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    // The bus number comes from the channel's link protocol object; the cast
                    // assumes every channel handled by this helper carries an I2CLinkProtocol, and
                    // a different type would throw InvalidCastException.
                    byte busNum = I2CLinkProtocol.BusNumberProperty.Get(linkProto);

                    // Reserves the communication resource whose key is the prefix i2c: followed by
                    // the bus number, e.g. i2c:3 for bus 3; when TryToAlloc refuses, the else
                    // branch reports the bus as already used.
                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "i2c:" + busNum, m_DeployParams.Controller, channel))
                    {
                        // The identifier passed here is derived from the channel name through
                        // GetStringFNV1Hash32, so it depends on the name and not on the channel's
                        // position in the list.
                        I2CChannelSection i2CChannelSection = new I2CChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        i2CChannelSection.BusNumber = busNum;
                        i2CChannelSection.BaudRate = I2CLinkProtocol.BaudRateProperty.Get(linkProto);
                        i2CChannelSection.AddressingMode = I2CLinkProtocol.AddressingModeProperty.Get(linkProto);
                        // Only the VariableFqName part of each attribute's name-and-offset pair is
                        // passed on to the PlatformIO section; the offset part is not used here.
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        PlatformIOSection platformIOSection = new PlatformIOSection(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);

                        // Only devices in the Data role get a configuration entry; devices with
                        // any other role are passed over and add nothing to the section here.
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                // Device-level register blocks: without a group argument,
                                // ConstructConfigurationFixedData keeps only properties whose
                                // parameters are flagged as global.
                                FixedDataBlock[] fdr = ConstructConfigurationFixedData(m_DeployParams.Controller, channel, device);
                                DeviceI2CLinkParameters linkParam = (DeviceI2CLinkParameters)DeviceProperties.DeviceLinkParameters.Get(device);
                                PlatformIODeviceConfiguration deviceConfiguration = new PlatformIODeviceConfiguration();
                                for (int i = 0; i < fdr.Length; i++)
                                {
                                    // Each block becomes a register-to-bytes pair; the register is
                                    // narrowed to ushort, so a value such as 0x10010 is stored as
                                    // register 0x0010.
                                    deviceConfiguration.RegistersContent.Add(new KeyValuePair<ushort, byte[]>((ushort)fdr[i].Register, fdr[i].Data));
                                }
                                deviceConfiguration.InitializationDelay = DeviceI2CLinkParameters.InitializationDelayProperty.Get(linkParam);
                                deviceConfiguration.InitializationMode = DeviceI2CLinkParameters.PeriodicInitializationProperty.Get(linkParam);
                                deviceConfiguration.NonRegisteredDevice = DeviceI2CLinkParameters.NonRegisterDeviceProperty.Get(linkParam);
                                deviceConfiguration.DriverExtension = null;
                                // A DummyDeviceExtension counts as no extension; any other
                                // extension must produce an image section for this controller,
                                // channel and device, and a null result is reported as unsupported
                                // while the device is still configured.
                                if (DeviceProperties.DeviceExtension.Get(device) != null && !(DeviceProperties.DeviceExtension.Get(device) is DummyDeviceExtension))
                                {
                                    deviceConfiguration.DriverExtension = DeviceProperties.DeviceExtension.Get(device).GetCorrespondingImageSection(m_DeployParams.Controller, channel, device);
                                    if (deviceConfiguration.DriverExtension == null)
                                    {
                                        DeployTask.EmitError(m_DeployParams.Controller, new[] { device }, GT._("Selected device extension is not supported"));
                                        m_DeployParams.ContainsError = true;
                                    }
                                }
                                ulong deviceAddress = DeviceI2CLinkParameters.DeviceAddressProperty.Get(linkParam);
                                // The dictionary is keyed by the bare address number, so two
                                // devices with the same number clash here whatever their
                                // addressing mode; the first device keeps the entry and later ones
                                // are reported and left out of the section.
                                if (platformIOSection.DeviceConfiguration.ContainsKey(deviceAddress))
                                {
                                    DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel, device }, (SH.Format(GT._("Duplicate device address {0} found on this device"), deviceAddress)));
                                    m_DeployParams.ContainsError = true;
                                }
                                else
                                {
                                    platformIOSection.DeviceConfiguration.Add(deviceAddress, deviceConfiguration);
                                }
                            }
                        }

                        // The section must be attached before groups are built, because
                        // GetChannelVariableGroups receives the client driver section and the
                        // merge loop below reads its VariableGroups list.
                        i2CChannelSection.ClientDriverSection = platformIOSection;

                        // Groups come back in the order GetChannelVariableGroups produces them;
                        // each one is either merged into a matching group already in the section
                        // or appended as a new group.
                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, i2CChannelSection.ClientDriverSection);
                        for(int i = 0; i < channelVariableGroups.Count; i++)
                        {
                            Boolean groupResolved = false;
                            var plGroupAddr = (channelVariableGroups[i].GroupAddress as PlatformIOGroupAddress);
                            // Only groups without a device address take part in merging;
                            // CreateGroupAddress gives that length to broadcast groups, so
                            // broadcast groups with the same register or command on different
                            // devices end up as one group, e.g. two devices each with a broadcast
                            // write on command 0x44 yield a single group.
                            if(plGroupAddr.AddressLength == 0)
                            { 
                                // The search covers every group already in the section, including
                                // ones appended earlier in this loop, and stops at the first
                                // match.
                                for(int j = 0; j < i2CChannelSection.ClientDriverSection.VariableGroups.Count && !groupResolved;j++)
                                {
                                    var cfgGroupAddr = (i2CChannelSection.ClientDriverSection.VariableGroups[j].GroupAddress as PlatformIOGroupAddress);
                                    if(cfgGroupAddr.AddressLength == 0 && plGroupAddr.RegisterOrCommand == cfgGroupAddr.RegisterOrCommand)
                                    {
                                        i2CChannelSection.ClientDriverSection.VariableGroups[j].AddVariables(channelVariableGroups[i].VariableAddresses);
                                        groupResolved = true;
                                    }
                                }
                            }

                            // A group that found no match, which includes every group that has a
                            // device address, is appended to the section as a group of its own.
                            if(!groupResolved)
                            {
                                i2CChannelSection.ClientDriverSection.AddVariableGroups(new[] { channelVariableGroups[i] });
                            }
                        }
                        channelSections.Add(i2CChannelSection);
                    }
                    else
                    {
                        // On refusal the channel gets no section and ContainsError is set, but the
                        // remaining channels are still processed.
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }

            #endregion

            #region OneWire deploy
            /// <summary>
            /// Same flow as DeployI2C for OneWire buses, but with no per-device configuration: the
            /// 64-bit device address is built for each group in CreateGroupAddress instead.
            /// </summary>
            public ChannelSection[] DeployOneWire()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (OneWireLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    byte busNum = OneWireLinkProtocol.BusNumberProperty.Get(linkProto);

                    // The resource key joins the onewire: prefix with the bus number, e.g.
                    // onewire:1, so it never equals an i2c: or spi: key with the same number.
                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "onewire:" + busNum, m_DeployParams.Controller, channel))
                    {
                        OneWireChannelSection oneWireChannelSection = new OneWireChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        oneWireChannelSection.BusNumber = busNum;
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                        oneWireChannelSection.ClientDriverSection = new PlatformIOSection(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);

                        // The flag is set before GetChannelVariableGroups runs for this channel;
                        // nothing here resets it, so it stays set for every later channel handled
                        // by this helper instance.
                        m_DontRemoveEmptyGroups = true;

                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, oneWireChannelSection.ClientDriverSection);
                        for (int i = 0; i < channelVariableGroups.Count; i++)
                        {
                            Boolean groupResolved = false;
                            var plGroupAddr = (channelVariableGroups[i].GroupAddress as PlatformIOGroupAddress);
                            // OneWire group addresses normally carry the 8-byte device address, so
                            // only broadcast groups, whose length CreateGroupAddress resets to 0,
                            // can be merged by this loop.
                            if (plGroupAddr.AddressLength == 0)
                            {
                                for (int j = 0; j < oneWireChannelSection.ClientDriverSection.VariableGroups.Count && !groupResolved; j++)
                                {
                                    var cfgGroupAddr = (oneWireChannelSection.ClientDriverSection.VariableGroups[j].GroupAddress as PlatformIOGroupAddress);
                                    if (cfgGroupAddr.AddressLength == 0 && plGroupAddr.RegisterOrCommand == cfgGroupAddr.RegisterOrCommand)
                                    {
                                        oneWireChannelSection.ClientDriverSection.VariableGroups[j].AddVariables(channelVariableGroups[i].VariableAddresses);
                                        groupResolved = true;
                                    }
                                }
                            }

                            if (!groupResolved)
                            {
                                oneWireChannelSection.ClientDriverSection.AddVariableGroups(new[] { channelVariableGroups[i] });
                            }
                        }
                        channelSections.Add(oneWireChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            #region SPI deploy
            /// <summary>
            /// SPI channels take every group exactly as GetChannelVariableGroups returns it; there
            /// is no device configuration and no merging of broadcast groups.
            /// </summary>
            public ChannelSection[] DeploySPI()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (SPILinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    byte busNum = SPILinkProtocol.BusNumberProperty.Get(linkProto);

                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "spi:" + busNum, m_DeployParams.Controller, channel))
                    {
                        SPIChannelSection sPIChannelSection = new SPIChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        sPIChannelSection.BusNumber = busNum;
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        sPIChannelSection.ClientDriverSection = new PlatformIOSection(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);
                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, sPIChannelSection.ClientDriverSection);
                        sPIChannelSection.ClientDriverSection.AddVariableGroups(channelVariableGroups);

                        channelSections.Add(sPIChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            #region DeployGPIO
            /// <summary>
            /// GPIO channels share one device configuration: the register blocks of all data
            /// devices on the channel are appended into a single PlatformIODeviceConfiguration.
            /// </summary>
            public ChannelSection[] DeployGPIO()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (GPIOLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    // GPIO has no bus number property, so every GPIO channel requests the same
                    // resource key gpio:0, and any refusal is reported as bus number 0.
                    byte busNum = 0;

                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "gpio:" + busNum, m_DeployParams.Controller, channel))
                    {
                        GPIOChannelSection gpioChannelSection = new GPIOChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);


                        PlatformIOSection platformIOSection = new PlatformIOSection(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);
                        PlatformIODeviceConfiguration deviceConfiguration = new PlatformIODeviceConfiguration();
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                FixedDataBlock[] fdr = ConstructConfigurationFixedData(m_DeployParams.Controller, channel, device);
                                for (int i = 0; i < fdr.Length; i++)
                                {
                                    // Blocks from different devices are appended one after another
                                    // in device order, without combining blocks that name the same
                                    // register.
                                    deviceConfiguration.RegistersContent.Add(new KeyValuePair<ushort, byte[]>((ushort)fdr[i].Register, fdr[i].Data));
                                }
                            }
                        }
                        // The shared configuration is stored under address 0, the only entry in
                        // this channel's DeviceConfiguration dictionary.
                        platformIOSection.DeviceConfiguration.Add(0, deviceConfiguration);
                        gpioChannelSection.ClientDriverSection = platformIOSection;

                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, platformIOSection);
                        gpioChannelSection.ClientDriverSection.AddVariableGroups(channelVariableGroups);
                        channelSections.Add(gpioChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            /// <summary>
            /// Chooses the bus handler by comparing the stored key with each protocol key; returns
            /// null when the key matches none of the four.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == Hw.I2CLinkProtocol.Key)
                    return DeployI2C();
                if (m_LinkProtocol == Hw.OneWireLinkProtocol.Key)
                    return DeployOneWire();
                if (m_LinkProtocol == Hw.SPILinkProtocol.Key)
                    return DeploySPI();
                if (m_LinkProtocol == Hw.GPIOLinkProtocol.Key)
                    return DeployGPIO();
                return null;
            }

            /// <summary>
            /// Builds the PlatformIO group address for one group of a device. Validation problems
            /// are reported and flagged, but the address is still returned, so a single run can
            /// report several problems in the same group.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                // Group-level register blocks: with a group argument, only non-global properties
                // of the group itself and of data points assigned to it are packed.
                FixedDataBlock[] fdr = ConstructConfigurationFixedData(m_DeployParams.Controller, channel, device, group);
                PlatformIOGroupParameters grpCfg = (PlatformIOGroupParameters)DataPointProperties.GroupParameters.Get(group);
                ushort registerOrCmd = 0;
                ushort grpLength = PlatformIOGroupParameters.LengthProperty.Get(grpCfg);
                Boolean isRead = DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.ReadOnly;
                byte cmdLength = PlatformIOGroupParameters.CommandOrRegisterLengthProperty.Get(grpCfg);

                // The command length must be 1 or 2 bytes; 0 or 3 is reported, and the value is
                // still used below, where OneWire treats anything other than 2 as a one-byte
                // command.
                if(cmdLength < 1 || cmdLength > 2)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Invalid command length for group. Allowed length is 1 or 2 bytes"));
                    m_DeployParams.ContainsError = true;
                }

                // A read-only group has to read at least one byte; write groups may have a length
                // of 0.
                if(isRead && grpLength == 0)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Invalid length for read only group"));
                    m_DeployParams.ContainsError = true;
                }

                PlatformIOGroupAddress gA = new PlatformIOGroupAddress(variableGroup, registerOrCmd, false, grpLength);



                PlatformIODeviceConfiguration grpCfgData = new PlatformIODeviceConfiguration();
                for (int i = 0; i < fdr.Length; i++)
                {
                    grpCfgData.RegistersContent.Add(new KeyValuePair<ushort, byte[]>((ushort)fdr[i].Register, fdr[i].Data));
                }

                gA.GroupConfiguration = grpCfgData;

                var protoKey = ChannelProperties.LinkProtocol.Get(channel);

                // The channel's link protocol decides which address fields are filled: I2C uses
                // the device address and register, OneWire the 64-bit device address and command,
                // SPI no address, and GPIO a start number and length.
                if(protoKey == Hw.I2CLinkProtocol.Key)
                {
                    DeviceI2CLinkParameters paramsI2C = (DeviceI2CLinkParameters)DeviceProperties.DeviceLinkParameters.Get(device);

                    // 7-bit addressing gives a one-byte address and 10-bit a two-byte one; for any
                    // other mode the address fields keep the values the constructor set.
                    switch(Hw.I2CLinkProtocol.AddressingModeProperty.Get(paramsI2C))
                    {
                        case I2CAddressingMode.SevenBits:
                            gA.AddressLength = 1;
                            gA.Address = DeviceI2CLinkParameters.DeviceAddressProperty.Get(paramsI2C);
                            break;
                        case I2CAddressingMode.TenBits:
                            gA.AddressLength = 2;
                            gA.Address = DeviceI2CLinkParameters.DeviceAddressProperty.Get(paramsI2C);
                            break;
                    }
                    

                    // I2C always uses a one-byte register field, so TwoByteCommand is forced false
                    // whatever the command length property says.
                    gA.RegisterOrCommand = PlatformIOGroupParameters.I2CRegisterProperty.Get(grpCfg);
                    gA.ReadBeforeWrite = PlatformIOGroupParameters.ReadBeforeWrite.Get(grpCfg);
                    gA.TwoByteCommand = false;
                    gA.StatusBitPolarity = PlatformIOGroupParameters.StatusBitPolarity.Get(grpCfg);
                    gA.StatusBit = PlatformIOGroupParameters.StatusBit.Get(grpCfg);


                    // Read-before-write only matters for write groups and the status bit only for
                    // read groups, so each one is warned about when set on the other kind of
                    // group; the values are stored anyway.
                    if (isRead)
                    {
                        if (gA.ReadBeforeWrite)
                        {
                            DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Read Before Write used in read only group, parameter will be ignored"));
                        }
                    }
                    else
                    {
                        if (gA.StatusBitPolarity != StatusBitPolarity.Disabled)
                        {
                            DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Status Bit used in write only group, parameter will be ignored"));
                        }
                    }
                } else if(protoKey == Hw.OneWireLinkProtocol.Key)
                {
                    DeviceOneWireLinkParameters paramsOnewire = (DeviceOneWireLinkParameters)DeviceProperties.DeviceLinkParameters.Get(device);

                    // The 64-bit address is packed with the family code in byte 0, the device
                    // address from bit 8 and the CRC code in the top byte. Example: family 0x28,
                    // device address 0x1 and CRC 0xAB give 0xAB00000000000128. A device address
                    // wider than 48 bits would overlap the CRC byte through the OR.
                    ulong familyCode = Hw.DeviceOneWireLinkParameters.FamilyCodeProperty.Get(paramsOnewire);
                    ulong deviceAddr = Hw.DeviceOneWireLinkParameters.DeviceAddressProperty.Get(paramsOnewire);
                    ulong crcCode = Hw.DeviceOneWireLinkParameters.CrcCodeProperty.Get(paramsOnewire);
                    gA.AddressLength = 8;
                    gA.Address = familyCode | (deviceAddr << 8) | (crcCode << 56);
                    gA.RegisterOrCommand = PlatformIOGroupParameters.OneWireCommandProperty.Get(grpCfg);
                    gA.TwoByteCommand = cmdLength == 2;
                    gA.EnableCrcCheck = PlatformIOGroupParameters.EnableCrcCheck.Get(grpCfg);
                    gA.UsedCrcAlgorithm = PlatformIOGroupParameters.UsedCrcAlgorithm.Get(grpCfg);
                    gA.CrcOffset = PlatformIOGroupParameters.CrcOffset.Get(grpCfg);
                    // With CRC checking on, the CRC must fit inside the group data; the OneWire
                    // algorithm counts one byte and any other algorithm zero. Example: group
                    // length 9 and CRC offset 8 give 9, accepted; offset 9 gives 10, rejected.
                    if(gA.EnableCrcCheck)
                    {
                        UInt32 crcLenght = 0;
                        if(gA.UsedCrcAlgorithm == CrcAlgorithm.OneWire)
                        {
                            crcLenght = 1;
                        }
                        if((gA.CrcOffset + crcLenght) > grpLength)
                        {
                            DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("CRC does not fit into group data area"));
                            m_DeployParams.ContainsError = true;
                        }
                    }
                    // With a one-byte command only the low byte is used, so a command of 0x1BE
                    // produces a warning that it becomes 190, that is 0xBE.
                    if(gA.RegisterOrCommand >= 256 && gA.TwoByteCommand == false)
                    {
                        DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, SH.Format(GT._("Command will be truncated to {0} (LSB only). Please check command length property"), gA.RegisterOrCommand & 0xff));
                    }
                    // Both masks are hex strings; ConvertStringToByteBuffer throws on a non-hex
                    // character, and the bare catch turns any such failure into one error covering
                    // both masks.
                    try
                    {
                       gA.InputFilterMask = ConvertStringToByteBuffer(PlatformIOGroupParameters.InputFilterMaskProperty.Get(grpCfg));
                       gA.InputExpectedMask = ConvertStringToByteBuffer(PlatformIOGroupParameters.InputExpectedMaskProperty.Get(grpCfg));
                    }
                    catch
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Bad format of input masks. Cannot parse HEX value."));
                        m_DeployParams.ContainsError = true;
                    }

                    // Filter and expected masks must have the same byte length; "FF" against
                    // "0F00" gives 1 and 2 bytes and is rejected.
                    if(gA.InputFilterMask.Length != gA.InputExpectedMask.Length)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Bad format of input masks. Different length."));
                        m_DeployParams.ContainsError = true;
                    }

                } else if(protoKey == Hw.SPILinkProtocol.Key)
                {
                    // SPI groups carry no device address at all.
                    gA.AddressLength = 0;
                } else if(protoKey == Hw.GPIOLinkProtocol.Key)
                {
                    gA.AddressLength = 0;
                    
                    // GPIO groups reuse the register field for the start number and take their
                    // length from the group length property.
                    gA.RegisterOrCommand = PlatformIOGroupParameters.GPIOStartNumberProperty.Get(grpCfg);
                    gA.Length = PlatformIOGroupParameters.LengthProperty.Get(grpCfg);
                }

                
                // A broadcast group drops its address entirely, which is also what lets DeployI2C
                // and DeployOneWire merge such groups; broadcasting a read-only group is reported
                // as an error.
                if(PlatformIOGroupParameters.BroadcastMessage.Get(grpCfg))
                {
                    gA.AddressLength = 0;
                    gA.Address = 0;
                    if (isRead)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Broadcast address cannot be used for read only group"));
                        m_DeployParams.ContainsError = true;
                    }
                }
                
                // device paramters setup
                PlatformIODeviceParameters devPar = (PlatformIODeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                return gA;
            }

            /// <summary>
            /// Builds the address of one data point inside its group: direction, mapped variables,
            /// offsets, byte order and optional masks. Errors are reported per data point and the
            /// address is still returned.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                FqNameAndOffset fqDataPoint = CreateVariableFqNameAndOffset(dataPoint);
                PlatformIODataPointParameters dpPar = (PlatformIODataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                PlatformIOGroupParameters grpPar = (PlatformIOGroupParameters)DataPointProperties.GroupParameters.Get(group);
                // The direction is read from the data point itself; write-only takes the reverse
                // user mappings, read-only the forward ones, and any other value leaves the name
                // list null.
                GroupTypeEnum direction = DataPointProperties.GroupTypeProperty.Get(dataPoint);
                UInt32 grpLength = PlatformIOGroupParameters.LengthProperty.Get(grpPar);

                string[] userMappedVariableFqNames = null;
                if (direction == GroupTypeEnum.WriteOnly)
                {
                    userMappedVariableFqNames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                }
                if(direction == GroupTypeEnum.ReadOnly)
                {
                    userMappedVariableFqNames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                }
                UInt16 dataOffset = PlatformIODataPointParameters.DataOffsetProperty.Get(dpPar);
                Byte bitOffset = PlatformIODataPointParameters.BitOffsetProperty.Get(dpPar);
                UInt16 byteCount = PlatformIODataPointParameters.ByteCountProperty.Get(dpPar);
                UInt32 arrayLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);
                LibraryElementReference dpType = DataPointProperties.TypeProperty.Get(dataPoint);
                // The data point needs an elementary ST type; otherwise the error is raised and
                // the code goes on with isSigned false.
                if (dpType == null || !(dpType.Element is ElementaryType))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { dataPoint }, GT._("Unknown or invalid assigned ST type"));
                }

                ElementaryType eT = dpType?.Element as ElementaryType;
                // Signedness comes from the backend helpers for the elementary type and is passed
                // to the parsing parameters below.
                Boolean isSigned = eT != null && BackendHelpers.IsTypeSigned(eT);
                int eTypeSize = eT != null ? BackendHelpers.GetTypeSize(eT) / 8 : 0;

                UInt16 writeOffsetGap = PlatformIODataPointParameters.WriteOffsetGapProperty.Get(dpPar);
                // byte order
                byte[] cbByteOrder = new byte[8];                
                try
                {
                    // If TransformByteOrder rejects the byte order setting with an
                    // ArgumentException, its message is reported and the zero-filled 8-byte
                    // default stays in place.
                    cbByteOrder = TransformByteOrder(PlatformIODataPointParameters.ByteOrderProperty.Get(dpPar), byteCount);
                }
                catch (ArgumentException ex)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, ex.Message);
                    m_DeployParams.ContainsError = true;
                }

                if (direction == GroupTypeEnum.ReadOnly)
                {
                    // Read-only points must lie entirely inside the group data: offset 6 with 4
                    // bytes needs a group length of at least 10, so a length of 8 is rejected.
                    if ((dataOffset + byteCount) > grpLength)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, GT._("DataOffset + MultiByteLength is greater than group data area size"));
                        m_DeployParams.ContainsError = true;
                    }
                }
                else
                {
                    // For write points only the write offset gap is checked against the group
                    // length; data offset and byte count are not.
                    if(writeOffsetGap > grpLength)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, GT._("WriteOffsetGap is greater than group data area size"));
                        m_DeployParams.ContainsError = true;
                    }
                }

                IOBinaryParsingBaseParameters.VariableType commValueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

                IOBinaryParsingBaseParameters vD = new IOBinaryParsingBaseParameters(commValueType, dataOffset, bitOffset, byteCount, arrayLength, isSigned);
                
                uint andMask = PlatformIODataPointParameters.AndMaskProperty.Get(dpPar);
                uint orMask = PlatformIODataPointParameters.OrMaskProperty.Get(dpPar);
                // Masks apply only when the and-mask is nonzero and the value is a plain built-in
                // type; a zero and-mask leaves the type unchanged and the or-mask unused.
                if(andMask != 0 && vD.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
                {
                    // this is hack to signalize that we are reading special type of variable where And&Or masks and shift operation will work
                    vD.Type = IOBinaryParsingBaseParameters.VariableType.BuiltInWIthMasks;
                    // Both masks are split least significant byte first, one byte per data byte.
                    // Example: and-mask 0x0FF0 and or-mask 0x8000 with 2 bytes give AndMask {0xF0,
                    // 0x0F} and OrMask {0x00, 0x80}.
                    for (int j = 0; j < byteCount; j++)
                    {
                        vD.AndMask[j] = (byte)((andMask >> (j * 8)) & 0xFF);
                        vD.OrMask[j] = (byte)((orMask >> (j * 8)) & 0xFF);
                    }
                }

                return new PlatformIOVariableAddress(variableGroup, fqDataPoint, userMappedVariableFqNames, vD, writeOffsetGap, cbByteOrder);
            }

            /// <summary>
            /// Parses a hex string into bytes, two digits per byte. Null or empty yields an empty
            /// array, and an odd digit count is padded with a trailing 0, so "ABC" becomes the
            /// bytes 0xAB and 0xC0. A character that is not a hex digit makes Convert.ToByte throw
            /// FormatException.
            /// </summary>
            public byte[] ConvertStringToByteBuffer(string strBuff)
            {
                if (String.IsNullOrEmpty(strBuff))
                    return new byte[0];

                strBuff = strBuff.ToUpperInvariant();
                if (strBuff.Length % 2 != 0) // Append '0' if masks length is odd
                {
                    strBuff += '0';
                }
                byte[] buff = new byte[strBuff.Length / 2];
                for (int i = 0; i < strBuff.Length; i += 2)
                {
                    buff[i >> 1] = Convert.ToByte(strBuff.Substring(i, 2), 16);
                }
                return buff;
            }

            /// <summary>
            /// Packs assigned hardware property values into one byte block per register. Without a
            /// group it takes the device's global properties; with a group, the non-global
            /// properties of the group and its data points. Blocks are sorted by register, except
            /// on OneWire channels, where first-appearance order is kept.
            /// </summary>
            private static FixedDataBlock[] ConstructConfigurationFixedData(Item controller, Item channel, Item device, Item group = null)
            {
                List<FixedDataBlock> cfgDataList = new List<FixedDataBlock>();
                Boolean onewire = ChannelProperties.LinkProtocol.Get(channel) is OneWireLinkProtocol;
                // construct from device configuration as well primitive variables

                var diagAttributes = (from x in (@group == null ? device.DescendantsAndSelf() : device.DescendantsAndSelf().Where(x => DataPointProperties.GroupProperty.Get(x) == @group.GetName() || x.Equals(@group)))
                                      select new { Target = x, Prop = AssignableProperties.AssignedHwProperties.Get(x) }
                                      into x
                                      where x.Prop.Count() > 0
                                      from p in x.Prop
                                      select new { Target = x.Target, Prop = p }
                into x
                                      where !x.Target.IsItem("datapoint") || (DataPointProperties.MappingDefinition.Get(x.Target)?.Count() > 0) || (DataPointProperties.RevMappingDefinition.Get(x.Target)?.Count() > 0)
                                      where (@group == null) ? PlatformIoAssignablePropertyParameters.GlobalParameter.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) : !PlatformIoAssignablePropertyParameters.GlobalParameter.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop))
                                      select x);

                // The query above pairs each item with each of its assigned hardware properties;
                // data points count only when they have a forward or reverse mapping. Sorting by
                // register is skipped for OneWire, so its blocks follow item order.
                if (!onewire)
                    diagAttributes = diagAttributes.OrderBy(x => PlatformIoAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)));
                
                // Properties are grouped by register; GroupBy keeps first-appearance order, which
                // is the sorted order on non-OneWire channels.
                foreach (var regGroup in diagAttributes.GroupBy(x => PlatformIoAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop))).ToArray())
                {
                    var regDiag = regGroup.ToArray();
                    // Every entry in a group has the same register, so lowestOffset ends up as
                    // that register, while highestOffset is the largest offset plus byte count and
                    // sets the block size. Example: fields at offset 0 with 1 byte and offset 1
                    // with 2 bytes give a 3-byte block.
                    UInt32 lowestOffset = UInt32.MaxValue;
                    UInt32 highestOffset = 0;
                    foreach (var prop in regDiag)
                    {
                        UInt32 reg = PlatformIoAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                        UInt32 offset = PlatformIoAssignablePropertyParameters.Offset.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                        UInt32 byteCount = PlatformIoAssignablePropertyParameters.ByteCount.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                        if ((offset + byteCount) > highestOffset)
                            highestOffset = (offset + byteCount);
                        if (reg < lowestOffset)
                            lowestOffset = reg;
                    }
                    // The buffer starts zeroed and each field is OR-ed in, so fields that share a
                    // byte combine instead of overwriting each other.
                    byte[] setupData = new byte[highestOffset];
                    foreach (var prop in regDiag)
                    {
                        PlatformIoAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop) as PlatformIoAssignablePropertyParameters;

                        var property = PrototypeAssignableProperty.Property.Get(prop.Prop);
                        var value = property.Get(prop.Target);
                        UInt64 valueNum = 0;
                        int shiftValue = PlatformIoAssignablePropertyParameters.ShiftValue.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                        // A Boolean becomes 0 or 1 before the shift; with a shift of 4, true sets
                        // bit 4, giving 0x10.
                        if (value is Boolean)
                        {
                            valueNum = (UInt64)((Boolean)value ? 1 : 0);
                        }
                        else if (value is TimeSpan)
                        {
                            // TimeSpan values are handled in seconds and clamped into the
                            // property's limits when limits are defined; the unclamped seconds are
                            // kept for the error check.
                            double timeValue = ((TimeSpan)value).TotalSeconds;
                            double originalValue = timeValue;
                            var limits = AssignableMetaProperties.Limits.Get(property);
                            if (limits != null)
                            {
                                timeValue = Math.Max(Math.Min(limits.Maximal, timeValue), limits.Minimal);
                            }

                            var ranges = AssignableMetaProperties.Ranges.Get(property);
                            UInt16 rangeNum = 0;

                            if (ranges != null)
                            {
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    // The first range containing the clamped value converts it as
                                    // value times Multiplier plus Addition, then rounds. Example:
                                    // 0.25 s in a range with multiplier 1000 and addition 0
                                    // becomes 250. The range number, shifted by RangeNumberShift
                                    // when that is not negative, is OR-ed into the result later.
                                    if (timeValue >= ranges[i].Low && timeValue <= ranges[i].High)
                                    {
                                        timeValue = ranges[i].Multiplier * timeValue + ranges[i].Addition;
                                        if(ranges[i].RangeNumberShift > -1)
                                            rangeNum = (UInt16)(ranges[i].RangeNumber << ranges[i].RangeNumberShift);
                                        timeValue = Math.Round(timeValue);
                                        // The rounded value is converted back through the same
                                        // range, and a relative difference of more than 1 percent
                                        // from the entered seconds produces a warning, not an
                                        // error.
                                        var orig = (int)timeValue - ranges[i].Addition;
                                        var curr = orig / ranges[i].Multiplier;
                                        if (Math.Abs(((curr - originalValue) / originalValue) * 100 ) > 1)
                                        {
                                            DeployTask.EmitWarning(controller, new[] { channel, device },
                                                                   SH.Format("Property '{0}' - Calculated value has error greater than 1 % (Entered: {1}, Calucalted: {2})",
                                                                             MetadataProperties.DisplayName.Get(property), originalValue, curr) );
                                        }
                                        // Only the first matching range is applied; later ranges
                                        // are not checked.
                                        break;
                                    }
                                }
                            }
                            // With no matching range the clamped seconds are truncated to an
                            // integer and rangeNum stays 0.
                            valueNum = (UInt64)timeValue | rangeNum;
                        }
                        else
                        {
                            try
                            {
                                // Other values are widened by their exact runtime type; signed
                                // values are sign-extended, so Int16 -1 fills every written byte
                                // with 0xFF. Any other type goes through an Int32 unboxing, and if
                                // that or the type lookup throws, the empty catch leaves the value
                                // at 0.
                                if (value.GetType() == typeof(Byte))
                                    valueNum = (Byte)value;
                                else if (value.GetType() == typeof(UInt16))
                                    valueNum = (UInt16)value;
                                else if (value.GetType() == typeof(UInt32))
                                    valueNum = (UInt32)value;
                                else if (value.GetType() == typeof(Int64))
                                    valueNum = (UInt64)(Int64)value;
                                else if (value.GetType() == typeof(Int16))
                                    valueNum = (UInt64)(Int16)value;
                                else if (value.GetType() == typeof(Int32))
                                    valueNum = (UInt64)((Int32)value);
                                else
                                    valueNum = (UInt64)(Int32)value;
                            } catch(Exception){}
                        }

                        // The shift places the value at its bit position before it is split into
                        // bytes.
                        valueNum = valueNum << shiftValue;

                        UInt32 offset = PlatformIoAssignablePropertyParameters.Offset.Get(param);
                        UInt32 byteCount = PlatformIoAssignablePropertyParameters.ByteCount.Get(param);
                        // Bytes are written least significant first from the field offset.
                        // Example: 0x1234 at offset 1 with 2 bytes sets byte 1 to 0x34 and byte 2
                        // to 0x12.
                        for (int i = 0; i < byteCount; i++)
                        {
                            setupData[offset + i] |= (Byte)((valueNum >> (i << 3)) & 0xFF);
                        }
                        
                        
                    }
                    // Each finished block is tagged with its register value.
                    cfgDataList.Add(new FixedDataBlock(lowestOffset, setupData));
                }
                // Non-OneWire blocks are sorted by register once more; OneWire keeps the grouping
                // order.
                if (onewire)
                    return cfgDataList.ToArray();
                else
                    return cfgDataList.OrderBy(x => x.Register).ToArray();
            }


        }

        /// <summary>
        /// PlatformIO deploy helper used by SetupPlatformIO. It creates PlatformIODeviceAddress
        /// objects, adds them to the section, and keeps them in m_DeviceAddresses so that
        /// CreateGroupAddress can link each group to its device's address object. The Deploy*
        /// methods therefore register devices before the channel's groups are built.
        /// </summary>
        internal class PlatformIODeployV5p : RealTimeChannelDeployHelper
        {
            SolutionModel.Protocol m_LinkProtocol;
            /// <summary>
            /// Maps each device item to the address object created for it; filled by the Deploy*
            /// methods and read by CreateGroupAddress. It lives for the whole helper, across every
            /// channel of its protocol, and SPI and GPIO map all data devices of a channel to one
            /// shared entry.
            /// </summary>
            private Dictionary<Item, PlatformIODeviceAddress> m_DeviceAddresses = new Dictionary<Item, PlatformIODeviceAddress>();

            /// <summary>
            /// Initializes a new instance of the <see cref="PlatformIODeployV5p"/> class.
            /// </summary>
            /// <param name="linkProtocol">The protocol preset.</param>
            /// <param name="deployParams">The deploy parameters.</param>
            public PlatformIODeployV5p(SolutionModel.Protocol linkProtocol, DeployTaskParameters deployParams) : base(linkProtocol, Hw.PlatformIOProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            #region I2C deploy
            /// <summary>
            /// Per channel: reserve the bus, create a PlatformIOSectionV5p, add one address object
            /// per data device with its global register blocks and initialization settings, then
            /// build the groups and merge broadcast groups.
            /// </summary>
            public ChannelSection[] DeployI2C()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (I2CLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    byte busNum = I2CLinkProtocol.BusNumberProperty.Get(linkProto);

                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "i2c:" + busNum, m_DeployParams.Controller, channel))
                    {
                        I2CChannelSection i2CChannelSection = new I2CChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        i2CChannelSection.BusNumber = busNum;
                        i2CChannelSection.BaudRate = I2CLinkProtocol.BaudRateProperty.Get(linkProto);
                        i2CChannelSection.AddressingMode = I2CLinkProtocol.AddressingModeProperty.Get(linkProto);
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        PlatformIOSectionV5p platformIOSection = new PlatformIOSectionV5p(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);

                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                FixedDataBlock[] fdr = ConstructConfigurationFixedData(m_DeployParams.Controller, channel, device);
                                DeviceI2CLinkParameters linkParam = (DeviceI2CLinkParameters)DeviceProperties.DeviceLinkParameters.Get(device);
                                // The address object is created against this channel's section,
                                // but it is added to the section only when its address is not a
                                // duplicate.
                                PlatformIODeviceAddress deviceConfiguration = new PlatformIODeviceAddress(platformIOSection);
                                // The addressing mode read from the device parameters decides the
                                // address length: one byte for 7-bit and two for 10-bit.
                                switch (Hw.I2CLinkProtocol.AddressingModeProperty.Get(linkParam))
                                {
                                    case I2CAddressingMode.SevenBits:
                                        deviceConfiguration.AddressLength = 1;
                                        deviceConfiguration.Address = DeviceI2CLinkParameters.DeviceAddressProperty.Get(linkParam);
                                        break;
                                    case I2CAddressingMode.TenBits:
                                        deviceConfiguration.AddressLength = 2;
                                        deviceConfiguration.Address = DeviceI2CLinkParameters.DeviceAddressProperty.Get(linkParam);
                                        break;
                                }
                                for (int i = 0; i < fdr.Length; i++)
                                {
                                    deviceConfiguration.RegistersContent.Add(new KeyValuePair<ushort, byte[]>((ushort)fdr[i].Register, fdr[i].Data));
                                }
                                deviceConfiguration.InitializationDelay = DeviceI2CLinkParameters.InitializationDelayProperty.Get(linkParam);
                                deviceConfiguration.InitializationMode = DeviceI2CLinkParameters.PeriodicInitializationProperty.Get(linkParam);
                                deviceConfiguration.NonRegisteredDevice = DeviceI2CLinkParameters.NonRegisterDeviceProperty.Get(linkParam);
                                deviceConfiguration.DriverExtension = null;
                                if (DeviceProperties.DeviceExtension.Get(device) != null && !(DeviceProperties.DeviceExtension.Get(device) is DummyDeviceExtension))
                                {
                                    deviceConfiguration.DriverExtension = DeviceProperties.DeviceExtension.Get(device).GetCorrespondingImageSection(m_DeployParams.Controller, channel, device);
                                    if (deviceConfiguration.DriverExtension == null)
                                    {
                                        DeployTask.EmitError(m_DeployParams.Controller, new[] { device }, GT._("Selected device extension is not supported"));
                                        m_DeployParams.ContainsError = true;
                                    }
                                }
                                // deviceAddress only feeds the error message; the duplicate check
                                // itself compares the fields of the address objects.
                                ulong deviceAddress = DeviceI2CLinkParameters.DeviceAddressProperty.Get(linkParam);
                                // The duplicate check compares address and address length among
                                // the devices of the current channel only. A 7-bit and a 10-bit
                                // device with equal numbers do not collide.
                                if (m_DeviceAddresses.Any(x => m_StructuresContainer.Devices[channel].Cast<Item>().Contains(x.Key) && x.Value.AddressLength == deviceConfiguration.AddressLength && x.Value.Address == deviceConfiguration.Address))
                                {
                                    DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel, device }, (SH.Format(GT._("Duplicate device address {0} found on this device"), deviceAddress)));
                                    m_DeployParams.ContainsError = true;
                                }
                                else
                                {
                                    // A device rejected as a duplicate gets no entry in
                                    // m_DeviceAddresses, so CreateGroupAddress reports that its
                                    // groups have no address if groups are built for it.
                                    m_DeviceAddresses.Add(device, deviceConfiguration);
                                    platformIOSection.AddDevices(new[] { deviceConfiguration });
                                }
                            }
                        }

                        // Attached before the groups are built; the merge loop below reads the
                        // section's VariableGroups.
                        i2CChannelSection.ClientDriverSection = platformIOSection;

                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, i2CChannelSection.ClientDriverSection);
                        for (int i = 0; i < channelVariableGroups.Count; i++)
                        {
                            Boolean groupResolved = false;
                            var plGroupAddr = (channelVariableGroups[i].GroupAddress as PlatformIOGroupAddressV5p);
                            // Only broadcast groups are merged: a broadcast group whose register
                            // or command matches one already in the section adds its variables
                            // there. Example: two devices each with a broadcast write to register
                            // 0x10 end up as one group.
                            if (plGroupAddr.SendAsBrodcast)
                            {
                                for (int j = 0; j < i2CChannelSection.ClientDriverSection.VariableGroups.Count && !groupResolved; j++)
                                {
                                    var cfgGroupAddr = (i2CChannelSection.ClientDriverSection.VariableGroups[j].GroupAddress as PlatformIOGroupAddressV5p);
                                    if (cfgGroupAddr.SendAsBrodcast && plGroupAddr.RegisterOrCommand == cfgGroupAddr.RegisterOrCommand)
                                    {
                                        i2CChannelSection.ClientDriverSection.VariableGroups[j].AddVariables(channelVariableGroups[i].VariableAddresses);
                                        groupResolved = true;
                                    }
                                }
                            }

                            // Non-broadcast groups and broadcast groups without a match are
                            // appended unchanged.
                            if (!groupResolved)
                            {
                                i2CChannelSection.ClientDriverSection.AddVariableGroups(new[] { channelVariableGroups[i] });
                            }
                        }
                        channelSections.Add(i2CChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            #region OneWire deploy
            /// <summary>
            /// Registers each data device's 64-bit address on the channel section; no register
            /// blocks are collected for OneWire devices here.
            /// </summary>
            public ChannelSection[] DeployOneWire()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (OneWireLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    byte busNum = OneWireLinkProtocol.BusNumberProperty.Get(linkProto);

                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "onewire:" + busNum, m_DeployParams.Controller, channel))
                    {
                        OneWireChannelSection oneWireChannelSection = new OneWireChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        oneWireChannelSection.BusNumber = busNum;
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                        PlatformIOSectionV5p clientDriver = new PlatformIOSectionV5p(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);
                        oneWireChannelSection.ClientDriverSection = clientDriver;

                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                PlatformIODeviceAddress deviceConfiguration = new PlatformIODeviceAddress(clientDriver);
                                DeviceOneWireLinkParameters linkParam = (DeviceOneWireLinkParameters)DeviceProperties.DeviceLinkParameters.Get(device);

                                ulong familyCode = Hw.DeviceOneWireLinkParameters.FamilyCodeProperty.Get(linkParam);
                                ulong deviceAddr = Hw.DeviceOneWireLinkParameters.DeviceAddressProperty.Get(linkParam);
                                ulong crcCode = Hw.DeviceOneWireLinkParameters.CrcCodeProperty.Get(linkParam);
                                deviceConfiguration.AddressLength = 8;
                                // Same packing as the older helper: family code in the low byte,
                                // device address from bit 8 and the CRC code from bit 56.
                                deviceConfiguration.Address = familyCode | (deviceAddr << 8) | (crcCode << 56);

                                // Each device maps two fixed keys to the parameter file
                                // identifiers obtained for its addressLo and addressHi parameters.
                                deviceConfiguration.ParametersMapping.Add((UInt16)8192, m_DeployParams.GetParameterFileId(device, "addressLo", OemKeyDataType.Enumeration));
                                deviceConfiguration.ParametersMapping.Add((UInt16)8193, m_DeployParams.GetParameterFileId(device, "addressHi", OemKeyDataType.Enumeration));

                                // Dictionary.Add throws ArgumentException if the same device item
                                // is already present, and that exception reaches only the outer
                                // handler in SetupPlatformIO.
                                m_DeviceAddresses.Add(device, deviceConfiguration);
                                clientDriver.AddDevices(new[] { deviceConfiguration });
                            }
                        }

                        // Set before the groups are built and not reset, so it also holds for
                        // later channels of this helper.
                        m_DontRemoveEmptyGroups = true;

                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, oneWireChannelSection.ClientDriverSection);
                        for (int i = 0; i < channelVariableGroups.Count; i++)
                        {
                            Boolean groupResolved = false;
                            var plGroupAddr = (channelVariableGroups[i].GroupAddress as PlatformIOGroupAddressV5p);
                            if (plGroupAddr.SendAsBrodcast)
                            {
                                for (int j = 0; j < oneWireChannelSection.ClientDriverSection.VariableGroups.Count && !groupResolved; j++)
                                {
                                    var cfgGroupAddr = (oneWireChannelSection.ClientDriverSection.VariableGroups[j].GroupAddress as PlatformIOGroupAddressV5p);
                                    if (cfgGroupAddr.SendAsBrodcast && plGroupAddr.RegisterOrCommand == cfgGroupAddr.RegisterOrCommand)
                                    {
                                        oneWireChannelSection.ClientDriverSection.VariableGroups[j].AddVariables(channelVariableGroups[i].VariableAddresses);
                                        groupResolved = true;
                                    }
                                }
                            }

                            if (!groupResolved)
                            {
                                oneWireChannelSection.ClientDriverSection.AddVariableGroups(new[] { channelVariableGroups[i] });
                            }
                        }
                        channelSections.Add(oneWireChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            #region SPI deploy
            /// <summary>
            /// Builds SPI channel sections. One address entry with a zero address is shared by
            /// every server device of the channel.
            /// </summary>
            public ChannelSection[] DeploySPI()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (SPILinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    byte busNum = SPILinkProtocol.BusNumberProperty.Get(linkProto);

                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "spi:" + busNum, m_DeployParams.Controller, channel))
                    {
                        SPIChannelSection sPIChannelSection = new SPIChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        sPIChannelSection.BusNumber = busNum;
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        PlatformIOSectionV5p platformIOSectionV5P = new PlatformIOSectionV5p(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);
                        // The shared entry keeps length 0 and address 0 for the whole channel, so
                        // groups of different devices all point at it.
                        PlatformIODeviceAddress deviceConfiguration = new PlatformIODeviceAddress(platformIOSectionV5P);
                        deviceConfiguration.AddressLength = 0;
                        deviceConfiguration.Address = 0;
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                // Mapping each data device lets CreateGroupAddress find the shared
                                // address for that device's groups.
                                m_DeviceAddresses.Add(device, deviceConfiguration);
                            }
                        }
                        // The shared entry is added to the section once, after every device has
                        // been mapped.
                        platformIOSectionV5P.AddDevices(new[] { deviceConfiguration });
                        sPIChannelSection.ClientDriverSection = platformIOSectionV5P;
                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, sPIChannelSection.ClientDriverSection);
                        sPIChannelSection.ClientDriverSection.AddVariableGroups(channelVariableGroups);

                        channelSections.Add(sPIChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            #region DeployGPIO
            /// <summary>
            /// Like SPI, one shared zero address per channel, but each data device's global
            /// register blocks are also collected into that shared entry.
            /// </summary>
            public ChannelSection[] DeployGPIO()
            {
                List<ChannelSection> channelSections = new List<ChannelSection>();
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    var linkProto = (GPIOLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    byte busNum = 0;

                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.Communication, "gpio:" + busNum, m_DeployParams.Controller, channel))
                    {
                        GPIOChannelSection gpioChannelSection = new GPIOChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(channel.GetName()));
                        FqNameAndOffset errorAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        FqNameAndOffset priorityRefreshAttributeFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);


                        PlatformIOSectionV5p platformIOSection = new PlatformIOSectionV5p(m_DeployParams.Image, errorAttributeFqName.VariableFqName, priorityRefreshAttributeFqName.VariableFqName, 5);
                        PlatformIODeviceAddress deviceConfiguration = new PlatformIODeviceAddress(platformIOSection);
                        deviceConfiguration.AddressLength = 0;
                        deviceConfiguration.Address = 0;
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                FixedDataBlock[] fdr = ConstructConfigurationFixedData(m_DeployParams.Controller, channel, device);
                                for (int i = 0; i < fdr.Length; i++)
                                {
                                    // Register blocks of all data devices accumulate in the shared
                                    // entry in device order.
                                    deviceConfiguration.RegistersContent.Add(new KeyValuePair<ushort, byte[]>((ushort)fdr[i].Register, fdr[i].Data));
                                }
                                m_DeviceAddresses.Add(device, deviceConfiguration);
                            }
                        }
                        platformIOSection.AddDevices(new[] { deviceConfiguration });
                        gpioChannelSection.ClientDriverSection = platformIOSection;

                        List<VariableGroup> channelVariableGroups = GetChannelVariableGroups(channel, platformIOSection);
                        // Groups are added without broadcast merging, as on SPI.
                        platformIOSection.AddVariableGroups(channelVariableGroups);
                        channelSections.Add(gpioChannelSection);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Bus number {0} already used, please select other bus"), busNum));
                        m_DeployParams.ContainsError = true;
                    }
                }
                return channelSections.ToArray();
            }
            #endregion

            /// <summary>
            /// Returns null when the key matches none of the four protocols; SetupPlatformIO passes
            /// only these four.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == Hw.I2CLinkProtocol.Key)
                    return DeployI2C();
                if (m_LinkProtocol == Hw.OneWireLinkProtocol.Key)
                    return DeployOneWire();
                if (m_LinkProtocol == Hw.SPILinkProtocol.Key)
                    return DeploySPI();
                if (m_LinkProtocol == Hw.GPIOLinkProtocol.Key)
                    return DeployGPIO();
                return null;
            }

            /// <summary>
            /// Same validation as the older helper, but the device address comes from
            /// m_DeviceAddresses instead of being rebuilt per group, and broadcast is kept as a
            /// flag rather than a zeroed address.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                FixedDataBlock[] fdr = ConstructConfigurationFixedData(m_DeployParams.Controller, channel, device, group);
                PlatformIOGroupParameters grpCfg = (PlatformIOGroupParameters)DataPointProperties.GroupParameters.Get(group);
                ushort registerOrCmd = 0;
                ushort grpLength = PlatformIOGroupParameters.LengthProperty.Get(grpCfg);
                Boolean isRead = DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.ReadOnly;
                byte cmdLength = PlatformIOGroupParameters.CommandOrRegisterLengthProperty.Get(grpCfg);

                if (cmdLength < 1 || cmdLength > 2)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Invalid command length for group. Allowed length is 1 or 2 bytes"));
                    m_DeployParams.ContainsError = true;
                }

                if (isRead && grpLength == 0)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Invalid length for read only group"));
                    m_DeployParams.ContainsError = true;
                }

                PlatformIOGroupAddressV5p gA = new PlatformIOGroupAddressV5p(variableGroup, registerOrCmd, false, grpLength);

                // A device missing from m_DeviceAddresses, such as an I2C device rejected as a
                // duplicate, gets an error and null is returned instead of a group address.
                if (!m_DeviceAddresses.ContainsKey(device))
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Cannot find address for this group."));
                    m_DeployParams.ContainsError = true;
                    return null;
                }
                // The group holds a reference to the device's address object, so SPI and GPIO
                // groups of one channel all share the same object.
                gA.DeviceAddress = m_DeviceAddresses[device];

                PlatformIODeviceConfiguration grpCfgData = new PlatformIODeviceConfiguration();
                for (int i = 0; i < fdr.Length; i++)
                {
                    grpCfgData.RegistersContent.Add(new KeyValuePair<ushort, byte[]>((ushort)fdr[i].Register, fdr[i].Data));
                }

                gA.GroupConfiguration = grpCfgData;

                var protoKey = ChannelProperties.LinkProtocol.Get(channel);

                // I2C addressing lives on the device entry, so only register, read-before-write
                // and status bit settings are set on the group.
                if (protoKey == Hw.I2CLinkProtocol.Key)
                {
                    gA.RegisterOrCommand = PlatformIOGroupParameters.I2CRegisterProperty.Get(grpCfg);
                    gA.ReadBeforeWrite = PlatformIOGroupParameters.ReadBeforeWrite.Get(grpCfg);
                    gA.TwoByteCommand = false;
                    gA.StatusBitPolarity = PlatformIOGroupParameters.StatusBitPolarity.Get(grpCfg);
                    gA.StatusBit = PlatformIOGroupParameters.StatusBit.Get(grpCfg);


                    if (isRead)
                    {
                        if (gA.ReadBeforeWrite)
                        {
                            DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Read Before Write used in read only group, parameter will be ignored"));
                        }
                    }
                    else
                    {
                        if (gA.StatusBitPolarity != StatusBitPolarity.Disabled)
                        {
                            DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Status Bit used in write only group, parameter will be ignored"));
                        }
                    }
                }
                else if (protoKey == Hw.OneWireLinkProtocol.Key)
                {
                    // OneWire groups take the command from their own property; the 64-bit address
                    // already sits on the device entry.
                    gA.RegisterOrCommand = PlatformIOGroupParameters.OneWireCommandProperty.Get(grpCfg);
                    gA.TwoByteCommand = cmdLength == 2;
                    gA.EnableCrcCheck = PlatformIOGroupParameters.EnableCrcCheck.Get(grpCfg);
                    gA.UsedCrcAlgorithm = PlatformIOGroupParameters.UsedCrcAlgorithm.Get(grpCfg);
                    gA.CrcOffset = PlatformIOGroupParameters.CrcOffset.Get(grpCfg);
                    if (gA.EnableCrcCheck)
                    {
                        UInt32 crcLenght = 0;
                        if (gA.UsedCrcAlgorithm == CrcAlgorithm.OneWire)
                        {
                            crcLenght = 1;
                        }
                        if ((gA.CrcOffset + crcLenght) > grpLength)
                        {
                            DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("CRC does not fit into group data area"));
                            m_DeployParams.ContainsError = true;
                        }
                    }
                    if (gA.RegisterOrCommand >= 256 && gA.TwoByteCommand == false)
                    {
                        DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, SH.Format(GT._("Command will be truncated to {0} (LSB only). Please check command length property"), gA.RegisterOrCommand & 0xff));
                    }
                    try
                    {
                        gA.InputFilterMask = ConvertStringToByteBuffer(PlatformIOGroupParameters.InputFilterMaskProperty.Get(grpCfg));
                        gA.InputExpectedMask = ConvertStringToByteBuffer(PlatformIOGroupParameters.InputExpectedMaskProperty.Get(grpCfg));
                    }
                    catch
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Bad format of input masks. Cannot parse HEX value."));
                        m_DeployParams.ContainsError = true;
                    }

                    if (gA.InputFilterMask.Length != gA.InputExpectedMask.Length)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Bad format of input masks. Different length."));
                        m_DeployParams.ContainsError = true;
                    }

                }
                else if (protoKey == Hw.SPILinkProtocol.Key)
                {
                    
                }
                else if (protoKey == Hw.GPIOLinkProtocol.Key)
                {
                    // GPIO groups reuse the register field for the start number and take their
                    // length from the group length property.
                    gA.RegisterOrCommand = PlatformIOGroupParameters.GPIOStartNumberProperty.Get(grpCfg);
                    gA.Length = PlatformIOGroupParameters.LengthProperty.Get(grpCfg);
                }


                // The device address stays linked for broadcast groups; DeployI2C and
                // DeployOneWire use this flag to merge matching groups.
                gA.SendAsBrodcast = PlatformIOGroupParameters.BroadcastMessage.Get(grpCfg);
                if (gA.SendAsBrodcast)
                {
                    if (isRead)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Broadcast address cannot be used for read only group"));
                        m_DeployParams.ContainsError = true;
                    }
                }

                // device paramters setup
                PlatformIODeviceParameters devPar = (PlatformIODeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                return gA;
            }

            /// <summary>
            /// Same rules as PlatformIODeploy.CreateVariableAddress; the group address is not
            /// consulted here, only group and data point parameters.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                FqNameAndOffset fqDataPoint = CreateVariableFqNameAndOffset(dataPoint);
                PlatformIODataPointParameters dpPar = (PlatformIODataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                PlatformIOGroupParameters grpPar = (PlatformIOGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum direction = DataPointProperties.GroupTypeProperty.Get(dataPoint);
                UInt32 grpLength = PlatformIOGroupParameters.LengthProperty.Get(grpPar);

                string[] userMappedVariableFqNames = null;
                if (direction == GroupTypeEnum.WriteOnly)
                {
                    userMappedVariableFqNames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                }
                if (direction == GroupTypeEnum.ReadOnly)
                {
                    userMappedVariableFqNames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                }
                UInt16 dataOffset = PlatformIODataPointParameters.DataOffsetProperty.Get(dpPar);
                Byte bitOffset = PlatformIODataPointParameters.BitOffsetProperty.Get(dpPar);
                UInt16 byteCount = PlatformIODataPointParameters.ByteCountProperty.Get(dpPar);
                UInt32 arrayLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);
                LibraryElementReference dpType = DataPointProperties.TypeProperty.Get(dataPoint);
                // Without an elementary ST type the error is flagged and the point is treated as
                // unsigned.
                if (dpType == null || !(dpType.Element is ElementaryType))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { dataPoint }, GT._("Unknown or invalid assigned ST type"));
                }

                ElementaryType eT = dpType?.Element as ElementaryType;
                Boolean isSigned = eT != null && BackendHelpers.IsTypeSigned(eT);
                int eTypeSize = eT != null ? BackendHelpers.GetTypeSize(eT) / 8 : 0;

                UInt16 writeOffsetGap = PlatformIODataPointParameters.WriteOffsetGapProperty.Get(dpPar);
                // byte order
                byte[] cbByteOrder = new byte[8];
                try
                {
                    // Any ArgumentException from TransformByteOrder becomes an error on this data
                    // point, and the 8-byte zero default is kept.
                    cbByteOrder = TransformByteOrder(PlatformIODataPointParameters.ByteOrderProperty.Get(dpPar), byteCount);
                }
                catch (ArgumentException ex)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, ex.Message);
                    m_DeployParams.ContainsError = true;
                }

                if (direction == GroupTypeEnum.ReadOnly)
                {
                    // Example: offset 0 with 2 bytes fits a group length of 2, but offset 1 with 2
                    // bytes needs 3 and is rejected.
                    if ((dataOffset + byteCount) > grpLength)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, GT._("DataOffset + MultiByteLength is greater than group data area size"));
                        m_DeployParams.ContainsError = true;
                    }
                }
                else
                {
                    if (writeOffsetGap > grpLength)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, GT._("WriteOffsetGap is greater than group data area size"));
                        m_DeployParams.ContainsError = true;
                    }
                }

                IOBinaryParsingBaseParameters.VariableType commValueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

                IOBinaryParsingBaseParameters vD = new IOBinaryParsingBaseParameters(commValueType, dataOffset, bitOffset, byteCount, arrayLength, isSigned);

                uint andMask = PlatformIODataPointParameters.AndMaskProperty.Get(dpPar);
                uint orMask = PlatformIODataPointParameters.OrMaskProperty.Get(dpPar);
                // Example: and-mask 0xFF00 with 2 bytes switches the type and gives AndMask {0x00,
                // 0xFF}; an and-mask of 0 keeps the plain built-in type.
                if (andMask != 0 && vD.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
                {
                    // this is hack to signalize that we are reading special type of variable where And&Or masks and shift operation will work
                    vD.Type = IOBinaryParsingBaseParameters.VariableType.BuiltInWIthMasks;
                    for (int j = 0; j < byteCount; j++)
                    {
                        vD.AndMask[j] = (byte)((andMask >> (j * 8)) & 0xFF);
                        vD.OrMask[j] = (byte)((orMask >> (j * 8)) & 0xFF);
                    }
                }

                return new PlatformIOVariableAddress(variableGroup, fqDataPoint, userMappedVariableFqNames, vD, writeOffsetGap, cbByteOrder);
            }

            /// <summary>
            /// Same parsing as in PlatformIODeploy: "0f" is upper-cased to "0F" and gives the
            /// single byte 0x0F, while "0G" throws FormatException.
            /// </summary>
            public byte[] ConvertStringToByteBuffer(string strBuff)
            {
                if (String.IsNullOrEmpty(strBuff))
                    return new byte[0];
                
                strBuff = strBuff.ToUpperInvariant();
                if (strBuff.Length % 2 != 0) // Append '0' if masks length is odd
                {
                    strBuff += '0';
                }
                byte[] buff = new byte[strBuff.Length / 2];
                for(int i = 0; i < strBuff.Length; i+=2)
                {
                    buff[i >> 1] = Convert.ToByte(strBuff.Substring(i, 2), 16);
                }
                return buff;
            }

    /// <summary>
    /// Same packing as PlatformIODeploy.ConstructConfigurationFixedData; the group argument
    /// switches between device-level global properties and one group's own non-global properties.
    /// </summary>
    private static FixedDataBlock[] ConstructConfigurationFixedData(Item controller, Item channel, Item device, Item group = null)
    {
        List<FixedDataBlock> cfgDataList = new List<FixedDataBlock>();
        Boolean onewire = ChannelProperties.LinkProtocol.Get(channel) is OneWireLinkProtocol;
        // construct from device configuration as well primitive variables

        var diagAttributes = (from x in (@group == null ? device.DescendantsAndSelf() : device.DescendantsAndSelf().Where(x => DataPointProperties.GroupProperty.Get(x) == @group.GetName() || x.Equals(@group)))
                              select new { Target = x, Prop = AssignableProperties.AssignedHwProperties.Get(x) }
                                  into x
                                  where x.Prop.Count() > 0
                                  from p in x.Prop
                                  select new { Target = x.Target, Prop = p }
        into x
                                  where !x.Target.IsItem("datapoint") || (DataPointProperties.MappingDefinition.Get(x.Target)?.Count() > 0) || (DataPointProperties.RevMappingDefinition.Get(x.Target)?.Count() > 0)
                                  where (@group == null) ? PlatformIoAssignablePropertyParameters.GlobalParameter.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) : !PlatformIoAssignablePropertyParameters.GlobalParameter.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop))
                                  select x);

        // On non-OneWire channels the entries are sorted by register before grouping; OneWire
        // keeps the order of the item tree.
        if (!onewire)
            diagAttributes = diagAttributes.OrderBy(x => PlatformIoAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)));

        // One block is made per distinct register, in first-appearance order.
        foreach (var regGroup in diagAttributes.GroupBy(x => PlatformIoAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop))).ToArray())
        {
            var regDiag = regGroup.ToArray();
            UInt32 lowestOffset = UInt32.MaxValue;
            UInt32 highestOffset = 0;
            foreach (var prop in regDiag)
            {
                UInt32 reg = PlatformIoAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                UInt32 offset = PlatformIoAssignablePropertyParameters.Offset.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                UInt32 byteCount = PlatformIoAssignablePropertyParameters.ByteCount.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                if ((offset + byteCount) > highestOffset)
                    highestOffset = (offset + byteCount);
                if (reg < lowestOffset)
                    lowestOffset = reg;
            }
            // Block size is the largest offset plus byte count of the register's fields; a single
            // field at offset 2 with 2 bytes gives a 4-byte block whose first two bytes stay 0.
            byte[] setupData = new byte[highestOffset];
            foreach (var prop in regDiag)
            {
                PlatformIoAssignablePropertyParameters param = PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop) as PlatformIoAssignablePropertyParameters;

                var property = PrototypeAssignableProperty.Property.Get(prop.Prop);
                var value = property.Get(prop.Target);
                UInt64 valueNum = 0;
                int shiftValue = PlatformIoAssignablePropertyParameters.ShiftValue.Get(PrototypeAssignableProperty.AssignedParameters.Get(prop.Prop));
                if (value is Boolean)
                {
                    valueNum = (UInt64)((Boolean)value ? 1 : 0);
                }
                else if (value is TimeSpan)
                {
                    // Seconds are clamped into the property limits when defined; the entered value
                    // is kept for the 1 percent check.
                    double timeValue = ((TimeSpan)value).TotalSeconds;
                    double originalValue = timeValue;
                    var limits = AssignableMetaProperties.Limits.Get(property);
                    if (limits != null)
                    {
                        timeValue = Math.Max(Math.Min(limits.Maximal, timeValue), limits.Minimal);
                    }

                    var ranges = AssignableMetaProperties.Ranges.Get(property);
                    UInt16 rangeNum = 0;

                    if (ranges != null)
                    {
                        for (int i = 0; i < ranges.Length; i++)
                        {
                            // Example: 2 s in a range from 1 to 10 with multiplier 10 and addition
                            // 5 becomes 25 after rounding.
                            if (timeValue >= ranges[i].Low && timeValue <= ranges[i].High)
                            {
                                timeValue = ranges[i].Multiplier * timeValue + ranges[i].Addition;
                                if (ranges[i].RangeNumberShift > -1)
                                    rangeNum = (UInt16)(ranges[i].RangeNumber << ranges[i].RangeNumberShift);
                                timeValue = Math.Round(timeValue);
                                var orig = (int)timeValue - ranges[i].Addition;
                                var curr = orig / ranges[i].Multiplier;
                                if (Math.Abs(((curr - originalValue) / originalValue) * 100) > 1)
                                {
                                    DeployTask.EmitWarning(controller, new[] { channel, device },
                                                            SH.Format("Property '{0}' - Calculated value has error greater than 1 % (Entered: {1}, Calucalted: {2})",
                                                                        MetadataProperties.DisplayName.Get(property), originalValue, curr));
                                }
                                break;
                            }
                        }
                    }
                    // The converted seconds are truncated to an integer and OR-ed with the shifted
                    // range number.
                    valueNum = (UInt64)timeValue | rangeNum;
                }
                else
                {
                    try
                    {
                        // Widening follows the exact runtime type; a type not listed, or a null
                        // value, ends in the empty catch with the value left at 0.
                        if (value.GetType() == typeof(Byte))
                            valueNum = (Byte)value;
                        else if (value.GetType() == typeof(UInt16))
                            valueNum = (UInt16)value;
                        else if (value.GetType() == typeof(UInt32))
                            valueNum = (UInt32)value;
                        else if (value.GetType() == typeof(Int64))
                            valueNum = (UInt64)(Int64)value;
                        else if (value.GetType() == typeof(Int16))
                            valueNum = (UInt64)(Int16)value;
                        else if (value.GetType() == typeof(Int32))
                            valueNum = (UInt64)((Int32)value);
                        else
                            valueNum = (UInt64)(Int32)value;
                    }
                    catch (Exception) { }
                }

                // Shifting places the value inside its field; with a shift of 3, the value 1
                // becomes 0x08.
                valueNum = valueNum << shiftValue;

                UInt32 offset = PlatformIoAssignablePropertyParameters.Offset.Get(param);
                UInt32 byteCount = PlatformIoAssignablePropertyParameters.ByteCount.Get(param);
                for (int i = 0; i < byteCount; i++)
                {
                    // Each byte is OR-ed in least significant first, so fields packed into the
                    // same byte with different shifts combine.
                    setupData[offset + i] |= (Byte)((valueNum >> (i << 3)) & 0xFF);
                }


            }
            cfgDataList.Add(new FixedDataBlock(lowestOffset, setupData));
        }
        // Non-OneWire blocks are returned sorted by register; OneWire blocks keep their grouping
        // order.
        if (onewire)
            return cfgDataList.ToArray();
        else
            return cfgDataList.OrderBy(x => x.Register).ToArray();
    }
}
}
}
