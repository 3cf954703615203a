/*
 * Deploys the controller as a FenteVo server over TCP, turning PLC variables whose metadata names
 * this controller into communication objects of FenteVo devices. Deploy first creates a TCP
 * channel section per channel, one FenteVoTcpServer driver per distinct endpoint, and a map from
 * each data-role device item to its driver. It then walks the variable metadata to create image
 * devices and variables, collecting per-device state in m_DeviceExtensions. Last, it serializes
 * each device's configuration table and publishes the table, its length, checksum and controller
 * identity as constant variables, so each table must be complete before that step.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels;
using RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ServerChannelDeployModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ST = RALROVO.SharkPLC.Compiler.STLib;
using WeakItem = RALROVO.ApplicationModel.Infrastructure.Document.Item;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    partial class SetupImage
    {
        /// <summary>
        /// Per image device state built up in DeployFromMetaData: the device, the server protocol
        /// of its channel, and the configuration table that collects a description of every
        /// variable. Because this is a struct, a value read from m_DeviceExtensions is a copy, so
        /// assigning one of its fields does not change the stored entry.
        /// </summary>
        public struct DeviceExtensions
        {
            public FenteVoDevice Device;
            public FenteVoServerProtocol Protocol;
            public RALROVO.FenteVo.UnitConfiguration.ConfigurationTable CfgTable;
        }

        /// <summary>
        /// Helper class for deploying FenteVo server channels and devices
        /// </summary>
        internal class FenteVoServerDeploy
        {
            /// <summary>
            /// Computed once per process from the roaming application data folder; TempDirectory
            /// and WsvConfigTableFile are derived from it.
            /// </summary>
            public static readonly DirectoryInfo UserApplicationDataDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenteVo\\Gateway Configurator 2"));
            public static readonly DirectoryInfo TempDirectory = new DirectoryInfo(Path.Combine(UserApplicationDataDirectory.FullName, "Temp"));
            // Debug output file of the configuration table
            public static readonly FileInfo WsvConfigTableFile = new FileInfo(Path.Combine(TempDirectory.FullName, "wsvConfigTable.xml"));

            /// <summary>
            /// Deploy acts only when this is TcpLinkProtocol.Key.
            /// </summary>
            private Protocol m_LinkProtocol;

            /// <summary>
            /// Shared deploy state: the image being filled, the controller used in error reports
            /// and lookups, and the ContainsError flag set by the checks below.
            /// </summary>
            private DeployTaskParameters m_DeployParams;

            /// <summary>
            /// Channels and their devices selected by FillUpDeployContainer for the protocols given
            /// to the constructor; CreateChannelsAndDriverSections walks it.
            /// </summary>
            private ServerDeployStructuresContainer m_StructuresContainer;

            /// <summary>
            /// One entry per image FenteVoDevice that has received at least one variable.
            /// GetDeviceExtensions adds entries, and UpdatePrecalculatedObjects reads them after
            /// all variables are in.
            /// </summary>
            private Dictionary<FenteVoDevice, DeviceExtensions> m_DeviceExtensions;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="linkProtocol"></param>
            /// <param name="deployParams"></param>
            public FenteVoServerDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams)
            {
                // The link protocol is kept for Deploy; the communication protocol is needed only
                // for the channel selection below.
                m_LinkProtocol = linkProtocol;
                m_DeployParams = deployParams;
                m_DeviceExtensions = new Dictionary<FenteVoDevice, DeviceExtensions>();

                // Channel and device selection happens here, at construction, before Deploy is
                // called.
                m_StructuresContainer = ServerDeployStructuresContainer.FillUpDeployContainer(linkProtocol, communicationProtocol, deployParams);
            }

            /// <summary>
            /// TCP channels, driver sections and devices deployment method invocation
            /// </summary>
            /// <returns></returns>
            public ChannelSection[] Deploy()
            {
                // Only the TCP link protocol is deployed; any other key returns null and leaves
                // the image untouched by this helper.
                if (m_LinkProtocol == TcpLinkProtocol.Key)
                {
                    List<ChannelSection> channelSectionList;
                    Dictionary<WeakItem, DriverSection> devices;

                    // Runs first because DeployFromMetaData finds each device's driver through the
                    // map filled here.
                    CreateChannelsAndDriverSections(out channelSectionList, out devices);

                    // Adds the variables to image devices and fills m_DeviceExtensions, which the
                    // next step walks.
                    DeployFromMetaData(devices);

                    // Must stay last: each configuration table is serialized here, after every
                    // variable description has been added, so the published table data, length and
                    // checksum describe the final table.
                    UpdatePrecalculatedObjects();
                    return channelSectionList.ToArray();
                }

                return null;
            }

            /// <summary>
            /// For each device that received variables, completes its configuration table,
            /// serializes it, publishes the result as constant variables and writes the debug copy.
            /// A device without any metadata variable gets none of these objects.
            /// </summary>
            private void UpdatePrecalculatedObjects()
            {
                foreach (DeviceExtensions de in m_DeviceExtensions.Values)
                {
                    // Adds the reserved descriptions and controller fields before serialization,
                    // so they are included in the serialized bytes.
                    FillUpCfgTableBeforeSerialization(de);

                    // Read configuration in memory and insert in wCfgTableData variable
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The table is serialized into memory; CreateCfgTableRelatedVariables
                        // reads the bytes with ToArray and then the table's Checksum and Length.
                        de.CfgTable.SerializeForWsv(stream);

                        CreateCfgTableRelatedVariables(de, stream);
                    }

                    // Every device writes to the same file, so after the loop it holds the table
                    // of the last device processed.
                    Debug_WriteConfigTable(de.CfgTable);
                }
            }

            /// <summary>
            /// Serialize the configuration table for Debug purposes - the created file can opened e.g. in Notepad
            /// </summary>
            /// <param name="configurationTable"></param>
            private void Debug_WriteConfigTable(RALROVO.FenteVo.UnitConfiguration.ConfigurationTable configurationTable)
            {
                // FileInfo.Create throws when the directory is missing, so the folder is created
                // on first use.
                if (!TempDirectory.Exists)
                { TempDirectory.Create(); }

                // Create replaces an existing file, and disposing the stream closes it once the
                // root element is written.
                using (FileStream fs = WsvConfigTableFile.Create())
                {
                    var cfgTableSerializer = new RalrovoXmlSerializer(fs);

                    // The table is written as the root element configTable in a fixed XML
                    // namespace.
                    cfgTableSerializer.WriteRoot("http://dev.toolmaker.example/moxa", "configTable", configurationTable);
                }
            }

            /// <summary>
            /// Registers descriptions for six of the reserved object numbers listed in
            /// IsReservedCommObjNo, all read-only and added without a history id, then copies the
            /// controller identity into the table. UpdatePrecalculatedObjects calls it once per
            /// table, before serialization.
            /// </summary>
            private void FillUpCfgTableBeforeSerialization(DeviceExtensions de)
            {
                // Length (0x5FAC) and checksum (0x5FFD) are both described as Unsigned32, the type
                // given to their constants in CreateCfgTableRelatedVariables.
                de.CfgTable.AddDescription(new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription()
                {
                    Access = RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly,
                    ComObjNumber = 0x5FAC,
                    Dimension = string.Empty,
                    Name = "CFG Len",
                    Type = RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32
                });

                de.CfgTable.AddDescription(new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription()
                {
                    Access = RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly,
                    ComObjNumber = 0x5FFD,
                    Dimension = string.Empty,
                    Name = "CFG Crc",
                    Type = RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32
                });

                // 0x5FFB is described as Unsigned32, matching the fixed four-byte constant
                // published for it.
                de.CfgTable.AddDescription(new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription()
                {
                    Access = RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly,
                    ComObjNumber = 0x5FFB,
                    Dimension = string.Empty,
                    Name = "Controler type",
                    Type = RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32
                });

                // Version, branch and application (0x20C9, 0x2203, 0x2120) are described as
                // Unsigned8, matching the one-byte constants published for them.
                de.CfgTable.AddDescription(new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription()
                {
                    Access = RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly,
                    ComObjNumber = 0x20C9,
                    Dimension = string.Empty,
                    Name = "Controler version",
                    Type = RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8
                });

                de.CfgTable.AddDescription(new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription()
                {
                    Access = RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly,
                    ComObjNumber = 0x2203,
                    Dimension = string.Empty,
                    Name = "Controler branch",
                    Type = RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8
                });

                de.CfgTable.AddDescription(new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription()
                {
                    Access = RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly,
                    ComObjNumber = 0x2120,
                    Dimension = string.Empty,
                    Name = "Controler application",
                    Type = RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8
                });

                // The same controller identity, read from the channel's protocol, is also set as
                // properties of the table.
                de.CfgTable.ControllerApplication = FenteVoServerProtocol.ControllerApplication.Get(de.Protocol);
                de.CfgTable.ControllerBranch = FenteVoServerProtocol.ControllerBranch.Get(de.Protocol);
                de.CfgTable.ControllerVersion = FenteVoServerProtocol.ControllerVersion.Get(de.Protocol);
                de.CfgTable.ControllerType = FenteVoServerProtocol.ControllerType.Get(de.Protocol);
            }

            /// <summary>
            /// Publishes seven read-only constants on the device: the serialized table, its
            /// checksum and length, and controller identity values. Each ServerVariableConstant
            /// gets a zero-filled buffer of its value's length, while the value bytes themselves
            /// are passed to its FenteVoVariableAddress.
            /// </summary>
            private void CreateCfgTableRelatedVariables(DeviceExtensions de, MemoryStream ms)
            {
                // ToArray copies the whole stream regardless of its position, so no rewind is
                // needed after SerializeForWsv.
                byte[] value = ms.ToArray();

                ServerVariableBase serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                // The serialized table is published as a byte array at object number 65000, which
                // is 0xFDE8, the CfgTableData entry in IsReservedCommObjNo.
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.ByteArray, 65000, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                // BitConverter uses the byte order of the machine running the deploy, and the byte
                // count follows the declared type of Checksum.
                value = BitConverter.GetBytes(de.CfgTable.Checksum);

                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32, 0x5FFD, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                // Length is converted the same way and published at 0x5FAC.
                value = BitConverter.GetBytes(de.CfgTable.Length);

                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32, 0x5FAC, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                // Object 0x5FFB gets a fixed four-byte constant written little-endian, not the
                // ControllerType value set on the table.
                value = new byte[4];
                uint v = 0x4F043F8A;
                GenericBitConverter.WriteUInt32(Endianness.LittleEndian, value, v);

                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32, 0x5FFB, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                value = new byte[2];
                // Object 0x5F50 holds ControllerType minus 8 as a 16-bit value, low byte first.
                // For example, a ControllerType of 10 gives 2, stored as the bytes 0x02, 0x00.
                ushort u = (ushort)(FenteVoServerProtocol.ControllerType.Get(de.Protocol) - 8);

                value[0] = (byte)(u & 0xFF);
                value[1] = (byte)((u >> 8) & 0xFF);
                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned16, 0x5F50, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                // Version, branch and application are single bytes read directly from the protocol
                // and published at 0x20C9, 0x2203 and 0x2120.
                value = new byte[1] { FenteVoServerProtocol.ControllerVersion.Get(de.Protocol) };
                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8, 0x20C9, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                value = new byte[1] { FenteVoServerProtocol.ControllerBranch.Get(de.Protocol) };
                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8, 0x2203, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);

                value = new byte[1] { FenteVoServerProtocol.ControllerApplication.Get(de.Protocol) };
                serverVariable = new ServerVariableConstant(m_DeployParams.Image, new byte[value.Length]);
                serverVariable.Address = new FenteVoVariableAddress(m_DeployParams.Image, RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8, 0x2120, RALROVO.FenteVo.UnitConfiguration.FenteVoVarAccess.ReadOnly, value);

                ((ServerDeviceAddress)de.Device).Variables.Add(serverVariable);
            }

            /// <summary>
            /// Object numbers published by CreateCfgTableRelatedVariables; GetVariableAddress uses
            /// this check to report a user variable that claims one of them.
            /// </summary>
            private bool IsReservedCommObjNo(ushort commObjNo)
            {
                switch (commObjNo)
                {
                    case 0x20C9:        // -> ControllerVersion
                    case 0x2120:        // -> ControllerApplication
                    case 0x2203:        // -> ControllerBranch
                    case 0x5FAC:        // -> CfgTableLen
                    case 0x5FFB:        // -> ControllerType
                    case 0x5FFD:        // -> CfgTableCrc
                    case 0xFDE8:        // -> CfgTableData
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Create TCP channels, endpoints and driver sections
            /// </summary>
            /// <param name="channelSectionList"></param>
            /// <param name="devices"></param>
            private void CreateChannelsAndDriverSections(out List<ChannelSection> channelSectionList, out Dictionary<WeakItem, DriverSection> devices)
            {
                // default parameters
                channelSectionList = new List<ChannelSection>();
                // Shared across all channels and returned to Deploy: maps every data-role device
                // item to the driver section serving it.
                devices = new Dictionary<WeakItem, DriverSection>();

                // connection (client)
                Dictionary<EndPoint, DriverSection> connectionIds = new Dictionary<EndPoint, DriverSection>();

                // for each channel
                foreach (WeakItem channelItem in m_StructuresContainer.Channels)
                {
                    // create channel section
                    TcpChannelSection tcpChannelSection = new TcpChannelSection(m_DeployParams.Image
                                                                                , 0x7
                                                                                , RALROVO.SharkPLC.IDE.Definitions.SolutionModel.HwChannelIdGenerators.Current.Get(channelItem).ChannelId(channelItem));

                    // A channel without collected devices still yields an empty TCP channel
                    // section.
                    if (m_StructuresContainer.Devices.ContainsKey(channelItem))
                    {
                        foreach (Item device in m_StructuresContainer.Devices[channelItem])
                        {
                            // Only data-role devices (the server's clients) get a server driver; devices with any other
                            // role are skipped.
                            if (DeviceProperties.DeviceRoleProperty.Get(device) != DeviceRole.Data)
                                continue;

                            EndPoint address;
                            ushort defaultCyclicPeriod;
                            bool scanByte;
                            bool scanDigital;

                            // The endpoint id is produced for the device item, whereas the section
                            // above uses the id of the channel item.
                            uint channelId = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.HwChannelIdGenerators.Current.Get(channelItem).ChannelId(device);
                            // Resolves the device's endpoint address and its byte and digital scan
                            // flags, which are passed on to the endpoint below.
                            RealTimeChannelDeployHelper.GetDeviceEndpointSimple(m_DeployParams, device, false, out address, out defaultCyclicPeriod, out scanByte, out scanDigital);

                            // Communication parameters
                            DriverSection driverSection = null;
                            // Devices that resolve to the same endpoint within one channel share
                            // one FenteVoTcpServer driver and one TCP/UDP endpoint.
                            if (!connectionIds.TryGetValue(address, out driverSection))
                            {
                                // Hard cast: a channel whose communication protocol is not
                                // FenteVoServerProtocol throws InvalidCastException, which ends up
                                // in the common handler of SetupFenteVoServer.
                                RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel.FenteVoServerProtocol protocol = (RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel.FenteVoServerProtocol)ChannelProperties.CommunicationProtocol.Get(channelItem);

                                // Server address and ports are read from the channel's protocol,
                                // so every driver created in one channel gets the same values.
                                string serverAddress = FenteVoServerProtocol.AirgateServerAddress.Get(protocol);
                                ushort tcpPort = FenteVoServerProtocol.AirgateTcpPort.Get(protocol);
                                ushort udpPort = FenteVoServerProtocol.AirgateUdpPort.Get(protocol);

                                driverSection = new FenteVoTcpServer(m_DeployParams.Image,
                                    3,              // This parameter is no longer supported. It remains here for backward compatibility purposes.
                                    tcpPort,
                                    udpPort,
                                    serverAddress
                                    );

                                // One endpoint per distinct address, with a 4-second timeout and
                                // the id of the first device that resolved to it. Later devices
                                // with that address reuse the driver and add no endpoint.
                                TcpUdpEndPoint endpoint = ServerDeployHelper.CreateTcpUdpEndpoint(tcpChannelSection, address, TimeSpan.FromSeconds(4), channelId, driverSection, scanByte, scanDigital);
                                tcpChannelSection.AddEndpoints(new[] { endpoint });

                                connectionIds.Add(address, driverSection);
                            }

                            // Dictionary.Add throws ArgumentException if the same device item
                            // appears twice, in this or any other channel.
                            devices.Add(device, driverSection);
                        }
                    }

                    // clear metadata dictionaries for next TCP channel
                    connectionIds.Clear();

                    // Because connectionIds is cleared per channel, an address used in two
                    // channels gets a separate driver and endpoint in each.
                    channelSectionList.Add(tcpChannelSection);
                }
            }

            /// <summary>
            /// Finds the metadata entries of every code project that list this controller in
            /// IncludePlcInFenteVoServer and returns the VariableModel each entry targets. The
            /// query is lazy and runs when DeployFromMetaData enumerates it. Targets that are not a
            /// VariableModelReference are dropped, while a null Element is passed through and
            /// skipped by the caller.
            /// </summary>
            private IEnumerable<VariableModel> GetVarModelsFromMetadata()
            {
                var projects = GlobalContext.LookupManager.GlobalLookup["codeproj"].WhereIsItem<object>("project").OfType<WeakItem>();

                var metadatas = projects.Select(p => p.Get(LibraryModel.MetadataProperties.Metadata)).SelectMany(m => m);

                // A missing controller list counts as empty, so such entries are filtered out
                // instead of throwing.
                var varFenteVoMetadata = metadatas.Where(v => ((v.Value.GetSafe(MetadataPropertiesFenteVo.IncludePlcInFenteVoServer) ?? new ItemReference[0]).Any(r => r.Element == m_DeployParams.Controller)));

                return varFenteVoMetadata.Select(v => v.Value.Target).OfType<VariableModelReference>().Select(r => r.Element);
            }

            /// <summary>
            /// For each selected variable, finds the device assigned for this controller, creates
            /// the image device and VM variable, and adds the variable's description to that
            /// device's configuration table.
            /// </summary>
            private void DeployFromMetaData(Dictionary<WeakItem, DriverSection> devices)
            {
                var vars = GetVarModelsFromMetadata();

                // The controller's persistent history ids are handed to AddVariable for every
                // variable.
                HistoryIdMap historyIdMap = HistoryCompilationProperties.PersistentHistoryIdMapProperty.Get(m_DeployParams.Controller);

                foreach (var varModel in vars)
                {
                    if (varModel == null)
                        continue;

                    // Metadata is read again from the variable's own reference; a variable without
                    // metadata or without the controller list is skipped without an error.
                    var dpMetadata = varModel.GetRef().GetMetadata();

                    if (dpMetadata == null)
                        continue;

                    var assignedFenteVoDevices = dpMetadata.Get(MetadataPropertiesFenteVo.IncludePlcInFenteVoServer);

                    if (assignedFenteVoDevices == null)
                        continue;

                    // IncludePlcInFenteVoServer and FenteVoAssignedDevice are parallel arrays: the
                    // index of this controller in the first one selects its device in the second.
                    int i = Array.IndexOf(assignedFenteVoDevices, m_DeployParams.Controller.GetRef());

                    // Example: with IncludePlcInFenteVoServer = [A, B] and FenteVoAssignedDevice =
                    // [D1, D2], deploying controller B gives i = 1 and selects D2. A controller
                    // not found, or a device array too short for i, marks the deploy failed
                    // without a message.
                    if (i > -1)
                    {
                        var fentevoDStructs = dpMetadata.Get(MetadataPropertiesFenteVo.FenteVoAssignedDevice);
                        if (i < fentevoDStructs.Length)
                        {
                            WeakItem fentevoDevice = fentevoDStructs[i]?.Element;
                            WeakItem fentevoChannel = fentevoDevice?.Parent as WeakItem;

                            // An empty device slot, or a device without a parent item, is skipped
                            // silently.
                            if (fentevoDevice == null || fentevoChannel == null)
                                continue;

                            DriverSection driverSection = null;

                            // Only devices mapped by CreateChannelsAndDriverSections, that is
                            // data-role devices of a collected channel, receive variables; others
                            // are skipped silently.
                            if (devices.TryGetValue(fentevoDevice, out driverSection))
                            {
                                if (driverSection is ServerDriverSection ds)
                                {
                                    // Finds or creates, inside the shared driver, the image device
                                    // with this device's controller address, so device items that
                                    // share a driver and an address share one image device.
                                    RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server.FenteVoDevice fenteVoDevice = GetDevice(ds, fentevoDevice, fentevoChannel);

                                    if (fenteVoDevice != null)
                                    {
                                        ServerVariableVM fenteVoVariable = GetVariableAddress(varModel, m_DeployParams.Image.VmImageSection.ParsedImage, dpMetadata, fentevoDevice, fentevoChannel);

                                        // The per-device state is reused, so all variables of one
                                        // image device land in the same configuration table.
                                        DeviceExtensions de = GetDeviceExtensions(fenteVoDevice, fentevoChannel);

                                        // The description must be added here, before
                                        // UpdatePrecalculatedObjects serializes the table.
                                        AddVariable(de.CfgTable, fenteVoVariable, varModel, historyIdMap);

                                        ((ServerDeviceAddress)fenteVoDevice).Variables.Add(fenteVoVariable);
                                    }
                                }
                            }
                        }
                        else
                        {
                            m_DeployParams.ContainsError = true;
                            continue;
                        }
                    }
                    else
                    {
                        m_DeployParams.ContainsError = true;
                        continue;
                    }
                }
            }

            /// <summary>
            /// Returns the state for an image device, creating it on first request. The protocol is
            /// taken, by a hard cast, from the channel given at that first request and kept for
            /// later calls.
            /// </summary>
            private DeviceExtensions GetDeviceExtensions(FenteVoDevice fenteVoDevice, WeakItem channel)
            {
                DeviceExtensions de;
                if (!m_DeviceExtensions.TryGetValue(fenteVoDevice, out de))
                {
                    de = new DeviceExtensions()
                    {
                        Device = fenteVoDevice,
                        CfgTable = new RALROVO.FenteVo.UnitConfiguration.ConfigurationTable(),
                        Protocol = (FenteVoServerProtocol)ChannelProperties.CommunicationProtocol.Get(channel)
                    };

                    m_DeviceExtensions[fenteVoDevice] = de;
                }

                return de;
            }

            /// <summary>
            /// Adds a description of one VM variable to the configuration table. The description
            /// holds the precision, display name, bit names, unit and, when known, the variable's
            /// history id.
            /// </summary>
            private void AddVariable(RALROVO.FenteVo.UnitConfiguration.ConfigurationTable cfgTable, ServerVariableVM fenteVoVariable, VariableModel varModel, HistoryIdMap historyIdMap)
            {
                // Precision is the whole-number base-10 logarithm of the linear factor: Koef 100
                // gives 2 and Koef 1 gives 0, while other transforms keep 0. For REAL and LREAL,
                // GetVariableAddress sets Koef to 10 to the power of the decimal places, so
                // precision matches those places.
                int precision = 0;
                if (fenteVoVariable.Transform is RALROVO.SharkPLC.ExecutableImage.LinearTransform)
                {
                    RALROVO.SharkPLC.ExecutableImage.LinearTransform t = (RALROVO.SharkPLC.ExecutableImage.LinearTransform)fenteVoVariable.Transform;
                    precision = (int)Math.Log10(t.Koef);
                }

                var meta = varModel.GetRef().GetMetadata();
                string userFriendlyName = meta.GetSafe(MetadataPropertiesFenteVo.UserFriendlyName);
                IEnumerable<string> varNames = meta.GetSafe(MetadataPropertiesFenteVo.BitsUserFriendlyName);
                string[] varNamesArray = null;

                // An empty or missing bit-name list leaves BitNames null; null entries in a
                // non-empty list become empty strings so later names keep their positions.
                if (varNames != null ? varNames.Count() > 0 : false)
                {
                    varNamesArray = varNames.ToArray();
                    for (int i = 0; i < varNamesArray.Length; ++i)
                    {
                        if (varNamesArray[i] == null)
                        {
                            varNamesArray[i] = string.Empty;
                        }
                    }
                }

                // Without a user-friendly name, the variable's fully qualified name is used.
                if (string.IsNullOrEmpty(userFriendlyName))
                {
                    userFriendlyName = fenteVoVariable.VariableAndOffset.VariableFqName;
                }

                var unitProperty = varModel.MetadataPropertyValueGetter(BaseProperties.UnitProperty);
                // Object number, type and access are taken from the address set in
                // GetVariableAddress.
                FenteVoVariableAddress sva0 = fenteVoVariable.Address as FenteVoVariableAddress;
                var addr = new RALROVO.FenteVo.UnitConfiguration.CommunicationObjectDescription(sva0.ComObjAddr, userFriendlyName, unitProperty, sva0.ComObjType, sva0.VarAccess, precision);
                addr.BitNames = varNamesArray;

                uint id;
                // When the controller's persistent map holds an id for this variable's full path,
                // the description is registered under that id; otherwise it is added without one.
                if (historyIdMap.GetHistoryId(varModel.GetFullPathIdent().EscapedValue, out id))
                {
                    cfgTable.AddDescription(addr, id);
                }
                else
                {
                    cfgTable.AddDescription(addr);
                }
            }

            /// <summary>
            /// Returns the image device for a device item inside a server driver, reusing one with
            /// the same controller address or creating and adding a new one.
            /// </summary>
            private RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server.FenteVoDevice GetDevice(ServerDriverSection srvDrvSec, WeakItem device, WeakItem channel)
            {
                FenteVoDeviceParameters param = (FenteVoDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                // Controller addresses are configured from 1 and stored zero-based. ControllerAddr
                // 5 becomes 4, and the allowed range 1 to 32 becomes 0 to 31.
                int controllerAddress = FenteVoDeviceParameters.ControllerAddr.Get(param) - 1;

                var devRef =
                    from RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server.FenteVoDevice x in srvDrvSec.Devices
                    where x.ControllerAddress == controllerAddress
                    select x;

                var fenteVoDevice = devRef.FirstOrDefault();

                if (fenteVoDevice != null)
                    return fenteVoDevice;

                // A configured address above 32 is reported and fails the deploy, but a device is
                // still created and added below.
                if (controllerAddress > 31)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device }, GT._("Controller address is out of range. Valid range is 1 to 32"));
                    m_DeployParams.ContainsError = true;
                }

                string accessCode = FenteVoDeviceParameters.AccessCode.Get(param);
                ushort writePassword = FenteVoDeviceParameters.WritePassword.Get(param);

                // The new device carries the access code and write password; adding it to the
                // driver lets the lookup above find it for later variables.
                fenteVoDevice = new RALROVO.SharkPLC.ExecutableImage.Fentevo.Communications.Drivers.Server.FenteVoDevice(m_DeployParams.Image, (byte)controllerAddress, accessCode, writePassword);

                srvDrvSec.Devices.Add(fenteVoDevice);

                return fenteVoDevice;
            }

            /// <summary>
            /// Builds the VM variable for a PLC variable published as a FenteVo object. It reads
            /// the object settings from metadata, validates number, type and length, and chooses
            /// the transform between the PLC type and the object type.
            /// </summary>
            private ServerVariableVM GetVariableAddress(VariableModel varModel, RALROVO.SharkPLC.ImageParser.Image img, LibraryModel.Metadata dpMetadata, WeakItem device, WeakItem channel)
            {
                // Object type, number, access and decimal places are read from the variable's own
                // metadata.
                var comobjtype = dpMetadata.GetSafe(LibraryModel.MetadataPropertiesFenteVo.ComObjType);
                var comobject = dpMetadata.GetSafe(LibraryModel.MetadataPropertiesFenteVo.ComObjNumber);
                var varaccess = dpMetadata.GetSafe(LibraryModel.MetadataPropertiesFenteVo.VarAccess);
                var decimalPlaces = dpMetadata.GetSafe(LibraryModel.MetadataPropertiesFenteVo.DecimalPlaces);

                // An object number that collides with the configuration objects is reported, and
                // the variable is still built.
                if (IsReservedCommObjNo(comobject))
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device }, GT._("Object number '{0}' of variable '{1}' is reserved for internal purposes."), comobject, varModel.VariableFullNameEscaped);
                }

                ST.LibraryElement baseType = varModel.Type;
                // Strips derived-type layers until a non-derived type remains, so a type derived
                // from a type derived from INT ends at INT.
                while (baseType is ST.DerivedType)
                    baseType = (baseType as ST.DerivedType).BaseType;

                // Classification uses the unwrapped base, so a derived alias of an elementary type is
                // classified as that type.
                RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids vmUid = GetVmUidType(baseType);
                if (vmUid == RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid)
                {
                    // Strings and arrays have no numeric classification yet pass without error;
                    // any other unclassified type is reported.
                    if (!(baseType is StringType) && !(baseType is ArrayType))
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device }, GT._("Invalid ST type of variable '{0}' with object number '{1}'. Only communication object compatible type allowed."), varModel.VariableFullNameEscaped, comobject);

                    }
                }

                uint offset;
                uint length;
                bool readOnly;

                varModel.GetOffsetAndLength(img, out readOnly, out offset, out length);

                // Example: a variable of 1010 bytes is reported and fails the deploy, while 1009
                // bytes passes.
                if (length > 1009)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device }, GT._("Length {0} B of the variable '{1}' exceeds the limit ({2} B)."), length, varModel.VariableFullNameEscaped, 1009);
                    m_DeployParams.ContainsError = true;
                }

                // The VM variable keeps the declared type's name, not the unwrapped base used for
                // classification.
                ServerVariableVM variable = new ServerVariableVM(m_DeployParams.Image, new FqNameAndOffset(varModel.VariableFullNameEscaped, offset), length, varModel.Type.FullNameIdentifier.EscapedValue);
                // Unlike the configuration constants, this address is given no value bytes.
                variable.Address = new FenteVoVariableAddress(m_DeployParams.Image, comobjtype, comobject, varaccess, null);
                // NoneTransform is the default and stays for strings, arrays and other
                // unclassified types.
                variable.Transform = new RALROVO.SharkPLC.ExecutableImage.NoneTransform(m_DeployParams.Image);

                if (vmUid != RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid)
                {
                    RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids vmUidCo = GetVmUidTypeFromFenteVoObjType(comobjtype);
                    // REAL and LREAL are always scaled: Koef is 10 to the power of the decimal
                    // places (2 places give 100), the result type follows the object type, and
                    // limits are checked against that type's out-of-range value.
                    if (vmUid == RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.FLOAT32 || vmUid == RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.FLOAT64)
                    {
                        RALROVO.SharkPLC.ExecutableImage.LinearTransform lt = new RALROVO.SharkPLC.ExecutableImage.LinearTransform(m_DeployParams.Image);
                        lt.Koef = System.Math.Pow(10, decimalPlaces);
                        lt.Quocient = 0;
                        lt.ReturnBuiltinType = GetVmUidTypeFromFenteVoObjType(comobjtype);
                        lt.CheckLimits = true;
                        lt.OutOfRangeValue = GetOutOfRangeValueFromFenteVoObjType(comobjtype);
                        variable.Transform = lt;
                    }
                    else
                    {
                        // Integer and bit-string types get a factor-1 transform only when their VM
                        // type differs from the object's. For example, INT (SINT16) published as
                        // Unsigned32 (UINT32) gets one, while INT published as Integer16 keeps
                        // NoneTransform.
                        if (vmUidCo != vmUid)
                        {
                            // only for different data types
                            RALROVO.SharkPLC.ExecutableImage.LinearTransform lt = new RALROVO.SharkPLC.ExecutableImage.LinearTransform(m_DeployParams.Image);
                            lt.Koef = 1;
                            lt.Quocient = 0;
                            lt.ReturnBuiltinType = GetVmUidTypeFromFenteVoObjType(comobjtype);
                            variable.Transform = lt;
                        }
                    }
                }

                return variable;
            }

            /// <summary>
            /// Maps a FenteVo object kind to the VM type a transform returns; kinds not listed,
            /// such as ByteArray, give Invalid.
            /// </summary>
            private RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids GetVmUidTypeFromFenteVoObjType(RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType comObjType)
            {
                RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids result;

                switch (comObjType)
                {
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer8:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT8;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer16:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT16;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer32:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT32;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT8;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned16:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT16;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT32;
                        break;
                    // The binary (bit-field) kinds of 8, 16 and 32 bits map to the same unsigned VM
                    // types as the plain unsigned kinds.
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary8:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT8;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary16:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT16;
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary32:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT32;
                        break;
                    default:
                        result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Gives the ST elementary type name for each numeric object kind, with binary kinds
            /// named like their unsigned counterparts; other kinds give an empty string.
            /// </summary>
            private string GetElementaryTypeFromFenteVoObjType(RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType comObjType)
            {
                string result;

                switch (comObjType)
                {
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer8:
                        result = "sint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer16:
                        result = "int";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer32:
                        result = "dint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8:
                        result = "usint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned16:
                        result = "uint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32:
                        result = "udint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary8:
                        result = "usint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary16:
                        result = "uint";
                        break;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary32:
                        result = "udint";
                        break;
                    default:
                        result = "";
                        break;
                }
                return result;
            }

            /// <summary>
            /// Returns a boxed value whose width matches the object kind: byte for 8-bit, ushort
            /// for 16-bit and uint for 32-bit kinds, with the same value for the signed, unsigned
            /// and binary kinds of one width. Other kinds give null, which GetVariableAddress then
            /// stores as the out-of-range value.
            /// </summary>
            private object GetOutOfRangeValueFromFenteVoObjType(RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType comObjType)
            {
                switch (comObjType)
                {
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer8:
                        return (byte)128;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer16:
                        return (ushort)32768;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Integer32:
                        return (uint)2147483648;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned8:
                        return (byte)128;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned16:
                        return (ushort)32768;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Unsigned32:
                        return (uint)2147483648;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary8:
                        return (byte)128;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary16:
                        return (ushort)32768;
                    case RALROVO.FenteVo.UnitConfiguration.FenteVoComObjType.Binary32:
                        return (uint)2147483648;
                }
                return null;
            }

            /// <summary>
            /// Classifies an ST type by the VM type that holds it; anything that is not an
            /// ElementaryType gives Invalid.
            /// </summary>
            private RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids GetVmUidType(ST.LibraryElement variableType)
            {
                RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;

                if (variableType is ST.ElementaryType)
                {
                    switch ((variableType as ST.ElementaryType).Type)
                    {
                        // BOOL is held as an unsigned byte, like BYTE and USINT.
                        case ST.ElementaryType.Kind.Bool:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT8;
                            break;
                        case ST.ElementaryType.Kind.Byte:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT8;
                            break;
                        // Bit strings map to unsigned VM types and signed integers to signed ones.
                        // For example, WORD and UINT both give UINT16, while INT gives SINT16.
                        case ST.ElementaryType.Kind.Word:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT16;
                            break;
                        case ST.ElementaryType.Kind.Dword:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT32;
                            break;
                        case ST.ElementaryType.Kind.Lword:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT64;
                            break;
                        case ST.ElementaryType.Kind.Sint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT8;
                            break;
                        case ST.ElementaryType.Kind.Int:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT16;
                            break;
                        case ST.ElementaryType.Kind.Dint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT32;
                            break;
                        case ST.ElementaryType.Kind.Lint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.SINT64;
                            break;
                        case ST.ElementaryType.Kind.Usint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT8;
                            break;
                        case ST.ElementaryType.Kind.Uint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT16;
                            break;
                        case ST.ElementaryType.Kind.Udint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT32;
                            break;
                        case ST.ElementaryType.Kind.Ulint:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.UINT64;
                            break;
                        case ST.ElementaryType.Kind.Real:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.FLOAT32;
                            break;
                        case ST.ElementaryType.Kind.Lreal:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.FLOAT64;
                            break;
                        case ST.ElementaryType.Kind.String:
                            // Text, bit and time kinds have no numeric object type; they are
                            // handled as Invalid (no type) and get no transform.
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                            break;
                        case ST.ElementaryType.Kind.Time:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                            break;
                        case ST.ElementaryType.Kind.Date:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                            break;
                        case ST.ElementaryType.Kind.Tod:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                            break;
                        case ST.ElementaryType.Kind.Dt:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                            break;
                        default:
                            result = RALROVO.SharkPLC.ExecutableImage.BuiltInTypeVmUids.Invalid;
                            break;

                    }
                }
                return result;
            }
        }
    }
}
