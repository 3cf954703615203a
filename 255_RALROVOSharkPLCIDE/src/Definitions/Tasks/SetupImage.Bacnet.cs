/*
 * Turns the BACnet parts of the hardware tree into executable-image sections, for both the client
 * side and the server side. On the client side, SetupBacnet runs BacnetDeploy, which overrides its
 * base helper's hooks to build BACnet device, object and property addresses for groups and data
 * points. On the server side, BacnetServerDeploy (started from SetupBacnetServer) builds one UDP
 * channel section per channel. It then finds BACnet-tagged variables through project metadata and
 * attaches each one to its device with a persistent object identifier. Most problems are reported
 * and set ContainsError without stopping; a RealTimeChannelSetupImageException ends the deploy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using RALROVO.AppCore;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Security;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Bacnet;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Types;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.ImageParser;
using System.ComponentModel.Composition;
using BacnetDeviceAddress = RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet.BacnetDeviceAddress;
using BacnetNotificationClass = RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet.BacnetNotificationClass;
using MetadataDocument = RALROVO.SharkPLC.ExecutableImage.MetadataDocument;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;
using BacnetProperty = RALROVO.SharkPLC.IDE.Definitions.Hw.BacnetProperty;
using BacnetVariableAddress = RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet.BacnetVariableAddress;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static partial class SetupImage
    {
        /// <summary>
        /// The three exporters are published through MEF Export attributes; DeployBacnetUdp obtains
        /// an exporter for each variable type from
        /// DevicePrototypeFactory.GetServerVariableExporter.
        /// </summary>
        [Export]
        private static IServerVariableExporter m_BacnetCoreExport = new BacnetCoreExporter();

        [Export]
        private static IServerVariableExporter m_BacnetCoreFBExport = new BacnetCoreFBExporter();

        [Export]
        private static IServerVariableExporter m_AlarmPointExporter = new BacnetAlarmPointExporter();

        /// <summary>
        /// Client-side task that adds the BACnet channel sections to the real-time partition
        /// communications. A RealTimeChannelSetupImageException that carries items is shown as an
        /// error on those items, and one without items only as a trace. Any other exception is
        /// traced. All three failure paths set ContainsError.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 221)]
        private static void SetupBacnet(DeployTaskParameters deployParams)
        {
            try
            {
                var bacnetDeploy = new BacnetDeploy(UdpLinkProtocol.Key, deployParams);
                deployParams.Image.RealTimePartitionCommunications.AddChannels(bacnetDeploy.Deploy());
            }
            catch (RealTimeChannelSetupImageException ex)
            {
                if (ex.Items != null)
                    DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
                else
                    DeployTask.EmitTrace(deployParams.Controller, GT._("BACnet deploy error: {0}"), ex.Message);
                deployParams.ContainsError = true;
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, GT._("BACnet deploy unhandled exception: {0}"), ex.Message);
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Client deploy helper: the base receives the link protocol and BacnetProtocol.Key, and
        /// this class supplies the BACnet driver section and the group and variable addresses.
        /// </summary>
        internal class BacnetDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Kept so Deploy can select the UDP path; any other link protocol yields no sections.
            /// </summary>
            private Protocol m_LinkProtocol;

            public BacnetDeploy(Protocol linkProtocol, DeployTaskParameters deployParams) :
                base(linkProtocol, BacnetProtocol.Key, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Override used by the base to create a device's driver section; each one is a
            /// BacnetSection carrying the channel's error and priority-refresh variable names.
            /// </summary>
            protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
            {
                return new BacnetSection(image, fqChannelErrorName, fqChannelPrioRefreshName, 4ul, integrationMode);
            }

            /// <summary>
            /// Builds one UDP channel section per configured channel, identified by the channel id
            /// from HwChannelIdGenerators. Every device of that channel is deployed into the
            /// section through DeployCallbackDevice. A device whose object instance is zero is
            /// reported but still deployed, and a channel with no devices still gets its section.
            /// </summary>
            public ChannelSection[] DeployBacnetUdp()
            {
                var channelSections = new List<ChannelSection>();
                // This endpoint-to-driver dictionary is passed to DeployCallbackDevice and cleared
                // after each channel, so no entry from one channel is visible while the next
                // channel is deployed.
                var drivers = new Dictionary<System.Net.EndPoint, DriverSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {
                    var udpSection = new UdpChannelSection(m_DeployParams.Image,
                                                           7ul,
                                                           HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));
                    var deviceMapping = new List<KeyValuePair<BacnetNetworkAddress, IBacnetAddress>>();
                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        // Both names come from the channel's data-point attributes that have the
                        // Error and PriorityRefresh roles.
                        var fqCommunicationErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        var fqCommPriorityRefreshName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as BacnetProtocol;
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                        {
                            var bacnetSection = DeployCallbackDevice(protocol, null, null, udpSection, drivers, device) as BacnetSection;
                            Hw.BacnetDeviceParameters deviceParams = (Hw.BacnetDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                            Hw.BacnetDeviceParameters.NetworkAddressProperty.Get(deviceParams);

                            // The same instance value becomes the low bits of DeviceObjectId in
                            // CreateGroupAddress.
                            if (Hw.BacnetDeviceParameters.DeviceObjectInstanceProperty.Get(deviceParams) == 0)
                            {
                                DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device }, GT._("Device object instance cannot be zero."));
                                m_DeployParams.ContainsError = true;
                            }
                        }
                    }
                    drivers.Clear();

                    channelSections.Add(udpSection);
                }
                return channelSections.ToArray();
            }

            /// <summary>
            /// Only UDP links are handled; for any other link protocol null is returned instead of
            /// an array.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == UdpLinkProtocol.Key)
                    return DeployBacnetUdp();

                return null;
            }

            /// <summary>
            /// Builds the client address of one group from the device's BACnet network address and
            /// device object identifier, the parameter-file mappings, and the group's action and
            /// query mode. The address is returned even when the single-query check fails; only
            /// ContainsError records that failure.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                var groupParams = (BacnetGroupParameters)DataPointProperties.GroupParameters.Get(group);
                var deviceParams = (Hw.BacnetDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                var deviceAddress = Hw.BacnetDeviceParameters.NetworkAddressProperty.Get(deviceParams);

                // The parent is cast with as, so a parent that is not a ClientDriverSection is
                // passed as null.
                var bacnetDeviceAddress = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet.BacnetDeviceAddress((variableGroup.Parent as ClientDriverSection));

                bacnetDeviceAddress.BacnetAddress = BacnetNetworkAddress.GetAddressForDevice(deviceAddress);
                // BACnet object identifiers keep the object type above bit 22 and the instance in
                // the low 22 bits. The shift binds tighter than the OR, so this is (Device << 22)
                // | instance. For instance 100, the low bits hold 100 and the upper bits hold the
                // Device type value.
                bacnetDeviceAddress.DeviceObjectId = (uint)BacnetObject.Device << 22 | Hw.BacnetDeviceParameters.DeviceObjectInstanceProperty.Get(deviceParams);

                // Links parameter keys 8192 and 96 to the parameter-file ids of the device's
                // DeviceInstance (Uint32) and Enable (Bool) parameters.
                bacnetDeviceAddress.ParametersMapping.Add((ushort)8192,
                    m_DeployParams.GetParameterFileId(device, "DeviceInstance", OemKeyDataType.Uint32));
                bacnetDeviceAddress.ParametersMapping.Add((ushort)96, 
                    m_DeployParams.GetParameterFileId(device, "Enable", OemKeyDataType.Bool));

                var groupAddress = new BacnetGroupAddress(variableGroup);
                groupAddress.Action = BacnetGroupParameters.GroupActionProperty.Get(groupParams);
                groupAddress.DeviceAddress = bacnetDeviceAddress;
                // Single-query mode allows only one data point with the Data role per group;
                // points with other roles are not counted. With two Data points the error is
                // emitted, but the group address is still returned.
                groupAddress.UseSingleQuery = BacnetGroupParameters.GroupQueryModeProperty.Get(groupParams) == BacnetGroupQueryMode.SingleQuery;
                if (groupAddress.UseSingleQuery)
                {
                    if (m_StructuresContainer.DataPoints[group].Count(dp => DataPointProperties.RoleProperty.Get(dp) == DataPointRole.Data) > 1)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, group }, GT._("Group can contain only one data point"));
                        m_DeployParams.ContainsError = true;
                    }
                }

                return groupAddress;
            }

            /// <summary>
            /// Builds the client address of one data point, or returns null. Null comes from an
            /// invalid or unsupported ST type, from an incompatible value type, or from a channel
            /// protocol that is not a BacnetProtocol. The last case emits no error.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                FqNameAndOffset fqName = CreateVariableFqNameAndOffset(dataPoint);

                BacnetDataPointParameters dataPointParams = (BacnetDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                BacnetGroupParameters groupParams = (BacnetGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                // Write-only points take the reverse user mappings and read-only points the
                // forward ones; any other group type leaves this null.
                string[] mappedVariables = null;
                if (groupType == GroupTypeEnum.WriteOnly)
                    mappedVariables = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                if (groupType == GroupTypeEnum.ReadOnly)
                    mappedVariables = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                ElementaryType datapointType = null;
                BacnetProtocol protocol = ChannelProperties.CommunicationProtocol.Get(channel) as BacnetProtocol;
                if (protocol != null)
                {
                    LibraryElementReference variableType = DataPointProperties.TypeProperty.Get(dataPoint);
                    // The type must be set, resolved and accepted by the protocol's
                    // IsSupportedDataType; otherwise datapointType stays null and the method
                    // returns null after the error.
                    if (variableType == null || !variableType.IsResolved || !protocol.IsSupportedDataType(variableType.Element))
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Unknown or invalid assigned ST type"));
                        m_DeployParams.ContainsError = true;
                    }
                    else
                    {
                        datapointType = variableType.Element as ElementaryType;
                    }
                }

                if (datapointType != null)
                {
                    // The signedness and byte size of the ST type are stored in the variable
                    // address.
                    var typeSigned = BackendHelpers.IsTypeSigned(datapointType);
                    var typeSize = BackendHelpers.GetTypeSize(datapointType);

                    var bacnetVariableAddress = new BacnetVariableAddress(variableGroup, 
                                                                          fqName, 
                                                                          mappedVariables, 
                                                                          (uint)typeSize, 
                                                                          typeSigned);

                    // A Custom object type takes its number from CustomObjectTypeProperty; in both
                    // cases the type is shifted above the 22-bit instance field.
                    var objectTypeUserDefined = BacnetDataPointParameters.ObjectTypeProperty.Get(dataPointParams) == BacnetObject.Custom;
                    uint objectId = objectTypeUserDefined ? (uint)BacnetDataPointParameters.CustomObjectTypeProperty.Get(dataPointParams) << 22 : 
                                                            (uint)BacnetDataPointParameters.ObjectTypeProperty.Get(dataPointParams) << 22;

                    uint objectInstance = BacnetDataPointParameters.ObjectInstanceProperty.Get(dataPointParams);
                    // Instances above 0x400000 are reported. In that case the instance bits stay
                    // zero and processing continues, so an address can still be returned while
                    // ContainsError is set.
                    if (objectInstance > 0x400000)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, GT._("Object instance out of range"));
                        m_DeployParams.ContainsError = true;
                    }
                    else
                    {
                        objectId |= objectInstance;
                    }

                    // Property ID
                    var propertyUserDefined = BacnetDataPointParameters.PropertyIdProperty.Get(dataPointParams) == BacnetProperty.Custom;
                    // A Custom property takes its number from CustomPropertyIdProperty; otherwise
                    // the enum value itself is the property identifier.
                    uint propertyId = propertyUserDefined ? (uint)BacnetDataPointParameters.CustomPropertyIdProperty.Get(dataPointParams) : 
                                                            (uint)BacnetDataPointParameters.PropertyIdProperty.Get(dataPointParams);

                    BacnetTag valueType = BacnetDataPointParameters.ValueTypeProperty.Get(dataPointParams);

                    // The chosen BACnet value tag must be one of the tags that
                    // GetValueTypesForDataType allows for the ST type; only then are the address
                    // fields filled and the address returned.
                    if (BacnetProtocol.GetValueTypesForDataType(datapointType).Any(vt => vt == valueType))
                    {
                        bacnetVariableAddress.ObjectId = objectId;
                        bacnetVariableAddress.PropertyId = propertyId;
                        bacnetVariableAddress.Priority = (byte)BacnetDataPointParameters.PriorityProperty.Get(dataPointParams);
                        bacnetVariableAddress.StrictTyping = BacnetDataPointParameters.StrictTypingProperty.Get(dataPointParams);
                        bacnetVariableAddress.ValueType = valueType;
                        bacnetVariableAddress.ArrayIndex = BacnetDataPointParameters.ArrayIndexProperty.Get(dataPointParams);

                        return bacnetVariableAddress;
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, dataPoint }, SH.Format(GT._("Value type {0} is not compatible with selected ST type {1}"),
                                                                    valueType.GetLocalized(), datapointType.FullNameIdentifier.Value));
                        m_DeployParams.ContainsError = true;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Holds the forward and reverse mapping definitions of one data point, as built by
        /// GetMappedVariables.
        /// </summary>
        internal class VariableMapping
        {
            public string Forward;
            public string Reverse;
        }

        /// <summary>
        /// Compares server device addresses by reference, so m_EventEnrollmentIds keeps a separate
        /// counter for each address object even if two objects compare equal by value. Hashing
        /// through obj.GetHashCode stays consistent with this, because the same reference always
        /// gives the same hash.
        /// </summary>
        private class BacnetDeviceAddressEqualityComparer : IEqualityComparer<BacnetDeviceAddress>
        {
            public bool Equals(BacnetDeviceAddress x, BacnetDeviceAddress y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(BacnetDeviceAddress obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Server deploy helper that builds BACnet/UDP server sections from variables tagged
        /// through project metadata rather than from data-point items; its per-data-point hooks
        /// return null.
        /// </summary>
        internal class BacnetServerDeploy : ServerDeployHelper
        {
            private readonly Protocol m_LinkProtocol;
            private readonly MetadataDocument m_MetadataDocument;
            /// <summary>
            /// Per-device counter used by GetNextEventEnrollmentId, keyed by device address
            /// reference.
            /// </summary>
            private Dictionary<BacnetDeviceAddress, uint> m_EventEnrollmentIds;

            public BacnetServerDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams, MetadataDocument metadataDocument) : 
                base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
                m_MetadataDocument = metadataDocument;
                m_EventEnrollmentIds = new Dictionary<BacnetDeviceAddress, uint>(new BacnetDeviceAddressEqualityComparer());
            }

            protected override DriverSection DriverFactory(Protocol communicationProtocol, SharkExecutableImage image)
            {
                // Each server device gets a BacnetUdpServer driver section; EnsureBacnetDevice
                // later adds BACnet device entries to its Devices list.
                return new BacnetUdpServer(image, 3ul);
            }

            /// <summary>
            /// Runs in three phases. First it builds one UDP section per channel, with a
            /// BacnetUdpServer and a loaded object-id map for each Data-role device. Next it
            /// validates each BACnet variable, gives it an object identifier and exports it into
            /// its device. Finally it saves maps that got new identifiers, sorts each device's
            /// variables by object identifier and calls InitUnresolvedCleanup on every map. A
            /// failing variable is reported and skipped, and the rest are still deployed.
            /// </summary>
            private ChannelSection[] DeployBacnetUdp()
            {
                var controllerRef = m_DeployParams.Controller.GetRef();
                // One persistent object-id map per device; each map is filled in the channel loop
                // and reused for every variable of that device.
                var objectIdMaps = new Dictionary<Item, VariableInstanceMap>();
                // Devices whose maps received new or changed identifiers; only these devices are
                // saved afterwards.
                var devicesWithChangedIds = new HashSet<Item>();
                // Flattens the Metadata of every project item in the codeproj lookup into one
                // sequence of reference and metadata pairs.
                var documentsMetadata = from p in GlobalContext.LookupManager.GlobalLookup["codeproj"].WhereIsItem("project").OfType<Item>()
                                        select p.Get(LibraryModel.MetadataProperties.Metadata) into m
                                        from metadata in m
                                        select metadata;
                // FindBacnetVariables is lazy: it is evaluated only by the foreach over
                // bacnetVariables below, after all channels are set up.
                var bacnetVariables = FindBacnetVariables(documentsMetadata, controllerRef);

                var channelSections = new List<ChannelSection>();
                // Maps each hardware device item to its server driver section. A variable whose
                // device has no entry here fails EnsureBacnetDevice and is skipped without any
                // message.
                var serverDrivers = new Dictionary<Item, DriverSection>();
                var serverDevices = new Dictionary<System.Net.EndPoint, DriverSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {
                    var udpSection = new UdpChannelSection(m_DeployParams.Image,
                                                           7ul,
                                                           HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    var protocol = ChannelProperties.CommunicationProtocol.Get(channel);
                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        var devices = m_StructuresContainer.Devices[channel];
                        foreach (var device in devices)
                        {
                            // Only devices with the Data role get a server driver section and an
                            // object-id map.
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                            {
                                var bacnetUdpServer = DeployCallbackDevice(protocol, udpSection, serverDevices, device) as BacnetUdpServer;

                                // Dictionary.Add throws if the same device item is met twice.
                                serverDrivers.Add(device, bacnetUdpServer);

                                // Loads or creates the device's object-id map now, so every map
                                // exists before any variable is processed.
                                objectIdMaps.GetCreate(device, new Func<VariableInstanceMap>(() => { return GetObjectIdMap(device); }));
                            }
                        }
                    }

                    // Devices for next channel have not been found, we need to start from the scratch.
                    serverDevices.Clear();

                    channelSections.Add(udpSection);
                }

                UidMapper uidMapper = m_DeployParams.Image.UidMapper;
                Image image = m_DeployParams.Image.VmImageSection.ParsedImage;

                // One parameter object is reused for every exporter call. Its per-variable fields
                // are overwritten before each export, and its ContainsError is checked after each
                // one.
                var commonParams = new BacnetExporterParams(this, m_DeployParams, default(BacnetVariableInstance), 0, 0, 0, 0, null, m_DeployParams.Controller, null, null);

                foreach (var varHolder in bacnetVariables)
                {
                    var varInstance = varHolder.VariableInstance;
                    var varModel = varHolder.VariableModel;
                    var metadata = varHolder.Metadata;
                    // Variables without a resolved assigned device are reported against the
                    // controller with no sub-items.
                    if (varInstance.AssignedDevice != null && varInstance.AssignedDevice.IsResolved)
                    {
                        var device = varInstance.AssignedDevice.Element;
                        var channel = device.Parent as Item;

                        // Returns false when the device has no server driver section. A zero
                        // device instance or an unnamed notification class throws instead, which
                        // ends the whole deploy.
                        if (EnsureBacnetDevice(serverDrivers, device, out BacnetDeviceAddress bacnetDevice))
                        {
                            Dictionary<VariableModelReference, uint> objectIdMap;
                            // The map was already created in the channel loop, so this lookup
                            // normally returns the cached map; the factory is only a fallback.
                            objectIdMap = objectIdMaps.GetCreate(device, new Func<VariableInstanceMap>(() => { return GetObjectIdMap(device); }));

                            // A NotSet type, an unknown UID or location, and a data-point type not
                            // allowed for the variable's type all produce the same "Failed to
                            // deploy" error and skip the variable.
                            BacnetDataPointType dataPointType = PropertyGridRulesBacnetProperties.DataPointTypeTemp.Get(varModel);
                            if (dataPointType == BacnetDataPointType.NotSet)
                            {
                                CommonTaskHelpers.EmitError(GenerateTraceEntry(m_DeployParams.Controller, new object[] { channel, device, varModel },
                                    SH.Format(GT._("Failed to deploy server variable '{0}'"), varModel.GetFullPathIdent().Value)), SharkIdeInfTraceTags.DeployEngine);
                                m_DeployParams.ContainsError = true;
                                continue;
                            }

                            uint uid;
                            uint offset;
                            uint length;
                            if (!GetOffsetAndLength(varModel, uidMapper, image, out uid, out offset, out length))
                            {
                                CommonTaskHelpers.EmitError(GenerateTraceEntry(m_DeployParams.Controller, new object[] { channel, device, varModel },
                                    SH.Format(GT._("Failed to deploy server variable '{0}'"), varModel.GetFullPathIdent().Value)), SharkIdeInfTraceTags.DeployEngine);
                                m_DeployParams.ContainsError = true;
                                continue;
                            }

                            if (!PropertyGridRulesBacnet.GetBacnetTypesForVariable(varModel).Contains(dataPointType))
                            {
                                CommonTaskHelpers.EmitError(GenerateTraceEntry(m_DeployParams.Controller, new object[] { channel, device, varModel },
                                    SH.Format(GT._("Failed to deploy server variable '{0}'"), varModel.GetFullPathIdent().Value)), SharkIdeInfTraceTags.DeployEngine);
                                m_DeployParams.ContainsError = true;
                                continue;
                            }

                            // Normalized only after the allowed-type check, so AlarmAsMultistate
                            // is validated as itself but numbered and sorted as MultistateValue.
                            dataPointType = NormalizeDataPointType(dataPointType);

                            string objectName = GetObjectName(varModel);

                            uint objectId;
                            bool idChanged;
                            // The identifier comes from the device's persistent map; a new or
                            // changed entry flags the device for saving.
                            objectId = GetObjectId(varModel, dataPointType, objectIdMap, out idChanged);
                            if (idChanged)
                                devicesWithChangedIds.Add(device);

                            // Writes the BACnet object name onto the variable's metadata node for
                            // this UID and offset; a null node skips this step.
                            var varNode = m_MetadataDocument.GetCreateVariableOffsetNode(uid, offset);
                            if (varNode != null)
                            {
                                AddDataPointSpecificMetadata(varNode, varModel, metadata, objectName);
                            }

                            // The exporter is chosen by the BACnet server protocol and the
                            // variable's type; if there is none, the variable is reported.
                            var exporter = DevicePrototypeFactory.Current.GetServerVariableExporter(BacnetServerProtocol.Key, varModel.Type);
                            if (exporter != null)
                            {
                                commonParams.Device = bacnetDevice;
                                commonParams.Instance = varInstance;
                                commonParams.ObjectId = objectId;
                                commonParams.CommUid = uid;
                                commonParams.Offset = offset;
                                commonParams.Length = length;
                                commonParams.ObjectName = objectName;
                                commonParams.SourceDevice = device;
                                commonParams.Channel = channel;

                                // The sections returned by the exporter are appended to the
                                // device; a null result adds nothing.
                                var serverVarSections = exporter.ExportVariableModel(varModel, commonParams);
                                if (serverVarSections != null)
                                    bacnetDevice.Variables.AddRange(serverVarSections);

                                if (commonParams.ContainsError)
                                    m_DeployParams.ContainsError = true;
                            }
                            else
                            {
                                CommonTaskHelpers.EmitError(GenerateTraceEntry(m_DeployParams.Controller, new object[] { channel, device, varModel },
                                    SH.Format(GT._("Failed to deploy server variable '{0}'"), varModel.GetFullPathIdent().Value)), SharkIdeInfTraceTags.DeployEngine);
                                m_DeployParams.ContainsError = true;
                            }
                        }
                    }
                    else
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[0], 
                            SH.Format(GT._("Missing assigned BACnet device on server variable '{0}'"), varModel.GetFullPathIdent().Value));
                        m_DeployParams.ContainsError = true;
                        continue;
                    }
                }

                // The save goes through SaveTask, and Join waits for it to finish, so the new
                // identifiers are stored before the deploy continues.
                if (devicesWithChangedIds.Count > 0)
                {
                    var res = SaveTask.InvokeSaveMany(devicesWithChangedIds.ToArray());
                    res.Join();
                }

                // Sort all addresses in each device in the ascending order.
                foreach (var channelSection in channelSections)
                {
                    // The casts rely on the sections built above: each channel section is a
                    // UdpChannelSection, and each endpoint driver is a ServerDriverSection.
                    foreach (var endpoint in (channelSection as UdpChannelSection).EndPoints)
                    {
                        foreach (var deviceAddress in (endpoint.DriverSection as ServerDriverSection).Devices)
                        {
                            deviceAddress.Variables.Sort(CompareVariableAddress);
                        }
                    }
                }

                // Called once per device map, after the save and after all variables have their
                // identifiers.
                foreach (var om in objectIdMaps)
                {
                    om.Value.InitUnresolvedCleanup();
                }

                return channelSections.ToArray();
            }

            /// <summary>
            /// Yields one holder for each metadata entry whose target is a variable model reference
            /// with a loaded element and which has a BACnet instance for this controller according
            /// to TryGetInstance.
            /// </summary>
            private IEnumerable<BacnetVariableHolder> FindBacnetVariables(IEnumerable<KeyValuePair<IModuleScopedReference, Metadata>> documentsMetadata, ItemReference controllerRef)
            {
                foreach (var metadataKvp in documentsMetadata)
                {
                    var metadata = metadataKvp.Value;
                    if (metadata != null)
                    {
                        var varRef = metadata.Target as VariableModelReference;
                        if (varRef != null)
                        {
                            var varModel = varRef.Element;
                            if (varModel != null && PropertyGridRulesBacnetProperties.TryGetInstance(metadata, controllerRef, out var bacnetVarInst, out int index))
                            {
                                yield return new BacnetVariableHolder
                                {
                                    VariableModel = varModel,
                                    Metadata = metadata,
                                    VariableInstance = bacnetVarInst
                                };
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a trace entry for the controller and its sub-items, with the message
            /// formatted with args and the category "Creating image for" followed by the controller
            /// name. Callers pass a message that is already formatted and no args.
            /// </summary>
            private static CommonTraceEntryContent GenerateTraceEntry(Item controller, object[] subItems, string message, params object[] args)
            {
                string category = GT._("Creating image for {0}");
                CommonTraceEntryContent traceContent = new CommonTraceEntryContent();
                traceContent.Item = controller;
                traceContent.SubItems = subItems;
                traceContent.Message = SH.Format(message, args);
                traceContent.Category = string.Format(category, controller.GetName());
                return traceContent;
            }

            /// <summary>
            /// Only AlarmAsMultistate is changed; every other value is returned as it is.
            /// </summary>
            public static BacnetDataPointType NormalizeDataPointType(BacnetDataPointType dataPointType)
            {
                if (dataPointType == BacnetDataPointType.AlarmAsMultistate)
                    dataPointType = BacnetDataPointType.MultistateValue; // Alarm as multistate and multistate value type have same actual type.

                return dataPointType;
            }

            /// <summary>
            /// Finds or creates the BACnet device entry inside the device's server driver section,
            /// matching by network address. Returns false when the device item has no driver
            /// section or the section is not a ServerDriverSection. A zero device instance or an
            /// empty notification class name throws RealTimeChannelSetupImageException. A second
            /// device item with the same network address gets the entry already created, with the
            /// first item's instance and notification classes.
            /// </summary>
            private bool EnsureBacnetDevice(Dictionary<Item, DriverSection> devices, Item device, out BacnetDeviceAddress bacnetDevice)
            {
                bacnetDevice = null;
                DriverSection driverSection;
                if (devices.TryGetValue(device, out driverSection))
                {
                    var deviceParams = DeviceProperties.DeviceParameters.Get(device);
                    var deviceAddress = BacnetServerModel.BacnetDeviceParameters.NetworkAddressProperty.Get(deviceParams);
                    var bacnetAddress = BacnetNetworkAddress.GetAddressForDevice(deviceAddress);
                    uint deviceInstance = BacnetServerModel.BacnetDeviceParameters.DeviceInstanceProperty.Get(deviceParams);
                    if (deviceInstance > 0)
                    {
                        if (driverSection is ServerDriverSection serverDriver)
                        {
                            bacnetDevice = serverDriver.Devices
                                                       .Where(x => (x as BacnetDeviceAddress).Address.Equals(bacnetAddress))
                                                       .FirstOrDefault() as BacnetDeviceAddress;

                            // The settings below are applied only when the entry is new.
                            if (bacnetDevice == null)
                            {
                                string mgmtPassword = BacnetServerModel.BacnetDeviceParameters.DeviceManagementPassword.Get(deviceParams);
                                if (string.IsNullOrEmpty(mgmtPassword))
                                    DeployTask.EmitWarning(m_DeployParams.Controller, new Item[] { device }, GT._("Management password for device is left empty - this is not recomended."));

                                bacnetDevice = new BacnetDeviceAddress(m_DeployParams.Image, bacnetAddress, deviceInstance);
                                bacnetDevice.DeviceMgmtPassword = mgmtPassword;

                                // Links parameter keys 8192 and 8193 to the parameter-file ids of
                                // the device's DeviceInstance and MgmtPassword parameters.
                                bacnetDevice.ParametersMapping.Add((ushort)8192, m_DeployParams.GetParameterFileId(device, "DeviceInstance", OemKeyDataType.Uint32));
                                bacnetDevice.ParametersMapping.Add((ushort)8193, m_DeployParams.GetParameterFileId(device, "MgmtPassword", OemKeyDataType.String));

                                var notifClasses = BacnetServerModel.BacnetDeviceParameters.NotificationClassesProperty.Get(deviceParams);
                                for (int i = 0; i < notifClasses.Length; i++)
                                {
                                    uint classId = BacnetNotificationClassProperties.ClassIdProperty.Get(notifClasses[i]);
                                    // Notification class identifier: the NotificationClass object
                                    // type goes above bit 22 and the class id below it, so class
                                    // id 5 gives the type bits ORed with 5.
                                    uint ncObjectId = ((uint)BacnetObject.NotificationClass << 22) | classId;
                                    string objectName = BacnetNotificationClassProperties.ObjectNameProperty.Get(notifClasses[i]);

                                    // An empty name stops the deploy; the message shows the empty
                                    // name and the class id.
                                    if (string.IsNullOrEmpty(objectName))
                                        throw new RealTimeChannelSetupImageException(SH.Format(GT._("Invalid class name '{0}' for class id {1}."), objectName, classId));
                                    var ncSection = new BacnetNotificationClass(ncObjectId,
                                        BacnetNotificationClassProperties.ObjectNameProperty.Get(notifClasses[i]) ?? string.Empty,
                                        BacnetNotificationClassProperties.DescriptionProperty.Get(notifClasses[i]) ?? string.Empty, classId);

                                    ncSection.NormalPriority = BacnetNotificationClassProperties.NormalPriorityProperty.Get(notifClasses[i]);
                                    ncSection.OffNormalPriority = BacnetNotificationClassProperties.OffNormalPriorityProperty.Get(notifClasses[i]);

                                    bacnetDevice.NotificationClasses.Add(ncSection);
                                }

                                serverDriver.Devices.Add(bacnetDevice);
                            }
                        }
                    }
                    else
                    {
                        throw new RealTimeChannelSetupImageException(GT._("Invalid device instance"));
                    }
                }
                return bacnetDevice != null;
            }

            private void AddDataPointSpecificMetadata(XmlNode node, VariableModel varModel, Metadata variableMetadata, string objectName)
            {
                WriteBacnetNameMetadata(m_MetadataDocument, node, objectName);
            }

            public static void WriteBacnetNameMetadata(MetadataDocument metadataDocument, XmlNode node, string objectName)
            {
                node.Attributes.Append(metadataDocument.CreateAttribute(string.Empty, "bacnetName", string.Empty, objectName));
            }

            /// <summary>
            /// Returns 1 on the first call for a device and one more on each later call (1, 2,
            /// 3...). Counting is per device address object and per BacnetServerDeploy instance.
            /// </summary>
            public uint GetNextEventEnrollmentId(BacnetDeviceAddress bacnetDevice)
            {
                uint eeId;
                m_EventEnrollmentIds.TryGetValue(bacnetDevice, out eeId);

                m_EventEnrollmentIds[bacnetDevice] = ++eeId;

                return eeId;
            }

            /// <summary>
            /// Returns the variable's object identifier from idMap, assigning a new one when the
            /// entry is missing or its type bits differ from dataPointType. A new instance is one
            /// more than the highest instance already used for that type, or 1 if there is none.
            /// For example, entries of type T with instances 3 and 5 give (T &lt;&lt; 22) | 6.
            /// idChanged reports that the map was modified.
            /// </summary>
            private static uint GetObjectId(VariableModel varModel, BacnetDataPointType dataPointType, Dictionary<VariableModelReference, uint> idMap, out bool idChanged)
            {
                uint objectId = 0;
                idChanged = false;
                var varModelRef = varModel.GetRef();
                if (!idMap.TryGetValue(varModelRef, out objectId))
                {
                    // Ordering by the whole value works because all kept entries share the same
                    // type bits, so the highest value also has the highest instance; the mask
                    // keeps the low 22 bits.
                    uint instance = idMap
                        .Where(x => (x.Value >> 22) == (int)dataPointType)
                        .OrderByDescending(x => x.Value)
                        .Select(x => x.Value)
                        .Select(x => x & 0x3FFFFF)
                        .FirstOrDefault();

                    objectId = (((uint)dataPointType << 22) | (instance + 1));
                    idMap.Add(varModelRef, objectId);
                    idChanged = true;
                }

                // Happens when a stored variable's data-point type has changed. Its old entry has
                // different type bits, so it is not counted when the new instance is picked.
                if ((objectId >> 22) != (uint)dataPointType)
                {
                    uint instance = idMap
                        .Where(x => (x.Value >> 22) == (int)dataPointType)
                        .OrderByDescending(x => x.Value)
                        .Select(x => x.Value)
                        .Select(x => x & 0x3FFFFF)
                        .FirstOrDefault();

                    objectId = (((uint)dataPointType << 22) | (instance + 1));
                    idMap[varModelRef] = objectId;
                    idChanged = true;
                }

                return objectId;
            }

            /// <summary>
            /// uint.MaxValue is the not-found value for the UID lookup; without a UID, offset and
            /// length stay 0 and false is returned.
            /// </summary>
            private static bool GetOffsetAndLength(VariableModel varModel, UidMapper uidMapper, Image img, out uint uid, out uint offset, out uint length)
            {
                offset = 0;
                length = 0;

                uid = uidMapper.GetUidByFqName(varModel.VariableFullNameEscaped, uint.MaxValue);
                if (uid == uint.MaxValue)
                    return false;

                return varModel.GetOffsetAndLength(img, out _, out offset, out length);
            }

            /// <summary>
            /// Uses the data-point name the user set, or the variable's escaped full path when that
            /// name is empty.
            /// </summary>
            private static string GetObjectName(VariableModel varModel)
            {
                string varName = PropertyGridRulesBacnetProperties.DataPointNameTemp.Get(varModel);
                if (string.IsNullOrEmpty(varName))
                {
                    varName = varModel.GetFullPathIdent().OptEscapedValue;
                }
                return varName;
            }

            /// <summary>
            /// Returns the map stored on the device, creating and storing an empty one on first
            /// use. The store runs inside a SuppressUndoRedoContext for that property's key.
            /// </summary>
            private static VariableInstanceMap GetObjectIdMap(Item device)
            {
                var idMap = BacnetServerModel.BacnetDeviceParameters.PersistentObjectIdMapProperty.Get(device) as VariableInstanceMap;
                if (idMap == null)
                {
                    idMap = new VariableInstanceMap();
                    using (new SuppressUndoRedoContext(BacnetServerModel.BacnetDeviceParameters.PersistentObjectIdMapProperty.GetPropertyKey(device)))
                        BacnetServerModel.BacnetDeviceParameters.PersistentObjectIdMapProperty.Set(device, idMap);
                }

                return idMap;
            }

            /// <summary>
            /// Lists the first forward and the first reverse mapping definition of every data point
            /// under the item's channels and devices; FirstOrDefault gives null when a list is
            /// empty.
            /// </summary>
            internal static VariableMapping[] GetMappedVariables(Item plcItem)
            {
                return plcItem.Children
                                .WhereIsItem("channel")
                                .Select(x => x as Item)
                                .SelectMany(x => x.Children)
                                .WhereIsItem("device")
                                .Select(x => x as Item)
                                .SelectMany(x => x.Children.WhereIsItem("datapoint"))
                                .Select(x => new VariableMapping
                                {
                                    Forward = DataPointProperties.MappingDefinition.Get(x).FirstOrDefault(),
                                    Reverse = DataPointProperties.RevMappingDefinition.Get(x).FirstOrDefault()
                                }).ToArray();
            }

            /// <summary>
            /// Null entries sort first, and the others sort ascending by BACnet object identifier;
            /// an address of another type makes the cast throw. List.Sort is not stable, so entries
            /// with equal identifiers may change order.
            /// </summary>
            private static int CompareVariableAddress(ServerVariableBase v1, ServerVariableBase v2)
            {
                if (v1 == null)
                {
                    if (v2 == null)
                        return 0;
                    else
                        return -1;
                }

                if (v2 == null)
                    return 1;

                var address1 = (BacnetServerVariableAddress)v1.Address;
                var address2 = (BacnetServerVariableAddress)v2.Address;

                if (address1.ObjectId == address2.ObjectId)
                    return 0;
                else if (address1.ObjectId < address2.ObjectId)
                    return -1;
                else
                    return 1;
            }

            /// <summary>
            /// Only UDP is supported; any other link protocol returns null.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == UdpLinkProtocol.Key)
                    return DeployBacnetUdp();

                return null;
            }

            /// <summary>
            /// These hooks return null and the overlap check below does nothing; server variables
            /// and devices are built in DeployBacnetUdp instead.
            /// </summary>
            protected override ServerVariableBase CreateVariableAddress(Item datapoint, Item device, Item channel)
            {
                return null;
            }

            protected override ServerDeviceAddress CreateDeviceAddress(Item device, Item channel, ServerVariableBase[] variableAddress)
            {
                return null;
            }

            protected override void CheckForOverlappingAddresses(ServerDeviceAddress deviceAddress, Item channel, List<ServerVariableBase> variableAddresses) { }
        }

        /// <summary>
        /// Bundles the metadata entry, variable model and BACnet instance that FindBacnetVariables
        /// yields for one server variable.
        /// </summary>
        private struct BacnetVariableHolder
        {
            public Metadata Metadata;
            public VariableModel VariableModel;
            public BacnetVariableInstance VariableInstance;
        }
    }
}
