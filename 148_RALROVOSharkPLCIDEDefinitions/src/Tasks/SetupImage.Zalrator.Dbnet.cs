/*
 * Builds the DbNet real-time channels for the SetupImage deploy step in two passes, one for serial
 * link channels and one for UDP link channels, and appends both results to the image. A setup
 * exception in the serial pass is reported and the UDP pass still runs. Any other exception stops
 * the remaining work and is emitted as a trace message while ContainsError is set.
 * ZalratorDeploy.Deploy dispatches on the link protocol it was constructed with. DeploySerial
 * claims one controller serial port per channel and attaches a DbNet driver section that holds the
 * channel's variable groups. DeployUdp creates one UDP section per channel, plus one endpoint for
 * each distinct device address and port. The group and variable address overrides check function
 * codes, variable types and data area sizes, reporting each problem without stopping.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.ComponentModel.Composition;

	using RALROVO.Core;
	using RALROVO.Core.Gettext;
	using RALROVO.Core.Extensions;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using Document = RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
	using RALROVO.SharkPLC.IDE.Definitions.Hw;
	using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
	using RALROVO.SharkPLC.ExecutableImage;
	using RALROVO.SharkPLC.ExecutableImage.Zalrator;
	using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet;
	using RALROVO.SharkPLC.ExecutableImage.Zalrator.Communications.Drivers.Client.Arion;
	using RALROVO.SharkPLC.Compiler.STLib;
	using RALROVO.SharkPLC.Compiler.Backend;

	internal static partial class SetupImage
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        private static void SetupZalrator(DeployTaskParameters deployParams)
        {
            try
            {
                // Each pass has its own handler, so a setup failure in the serial pass does not
                // prevent the UDP pass.
                try
                {

                    ZalratorDeploy zalratorDeploy1 = new ZalratorDeploy(SerialLineLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(zalratorDeploy1.Deploy());
                }
                catch (RealTimeChannelSetupImageException exc)
                {
                    DeployTask.EmitError(deployParams.Controller, new Document.Item[] { deployParams.Controller }, SH.Format(GT._("ZalraTor(serial) deploy error: {0}"), exc.Message));
                    deployParams.ContainsError = true;
                }

                try
                {
                    // Second pass: a separate helper instance handles the UDP link protocol.
                    ZalratorDeploy zalratorDeploy2 = new ZalratorDeploy(UdpLinkProtocol.Key, deployParams);
                    deployParams.Image.RealTimePartitionCommunications.Channels.AddRange(zalratorDeploy2.Deploy());
                }
                catch (RealTimeChannelSetupImageException exc)
                {
                    DeployTask.EmitError(deployParams.Controller, new Document.Item[] { deployParams.Controller }, SH.Format(GT._("ZalraTor(UDP) deploy error: {0}"), exc.Message));
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception exc)
            {
                // Reported as a trace rather than an error item, but ContainsError is still set.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("ZalraTor deploy unhandled exception: {0}"), exc.Message));
                deployParams.ContainsError = true;
            }
        }

        internal class ZalratorDeploy : RealTimeChannelDeployHelper
        {
            Protocol m_LinkProtocol;

            public ZalratorDeploy(Protocol linkProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, ZalratorDbNetProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Builds one UDP channel section per channel. Client devices on the channel that share
            /// an IP address and port share a single driver section and endpoint, and that section
            /// collects the variable groups of all those devices. Devices in any other role are
            /// skipped.
            /// </summary>
            private ChannelSection[] DeployUdp()
            {
                var sections = new List<ChannelSection>();

                // Variable groups are fetched once for all channels and then looked up by device
                // item inside the loop.
                var varGroups = GetDeviceVariableGroups(
                    false, null,
                    ZalratorDbNetGroupParameters.FakeGroupProperty);

                // Maps each endpoint to its driver section so that devices at the same address
                // reuse one section. It is cleared after every channel, so merging only happens
                // within a single channel.
                var drivers = new Dictionary<IPEndPoint, ClientDriverSection>();

                // udp client section loop
                foreach (Document.Item item in m_StructuresContainer.Channels)
                {
                    // The section id comes from the channel's id generator applied to the channel
                    // item itself.
                    var udpCS = new UdpChannelSection(
                        m_DeployParams.Image, (ushort)RTChannelClientDriverType.UDP,
                        HwChannelIdGenerators.Current.Get(item).ChannelId(item));

                    // udp endpoint loop
                    if (m_StructuresContainer.Devices.ContainsKey(item))
                    {
                        foreach (Document.Item device in m_StructuresContainer.Devices[item])
                        {
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Client)
                            {
                                // These attribute names depend only on the channel; they are used
                                // only when a new driver section is created.
                                string variableAreaName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[item], DataPointAttributeRole.ProcessImageEvents);
                                string stsAttrFqName = GetChannelAttributeFullName(
                                    m_StructuresContainer.ChannelAttributes[item], DataPointAttributeRole.StatusCommunication);

                                // The endpoint id is the channel's id generator applied to the
                                // device item.
                                uint idGenValue = HwChannelIdGenerators.Current.Get(item).ChannelId(device);
                                IPAddress ipAddr;
                                uint port, timeout;
                                GetDeviceLinkUdpParameteres(device, out ipAddr, out port, out timeout);

                                ClientDriverSection cds = null;

                                // IPEndPoint compares both address and port. A second client
                                // device with the same address and port therefore only adds its
                                // groups to the existing section and gets no endpoint of its own.
                                var key = new IPEndPoint(ipAddr, (int)port);

                                // ... collect together devices with the same IP
                                if (drivers.TryGetValue(key, out cds))
                                {
                                    cds.VariableGroups.AddRange(varGroups[device]);
                                }
                                else
                                {
                                    var serialProtocol = (ZalratorDbNetProtocol)ChannelProperties.CommunicationProtocol.Get(item);
                                    // Synchronous mode is reported as unsupported, but the section
                                    // is still created, and the sync flag is passed as false
                                    // below.
                                    if (Protocol.SyncModeProperty.Get(serialProtocol))
                                    {
                                        DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { item }, GT._("Synchronous mode not supported for UDP channel"));
                                        m_DeployParams.ContainsError = true;
                                    }

                                    // Unlike the serial section, sync mode is fixed to false. The
                                    // master address, password and integration mode come from the
                                    // channel's protocol.
                                    cds = new ZalratorDbNetSection(
                                        m_DeployParams.Image, variableAreaName, stsAttrFqName, 2,
                                        ZalratorDbNetProtocol.MasterAddressProperty.Get(serialProtocol),
                                        ZalratorDbNetProtocol.PasswordProperty.Get(serialProtocol), false, Protocol.IntegrationDriverModeProperty.Get(serialProtocol));

                                    cds.VariableGroups.AddRange(varGroups[device]);

                                    // The endpoint receives the device timeout and also a fixed
                                    // span of 4 seconds.
                                    TcpUdpEndPoint endpoint = CreateTcpUdpEndpoint(
                                        m_DeployParams.Image, ipAddr, port, timeout, TimeSpan.FromSeconds(4), idGenValue, cds);

                                    drivers.Add(key, cds);
                                    udpCS.EndPoints.Add(endpoint);
                                }
                            }
                        }
                    }

                    // Endpoint sharing does not carry over to the next channel.
                    drivers.Clear();

                    sections.Add(udpCS);
                }

                return sections.ToArray();
            }

            /// <summary>
            /// For each channel, requests the controller's client-channel resource named "serial:"
            /// followed by the port number. On success, builds a serial section whose id is the
            /// FNV-1 32-bit hash of the channel name. On failure, reports the port as in use and
            /// leaves the channel out.
            /// </summary>
            public ChannelSection[] DeploySerial()
            {
                List<ChannelSection> ret = new List<ChannelSection>();

                foreach (Document.Item item in m_StructuresContainer.Channels)
                {
                    SerialLineLinkProtocol lProtocol = (SerialLineLinkProtocol)ChannelProperties.LinkProtocol.Get(item);
                    SerialPortParameters cParam = GetSerialPortParameters(m_DeployParams, item);

                    // Example: two channels both set to port 3 both request "serial:3"; the second
                    // request fails and goes to the else branch.
                    if (ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.ClientChannel, "serial:" + cParam.CommPortNumber, new Document.Item[] { m_DeployParams.Controller, item }))
                    {
                        SerialChannelSection sc = new SerialChannelSection(m_DeployParams.Image, (ushort)RTChannelClientDriverType.Serial, cParam, RealTimeChannelDeployHelper.GetStringFNV1Hash32(item.GetName()));

                        string attributeFullName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[item], DataPointAttributeRole.ProcessImageEvents);
                        string attributeCommStatusFullName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[item], DataPointAttributeRole.StatusCommunication);

                        ZalratorDbNetProtocol serialProtocol = (ZalratorDbNetProtocol)ChannelProperties.CommunicationProtocol.Get(item);
                        if (Protocol.SyncModeProperty.Get(serialProtocol) && Protocol.IntegrationDriverModeProperty.Get(serialProtocol))
                        {
                            DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { item }, GT._("Synchronous mode with integration mode is not supported"));
                            m_DeployParams.ContainsError = true;
                        }

                        sc.ClientDriverSection = new ZalratorDbNetSection(
                            m_DeployParams.Image,
                            attributeFullName,
                            attributeCommStatusFullName,
                            2, //just dummy address for device (used only in server mode)
                            ZalratorDbNetProtocol.MasterAddressProperty.Get(serialProtocol),
                            ZalratorDbNetProtocol.PasswordProperty.Get(serialProtocol),
                            Protocol.SyncModeProperty.Get(serialProtocol),
                            Protocol.IntegrationDriverModeProperty.Get(serialProtocol));

                        // The groups of all channels are requested again on every iteration and
                        // only this channel's entry is used. A channel with no entry gets a driver
                        // section with no groups.
                        Dictionary<Document.Item, VariableGroup[]> varGroups = GetChannelVariableGroups(
                            false, null, ZalratorDbNetGroupParameters.FakeGroupProperty);

                        if (varGroups.ContainsKey(item))
                        {
                            sc.ClientDriverSection.VariableGroups.AddRange(varGroups[item]);
                        }

                        ret.Add(sc);
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { m_DeployParams.Controller, item }, SH.Format(GT._("Port number {0} already used, please select other port"), cParam.CommPortNumber));
                        m_DeployParams.ContainsError = true;
                    }
                }

                return ret.ToArray();
            }

            /// <summary>
            /// Returns null for any link protocol other than serial or UDP; the task method
            /// constructs instances only for those two.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == SerialLineLinkProtocol.Key)
                    return DeploySerial();

                if (m_LinkProtocol == UdpLinkProtocol.Key)
                    return DeployUdp();

                return null;
            }

            /// <summary>
            /// A regular group is handled like a fake group with no data point. Its function, WID,
            /// variable type and matrix bounds therefore all come from the group parameters.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(
                Document.Item group, Document.Item device,
                Document.Item channel, VariableAddress[] variableAdresses)
            {
                return CreateGroupAddressForFakeGroup(null, group, device, channel, variableAdresses);
            }

            /// <summary>
            /// When a data point is given, the function, WID and variable type come from that data
            /// point, matrix types are reported, and the matrix fields stay 0. Without a data
            /// point, all of these values, including matrix column, row and counts, come from the
            /// group.
            /// </summary>
            protected override GroupAddress CreateGroupAddressForFakeGroup(
                Document.Item datapoint,
                Document.Item group, Document.Item device,
                Document.Item channel, VariableAddress[] variableAdresses)
            {
                // Resolve address
                var dpp = datapoint != null ? (ZalratorDbNetDataPointParameters)
                    DataPointProperties.DataPointParameters.Get(datapoint) : null;

                var gp = (ZalratorDbNetGroupParameters)
                    DataPointProperties.GroupParameters.Get(group);

                // The function, WID and variable type are overwritten in both branches; only the
                // four matrix fields keep their initial 0 when a data point supplies the
                // parameters.
                ZalratorDbNetFunction function = ZalratorDbNetFunction.ReadHoldingRegs;
                ushort wid = 0;
                ushort column = 0, row = 0, columnCount = 0, rowCount = 0;
                ZalratorDbnetVariableType variableType = ZalratorDbnetVariableType.Int16;

                if (dpp != null)
                {
                    function =
                        ZalratorDbNetDataPointParameters.FunctionProperty.Get(dpp);
                    wid =
                        ZalratorDbNetDataPointParameters.WIDProperty.Get(dpp);
                    variableType =
                        ZalratorDbNetDataPointParameters.VariableTypeProperty.Get(dpp);

                    if (variableType == ZalratorDbnetVariableType.Matrix_Int32Swap
                        || variableType == ZalratorDbnetVariableType.Matrix_Int16
                        || variableType == ZalratorDbnetVariableType.Matrix_Int32)
                    {
                        m_DeployParams.ContainsError = true;
                        DeployTask.EmitError(
                            m_DeployParams.Controller, new Document.Item[] { device, datapoint },
                            GT._("Fake group have to contain only Integer, Long or Float variable types"));
                    }
                }
                else
                {
                    function =
                        ZalratorDbNetGroupParameters.FunctionProperty.Get(gp);
                    wid =
                        ZalratorDbNetGroupParameters.WIDProperty.Get(gp);
                    variableType =
                        ZalratorDbNetGroupParameters.VariableTypeProperty.Get(gp);

                    column =
                        ZalratorDbNetGroupParameters.MatrixColumnProperty.Get(gp);
                    row =
                        ZalratorDbNetGroupParameters.MatrixRowProperty.Get(gp);
                    columnCount =
                        ZalratorDbNetGroupParameters.MatrixColumnCountProperty.Get(gp);
                    rowCount =
                        ZalratorDbNetGroupParameters.MatrixRowCountProperty.Get(gp);
                }

                // Only ReadCoils and ReadInputStatus are accepted. Any other function is reported,
                // including the initial ReadHoldingRegs value, yet the group address is still
                // returned.
                switch (function)
                {
                    case ZalratorDbNetFunction.ReadCoils:
                    case ZalratorDbNetFunction.ReadInputStatus:
                        break;
                    default:
                        m_DeployParams.ContainsError = true;
                        DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { device, group },
                            SH.Format("Function not supported"));
                        break;
                }

                switch (variableType)
                {
                    case ZalratorDbnetVariableType.Matrix_Int32:
                    case ZalratorDbnetVariableType.Matrix_Int32Swap:
                    case ZalratorDbnetVariableType.Matrix_Int16:
                        // Example: 3 columns by 2 rows of Matrix_Int32 gives 3*2*4 = 24 bytes;
                        // Matrix_Int16 gives 3*2*2 = 12.
                        int ss = columnCount * rowCount;
                        if (variableType == ZalratorDbnetVariableType.Matrix_Int16)
                        {
                            ss *= 2;
                        }
                        else
                        {
                            ss *= 4;
                        }
                        break;
                }

                // The device address and password come from the device's own parameters, not the
                // channel protocol.
                var deviceParam = (ZalratorDbNetDeviceParameters)
                    DeviceProperties.DeviceParameters.Get(device);
                byte controllerAddress =
                    ZalratorDbNetDeviceParameters.DeviceAddressProperty.Get(deviceParam);
                uint controllerPassword =
                    ZalratorDbNetDeviceParameters.PasswordProperty.Get(deviceParam);

                return new ZalratorDbNetGroupAddress(m_DeployParams.Image,
                    controllerAddress, controllerPassword,
                    function,
                    wid,
                    variableType,
                    column, row, columnCount, rowCount);
            }

            /// <summary>
            /// Builds the address of one data point and checks that the point's end lies within the
            /// data area size implied by its function and variable type.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Document.Item dataPoint, Document.Item group, Document.Item device, Document.Item channel)
            {
                FqNameAndOffset fqNameAndOffset = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);

                ZalratorDbNetDataPointParameters dpp = (ZalratorDbNetDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                ZalratorDbNetGroupParameters gp = (ZalratorDbNetGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                // Stays null for group types other than PollingGroup and UnsolicitedGroup. Polling
                // groups take the reverse-mapped names and unsolicited groups the forward-mapped
                // ones. First() throws if the point has no binding entry.
                string[] controlVariableNames = null;
                if (groupType == GroupTypeEnum.PollingGroup)
                    controlVariableNames = m_DeployParams.Bindings.Where(y => y.DataPoint == dataPoint).Select(y => y.RevUserMappedVariableFqNames).First();

                if (groupType == GroupTypeEnum.UnsolicitedGroup)
                    controlVariableNames = m_DeployParams.Bindings.Where(y => y.DataPoint == dataPoint).Select(y => y.FwdUserMappedVariableFqNames).First();

                // Resolve address
                ushort dataOffset = ZalratorDbNetDataPointParameters.DataOffsetProperty.Get(dpp);
                byte bitOffset = ZalratorDbNetDataPointParameters.BitOffsetProperty.Get(dpp);
                // The configured byte count, rather than the ST type size, becomes the element
                // length in the parsing parameters.
                ushort byteCount = ZalratorDbNetDataPointParameters.ByteCountProperty.Get(dpp);
                uint numOfElems = DataPointProperties.ArrayTypeLength.Get(dataPoint);

                Document.Item[] errItems = new Document.Item[] { channel, device, dataPoint };
                DeferredReference<LibraryElement> deref = DataPointProperties.TypeProperty.Get(dataPoint);
                if (deref == null || !(deref.Element is ElementaryType))
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, errItems, GT._("Unknown or invalid assigned ST type"));
                }

                LibraryElement lE = deref.Element;
                bool isSigned = BackendHelpers.IsTypeSigned(lE as ElementaryType);
                int multiByteLen = BackendHelpers.GetTypeSize(lE as ElementaryType) / 8;

                ushort writeOffsetGap = ZalratorDbNetDataPointParameters.WriteOffsetGapProperty.Get(dpp);
                int i4 = RealTimeChannelDeployHelper.TransformByteOrder(12345678, 8);

                var variableType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                var readParams = new IOBinaryParsingBaseParameters(
                    variableType, dataOffset, bitOffset, byteCount, numOfElems, isSigned);

                ushort gpMatrixColCount = ZalratorDbNetGroupParameters.MatrixColumnCountProperty.Get(gp);
                ushort gpMatrixRowCount = ZalratorDbNetGroupParameters.MatrixRowCountProperty.Get(gp);

                ZalratorDbNetFunction function;
                ZalratorDbnetVariableType zalratorDbNetVarType;

                // For a fake group, the function and variable type come from the data point;
                // otherwise they come from the group.
                if (ZalratorDbNetGroupParameters.FakeGroupProperty.Get(gp))
                {
                    function = ZalratorDbNetDataPointParameters.FunctionProperty.Get(dpp);
                    zalratorDbNetVarType = ZalratorDbNetDataPointParameters.VariableTypeProperty.Get(dpp);
                }
                else
                {
                    function = ZalratorDbNetGroupParameters.FunctionProperty.Get(gp);
                    zalratorDbNetVarType = ZalratorDbNetGroupParameters.VariableTypeProperty.Get(gp);
                }

                // The data area size in bytes that offset plus length must fit into. It keeps 0
                // unless the function and variable type set it below.
                int smallest = 0;

                switch (function)
                {
                    case ZalratorDbNetFunction.ReadCoils:
                        switch (zalratorDbNetVarType)
                        {
                            case ZalratorDbnetVariableType.Int16:
                                // A single Int16 spans 2 bytes, while Int32 and its swapped form
                                // span 4.
                                smallest = 2;
                                break;
                            case ZalratorDbnetVariableType.Int32:
                            case ZalratorDbnetVariableType.Int32Swap:
                                smallest = 4;
                                break;
                            case ZalratorDbnetVariableType.Matrix_Int32:
                            case ZalratorDbnetVariableType.Matrix_Int32Swap:
                            case ZalratorDbnetVariableType.Matrix_Int16:
                                // A zero count is reported, and the product below is then 0.
                                if (gpMatrixColCount == 0 || gpMatrixRowCount == 0)
                                {
                                    m_DeployParams.ContainsError = true;
                                    DeployTask.EmitError(m_DeployParams.Controller, new Document.Item[] { device, group },
                                        SH.Format("Matrix row or column count have be greater than zero"));
                                }

                                // Example: 2 columns by 5 rows of Matrix_Int16 gives 2*5*2 = 20
                                // bytes; the same shape of Matrix_Int32 gives 40.
                                smallest = gpMatrixColCount * gpMatrixRowCount;
                                if (zalratorDbNetVarType == ZalratorDbnetVariableType.Matrix_Int16)
                                {
                                    smallest *= 2;
                                }
                                else
                                {
                                    smallest *= 4;
                                }
                                break;
                        }
                        break;
                    case ZalratorDbNetFunction.ReadInputStatus:
                        // ReadInputStatus allows 4 bytes whatever the variable type.
                        smallest = 4;
                        break;
                    case ZalratorDbNetFunction.ReadHoldingRegs:
                    case ZalratorDbNetFunction.ReadInputRegs:
                    default:
                        break;
                }

                if (readParams.MultiByteLen <= 0)
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, errItems,
                        SH.Format("MultiByteLength have to be greater than zero"));
                }

                // Example: a 4-byte area with offset 2 and byte count 4 gives 6 > 4 and is
                // reported, while offset 0 with byte count 4 fits exactly.
                if (readParams.DataOffset + readParams.MultiByteLen > smallest)
                {
                    m_DeployParams.ContainsError = true;
                    if (ZalratorDbNetGroupParameters.FakeGroupProperty.Get(gp))
                        DeployTask.EmitError(m_DeployParams.Controller, errItems,
                            SH.Format("DataOffset + MultiByteLength exceeds data area size"));
                    else
                        DeployTask.EmitError(m_DeployParams.Controller, errItems,
                            SH.Format("DataOffset + MultiByteLength exceeds group data area size"));
                }

                // Returned even after errors were reported above; the write offset gap from the
                // data point goes into the address.
                return new ZalratorDbNetVariableAddress(
                    m_DeployParams.Image, fqNameAndOffset, controlVariableNames, readParams, writeOffsetGap);
            }


        }
    }
}
