/*
 * Builds the SSCP and Modbus parts of a controller's executable image during deployment, and
 * exports two Modbus variable exporters through MEF. The SSCP pass walks, for each deployed
 * controller, the data devices on TCP/SSCP channels and hands each device that names a target
 * element to group processing for a data source or for a controller. ModbusDeploy builds channel
 * sections for Modbus RTU over a serial line or Modbus TCP, chosen by the link protocol it was
 * created with. It keeps one address entry per Modbus address in each driver section and attaches
 * device extensions to that entry. CreateGroupAddress checks each group's start register and
 * element quantity. Problems are reported through DeployTask.EmitError and recorded in the shared
 * ContainsError flag of the deploy parameters, which later checks and the task wrapper read.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using Communications = RALROVO.SharkPLC.ExecutableImage.Communications;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    // inside the namespace: Document.Item must not resolve to the namespace RALROVO.SharkPLC.IDE.Definitions.Document
    using Document = RALROVO.ApplicationModel.Infrastructure.Document;
    static partial class SetupImage
    {
        /// <summary>
        /// With no contract named, MEF exports this instance under the field type,
        /// IServerVariableExporter; the static initializer creates it once for the class.
        /// </summary>
        [Export]
        static IServerVariableExporter m_ModbusCoreExport = new ModbusCoreExporter();

        /// <summary>
        /// A second part under the same IServerVariableExporter contract, built from the structure
        /// exporter.
        /// </summary>
        [Export]
        static IServerVariableExporter m_ModbusStructExport = new ModbusStructureExporter();

        /// <summary>
        /// For every controller in the deploy set, visits each Data-role SSCP device on its TCP
        /// channels that references a target element and passes it on for group processing. An
        /// exception ends the whole walk, including any remaining controllers, and is reported only
        /// as a warning, so by itself it does not set ContainsError.
        /// </summary>
        private static void FixCommUidAndOffsets(DeployControllersParameters param)
        {
            //get involved controllers
            var involvedControllers = param.DeployParams.Select(x => x.Controller).ToArray();

            try
            {
                foreach (var controller in involvedControllers)
                {
                    // The container holds, for this one controller, the channels using the TCP
                    // link protocol with SSCP as the communication protocol, and the devices of
                    // each channel.
                    var container = RealTimeChannelDeployStructuresContainer.FillUpDeployContainer(
                        Definitions.Hw.TcpLinkProtocol.Key, Definitions.Hw.SscpProtocol.Key, controller);
                                     
                    foreach (var channel in container.Channels)
                    {
                        // A channel that has no devices has no entry in Devices, so the key is
                        // checked before indexing.
                        if (container.Devices.ContainsKey(channel))
                        {
                            foreach (var device in container.Devices[channel])
                            {
                                // Only devices in the Data role are processed; devices in any
                                // other role are skipped without a message.
                                if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                                {
                                    // Direct cast: parameters of any other type throw
                                    // InvalidCastException, which goes to the catch below and
                                    // stops processing of all remaining controllers.
                                    var sscpParameters = (SscpDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                                    var targetRef = SscpDeviceParameters.ControllerProperty.Get(sscpParameters);
                                    // Both the reference and its resolved element must exist; an
                                    // unset or unresolved target leaves the device untouched and
                                    // emits nothing.
                                    if ((targetRef != null) && (targetRef.Element != null))
                                    {
                                        var targetController = targetRef.Element;
                                        // Only a TypeId of exactly "dataSource" takes the
                                        // data-source path, which also receives the deploy
                                        // parameters; every other target type goes to the
                                        // controller path.
                                        if (targetController.TypeId == "dataSource")
                                            ProcessGroupsForDataSource(param, controller, targetController, container, device);
                                        else
                                            ProcessGroupsForController(controller, targetController, container, device);

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() puts the exception type, message and stack trace into the warning,
                // which is tied to no controller or item.
                DeployTask.EmitWarning(null, null, SH.Format(GT._("SSCP image setup problem #2: {0}"), ex.ToString()));
            }
        }

        /// <summary>
        /// Task entry registered under the name "SscpFixCommUidAndOffsets"; it runs the SSCP pass
        /// and then turns recorded errors into a task result.
        /// </summary>
        [Task("SscpFixCommUidAndOffsets", true, "RALROVO.SharkPLC.IDE.Definitions.DeployControllersTask.SetupImage")]
        static void FixCommUidAndOffsetsTask(DeployControllersParameters param)
        {
            FixCommUidAndOffsets(param);
            // An error recorded in param.ContainsError marks the current task instance as Failed;
            // a warning from the catch alone leaves the result unchanged.
            if (param.ContainsError)
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
        }

        internal partial class ModbusDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Kept so that Deploy can choose between the serial-line RTU path and the TCP path.
            /// </summary>
            private Protocol m_LinkProtocol;

            public ModbusDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams) : base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Creates the Modbus TCP driver section on the deploy image, passing the channel error
            /// name, the priority-refresh name, the fixed value 8 and the integration mode flag.
            /// </summary>
            protected override DriverSection DriverFactory(SharkExecutableImage image,
                                                           FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
            {
                return new Communications.Drivers.Client.Modbus.ModbusTcpSection(m_DeployParams.Image, fqChannelErrorName, fqChannelPrioRefreshName, 8, integrationMode);
            }

            /// <summary>
            /// Builds one TcpChannelSection per container channel, in channel order. Each Data-role
            /// device gets a driver section from DeployCallbackDevice and an address entry within
            /// it.
            /// </summary>
            private ChannelSection[] DeployModbusTcp()
            {
                var result = new List<ChannelSection>();
                // Passed to DeployCallbackDevice for every device and cleared after each channel,
                // so entries from one channel never carry over to the next.
                var attachedDevices = new Dictionary<EndPoint, DriverSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {                   
                    // The channel section is created and later added to the result even if the
                    // channel has no devices, so each container channel appears in the output.
                    var tcpChannel = new TcpChannelSection(m_DeployParams.Image, 7, HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));
                    var protocol = ChannelProperties.CommunicationProtocol.Get(channel);

                    if ((m_StructuresContainer.Devices.ContainsKey(channel)) && (tcpChannel != null))
                    {
                        // The channel's "Enable" parameter file id is mapped under key 0x60.
                        tcpChannel.ParametersMapping.Add(0x60, m_DeployParams.GetParameterFileId(channel, "Enable", OemKeyDataType.Boolean));

                        var activeTelegramTimeoutFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel],
                            DataPointAttributeRole.PrimaryDataTimeout);

                        var passiveTelegramTimeoutAttrName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel],
                            DataPointAttributeRole.PassiveDataTimeout);

                        // Read once per channel; it becomes the turn-around timeout of every new
                        // device address entry created on this channel.
                        var maxTelegramDuration = Definitions.Hw.ModbusProtocol.MaxTelegramDurationProperty.Get(protocol);
                        
                        // Zero-address broadcast is rejected for TCP. The error is flagged, but
                        // the channel's devices are still processed so later errors are reported
                        // in the same run.
                        if (Definitions.Hw.ModbusProtocol.ZeroAddressIsBroadcastProperty.Get(protocol))
                        {
                            m_DeployParams.ContainsError = true;
                            DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel }, GT._("Zero address as broadcast is available only for Modbus RTU"));
                        }

                        foreach (var device in m_StructuresContainer.Devices[channel])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                // The result is cast with as, so a driver section that is not a
                                // ModbusTcpSection gives null and the device is skipped without a
                                // message.
                                var modbusTcpDeviceSection = DeployCallbackDevice(protocol,
                                                                                  Definitions.Hw.ModbusProtocol.MaxTelegramDurationProperty, Definitions.Hw.ModbusProtocol.PauseBetweenTelegramsProperty,
                                                                                  tcpChannel, attachedDevices, device) as Communications.Drivers.Client.Modbus.ModbusTcpSection;

                                if (modbusTcpDeviceSection != null)
                                {
                                    ModbusDeviceParameters parameters = DeviceProperties.DeviceParameters.Get(device) as ModbusDeviceParameters;
                                    Communications.Drivers.Client.Modbus.ModbusDeviceAddress deviceAddressSection = null;

                                    // Looks for an entry with the same Modbus address already in
                                    // this driver section. Devices sharing an address share one
                                    // entry; for example, two devices at address 5 end up under a
                                    // single ModbusDeviceAddress.
                                    for (int idx = 0; idx < modbusTcpDeviceSection.Devices.Count; idx++)
                                    {
                                        var saddress = modbusTcpDeviceSection.Devices[idx] as Communications.Drivers.Client.Modbus.ModbusDeviceAddress;
                                        if (saddress.Address == ModbusDeviceParameters.DeviceAddressProperty.Get(parameters))
                                        {
                                            deviceAddressSection = saddress;
                                            break;
                                        }
                                    }

                                    // Only the first device at an address sets the timeout and
                                    // maps its "Address" (0x2000) and "Enable" (0x60) parameters;
                                    // later devices at that address reuse the entry, so their own
                                    // parameters are not mapped.
                                    if (deviceAddressSection == null)
                                    {
                                        deviceAddressSection = new Communications.Drivers.Client.Modbus.ModbusDeviceAddress(modbusTcpDeviceSection);
                                        deviceAddressSection.Address = ModbusDeviceParameters.DeviceAddressProperty.Get(parameters);
                                        deviceAddressSection.TurnAroundTimeout = maxTelegramDuration;
                                        deviceAddressSection.ParametersMapping.Add(0x2000, m_DeployParams.GetParameterFileId(device, "Address", OemKeyDataType.Byte));
                                        deviceAddressSection.ParametersMapping.Add(0x60, m_DeployParams.GetParameterFileId(device, "Enable", OemKeyDataType.Boolean));
                                        modbusTcpDeviceSection.AddDevices(new Communications.Drivers.Client.Modbus.ModbusDeviceAddress[] { deviceAddressSection });
                                    }

                                    //Device extension
                                    var extension = DeviceProperties.DeviceExtension.Get(device);
                                    // A DummyDeviceExtension counts as no extension and is
                                    // ignored.
                                    if ((extension != null) && (!(extension is DummyDeviceExtension)))
                                    {
                                        // An address entry can hold one extension. If two devices
                                        // at address 5 both have real extensions, the first fills
                                        // Extension and the second raises this error, naming the
                                        // channel and that device.
                                        if (deviceAddressSection.Extension != null)
                                        {
                                            m_DeployParams.ContainsError = true;
                                            DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel, device }, GT._("Multiple extensions defined for this device"));
                                        }
                                        else
                                        {
                                            deviceAddressSection.Extension = extension.GetCorrespondingImageSection(m_DeployParams.Controller, channel, device);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Resets the shared device map before the next channel.
                    attachedDevices.Clear();
                    result.Add(tcpChannel);
                }

                return result.ToArray();
            }

            /// <summary>
            /// Builds one serial channel section per container channel, each with a Modbus RTU
            /// client driver. Channels for which DeploySerialPortChannel returns null are left out
            /// of the result.
            /// </summary>
            private ChannelSection[] DeployModbusRtu()
            {
                var result = new List<ChannelSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {
                    var generalChannel = DeploySerialPortChannel(channel);

                    if (generalChannel != null)
                    {
                        // The channel's "Enable" parameter file id is mapped under key 0x60, as on
                        // TCP.
                        generalChannel.ParametersMapping.Add(0x60, m_DeployParams.GetParameterFileId(channel, "Enable", OemKeyDataType.Boolean));

                        // The primary and passive data timeout attribute names are passed to the
                        // RTU section in that order.
                        FqNameAndOffset attrHelloErrorAddress = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel],
                            DataPointAttributeRole.PrimaryDataTimeout),
                            attrNttErrorAddress = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel],
                            DataPointAttributeRole.PassiveDataTimeout);

                        // Direct cast: a channel whose communication protocol is not a
                        // ModbusProtocol throws here.
                        var rtuProtocol = (ModbusProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

                        var maxTelegramDuration = ModbusProtocol.MaxTelegramDurationProperty.Get(rtuProtocol);
                        var maxTelegramDurationComm = ModbusProtocol.MaxTelegramDurationCommissioningProperty.Get(rtuProtocol);
                        var pauseBetweenTelegrams = ModbusProtocol.PauseBetweenTelegramsProperty.Get(rtuProtocol);
                        var multidropmode = Protocol.IntegrationDriverModeProperty.Get(rtuProtocol);
                        var syncMode = Protocol.SyncModeProperty.Get(rtuProtocol);

                        // The protocol's timing values, integration driver mode and sync mode are
                        // copied into the RTU section together with the fixed value 8.
                        var rtuSection = new Communications.Drivers.Client.Modbus.ModbusRtuSection(m_DeployParams.Image, attrHelloErrorAddress, attrNttErrorAddress, 8,
                                                                                                    maxTelegramDuration, maxTelegramDurationComm, pauseBetweenTelegrams, multidropmode, syncMode);
                        generalChannel.ClientDriverSection = rtuSection;

                        if (rtuSection != null)
                        {
                            // Unlike TCP, zero-address broadcast is allowed on RTU and is copied
                            // into the section.
                            rtuSection.ZeroAddressIsBroadcast = ModbusProtocol.ZeroAddressIsBroadcastProperty.Get(rtuProtocol);

                            // Uses the same per-address sharing as TCP, but here every device on
                            // the channel is included, whatever its role.
                            foreach (var device in m_StructuresContainer.Devices[channel])
                            {
                                var parameters = DeviceProperties.DeviceParameters.Get(device) as ModbusDeviceParameters;
                                var modbusAddress = ModbusDeviceParameters.DeviceAddressProperty.Get(parameters);
                                Communications.Drivers.Client.Modbus.ModbusDeviceAddress deviceAddressSection = null;

                                for (int idx = 0; idx < rtuSection.Devices.Count; idx++)
                                {
                                    var saddress = rtuSection.Devices[idx] as Communications.Drivers.Client.Modbus.ModbusDeviceAddress;
                                    if (saddress.Address == modbusAddress)
                                    {
                                        deviceAddressSection = saddress;
                                        break;
                                    }
                                }

                                if (deviceAddressSection == null)
                                {
                                    deviceAddressSection = new Communications.Drivers.Client.Modbus.ModbusDeviceAddress(rtuSection);
                                    deviceAddressSection.Address = modbusAddress;
                                    deviceAddressSection.TurnAroundTimeout = maxTelegramDuration;
                                    deviceAddressSection.ParametersMapping.Add(0x2000, m_DeployParams.GetParameterFileId(device, "Address", OemKeyDataType.Byte));
                                    deviceAddressSection.ParametersMapping.Add(0x60, m_DeployParams.GetParameterFileId(device, "Enable", OemKeyDataType.Boolean));
                                    rtuSection.AddDevices(new Communications.Drivers.Client.Modbus.ModbusDeviceAddress[] { deviceAddressSection });
                                }

                                //Device extension
                                var extension = DeviceProperties.DeviceExtension.Get(device);
                                // Same extension rule as TCP: one real extension per address
                                // entry; a second one is reported as an error.
                                if ((extension != null) && (!(extension is DummyDeviceExtension)))
                                {
                                    if (deviceAddressSection.Extension != null)
                                    {
                                        m_DeployParams.ContainsError = true;
                                        DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel, device }, GT._("Multiple extensions defined for this device"));
                                    }
                                    else
                                    {
                                        deviceAddressSection.Extension = extension.GetCorrespondingImageSection(m_DeployParams.Controller, channel, device);
                                    }
                                }
                            }
                        }

                        // Variable groups are collected after all address entries exist and are
                        // added to the channel's client driver section.
                        var variableGroups = GetChannelVariableGroups(channel, rtuSection);
                        generalChannel.ClientDriverSection.AddVariableGroups(variableGroups);
                        result.Add(generalChannel);
                    }
                }

                return result.ToArray();
            }

            /// <summary>
            /// Chooses the path by comparing the stored link protocol with the serial-line and TCP
            /// keys; any other link protocol returns null.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == (SerialLineLinkProtocol.Key))
                {
                    return DeployModbusRtu();
                }
                else if (m_LinkProtocol == TcpLinkProtocol.Key)
                {
                    return DeployModbusTcp();
                }

                return null;
            }

            /// <summary>
            /// Checks a group's element quantity against the per-function limit. Function codes not
            /// listed keep the limit 65535, which a ushort quantity cannot exceed, so they never
            /// fail. Example: ReadHoldingRegisters with 126 elements exceeds 125 and reports the
            /// limit 125.
            /// </summary>
            void CheckQuantity(ModbusFunctionCodeEnum functionCodeEnum, ushort elementQuantity, Document.Item channel, Document.Item device, Document.Item group)
            {
                ushort maxProtocolItem = 65535;
                switch (functionCodeEnum)
                {
                    case ModbusFunctionCodeEnum.ReadCoils: //Read Coils
                        maxProtocolItem = 2000;
                        break;
                    case ModbusFunctionCodeEnum.ReadDiscreteInputs: //Read Discrete Inputs (CODI)
                        maxProtocolItem = 2000;
                        break;
                    case ModbusFunctionCodeEnum.ReadHoldingRegisters: //Read Holding Registers
                        maxProtocolItem = 125;
                        break;
                    case ModbusFunctionCodeEnum.ReadInputRegister: //Read Input Register
                        maxProtocolItem = 125;
                        break;
                    case ModbusFunctionCodeEnum.WriteMultipleCoils: //Write Multiple Coils
                        maxProtocolItem = 1968;
                        break;
                    case ModbusFunctionCodeEnum.WriteMultipleRegisters: //Write Multiple Register
                        maxProtocolItem = 123;
                        break;
                    case ModbusFunctionCodeEnum.WriteSingleCoil: //Write Single Coil
                        maxProtocolItem = 1;
                        break;
                    case ModbusFunctionCodeEnum.WriteSingleRegister: //Write Single Register
                        maxProtocolItem = 1;
                        break;
                }
                // The error is flagged and reported, but nothing is thrown; the caller goes on
                // building the group address.
                if (elementQuantity > maxProtocolItem)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel, device, group },
                        SH.Format(GT._("Maximum quantity of elements ({0}) exceeded"), maxProtocolItem));
                    m_DeployParams.ContainsError = true;
                }
            }

            /// <summary>
            /// Checks the group's 1-based start register and converts it to 0-based. It applies an
            /// optional per-device transform, checks the quantity and data range, and then builds
            /// the Modbus group address from the device address, the function code and the
            /// protocol's telegram duration.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Document.Item group, Document.Item device, Document.Item channel,
                VariableGroup variableGroup, Document.Item[] mappedDatapoints)
            {
                var parameters = (ModbusGroupParameters)DataPointProperties.GroupParameters.Get(group);

                var modbusFunction = ModbusGroupParameters.ModbusFunctionProperty.Get(parameters);
                uint startingRegister = ModbusGroupParameters.StartingRegisterProperty.Get(parameters);

                // The configured start is 1-based; accepted values are 1 to 65536 inclusive.
                if (startingRegister < 1 || startingRegister > 65536)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel, device, group },
                        GT._("Start address is out of range. Valid range is 1 to 65536"));
                    m_DeployParams.ContainsError = true;
                }

                // Converts to 0-based: a configured 1 becomes 0 and 65536 becomes 65535.
                startingRegister = startingRegister - 1;
                ushort numberOfRegisters = ModbusGroupParameters.ElementQuantityProperty.Get(parameters);
                // The following checks run only while ContainsError is still false. The flag is
                // shared across the deploy, so an error recorded earlier for any item also skips
                // them here.
                if (!m_DeployParams.ContainsError)
                {
                    CheckQuantity(modbusFunction, numberOfRegisters, channel, device, group);

                    // Takes the first assigned hardware property whose name equals the
                    // start-register transform's name; if there is none, the start register stays
                    // as it is.
                    var assignedProperty = AssignableProperties.AssignedHwProperties.Get(device).
                        Where(x => Definitions.SolutionModel.PrototypeAssignableProperty.PropertyName.Get(x) == Definitions.SolutionModel.CaldelioDevice_Properties.CaldelioStartingRegisterTransform.Name).FirstOrDefault();

                    if (assignedProperty != null)
                    {
                        int arg1 = Definitions.SolutionModel.PrototypeAssignableProperty.Argument1.Get(assignedProperty);
                        int arg2 = Definitions.SolutionModel.PrototypeAssignableProperty.Argument2.Get(assignedProperty);

                        // New start = transform value × Argument1 + Argument2 + 0-based start.
                        // Example: transform 2, Argument1 100, Argument2 1 and start 9 give
                        // 2×100+1+9 = 210.
                        startingRegister = (uint)(Definitions.SolutionModel.CaldelioDevice_Properties.CaldelioStartingRegisterTransform.Get(device) * arg1 + arg2 + startingRegister);

                        // The transformed start must still fit in a 16-bit register address, 0 to
                        // 65535.
                        if (startingRegister > 65535)
                        {
                            DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel, device, group },
                                GT._("Start address after transformation is out of range."));
                            m_DeployParams.ContainsError = true;
                        }
                    }

                    if (!m_DeployParams.ContainsError)
                    {
                        // The group must end within the 65536-register space. Example: start 65530
                        // with quantity 6 gives 65536, which is accepted; quantity 7 gives 65537,
                        // which is an error.
                        if (startingRegister + numberOfRegisters > 65536)
                        {
                            DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { channel, device, group },
                            GT._("Group data area is out of range. Start element + Quantity of elements exceeds 65536"));
                            m_DeployParams.ContainsError = true;
                        }
                    }
                }

                // The device address and the channel protocol are read whether or not errors were
                // flagged, so a group address is returned in every case that does not throw.
                var deviceParams = (ModbusDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                var deviceAdress = ModbusDeviceParameters.DeviceAddressProperty.Get(deviceParams);

                var protocol = (ModbusProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

                // The function enum is cast to byte as the function code, and the start register
                // is cast down to ushort.
                return new Communications.Drivers.Client.Modbus.ModbusGroupAddress(variableGroup, deviceAdress, (byte)modbusFunction, (ushort)startingRegister, numberOfRegisters,
                    protocol.MaxTelegramDuration);
            }
        }
    }
}
