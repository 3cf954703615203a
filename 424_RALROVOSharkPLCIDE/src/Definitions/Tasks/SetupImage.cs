/*
 * Turns a controller's Piranha bus devices into the client driver's image data. SetupPiranhaBus
 * arranges input and output memory offsets, configures the master and registers each device as a
 * slave, stopping at the first failed device with an error naming the channel and device. It then
 * stores the per-position module configurations, walks the device tree with FillModulesTopology to
 * record each module's position, parent and depth, adds one local gateway and reports each slave's
 * memory window as a phase message. Finally SetupPiranhaGroups builds read-only or write-only
 * variable groups per device, calling CreatePiranhaVariableAddress for each datapoint and reading
 * deployParams.ContainsError to stop after the first bad one.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    // inside the namespace: Document.Item must not resolve to the namespace RALROVO.SharkPLC.IDE.Definitions.Document
    using Document = RALROVO.ApplicationModel.Infrastructure.Document;
    static partial class SetupImage
    {
        /// <summary>
        /// Depth-first, pre-order walk: each child of root is appended to driver.DefinedModules
        /// before its own children, so a gateway's entry comes before the modules under it. The
        /// first call passes depth 0, so direct children of the tree root get depth 0, their
        /// children 1, and so on.
        /// </summary>
        private static void FillModulesTopology(PiranhaSection driver,
            DeviceTreeItem root, int depth)
        {
            int count = root.Children.Count;
            for (int i = 0; i < count; ++i)
            {
                DeviceTreeItem item = (DeviceTreeItem)root.Children[i];
                PiranhaRawModule module = new PiranhaRawModule();
                // The device parameters must be PiranhaDeviceParameters; an item holding another
                // parameter type makes this cast throw InvalidCastException.
                PiranhaDeviceParameters deviceParam = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(item.Device);
                // The calculated bus position is narrowed to a byte, so it must fit in 0 to 255;
                // by default the cast keeps only the low 8 bits.
                module.Position = (byte)PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Get(deviceParam);
                module.Type = (ushort)CaldelioDevice_Properties.ModuleId.Get(item.Device);
                module.Id = PiranhaDeviceParameters.IdentificationNumberProperty.Get(deviceParam);
                // Parent position 0 marks a module attached directly to the master. It is used
                // both when the parent item carries no device and when the item has no parent at
                // all.
                if (item.Parent != null)
                {
                    DeviceTreeItem parent = (DeviceTreeItem)item.Parent;
                    if (parent.Device != null) //parent is piranha child gateway
                    {
                        PiranhaDeviceParameters parentDeviceParam = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(parent.Device);
                        module.ParentPosition = (byte)PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Get(parentDeviceParam);
                    }
                    else// parent is master
                    {
                        module.ParentPosition = 0;
                    }
                }
                else
                {
                    module.ParentPosition = 0;
                }
                module.Depth = (byte)depth;
                driver.DefinedModules.Add(module);
                if (item.Children.Count > 0)
                {
                    // Recurse only into items that have children, one level deeper.
                    FillModulesTopology(driver, item, depth + 1);
                }

            }
        }

        /// <summary>
        /// Assigns BasIn/BaseOut to all modules.
        /// Fills element for all modules configuration in piranha master.
        /// </summary>
        private static bool SetupPiranhaBus(Document.Item controller, Document.Item channel,
            PiranhaChannelSection channelSection, IEnumerable<Document.Item> deviceFlat,
            DeviceTreeItem deviceTree, PiranhaServiceMem memory, DeployTaskParameters deployParams)
        {
            PiranhaProtocol protocol = (PiranhaProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

            // Offsets are keyed by device item. SetupPiranhaGroups later looks them up, input
            // offsets for read-only groups and output offsets for write-only groups, so each
            // device with grouped variables needs an entry in the matching map.
            Dictionary<Document.Item, ushort> inputOffsets = new Dictionary<Document.Item, ushort>();
            Dictionary<Document.Item, ushort> outputOffsets = new Dictionary<Document.Item, ushort>();
            //Make array of base addresses of all selected modules
            if (!ArrangeIoMemOffsets(deviceFlat, true, inputOffsets))
            {
                // A failed arrangement returns false here without emitting an error or setting
                // ContainsError in this method.
                return false;
            }
            if (!ArrangeIoMemOffsets(deviceFlat, false, outputOffsets))
            {
                return false;
            }
            //Adds master info into "memory" - baudrate.
            ConfigureMaster(channel, deviceFlat, deviceTree, memory, inputOffsets, outputOffsets);
            //Fills modules configuration
            Dictionary<int, byte[]> modulesConfig = new Dictionary<int, byte[]>();

            // A null deviceFlat counts as zero slaves, so the loop is skipped. ElementAt then
            // re-enumerates deviceFlat on each pass.
            int slavesCount = deviceFlat?.Count() ?? 0;
            for (int i = 0; i < slavesCount; ++i)
            {
                Document.Item device = deviceFlat.ElementAt(i);

                DeviceParameters deviceParameters = DeviceProperties.DeviceParameters.Get(device);
                byte[] moduleConfiguration = CreateModuleInitialConfiguration(controller, channel, device);
                // Configurations are keyed by the calculated bus position; Dictionary.Add throws
                // if two devices report the same position.
                modulesConfig.Add((int)PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Get(deviceParameters), moduleConfiguration);
                NewSlaveError createSlaveResult = CreateNewDevice(channel, device, memory, inputOffsets, outputOffsets);

                // NoError moves on to the next device. Every other outcome emits one error naming
                // the channel and device, then leaves the switch to set ContainsError and return
                // false, so later devices are not processed.
                switch (createSlaveResult)
                {
                    case NewSlaveError.NoError:
                        continue;
                    case NewSlaveError.ImpossibleArrangeSlavesData:
                        DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                            GT._("Memory requirements of selected Piranha devices are too high"));
                        break;
                    case NewSlaveError.TooManySlaves:
                        // Reports the total device count against the fixed limit of 254.
                        DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                            SH.Format(GT._("There are too many {0} devices on Piranha bus, maximum is {1}"),
                            deviceFlat.Count(), 254));
                        break;
                    case NewSlaveError.WrongBaudrate:
                        DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                            SH.Format(GT._("Wrong baudrate value")));
                        break;
                    case NewSlaveError.WrongFixedAddress:
                        DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                            SH.Format(GT._("Fixed address out of range")));
                        break;
                    case NewSlaveError.AddressConflict:
                        DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                            SH.Format(GT._("Address conflict")));
                        break;
                    default:
                        DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                            SH.Format(GT._("Unknown error")));
                        break;
                }

                deployParams.ContainsError = true;
                return false;
            }


            PiranhaSection clientDriverSection = channelSection.ClientDriverSection as PiranhaSection;

            // The client driver section is cast to PiranhaSection and receives the configurations
            // keyed by bus position, then the module topology and the gateway list.
            clientDriverSection.ModulesConfiguration = modulesConfig;
            // Starts at the tree root with depth 0, so the root itself gets no module entry.
            FillModulesTopology(clientDriverSection, deviceTree, 0);
            //INFO: use only local gateway for now. Channel doesnt have property with gateway to use
            PiranhaGatewayModule gateway = new PiranhaGatewayModule()
            {
                Type = 80,
            };
            gateway.Ports.Add(new PiranhaGatewayPortDescription
            {
                //According to Piranha documentation
                //"In the RTUinteqems-config.xml configuration file, the PortId of local port must be configured to 0."
                Id = 0,
            });
            clientDriverSection.GatewayDefinition.Add(gateway);

            //DEBUG OUT FOR MODULE ADDRESSES
            for (int i = 0; i < memory.Slaves.Length; i++)
            {
                // Slaves are scanned in order and the first entry whose AddrMo is zero or less
                // ends the report.
                if (memory.Slaves[i].AddrMo <= 0)
                {
                    break;
                }
                // Each base address is stored as two bytes with the high byte first: BaseIn {0x01,
                // 0x20} becomes 0x01 << 8 | 0x20 = 0x120.
                DeployTask.EmitPhase(deployParams.Controller, SH.Format(GT._("Module {0}: BaseIn 0x{1:X} - Length {2}, BaseOut 0x{3:X} - Length {4}"),
                    memory.Slaves[i].AddrMo,
                    memory.Slaves[i].BaseIn[0] << 8 | memory.Slaves[i].BaseIn[1],
                    memory.Slaves[i].In,
                    memory.Slaves[i].BaseOut[0] << 8 | memory.Slaves[i].BaseOut[1],
                    memory.Slaves[i].Out));
            }

            // The bus setup succeeds only if group setup succeeds; this if/return pair returns
            // that result unchanged.
            if (SetupPiranhaGroups(channel, channelSection, deviceFlat, deviceTree, inputOffsets, outputOffsets, deployParams))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works per device in deviceFlat. It first checks that the datapoint count matches the
        /// group membership count. Then, for each group that yields variables, it builds one
        /// VariableGroup addressed at the device's input or output offset and adds it to the client
        /// driver section. Returns false with ContainsError set on the first problem. Returns true
        /// otherwise, including for a null or empty deviceFlat.
        /// </summary>
        private static bool SetupPiranhaGroups(Document.Item channel, PiranhaChannelSection channelSection, IEnumerable<Document.Item> deviceFlat,
            DeviceTreeItem deviceTree, Dictionary<Document.Item, ushort> inputOffsets, Dictionary<Document.Item, ushort> outputOffsets, DeployTaskParameters deployParams)
        {
            // Setups the input/output groups and initializes them with the Variables...
            foreach (Document.Item device in deviceFlat ?? Enumerable.Empty<Document.Item>())
            {
                // A datapoint belongs to a group when its group name equals the group item's
                // name.
                var groups = device.Children.WhereIsItem("group").OfType<Document.Item>().ToArray();

                var allPiranhaTags = device.Children.WhereIsItem("datapoint");
                // Names of datapoints whose Group property matches the name of one of this
                // device's group items.
                string[] groupedItems = allPiranhaTags.OfType<Document.Item>().Where(delegate (Document.Item item)
                {
                    var groupIndex = DataPointProperties.GroupProperty.Get(item);
                    return groups.Any(groupItem => groupItem.GetName() == groupIndex);
                }).Select(item => item.GetName()).ToArray();

                // Names of datapoints that have an ST type assigned.
                string[] datapointItems = allPiranhaTags.OfType<Document.Item>().Where(delegate (Document.Item item)
                {
                    return DataPointProperties.TypeProperty.Get(item) != null;
                }).Select(item => item.GetName()).ToArray();

                // Only the two counts are compared, not the names. For example, 3 typed datapoints
                // of which 2 are grouped give 2 against 3 and stop deployment, while one grouped
                // untyped datapoint and one ungrouped typed one give 1 against 1 and pass.
                if (groupedItems.Length != datapointItems.Length)
                {
                    DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, device },
                        GT._("Every Piranha datapoint must belong to a group"));
                    deployParams.ContainsError = true;
                    return false;
                }

                for (int i = 0; i < groups.Length; i++)
                {
                    String groupName = groups[i].GetName();
                    // The group type decides which binding names CreatePiranhaVariableAddress
                    // takes for each datapoint.
                    GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(groups[i]);

                    // Membership is exact string equality between the datapoint's Group property
                    // and the group item's name.
                    var dataPointVariables = device.Children.WhereIsItem("datapoint")
                        .OfType<Document.Item>()
                        .Where(d => DataPointProperties.GroupProperty.Get(d) == groupName);


                    //fetch all PiranhaVariableAddress objects belonging to this group
                    PiranhaVariableAddress[] variables = dataPointVariables.Where(d => !deployParams.ContainsError).Select(delegate (Document.Item dataPoint)
                    {
                        // The preceding filter reads ContainsError as the query runs, so after one
                        // datapoint fails no further datapoints are converted, and none are if the
                        // flag was already set. Null results from invalid types are dropped by the
                        // filter that follows.
                        return CreatePiranhaVariableAddress(dataPoint, channel, device, deployParams, groupType);
                        
                    }).Where(d => d != null).ToArray();

                    // Any datapoint error ends the whole setup here. This includes a bit offset
                    // above 7, whose address was still returned.
                    if (deployParams.ContainsError)
                    {
                        return false;
                    }

                    // A group with no convertible datapoints adds no VariableGroup.
                    if (variables.Length > 0)
                    {

                        //group the Variables by their role... there could be forward, feedback and status variables...
                        IEnumerable<Document.Item> vars = device.Children.WhereIsItem("datapoint").OfType<Document.Item>().Where(dp => DataPointProperties.GroupProperty.Get(dp) == groupName);
                        // Keeps the first datapoint of each role. The four lookups below need the
                        // group to contain a forward value, feedback value, communication status
                        // and timestamp datapoint, or the indexer throws KeyNotFoundException.
                        var dataPointVariablnorvaTiaedByRole = vars.
                            GroupBy(dataPoint => DataPointProperties.AttributeRoleProperty.Get(dataPoint)).
                            ToDictionary(rolegroup => rolegroup.Key, items => items.First());

                        //get the relevant dataPoint out
                        FqNameAndOffset forward = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(dataPointVariablnorvaTiaedByRole[DataPointAttributeRole.ForwardValue], 0);
                        FqNameAndOffset feedback = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(dataPointVariablnorvaTiaedByRole[DataPointAttributeRole.FeedbackValue], 0);
                        FqNameAndOffset status = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(dataPointVariablnorvaTiaedByRole[DataPointAttributeRole.CommunicationStatus], 0);
                        FqNameAndOffset time = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(dataPointVariablnorvaTiaedByRole[DataPointAttributeRole.Timestamp], 0);

                        // The sampling interval is read from the group item, not from its
                        // datapoints.
                        TimeSpan samplingInterval = DataPointProperties.IntervalProperty.Get(groups[i]);

                        VariableGroup group = null;
                        PiranhaGroupAddress groupAddress = null;
                        PiranhaDeviceParameters deviceCommonParams = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                        int deviceBaseOfsInIoMem = (int)PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Get(deviceCommonParams);
                        GroupParameters groupParameters = DataPointProperties.GroupParameters.Get(groups[i]);
                        GroupTypeEnum groupTypeEnum = DataPointProperties.GroupTypeProperty.Get(groups[i]);

                        switch (groupTypeEnum)
                        {
                            // Read-only groups are addressed at the device's input offset and
                            // write-only groups at its output offset. Each group address is linked
                            // back to its group before the variables are added.
                            case GroupTypeEnum.ReadOnly:
                                var roG = new ReadOnlyVariableGroup(
                                    channelSection.ClientDriverSection,
                                    samplingInterval,
                                    forward,
                                    feedback,
                                    status,
                                    time);

                                groupAddress = new PiranhaGroupAddress(roG, inputOffsets[device]);
                                roG.GroupAddress = groupAddress;
                                roG.AddVariables(variables);
                                group = roG;

                                break;
                            case GroupTypeEnum.WriteOnly:
                                // Only write-only groups take the changes-only and
                                // logical-OR-overlapped flags from the group parameters.
                                bool changesOnly = GroupParameters.ChangesOnlyProperty.Get(groupParameters);
                                bool doLogicalOr = GroupParameters.DoLogicalOrOverlapped.Get(groupParameters);

                                var woG = new WriteOnlyVariableGroup(
                                    channelSection.ClientDriverSection,
                                    samplingInterval,
                                    changesOnly,
                                    forward,
                                    feedback,
                                    status,
                                    time);

                                groupAddress = new PiranhaGroupAddress(woG, outputOffsets[device]);

                                woG.GroupAddress = groupAddress;
                                woG.DoLogicalOrOverlapped = doLogicalOr;

                                woG.AddVariables(variables);
                                group = woG;

                                break;
                            // Any other group type sets the error flag and returns false without
                            // emitting a message here.
                            default:
                                deployParams.ContainsError = true;
                                return false;
                        }

                        // Each group is added to the driver section as soon as it is built.
                        channelSection.ClientDriverSection.AddVariableGroups(new VariableGroup[] { group });
                    }
                }
            }


            return true;
        }


        /// <summary>
        /// Converts one datapoint into a PiranhaVariableAddress. The address holds the datapoint's
        /// fully qualified name, the user-mapped variables bound to it and its binary parsing
        /// parameters: data offset, bit offset, byte count, array length and signedness. Returns
        /// null with an error for a missing or non-elementary ST type.
        /// </summary>
        private static PiranhaVariableAddress CreatePiranhaVariableAddress(Document.Item dataPoint, Document.Item channel,
            Document.Item realDevice, DeployTaskParameters deployParams,
            GroupTypeEnum groupType)
        {
            FqNameAndOffset fqNameAndOffset = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(dataPoint, 0);
            PiranhaDataPointParameters dataPointParams = (PiranhaDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
            ushort dataOffset = PiranhaDataPointParameters.DataOffsetProperty.Get(dataPointParams);
            byte bitOffset = PiranhaDataPointParameters.BitOffsetProperty.Get(dataPointParams);
            ushort byteCount = PiranhaDataPointParameters.ByteCountProperty.Get(dataPointParams);
            uint arrayTypeLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);

            String diagnosticsStringAndUserAlias = $"{realDevice.GetName()}.{dataPoint.GetName()}";

            string[] user_mapped_variables = null;
            // Write-only groups use the binding's reverse user-mapped names and read-only groups
            // the forward ones. Any other group type skips the Bindings lookup and leaves the list
            // null.
            if (groupType == GroupTypeEnum.WriteOnly)
            {
                user_mapped_variables = deployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
            }
            if (groupType == GroupTypeEnum.ReadOnly)
            {
                user_mapped_variables = deployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
            }

            LibraryElementReference var_type = DataPointProperties.TypeProperty.Get(dataPoint);
            // Only elementary ST types can be parsed from the binary image; anything else emits an
            // error on the channel, device and datapoint.
            if (var_type == null || !(var_type.Element is ElementaryType))
            {
                DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, realDevice, dataPoint },
                    "Unknown or invalid assigned ST type");
                deployParams.ContainsError = true;
                return null;
            }

            LibraryElement libElement = var_type.Element;
            // isSigned is true only for int, lint, sint and dint; every other elementary type,
            // such as uint or real, gets false.
            bool isSigned = libElement.FullNameIdentifier.Equals(CasePreservingIdentifier.Create("int"))
                 || libElement.FullNameIdentifier.Equals(CasePreservingIdentifier.Create("lint"))
                 || libElement.FullNameIdentifier.Equals(CasePreservingIdentifier.Create("sint"))
                 || libElement.FullNameIdentifier.Equals(CasePreservingIdentifier.Create("dint"));


            // Valid bit offsets are 0 to 7. A larger value emits an error and sets ContainsError,
            // yet execution continues and an address is still built and returned.
            if (bitOffset > 7)
            {
                deployParams.ContainsError = true;
                DeployTask.EmitError(deployParams.Controller, new Document.Item[] { channel, realDevice, dataPoint }, GT._("Maximum bit offset value is 7"));
            }

            var type = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
            // Parsing parameters combine the communication value type with the offsets, byte
            // count, array length and signedness read above.
            IOBinaryParsingBaseParameters baseParams = new IOBinaryParsingBaseParameters(type, dataOffset, bitOffset, byteCount,
                arrayTypeLength, isSigned);
            var result = new PiranhaVariableAddress(null, fqNameAndOffset, user_mapped_variables, baseParams);

            return result;
        }

    }
}
