/*
 * Builds the IEC 60870-5-104 server part of the executable image during deployment, and collects
 * the variables those servers need as entry points. SetupIec104Server runs as a deploy task, makes
 * sure the image has a server communication section and, when an enabled channel uses the IEC104
 * server protocol, hands the work to Iec104ServerDeploy. CreateVariableAddress records each data
 * point's comm-error, timestamp and flag combination in m_MetaGroupTracker under a global id.
 * DeployIec104 recreates that tracker before building device groups, then builds one TCP channel
 * per server channel and rewrites the global ids into per-driver metadata group indexes.
 * GenerateEntryPoints walks the same channel, device and data point tree on its own and returns
 * the variable parents the servers read.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// All image generation logic for configuring IEC104 servers.
    /// </summary>
    static class SetupImageIec104
    {
        /// <summary>
        /// Adds a IEC104 server driver to the image.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata")]
        private static void SetupIec104Server(DeployTaskParameters deployParams)
        {
            // Skips all work once an earlier step has flagged an error, so no server channels are
            // added on top of a failed deployment.
            if (deployParams.ContainsError)
                return;

            try
            {
                // The section is created only when missing, so an existing section and the
                // channels already in it are kept; AddChannels below appends to whichever instance
                // is present.
                if (deployParams.Image.ServerCommunications == null)
                {
                    deployParams.Image.ServerCommunications = new ServerCommunicationSection(deployParams.Image, 1ul);
                }
                
                try
                {
                    // Lazy query: server channel items whose protocol name matches the IEC104
                    // server protocol and that are enabled; Any below enumerates it only once to
                    // decide whether to deploy.
                    var iec104ServerChannels = deployParams.Controller.Children
                        .WhereIsItem("hw.server.channel")
                        .Where(x => ChannelProperties.CommunicationProtocol.Get(x).Name == Iec608705104ServerProtocol.Key.Name && ItemProperties.EnabledProperty.Get(x));

                    if (iec104ServerChannels.Any())
                    {
                        // The link protocol is fixed to TCP, which is the only link protocol
                        // Deploy handles; any other would make Deploy return null.
                        var iec104ServerDeploy = new Iec104ServerDeploy(TcpLinkProtocol.Key, Iec608705104ServerProtocol.Key, deployParams);


                        // Deploy returns one channel section per server channel known to the
                        // helper's structures container.
                        deployParams.Image.ServerCommunications.AddChannels(iec104ServerDeploy.Deploy());
                    }
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // Setup exceptions become an error shown on the controller, with the exception
                    // message in the text.
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("IEC60870-5-104 server deploy error: {0}"), ex.Message));
                    // Flags the deployment as failed, which makes this task return at its first
                    // check if it runs again with the same parameters.
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                // Any other exception is only emitted as a trace message, not as an error entry,
                // but it still marks the deployment as failed.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("IEC60870-5-104 server deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Generates necessary entry points for IEC60870-5-104 server so corresponding variables are available on communication task.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployGenerateEntryPoints", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform")]
        private static IEnumerable<LibraryElement> GenerateEntryPoints(DeployTaskParameters param, IEnumerable<string> transformations)
        {
            DeployTask.EmitPhase(param.Controller, GT._("Generating entry points for history ..."));

            // A set, so a variable parent referenced by several data points, or by several fields
            // of one data point, is returned once, as far as LibraryElement equality allows.
            var result = new HashSet<LibraryElement>();

            // The protocol filter compares by name; the enabled check for the channel follows
            // inside the loop rather than in this query.
            foreach (Item wsserver in param.Controller.Children.WhereIsItem("hw.server.channel").Where(x => ChannelProperties.CommunicationProtocol.Get(x).Name == Iec608705104ServerProtocol.Key.Name))
            {
                if (ItemProperties.EnabledProperty.Get(wsserver))
                {
                    foreach (Item wsclient in wsserver.Children.WhereIsItem("hw.server.device"))
                    {
                        if (ItemProperties.EnabledProperty.Get(wsclient))
                        {
                            // Every child of an enabled device is tried; children whose parameters
                            // are not IEC104 data point parameters fail the pattern match and are
                            // skipped.
                            foreach (Item datapoint in wsclient.Children)
                            {
                                var parameters = DataPointProperties.DataPointParameters.Get(datapoint);
                                if (parameters is Iec608705104DataPointParameters iec104Parameters)
                                {
                                    // The mapped variable is needed for every IEC104 data point;
                                    // the other three variables below depend on the ASDU type.
                                    GenerateEntryPoint(result, Iec608705104DataPointParameters.MappedVariableProperty.Get(iec104Parameters));

                                    var asduType = Iec608705104DataPointParameters.TypeProperty.Get(iec104Parameters);

                                    // The checks below are independent, so one ASDU type can add
                                    // the comm error, timestamp and flags variables together.
                                    if (Iec104Helpers.IsCommErrorType(asduType))
                                    {
                                        GenerateEntryPoint(result, Iec608705104DataPointParameters.CommErrorVariableProperty.Get(iec104Parameters));
                                    }

                                    if (Iec104Helpers.IsTimeType(asduType))
                                    {
                                        GenerateEntryPoint(result, Iec608705104DataPointParameters.TimestampVariableProperty.Get(iec104Parameters));
                                    }

                                    if (Iec104Helpers.IsFlagsVariableType(asduType))
                                    {
                                        GenerateEntryPoint(result, Iec608705104DataPointParameters.FlagsVariableProperty.Get(iec104Parameters));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A null reference, a reference with no resolved Element, or an element with no parent all
        /// add nothing, so data points whose optional variables are left empty are ignored here.
        /// </summary>
        private static void GenerateEntryPoint(HashSet<LibraryElement> result, VariableModelReference variableModelReference)
        {
            var variableParent = variableModelReference?.Element?.VariableParentOrSelf;

            if (variableParent != null)
            {
                result.Add(variableParent);
            }
        }

        /// <summary>
        /// Treats two device addresses as equal only when they are the same instance; GetHashCode
        /// gives equal hashes for the same instance, which is all this equality needs.
        /// </summary>
        private class Iec104DeviceAddressEqualityComparer : IEqualityComparer<Iec104ServerDeviceAddress>
        {
            public bool Equals(Iec104ServerDeviceAddress x, Iec104ServerDeviceAddress y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(Iec104ServerDeviceAddress obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Dictionary key for m_MetaGroupTracker: the metadata variables and flag bits that data
        /// points can share, so identical combinations map to one id.
        /// </summary>
        struct MetaGroupKey
        {
            public VariableModelReference CommErrorVariable;
            public VariableModelReference TimeStampVariable;
            public byte Flags;

            public override bool Equals(object obj)
            {
                // The static object.Equals handles null on either side, so two keys that both lack
                // a comm error or timestamp variable still compare equal when their flags match.
                if (obj is MetaGroupKey mgkey &&
                    mgkey.Flags == Flags &&
                    Equals(mgkey.TimeStampVariable, TimeStampVariable) &&
                    Equals(mgkey.CommErrorVariable, CommErrorVariable))
                {
                    return true;
                }

                return false;
            }

            public override int GetHashCode()
            {
                // Null members are replaced by fixed constants so missing variables still change
                // the hash. Example: Flags 0x04 and no comm error variable give (4 * 647068553,
                // which wraps in the default unchecked context) ^ 681353027 ^ the timestamp hash.
                return (Flags * 647068553) ^ (CommErrorVariable?.GetHashCode() ?? 681353027) ^ (TimeStampVariable?.GetHashCode() ?? 934193591);
            }

        }


        internal class Iec104ServerDeploy : ServerDeployHelper
        {
            /// <summary>
            /// Kept so Deploy can choose the deploy path by link protocol.
            /// </summary>
            private readonly Protocol m_LinkProtocol;
            /// <summary>
            /// Maps each distinct MetaGroupKey to an id given in order of first appearance, so ids
            /// always run 0 to Count - 1; only valid for the DeployIec104 run that recreated it.
            /// </summary>
            private Dictionary<MetaGroupKey, UInt16> m_MetaGroupTracker;

            public Iec104ServerDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams) : base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }

            /// <summary>
            /// Creates a new driver and copies every protocol-level setting from the communication
            /// protocol onto it; the base class decides when this is called.
            /// </summary>
            protected override DriverSection DriverFactory(Protocol communicationProtocol, SharkExecutableImage image)
            {
                return new Iec104TcpServer(image, 1ul)
                {
                    ConfirmMessage = Iec608705104ServerProtocol.ConfirmMessageProperty.Get(communicationProtocol),
                    SendBufferLength = Iec608705104ServerProtocol.SendBufferLengthProperty.Get(communicationProtocol),
                    AcknowledgeTimeout = Iec608705104ServerProtocol.AcknowledgeTimeoutProperty.Get(communicationProtocol),
                    CommunicationTimeout = Iec608705104ServerProtocol.CommunicationTimeoutProperty.Get(communicationProtocol),
                    KeepAlivePeriod = Iec608705104ServerProtocol.KeepAlivePeriodProperty.Get(communicationProtocol),
                    UpdatePeriod = Iec608705104ServerProtocol.UpdatePeriodProperty.Get(communicationProtocol),
                    ShortPulseInterval = Iec608705104ServerProtocol.ShortPulseInvervalProperty.Get(communicationProtocol),
                    LongPulseInterval = Iec608705104ServerProtocol.LongPulseIntervalProperty.Get(communicationProtocol),
                    SetTimeIsLocal = Iec608705104ServerProtocol.SetTimeIsLocalProperty.Get(communicationProtocol),
                };
            }

            private ChannelSection[] DeployIec104()
            {
                // Recreated before any variable address is built, because CreateVariableAddress
                // adds to it and ids from an earlier run must not carry over.
                m_MetaGroupTracker = new Dictionary<MetaGroupKey, ushort>();

                ClearErrorsAndWarnings();

                var resultChannels = new List<ChannelSection>();

                // Builds the per-device groups of device and variable addresses, supplying
                // CompareVariableAddress as the ordering used for the variables.
                Dictionary<Item, ServerDeviceAddress[]> deviceGroups = GetDeviceVariableGroups(false, CompareVariableAddress);

                // Endpoint to driver map: devices that share an endpoint are meant to reuse one
                // Iec104TcpServer. It is cleared after each channel.
                var deviceAdresses = new Dictionary<EndPoint, DriverSection>();

                foreach (Item wsserver in m_StructuresContainer.Channels)
                {
                    // 1. Create TCP channel (no channel address needed)
                    var channel = new TcpChannelSection(m_DeployParams.Image, 7ul, HwChannelIdGenerators.Current.Get(wsserver).ChannelId(wsserver));

                    // This is the channel's communication protocol, despite the variable name; it
                    // is passed to DeployCallbackDevice for each device.
                    var linkprotocol = ChannelProperties.CommunicationProtocol.Get(wsserver);

                    // 1.1 Deploy device N-1 parameter (enabled)
                    if (m_StructuresContainer.Devices.ContainsKey(wsserver))
                    {
                        // Channel-level enable parameter, mapped only for channels that have
                        // devices.
                        channel.ParametersMapping.Add(
                            96,
                            m_DeployParams.GetParameterFileId(wsserver, "Enable", OemKeyDataType.Bool));


                        foreach (Item wsclient in m_StructuresContainer.Devices[wsserver])
                        {
                            // 1.2. Create an TCP driver for each device (IEC104 device) and put the Iec104TcpServer objects in a dictionary, along with its endpoint as a key.
                            //      If there are more devices with the same endpoint, just add their device address sections to the same Iec104TcpServer driver and reuse it.
                            if (DeviceProperties.DeviceRoleProperty.Get(wsclient) == DeviceRole.Data && deviceGroups.ContainsKey(wsclient))
                            {
                                // The as cast yields null when the returned driver is not an
                                // Iec104TcpServer; such a device is then skipped.
                                var driver = DeployCallbackDevice(linkprotocol, channel, deviceAdresses, wsclient) as Iec104TcpServer;

                                if (driver != null)
                                {
                                    var deviceDataPointMetaGroup = new ushort[m_MetaGroupTracker.Count];

                                    var devicegroup = deviceGroups[wsclient];

                                    // 2. Create a Device address section for each unique device address, containing variable addresses
                                    for (int j = 0; j < devicegroup.Length; j++)
                                    {
                                        for (int k = 0; k < devicegroup[j].Variables.Count; k++)
                                        {
                                            var varIecAddress = (Iec104ServerVariableAddress)devicegroup[j].Variables[k].Address;

                                            deviceDataPointMetaGroup[varIecAddress.MetaGroupId] = 1;
                                        }

                                        // 2.3. Deploy device N-2 parameter the same for all devices with the same address (IEC104 "Common address")
                                        devicegroup[j].ParametersMapping.Add(
                                            8192,
                                            m_DeployParams.GetParameterFileId(wsclient, "Address", OemKeyDataType.UInt16));

                                        // 2.4. Deploy device N-2 parameter enabled for each device address
                                        devicegroup[j].ParametersMapping.Add(
                                            96,
                                            m_DeployParams.GetParameterFileId(wsclient, "Enable", OemKeyDataType.Bool));
                                    }

                                    // The groups are appended to a driver that may be shared, so
                                    // one driver can hold device addresses from several devices.
                                    driver.Devices.AddRange(devicegroup);
                                }
                            }
                        }

                        // Runs only after all devices of the channel are attached, so each
                        // driver's metadata groups are built from its full set of variables.
                        foreach (var driverEntry in deviceAdresses)
                        {
                            var driver = (Iec104TcpServer)driverEntry.Value;

                            // Indexed by global meta group id: 0 means unused, 1 means used, and
                            // used entries are later overwritten with the driver-local index plus
                            // one.
                            var deviceDataPointMetaGroup = new ushort[m_MetaGroupTracker.Count];

                            var deviceVariables = driver.Devices.SelectMany(d => d.Variables).Select(v => v.Address);

                            // Materialised once so the marking loop and the rewrite loop see the
                            // same addresses; OfType drops addresses of other types.
                            var drvVariablesAddresses = deviceVariables.OfType<Iec104ServerVariableAddress>().ToArray();

                            // 3. Adjust metadata groups and meta group ID for variables
                            foreach (var varIecAddress in drvVariablesAddresses)
                            {
                                deviceDataPointMetaGroup[varIecAddress.MetaGroupId] = 1;
                            }

                            // Example: the tracker holds ids 0, 1 and 2 and this driver uses 0 and
                            // 2, so the array is [1,0,1]; id 0 gets new group 0, giving [1,0,1];
                            // id 2 gets new group 1, giving [1,0,2].
                            for (int i = 0; i < deviceDataPointMetaGroup.Length; i++)
                            {
                                if (deviceDataPointMetaGroup[i] == 1)
                                {
                                    // Reverse lookup by value; tracker ids are unique, so exactly
                                    // one entry matches a used id.
                                    var metagroupKeys = m_MetaGroupTracker.First(kvp => kvp.Value == i);

                                    // Missing or unresolved variables become
                                    // FqNameAndOffset.Empty, so groups without a comm error or
                                    // timestamp variable compare against that value.
                                    var commErrorAddress = GetFqNameAndOffset(metagroupKeys.Key.CommErrorVariable);
                                    var timeStampAddress = GetFqNameAndOffset(metagroupKeys.Key.TimeStampVariable);

                                    ushort j;

                                    // Looks for an existing group with the same resolved addresses
                                    // and flags; two different keys that resolve to the same names
                                    // and offsets end up sharing one group.
                                    for (j = 0; j < driver.MetadataGroups.Count; j++)
                                    {
                                        var metagroup = driver.MetadataGroups[j];

                                        if (metagroup.CommError.Equals(commErrorAddress) && metagroup.TimeStamp.Equals(timeStampAddress) && metagroup.Flags == metagroupKeys.Key.Flags)
                                        {
                                            break;
                                        }

                                    }

                                    // When the loop ends without a match, j equals the count, so
                                    // the appended group sits at index j and j is correct in both
                                    // cases.
                                    if (j == driver.MetadataGroups.Count)
                                    {
                                        driver.MetadataGroups.Add(new Iec104MetadataGroup() { CommError = commErrorAddress, TimeStamp = timeStampAddress, Flags = metagroupKeys.Key.Flags });
                                    }

                                    // Stored as j + 1 so that 0 still means unused; only position
                                    // i is written, and it has already been tested, so later
                                    // positions keep their marker.
                                    deviceDataPointMetaGroup[i] = (ushort)(j+1);
                                }
                            }

                            foreach (var varIecAddress in drvVariablesAddresses)
                            {
                                // Turns the global id into the driver-local index. In the example
                                // above, a variable with global id 2 reads 2 and gets MetaGroupId
                                // 1.
                                varIecAddress.MetaGroupId = (ushort)(deviceDataPointMetaGroup[varIecAddress.MetaGroupId] - 1);
                            }
                        }
                    }

                    // Cleared for each channel, so drivers of one channel are not revisited by the
                    // next channel's rewrite pass, which would remap ids that are already local.
                    deviceAdresses.Clear();

                    resultChannels.Add(channel);
                }

                return resultChannels.ToArray();
            }

            /// <summary>
            /// Gives the escaped full name and offset of a resolved variable; a null or unresolved
            /// reference yields FqNameAndOffset.Empty.
            /// </summary>
            private FqNameAndOffset GetFqNameAndOffset(VariableModelReference variable)
            {

                if (variable != null)
                {
                    var resolvedVar = ResolveVariable(variable, out var vm);
                    if (resolvedVar.IsResolved)
                    {
                        return new FqNameAndOffset(vm.VariableFullNameEscaped, resolvedVar.Offset);
                    }
                }

                return FqNameAndOffset.Empty;
            }

            /// <summary>
            /// Sort order: null entries first, then by ASDU type, then by information object
            /// address. Example: (type 1, address 200) comes before (type 3, address 5). Addresses
            /// of any other type make the casts throw.
            /// </summary>
            private static int CompareVariableAddress(ServerVariableBase v1, ServerVariableBase v2)
            {
                if (v1 == null)
                {
                    return (v2 == null) ? 0 : -1;
                }

                if (v2 == null)
                {
                    return 1;
                }

                var a1 = (Iec104ServerVariableAddress)v1.Address;
                var a2 = (Iec104ServerVariableAddress)v2.Address;

                int result = a1.AsduType.CompareTo(a2.AsduType);

                return result == 0 ? a1.Address.CompareTo(a2.Address) : result;
            }

            /// <summary>
            /// Only TCP is handled; for any other link protocol no channels are built and null is
            /// returned.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == TcpLinkProtocol.Key)
                {
                    return DeployIec104();
                }

                return null;
            }

            /// <summary>
            /// Turns one data point into a variable address. The cast throws when the data point
            /// does not carry IEC104 parameters, and null is returned when the mapped variable
            /// cannot be resolved.
            /// </summary>
            protected override ServerVariableBase CreateVariableAddress(Item datapoint, Item device, Item channel)
            {
                var dataPointParameters = (Iec608705104DataPointParameters)DataPointProperties.DataPointParameters.Get(datapoint);

                var variableAddress = new Iec104ServerVariableAddress(m_DeployParams.Image);

                VariableModelReference commErrorVariable = null;
                VariableModelReference timestampVariable = null;

                byte flags = 0;

                // Validation only reports errors and warnings and marks the data point; building
                // continues either way.
                ValidateDataPoint(datapoint, device, dataPointParameters);

                // Datapoint
                var asduType = Iec608705104DataPointParameters.TypeProperty.Get(dataPointParameters);

                // Bit 0x01 is set only for spontaneous-capable ASDU types whose data point has
                // spontaneous enabled.
                if (Iec104Helpers.IsSpontaneousType(asduType))
                {
                    flags |= (byte)(Iec608705104DataPointParameters.SpontaneousProperty.Get(dataPointParameters) ? 1 : 0);
                }

                // Time stamp
                if (Iec104Helpers.IsTimeType(asduType))
                {
                    // The reference is kept even when it does not resolve; the offset validators
                    // decide whether that is reported.
                    timestampVariable = Iec608705104DataPointParameters.TimestampVariableProperty.Get(dataPointParameters);

                    var timeStampNode = ResolveVariable(timestampVariable, out var tsvm);
                    ValidateOffsetData(datapoint, device, dataPointParameters, timeStampNode, Iec608705104DataPointParameters.TimestampVariableProperty);
                }

                // The comm error slot holds either the comm error variable or, for flags types,
                // the flags variable; an ASDU type that is both uses the comm error variable.
                if (Iec104Helpers.IsCommErrorType(asduType))
                {
                    commErrorVariable = Iec608705104DataPointParameters.CommErrorVariableProperty.Get(dataPointParameters);

                    var commerrorNode = ResolveVariable(commErrorVariable, out var cevm);
                    ValidateOffsetData(datapoint, device, dataPointParameters, commerrorNode, Iec608705104DataPointParameters.CommErrorVariableProperty);
                }
                else if (Iec104Helpers.IsFlagsVariableType(asduType))
                {
                    commErrorVariable = Iec608705104DataPointParameters.FlagsVariableProperty.Get(dataPointParameters);
                    var flagsNode = ResolveVariable(commErrorVariable, out var cevm);
                    ValidateOffsetData(datapoint, device, dataPointParameters, flagsNode, Iec608705104DataPointParameters.FlagsVariableProperty);
                }

                // Bits 0x02 and 0x04 depend only on the reference being non-null, not on whether
                // it resolved. Example: a spontaneous, time-tagged point with a comm error
                // variable gets 0x01 | 0x02 | 0x04 = 0x07.
                if (commErrorVariable != null)
                {
                    flags |= 0x02;
                }

                if (timestampVariable != null)
                {
                    flags |= 0x04;
                }

                var metaGroupKey = new MetaGroupKey()
                {
                    CommErrorVariable = commErrorVariable,
                    TimeStampVariable = timestampVariable,
                    Flags = flags,
                };

                // A key not seen before gets the next id, equal to the current count. Example:
                // keys A, B, A in that order get ids 0, 1, 0.
                if (!m_MetaGroupTracker.TryGetValue(metaGroupKey, out var groupId))
                {
                    groupId = (ushort)m_MetaGroupTracker.Count;
                    m_MetaGroupTracker.Add(metaGroupKey, groupId);
                }

                // This is a global id across the whole run; DeployIec104 rewrites it into an index
                // into the driver's metadata groups.
                variableAddress.MetaGroupId = groupId;
                variableAddress.Address = Iec608705104DataPointParameters.AddressProperty.Get(dataPointParameters);
                // The group stored is derived from both the ASDU type and the configured group
                // property.
                variableAddress.Group = Iec104Helpers.ResolveGroupType(asduType, Iec608705104DataPointParameters.GroupProperty.Get(dataPointParameters));
                variableAddress.AsduType = asduType;

                if (Iec104ServerVariableAddress.HasFloatThreshold(asduType))
                {
                    variableAddress.FloatThreshold = Iec608705104DataPointParameters.ThresholdProperty.Get(dataPointParameters);
                }

                if (Iec104ServerVariableAddress.HasSintThreshold(asduType))
                {
                    // The configured threshold is passed through TruncateSintThreshold before
                    // being stored as a 16-bit value.
                    variableAddress.Int16Threshold = Iec104Helpers.TruncateSintThreshold(Iec608705104DataPointParameters.ThresholdProperty.Get(dataPointParameters));
                }

                if (Iec104ServerVariableAddress.IsIntervalType(asduType))
                {
                    // The configured default interval is narrowed to a byte by an explicit cast.
                    variableAddress.DefaultInterval = (byte)Iec608705104DataPointParameters.DefaultIntervalProperty.Get(dataPointParameters);
                }

                // Fq Name

                var mappedVar = Iec608705104DataPointParameters.MappedVariableProperty.Get(dataPointParameters);

                var offsetNode = ResolveVariable(mappedVar, out var mappedVarModel);

                // Validators for the mapped variable see the unresolved node as well, so a missing
                // mapping can be reported before the null return below.
                ValidateOffsetData(datapoint, device, dataPointParameters, offsetNode, Iec608705104DataPointParameters.MappedVariableProperty);

                if (offsetNode.IsResolved)
                {
                    var fqNameOffset = new FqNameAndOffset(mappedVarModel.VariableFullNameEscaped, offsetNode.Offset);

                    // Size and type name come from the resolved type, and the IEC104 address built
                    // above is attached to the result.
                    return new ServerVariableVM(m_DeployParams.Image, fqNameOffset, (uint)offsetNode.Type.Size, offsetNode.Type.GetFullNameIdentifier().EscapedValue)
                    {
                        Address = variableAddress
                    };
                }

                return null;
            }

            /// <summary>
            /// Resolves in two stages: the reference is first turned into a variable model, and the
            /// model is then placed through the controller's section map to get an offset and a
            /// type.
            /// </summary>
            private OffsetNode ResolveVariable(VariableModelReference mappedVar, out VariableModel varModel)
            {
                var result = new OffsetNode();
                varModel = null;

                // A null reference or an empty enclosing identifier leaves the node unresolved and
                // the model null.
                if (mappedVar != null && !CanonicalIdentifier.Empty.Equals(mappedVar.EnclosingGlobalOrSelfIdentifier))
                {
                    result.IsEmpty = false;

                    varModel = mappedVar.Element;

                    if (varModel == null)
                    {
                        // Falls back to a lookup through the variable manager when the reference
                        // carries no element.
                        varModel = VariableManager.Current.Get(mappedVar);
                    }

                    result.SharkVariable = mappedVar.EnclosingGlobalOrSelfIdentifier;
                    result.FieldPath = mappedVar.FieldPath;
                }

                if (varModel != null)
                {
                    var mapping = CompilationProperties.SectionMapProperty.Get(m_DeployParams.Controller);

                    // The node counts as resolved only when GetOffsetAndLength succeeds; offset
                    // and type stay unset otherwise.
                    if (varModel.GetOffsetAndLength(mapping, out _, out var offset, out _, out var var_type))
                    {
                        result.IsResolved = true;
                        result.Offset = offset;
                        result.Type = var_type;
                    }
                }

                return result;
            }

            /// <summary>
            /// Runs the common property validation from warning level upward: results at Error or
            /// above become errors, and everything else returned is reported as a warning.
            /// </summary>
            private void ValidateDataPoint(Item datapoint, Item device, Iec608705104DataPointParameters datapointParameters)
            {
                foreach ((var prop, var result) in datapointParameters.CommonPropertyValidation(ValidationResult.Levels.Warning, "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup"))
                {
                    if (result.Level >= ValidationResult.Levels.Error)
                    {
                        EmitDatapointError(device, datapoint, prop, result.Message);
                    }
                    else
                    {
                        EmitDatapointWarning(device, datapoint, prop, result.Message);
                    }
                }
            }

            /// <summary>
            /// Only validators that accept an OffsetNode are run; results below warning level are
            /// ignored.
            /// </summary>
            private void ValidateOffsetData(Item datapoint, Item device, Iec608705104DataPointParameters datapointParameters, OffsetNode node, PropertyDefinitionBase prop)
            {
                foreach (var validator in ValidationManager.Current.GetPropertyValidatorsForTarget(prop, datapointParameters, "RALROVO.SharkPLC.IDE.Definitions.Validation.Iec104.OffsetDataTarget"))
                {
                    if (validator is PropertyValueValidatorBase<OffsetNode> offsetValidator)
                    {
                        var result = offsetValidator.Validate(datapointParameters, node);
                        if (result.Level >= ValidationResult.Levels.Error)
                        {
                            EmitDatapointError(device, datapoint, prop, result.Message);
                        }
                        else if (result.Level >= ValidationResult.Levels.Warning)
                        {
                            EmitDatapointWarning(device, datapoint, prop, result.Message);
                        }
                    }
                }
            }

            public void EmitDatapointError(Item device, Item datapoint, PropertyDefinitionBase property, string message)
            {
                // The message names both the device and the data point and is prefixed with the
                // property's display name.
                DeployTask.EmitError(m_DeployParams.Controller, new Item[] { device, datapoint }, property.GetMetadataDisplayName() + ": " + message);
                // Also marks the data point itself as having an error.
                DataPointProperties.HasErrorProperty.Set(datapoint, true);
            }

            public void EmitDatapointWarning(Item device, Item datapoint, PropertyDefinitionBase property, string message)
            {
                DeployTask.EmitWarning(m_DeployParams.Controller, new Item[] { device, datapoint }, property.GetMetadataDisplayName() + ": " + message);
                // Also marks the data point itself as having a warning.
                DataPointProperties.HasWarningProperty.Set(datapoint, true);
            }

            protected override ServerDeviceAddress CreateDeviceAddress(Item device, Item channel, ServerVariableBase[] variableAddress)
            {
                // The device address comes only from the device's IEC104 parameters; the cast
                // throws for other parameter types.
                var iecdeviceProps = (Iec608705104DeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                return new Iec104ServerDeviceAddress(m_DeployParams.Image, Iec608705104DeviceParameters.DeviceAddressProperty.Get(iecdeviceProps));

            }

            protected override void CheckForOverlappingAddresses(ServerDeviceAddress deviceAddress, Item channel, List<ServerVariableBase> variableAddresses)
            {
                //IEC104 server doesn't have a concept of overlapping addresses
            }
        }
    }
}
