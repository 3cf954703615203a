using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.Abstraction;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Library.Hw;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus;
using RALROVO.SharkPLC.Compiler.Library;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.StringHelper;

//
// This files contains part of binary data passing to target PLC device - MBus driver part.
// SetupMbus procedure will setup Mbus driver part of solution binary file.
//

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Partial static class; this file adds only the M-Bus step of the image setup, which runs as a
    /// deploy task after the RecompileCode task.
    /// </summary>
    static class SetupImage
    {
        #region Mbus mode handling
        /// <summary>
        /// This method setup binary MBus driver part for mbus protocol
        /// </summary>
        /// <param name="deployParams">Object containing the results of the resource allocation process as well as the compiled ST elements.</param>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 323)]
        static void SetupMbus(DeployTaskParameters deployParams)
        {
            // Errors never leave this method: every failure is turned into a message and sets
            // ContainsError, so the deploy task chain keeps running and reports all problems
            // together.
            try
            {
                // Only the serial link protocol is passed in, so Deploy always takes the serial
                // path from here.
                MbusDeploy mbusDeploy = new MbusDeploy(deployParams, SerialLineLinkProtocol.Key);
                ((CommunicationSection)deployParams.Image.RealTimePartitionCommunications).AddChannels(mbusDeploy.Deploy());
            }
            catch (RealTimeChannelSetupImageException ex)
            {
            
                // When the exception names items, the error is attached to them so it can be
                // located in the project; otherwise only a trace line with the message is written.
                if (ex.Items != null)
                {
                    DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message) ;
                }
                else
                {
                    DeployTask.EmitTrace(deployParams.Controller, GT._("Mbus deploy error: {0}"), ex.Message);
                }
                // Set on both branches so the deploy is marked failed even when only a trace was
                // emitted.
                deployParams.ContainsError = true;
            }
            catch (Exception ex)
            {
                // Any other exception is reported only as a trace with its message; the stack is
                // not kept.
                DeployTask.EmitTrace(deployParams.Controller, GT._("Mbus deploy unhandled exception: {0}"), ex.Message);
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Mbus deploy support class
        /// </summary>
        internal class MbusDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Kept to pick the deploy path in Deploy; it is compared by reference against
            /// SerialLineLinkProtocol.Key.
            /// </summary>
            private Protocol m_LinkProtocol;
            /// <summary>
            /// Largest group response timeout seen by CreateGroupAddress across all channels of
            /// this deploy; starts at zero and only grows.
            /// </summary>
            private TimeSpan m_MaximalResponseTimeout = TimeSpan.Zero;

            //
            // Constructors
            //

            /// <summary>
            ///     Constructor
            /// </summary>
            /// <param name="deployParams">Task execution container object</param>
            /// <param name="linkProtocol">Selected hardware link protocol object</param>
            public MbusDeploy(DeployTaskParameters deployParams, Protocol linkProtocol)
                : base(linkProtocol, Hw.MbusProtocol.Key, deployParams)
            {
                // The base class receives the link protocol and the M-Bus protocol key and
                // prepares m_StructuresContainer with the channels, devices and groups used below.
                m_LinkProtocol = linkProtocol;
            }

            //
            // Routine section
            //

            /// <summary>
            /// This method setup MBus driver - serial line specific
            /// </summary>
            /// <returns>Setup driver part configuration</returns>
            public ChannelSection[] DeploySerial()
            {
                // One entry per channel that the base class could set up as a serial port;
                // channels it returns null for are skipped.
                List<ChannelSection> channels = new List<ChannelSection>();

                // iterate all MBus channels
                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    // Declared per channel and assigned before any use, including use inside the
                    // timeout lambda below.
                    MbusProtocol communicationProtocol;

                    // setup basics
                    SerialChannelSection mbusChannel = base.DeploySerialPortChannel(channel);

                    if (mbusChannel != null)
                    {

                        // create communication routing addresses
                        FqNameAndOffset forwardVariableAddressGrpAttr = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        // Forward and reverse attributes give the variable names the driver
                        // section uses for data routing in both directions.
                        FqNameAndOffset reverseVariableAddressGrpAttr = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                        communicationProtocol = (MbusProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

                        // Access to attributes
                        var numberOfAttempts = communicationProtocol.NumberOfAttempts;

                        // Reported as an error, but the value is still written to NumberOfRetries
                        // below, so the rest of the checks still run.
                        if (numberOfAttempts < 1)
                        {
                            m_DeployParams.ContainsError = true;
                            DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel }, GT._("Number of attempts has to be greater than zero"));
                        }

                        // Creating client driver section object
                        MbusSection clientDriverSection = new MbusSection(m_DeployParams.Image, forwardVariableAddressGrpAttr.VariableFqName, reverseVariableAddressGrpAttr.VariableFqName, 9ul);
                        // The driver section is attached before it is filled; devices and groups
                        // are added to the same object afterwards.
                        mbusChannel.ClientDriverSection = clientDriverSection;

                        clientDriverSection.CollisionDetection = MbusProtocol.CollisionDetectionMethodProperty.Get(communicationProtocol);
                        clientDriverSection.NumberOfRetries = numberOfAttempts;
                        clientDriverSection.WaitForSelectCommisMode = MbusProtocol.WaitForSelectCommisModeProperty.Get(communicationProtocol);
                        clientDriverSection.ReadTimeoutCommisModeInMs = MbusProtocol.ReadTimeoutCommisModeProperty.Get(communicationProtocol);
                            
                        // Always true right after construction; the body runs for every channel.
                        if (clientDriverSection != null)
                        {
                            foreach (Item device in m_StructuresContainer.Devices[channel])
                            {
                                // Groups of one device share a single device address entry, so
                                // their settings are merged below.
                                Item[] groups = m_StructuresContainer.Groups[device];

                                // Checking if there are two or more different update intervals set to groups in one device
                                if (groups.Select(x => DataPointProperties.IntervalProperty.Get(x)).Distinct().Count() > 1)
                                {
                                    // Only a warning: the deploy continues and the device is still
                                    // added.
                                    DeployTask.EmitWarning(m_DeployParams.Controller, new Item[] { device }, GT._("Groups have different update interval, all groups will be communicated with period of group with lowest telegram number"));
                                }

                                // Creating device address object
                                MbusDeviceParameters deviceParameters = DeviceProperties.DeviceParameters.Get(device) as MbusDeviceParameters;

                                // Picks the largest effective timeout of the device's groups. Each
                                // group falls back from its own timeout to the device read timeout
                                // and then to the protocol read timeout; zero means unset. For
                                // example, groups with 0 and 2 s on a device set to 5 s give max(5
                                // s, 2 s) = 5 s. A device with no groups makes Max throw, which
                                // lands in the generic handler.
                                TimeSpan maximumGroupResponseTimeout = groups
                                                                                             .Select(x =>
                                {
                                    var groupParameters = DataPointProperties.GroupParameters.Get(x) as MbusGroupParameters;
                                    var groupResponseTimeout = MbusGroupParameters.ResponseTimeoutProperty.Get(groupParameters);
                                    if (groupResponseTimeout == TimeSpan.Zero)
                                    {
                                        groupResponseTimeout = MbusDeviceParameters.ReadTimeoutProperty.Get(deviceParameters);

                                        if (groupResponseTimeout == TimeSpan.Zero)
                                        {
                                            groupResponseTimeout = MbusProtocol.ReadTimeoutProperty.Get(communicationProtocol);

                                            if (groupResponseTimeout == TimeSpan.Zero)
                                            {
                                                // The error is raised inside the lambda, so it is
                                                // emitted once for each group that ends up with
                                                // zero.
                                                DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device }, GT._("Timeout for response cannot be zero."));
                                                m_DeployParams.ContainsError = true;
                                            }
                                        }
                                    }
                                    return groupResponseTimeout;
                                })
                                    .Distinct().Max();

                                byte primaryAddress = MbusDeviceParameters.PrimaryMeterAddressProperty.Get(deviceParameters);
                                // Converted to BCD before comparison, so the duplicate check below
                                // works on the converted value.
                                uint secondaryAddress = MbusHelpers.TransformSecondaryAddressToBCD(MbusDeviceParameters.SecondaryMeterAddressProperty.Get(deviceParameters));
                                bool useSecondaryAddress = MbusDeviceParameters.UseSecondaryAddressProperty.Get(deviceParameters);

                                MbusDeviceAddress mbusDevice = null;

                                // Devices are matched by primary address unless secondary
                                // addressing is used, then by secondary address. A match reuses
                                // the existing entry, and the new device's own timeout, extension
                                // and mappings are then not applied.
                                for (int i = 0; i < clientDriverSection.Devices.Count; ++i)
                                {
                                    MbusDeviceAddress newMbusDevice = clientDriverSection.Devices[i] as MbusDeviceAddress;
                                    bool primaryAddressesMatch = (newMbusDevice.PrimaryAddress == primaryAddress) && !useSecondaryAddress;
                                    bool secondaryAddressesMatch = (newMbusDevice.SecondaryAddress == secondaryAddress) && useSecondaryAddress;
                                    if ((primaryAddressesMatch )|| (secondaryAddressesMatch))
                                    {
                                        // there is already having same address
                                        // get it from list of device addresses
                                        mbusDevice = newMbusDevice;
                                        break;
                                    }
                                }

                                // New address to build
                                if (mbusDevice == null)
                                {
                                    // The range check below reads the configured secondary
                                    // address before it is converted to BCD.
                                    mbusDevice = new MbusDeviceAddress(clientDriverSection);

                                    if (MbusDeviceParameters.SecondaryMeterAddressProperty.Get(deviceParameters) > 99999999)
                                    {
                                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device }, GT._("A M-Bus secondary address must have 8 digits or less."));
                                        m_DeployParams.ContainsError = true;
                                    }

                                    mbusDevice.UseSecondaryAddress = MbusDeviceParameters.UseSecondaryAddressProperty.Get(deviceParameters);

                                    // Guarantee right primary address when secondary address is being used
                                    if (mbusDevice.UseSecondaryAddress )
                                    {
                                        // With secondary addressing, the primary address is forced
                                        // to 253 so that all such devices get the same primary
                                        // address.
                                        primaryAddress = 253;
                                    }
                                        
                                    mbusDevice.PrimaryAddress = primaryAddress;
                                    mbusDevice.SecondaryAddress = secondaryAddress;

                                    // Set only when the entry is created; devices that reuse this
                                    // entry do not change it.
                                    mbusDevice.ResponseTimeout = maximumGroupResponseTimeout;

                                    IDeviceExtension deviceExtension = DeviceProperties.DeviceExtension.Get(device);

                                    // A dummy extension produces no image section.
                                    if (deviceExtension != null && !(deviceExtension is DummyDeviceExtension))
                                    {
                                        mbusDevice.Extension = deviceExtension.GetCorrespondingImageSection(m_DeployParams.Controller, channel, device);
                                    }

                                    // mapping parameters
                                    mbusDevice.ParametersMapping.Add((ushort)8192, m_DeployParams.GetParameterFileId(device, "Primary", OemKeyDataType.Numeric));
                                    // Fixed parameter keys 8192 to 8194 and 96 link device
                                    // settings to entries in the parameter file; the keys must
                                    // stay unique within the mapping.
                                    mbusDevice.ParametersMapping.Add((ushort)8193, m_DeployParams.GetParameterFileId(device, "Secondary", OemKeyDataType.Numeric));
                                    mbusDevice.ParametersMapping.Add((ushort)8194, m_DeployParams.GetParameterFileId(device, "UseSecondary", OemKeyDataType.Logical));
                                    mbusDevice.ParametersMapping.Add((ushort)96, m_DeployParams.GetParameterFileId(device, "Enable", OemKeyDataType.Logical));

                                    // add at least one device to current configured channel
                                    clientDriverSection.AddDevices(new MbusDeviceAddress[] { mbusDevice });
                                
                                }

                                // update device address object, this step has to be done with all devices, so next kind
                                // of devices can update object without any change, hence they use same object.
                                MbusDeviceParameters.DeviceAddressBindingProperty.Set(deviceParameters, mbusDevice);
                            }

                            // set groups comparison method
                            m_GroupsComparison = CompareMbusGroupsV2;

                            // setup derivate method for variable groups
                            List<VariableGroup> variableGroupList = GetChannelVariableGroups(channel, clientDriverSection);

                            // add created list of variable group objects to protocol driver
                            clientDriverSection.AddVariableGroups(variableGroupList);
                        }

                        // append created and configured channel object to Drivers object
                        channels.Add(mbusChannel);
                    }
                }

                // An empty array when no channel could be set up; never null on this path.
                return channels.ToArray();
            }

            /// <summary>
            /// Deploy entry point
            /// </summary>
            /// <returns>Complete protocol driver setup</returns>
            public override ChannelSection[] Deploy()
            {
                // Returns null for any other link protocol; the caller passes that result straight
                // to AddChannels.
                if (m_LinkProtocol == SerialLineLinkProtocol.Key)
                {
                    return DeploySerial();
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Compare method for group sorting
            /// </summary>
            /// <param name="x">first variable group</param>
            /// <param name="y">second variable group</param>
            /// <returns>Comparision result value</returns>
            static private int CompareMbusGroups(VariableGroup x, VariableGroup y)
            {
                // A null on either side counts as equal, so nulls are not ordered.
                if ((x == null) || (y == null))
                {
                    return 0;
                }

                // Assumes both group addresses are MbusGroupAddress; any other type makes the as
                // cast return null and the next access throw.
                MbusGroupAddress primaryAddress = x.GroupAddress as MbusGroupAddress;
                MbusGroupAddress secondaryAddress = y.GroupAddress as MbusGroupAddress;

                //resolve case when primary address is greater than secondary
                if (primaryAddress.PrimaryAddress > secondaryAddress.PrimaryAddress)
                {
                    return 1;
                }
                else if (primaryAddress.PrimaryAddress == secondaryAddress.PrimaryAddress)
                {
                    //resolve case when telegram number of primary address is greater than telegram number of secondary address
                    if (primaryAddress.TelegramNo > secondaryAddress.TelegramNo)
                    {
                        return 1;
                    }
                    if (primaryAddress.TelegramNo == secondaryAddress.TelegramNo)
                    {
                        return 0;
                    }
                }
                // Reached when x sorts before y, either by a lower primary address or by a lower
                // telegram number at the same address.
                return -1;
            }

            /// <summary>
            /// Compare method for group sorting
            /// </summary>
            /// <param name="x">first variable group</param>
            /// <param name="y">second variable group</param>
            /// <returns>Comparision result value</returns>
            static private int CompareMbusGroupsV2(VariableGroup x, VariableGroup y)
            {
                if ((x == null) || (y == null))
                {
                    return 0;
                }

                // Same ordering as CompareMbusGroups, but the primary address is read from the
                // device bound to each group.
                MbusGroupAddressV2 primaryAddressGroup = x.GroupAddress as MbusGroupAddressV2;
                MbusGroupAddressV2 secondaryAddressGroup = y.GroupAddress as MbusGroupAddressV2;
                MbusDeviceAddress primaryDeviceAddress = primaryAddressGroup?.DeviceAddress as MbusDeviceAddress;
                MbusDeviceAddress secondaryDeviceAddress = secondaryAddressGroup?.DeviceAddress as MbusDeviceAddress;

                //resolve case when primary address is greater than secondary
                if (primaryDeviceAddress.PrimaryAddress > secondaryDeviceAddress.PrimaryAddress)
                {
                    return 1;
                }
                else if (primaryDeviceAddress.PrimaryAddress == secondaryDeviceAddress.PrimaryAddress)
                {
                    //resolve case when telegram number of primary address is greater than telegram number of secondary address
                    if (primaryAddressGroup.TelegramNo > secondaryAddressGroup.TelegramNo)
                    {
                        return 1;
                    }
                    if (primaryAddressGroup.TelegramNo == secondaryAddressGroup.TelegramNo)
                    {
                        return 0;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Method which creates variable group adress object
            /// </summary>
            /// <param name="group">Metatem object of group</param>
            /// <param name="channel">Metatem object of channel</param>
            /// <param name="variableGroup">Object of created variable group</param>
            /// <param name="mappedDatapoints">List of datapoints included in group</param>
            /// <returns>Object of mbus group address</returns>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                // Relies on DeploySerial having already set the device address binding for this
                // device.
                MbusDeviceParameters deviceParameters = (MbusDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                MbusDeviceAddress deviceAddress = MbusDeviceParameters.DeviceAddressBindingProperty.Get(deviceParameters) as MbusDeviceAddress;
                MbusGroupParameters groupParameters = (MbusGroupParameters)DataPointProperties.GroupParameters.Get(group);

                // Entered as a 1-based telegram number; stored 0-based below.
                byte telegramNo = MbusGroupParameters.TelegramNoProperty.Get(groupParameters);

                var thisGroupResponseTimeout = MbusGroupParameters.ResponseTimeoutProperty.Get(groupParameters);
                // Only the group's own timeout is counted here, not the device or protocol
                // fallbacks.
                if (thisGroupResponseTimeout > m_MaximalResponseTimeout)
                {
                    m_MaximalResponseTimeout = thisGroupResponseTimeout;
                }

                var communicationType = MbusGroupParameters.ResponseStructureProperty.Get(groupParameters);

                // A zero telegram number is rejected for a selection (VariableStructureWithSelection), but is still
                // written; subtracting 1 wraps it to 255.
                if (communicationType == MbusCommunicationType.VariableStructureWithSelection && telegramNo == 0)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, group }, GT._("Telegram number cannot be 0."));
                    m_DeployParams.ContainsError = true;
                }

                MbusGroupAddressV2 groupAddress = new MbusGroupAddressV2(variableGroup);
                // For example, telegram 1 is stored as 0 and telegram 3 as 2.
                groupAddress.TelegramNo = (byte)(telegramNo - 1);
                groupAddress.ResponseStructure = communicationType;
                groupAddress.UseOffsetForValues = MbusGroupParameters.UseOffsetForValuesProperty.Get(groupParameters);

                groupAddress.DeviceAddress = deviceAddress;

                // An error is raised when UseOffsetForValues is set and the type is not
                // the variable (application-layer) structure.
                if (groupAddress.UseOffsetForValues == true && communicationType != MbusCommunicationType.VariableStructure)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, group }, GT._("Offset definition is required for selected communication type."));
                    m_DeployParams.ContainsError = true;
                }

                return groupAddress;
            }

            /// <summary>
            /// Method which creates variable address object
            /// </summary>
            /// <param name="dataPoint">Metatem object of variable</param>
            /// <param name="group">Metatem object of group</param>
            /// <param name="device">Metatem object of device</param>
            /// <param name="channel">Metatem object of channel</param>
            /// <param name="variableGroup">Object of created variable group</param>
            /// <returns>Variable addres object</returns>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                // The variable name is built first so the Dif/Vif error message below can use it.
                FqNameAndOffset variableFqName = CreateVariableFqNameAndOffset(dataPoint);
                MbusDataPointParameters dataPointParameters = (MbusDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                MbusGroupParameters groupParameters = (MbusGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                string[] selectedVariableFqNames = null;
                // Only forward and reverse group types pick user-mapped variable names; any other
                // type leaves them null.
                if (groupType == GroupTypeEnum.WriteOnly)
                {
                    selectedVariableFqNames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                }

                if (groupType == GroupTypeEnum.ReadOnly)
                {
                    selectedVariableFqNames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                }

                ushort offset = MbusDataPointParameters.OffsetProperty.Get(dataPointParameters);
                bool signedValue = MbusDataPointParameters.SignedValueProperty.Get(dataPointParameters);
                bool parseVif = MbusDataPointParameters.ParseVifProperty.Get(dataPointParameters);

                LibraryElementReference libraryElementReference = DataPointProperties.TypeProperty.Get(dataPoint);
                // Type size in bits converted to bytes; sub-byte types such as BOOL give 0 and are
                // raised to 1 below.
                ushort variableSize = (ushort)(BackendHelpers.GetTypeSize(libraryElementReference.Element as ElementaryType) / 8);

                if (variableSize == 0)
                {
                    variableSize = 1;
                }

                // communication specific parameters
                IOBinaryParsingBaseParameters.VariableType variableType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                // Offset comes from the data point; the same byte size is passed twice and the
                // fourth argument is fixed at 0.
                IOBinaryParsingBaseParameters ioParams = new IOBinaryParsingBaseParameters(variableType, offset, 0, variableSize, variableSize, signedValue );

                byte[] manuallyDefinedDifVif = null;
                try
                {
                    manuallyDefinedDifVif = Conversions.GetBytesFromHexString(MbusDataPointParameters.DifVifProperty.Get(dataPointParameters));
                }
                catch (ArgumentException ex)
                {
                    // A malformed Dif/Vif string is rethrown as a setup exception naming the
                    // device and data point, so SetupMbus reports it as an item error.
                    throw new RealTimeChannelSetupImageException("Variable " + variableFqName.VariableFqName + ". Wrong Dif/Vif format: " + ex.Message, new[] { device, dataPoint });
                }

                // The type uid is stored in one byte.
                return new MbusVariableAddress(variableGroup, variableFqName, selectedVariableFqNames, ioParams, (byte)VmHelpers.GetBuiltInTypeUid(libraryElementReference), manuallyDefinedDifVif, parseVif);
            }
            #endregion
        }
    }
}
