/*
 * Builds the Modbus server part of the deploy image and collects data for other deploy steps.
 * SetupModbusServer runs as a deploy task: it creates the image's server communication section
 * when it is absent, then deploys serial and TCP server channels in turn, and it records any
 * failure in the shared ContainsError flag. GenerateEntryPoints walks enabled server channels and
 * devices to collect the variables that Modbus data points map. The other helpers build a device
 * tree for a channel from the connection references in device parameters, sort it by port and bus
 * position, assign bus addresses depth first, and derive byte layouts and segment counts for each
 * module.
 */
using ModbusDataPointParameters = RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel.ModbusDataPointParameters; // The server's data point (register, function, mapped variable), not the Hw one
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;

using CompositionAttributes = RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static partial class SetupImage
    {
        [CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupModbusServer(DeployTaskParameters deployParams)
        {
            // A failure in an earlier task stops this one, so no channel sections are added to an
            // image that is already marked as failed.
            if (deployParams.ContainsError)
                return;

            try
            {
                // The section is created only when absent, so an existing section and its channels
                // are reused and both AddChannels calls below have a target.
                if (deployParams.Image.ServerCommunications == null)
                {
                    deployParams.Image.ServerCommunications = new ExecutableImage.ServerCommunicationSection(
                        deployParams.Image,
                        1);
                }
                // Serial and TCP sit in separate try blocks. A setup error on the serial line is
                // reported and flagged, but the TCP channels are still attempted, so both errors
                // can show up in one deploy.
                try
                {
                    var modbusSerialDeploy = new ModbusServerDeploy(Hw.SerialLineLinkProtocol.Key, ModbusServerModel.ModbusServerProtocol.Key, deployParams);
                    var modbusChannelSection = modbusSerialDeploy.Deploy();
                    deployParams.Image.ServerCommunications.AddChannels(modbusChannelSection);
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // The error is reported against the controller itself, with the exception text
                    // inside a translatable RTU message.
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("Modbus RTU server deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }
                try
                {
                    var modbusTcpDeploy = new ModbusServerDeploy(Hw.TcpLinkProtocol.Key, ModbusServerModel.ModbusServerProtocol.Key, deployParams);
                    var modbusTcpChannelSection = modbusTcpDeploy.Deploy();
                    deployParams.Image.ServerCommunications.AddChannels(modbusTcpChannelSection);
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("Modbus TCP server deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                // Any other exception is emitted only as a trace, not as an error, but it still
                // sets ContainsError, so tasks that check the flag return early.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("Modbus server deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Only enabled channels whose protocol name matches the Modbus server protocol are
        /// visited, and within them only enabled devices. Every data point under such a device is
        /// checked, with no enabled filter, and is used when its parameters are server
        /// ModbusDataPointParameters. The HashSet makes a variable that several data points map
        /// appear once.
        /// </summary>
        [CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.DeployGenerateEntryPoints", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateTransform")]
        static IEnumerable<LibraryElement> GenerateEntryPoints(DeployTaskParameters param, IEnumerable<string> transformations)
        {
            DeployTask.EmitPhase(param.Controller, GT._("Generating entry points for history ..."));

            HashSet<LibraryElement> result = new HashSet<LibraryElement>();
            var channel = param.Controller.Children.WhereIsItem("hw.server.channel");
            var modbusIEC61131Channels = channel.Where(x => ChannelProperties.CommunicationProtocol.Get(x).Name == ModbusServerProtocol.Key.Name);
            foreach (Item modbusAsixChannelItem in modbusIEC61131Channels)
            {
                if (ItemProperties.EnabledProperty.Get(modbusAsixChannelItem))
                {
                    var modbusAsixDeviceItems = modbusAsixChannelItem.Children.WhereIsItem("hw.server.device");
                    foreach (Item modbusAsixDeviceItem in modbusAsixDeviceItems)
                    {
                        if (ItemProperties.EnabledProperty.Get(modbusAsixDeviceItem))
                        {
                            foreach (Item modbusAsixDataPointItem in modbusAsixDeviceItem.Children)
                            {
                                var datPointParam = DataPointProperties.DataPointParameters.Get(modbusAsixDataPointItem);
                                if (datPointParam is ModbusDataPointParameters)
                                {
                                    var variableModelReference = ModbusDataPointParameters.MappedVariableProperty.Get(datPointParam);
                                    GenerateEntryPoint(result, variableModelReference);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        static void GenerateEntryPoint(HashSet<LibraryElement> result, VariableModelReference variableModelReference)
        {
            // A missing reference, or an element that does not resolve, yields null and nothing is
            // added; otherwise the element's VariableParentOrSelf is added, and the set ignores
            // repeats.
            var variable = variableModelReference?.Element?.VariableParentOrSelf;
            if (variable != null)
                result.Add(variable);
        }

        static bool IsDeviceConnected(DeviceTreeItem item)
        {
            // The cast expects Piranha device parameters and throws InvalidCastException for any
            // other type. A device counts as connected when its ConnectedToDevice reference
            // resolves to an element, and GetChannelDeviceTree uses this to keep such devices off
            // the top level.
            var itemParameters = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(item.Device);
            var reference = PiranhaDeviceParameters.ConnectedToDeviceProperty.Get(itemParameters);
            return reference != null && reference.Element != null;
        }

        static void SortDeviceTreeChildren(DeviceTreeItem item, PropertyDefinitionBase<byte> connectionPortProperty, PropertyDefinitionBase<uint> positionOnBusProperty)
        {
            object[] sorted = null;
            if (connectionPortProperty != null)
            {
                sorted = item.Children.OrderBy(x =>
                {
                    var itemParameters = DeviceProperties.DeviceParameters.Get(((DeviceTreeItem)x).Device);
                    // The port is weighted by 65536 so it outranks the bus position. Port 0 at
                    // position 5 gives 5 and port 1 at position 2 gives 65538, so devices on the
                    // lower port come first while positions stay below 65536.
                    return positionOnBusProperty.Get(itemParameters) + connectionPortProperty.Get(itemParameters) * 65536u;
                }).ToArray();
            }
            else
            {
                sorted = item.Children.OrderBy(x =>
                {
                    var itemParameters = DeviceProperties.DeviceParameters.Get(((DeviceTreeItem)x).Device);
                    return positionOnBusProperty.Get(itemParameters);
                }).ToArray();
            }
            if (sorted != null)
            {
                // Removing every sorted child and appending them back reorders the same Children
                // collection in place.
                for (int i = 0; i < sorted.Length; i++)
                    item.Children.Remove(sorted[i]);
                item.Children.AddRange(sorted);
            }
        }

        static DeviceTreeItem GetChannelDeviceTree(Item channel, PropertyDefinitionBase<ItemReference> connectionProperty, PropertyDefinitionBase<byte> connectionPortProperty, PropertyDefinitionBase<uint> positionOnBusProperty)
        {
            DeviceTreeItem result = new DeviceTreeItem(null);
            // Only enabled items of type device are taken, grouped by role. Devices of any role
            // other than Data are ignored, and a channel without data devices returns an empty
            // root.
            var devices = channel.Children.WhereIsItem("device").OfType<Item>().Where(x => ItemProperties.EnabledProperty.Get(x)).GroupBy(x => DeviceProperties.DeviceRoleProperty.Get(x)).ToDictionary(x => x.Key, x => x.ToArray());
            if (devices.ContainsKey(DeviceRole.Data))
            {
                var allDevices = devices[DeviceRole.Data];
                var addedItems = new Dictionary<Item, DeviceTreeItem>(allDevices.Length + 1);
                for (int i = 0; i < allDevices.Length; i++)
                    addedItems.Add(allDevices[i], new DeviceTreeItem(allDevices[i]));
                // Each device is attached under the device its connection reference points to, and
                // the indexer needs that target to be one of this channel's enabled data devices.
                foreach (var device in addedItems.Values)
                {
                    var param = DeviceProperties.DeviceParameters.Get(device.Device);
                    var reference = connectionProperty.Get(param);
                    if (reference != null && reference.Element != null)
                        addedItems[reference.Element].Children.Add(device);
                }
                foreach (var device in addedItems.Values)
                {
                    SortDeviceTreeChildren(device, connectionPortProperty, positionOnBusProperty);
                }
                // Top-level nodes are chosen by IsDeviceConnected, which reads
                // ConnectedToDeviceProperty rather than the connectionProperty argument used for
                // nesting above.
                result.Children.AddRange(addedItems.Values.Where(x => !IsDeviceConnected(x)).ToList());
                if (positionOnBusProperty != null)
                {
                    SortDeviceTreeChildren(result, connectionPortProperty, positionOnBusProperty);
                }

                // Addresses start at 1 and none are excluded, so the first device without a fixed
                // position, in depth-first order, gets address 1.
                uint addressCounter = 1;
                CalculateDeviceAddresses(result, new uint[0], 0, ref addressCounter);
            }
            return result;
        }

        /// <summary>
        /// Sets the IniLin content and bus position of each child in list order, so callers sort
        /// the children first. At depth 0 a device right after a gateway gets BuildInModules and
        /// any other device gets MasterThreadGateway; every deeper device gets SystemData.
        /// </summary>
        static void CalculateDeviceAddresses(DeviceTreeItem root, IEnumerable<uint> invalidAddress, int depth, ref uint addressCounter)
        {
            bool hasGateway = false;
            foreach (DeviceTreeItem child in root.Children)
            {
                var param = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(child.Device);
                if (hasGateway)
                {
                    PiranhaDeviceParameters.CalculatedIniLinContentProperty.Set(param, depth == 0 ? PiranhaIniLin.BuildInModules : PiranhaIniLin.SystemData);
                    hasGateway = false;
                }
                else
                {
                    PiranhaDeviceParameters.CalculatedIniLinContentProperty.Set(param, depth == 0 ? PiranhaIniLin.MasterThreadGateway : PiranhaIniLin.SystemData);
                }
                if (PiranhaDeviceParameters.FunctionProperty.Get(param) == PiranhaDeviceFunction.Gateway)
                {
                    hasGateway = true;
                }
                // A fixed position is copied unchanged and does not advance the counter, and its
                // children are not visited here.
                if (PiranhaDeviceParameters.FixedPositionProperty.Get(param))
                {
                    PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Set(param, PiranhaDeviceParameters.PositionOnBusProperty.Get(param));
                }
                else
                {
                    // Addresses in invalidAddress are skipped. The shared counter goes down into
                    // the children before moving on, so a top-level A with children A1 and A2,
                    // followed by B, gets addresses 1, 2, 3 and 4.
                    var tmp = addressCounter;
                    while (invalidAddress.Where(x => x == tmp).Count() > 0)
                        tmp++;
                    addressCounter = tmp;
                    PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Set(param, addressCounter);
                    addressCounter++;
                    if (child.Children.Count > 0)
                        CalculateDeviceAddresses(child, invalidAddress, depth + 1, ref addressCounter);
                }
            }
        }


        /// <summary>
        /// Data-role points are split into read-only inputs and write-only outputs, each held as an
        /// offset and a byte count and ordered by offset. Points of other group types land in
        /// neither list.
        /// </summary>
        static void CreateModuleInOutMap(Item device, out List<byte> inputs, out List<byte> outputs)
        {
			var map = device.Children.WhereIsItem("datapoint").OfType<Item>().Where(x => DataPointProperties.RoleProperty.Get(x) == DataPointRole.Data).Select(x => x).ToArray();
            inputs = new List<byte>();
            outputs = new List<byte>();
            var param = DeviceProperties.DeviceParameters.Get(device);
            var dataOffsets = map.Where(x => DataPointProperties.GroupTypeProperty.Get(x) == GroupTypeEnum.ReadOnly).Select(x => new DataItem(PiranhaDataPointParameters.DataOffsetProperty.Get(DataPointProperties.DataPointParameters.Get(x)), PiranhaDataPointParameters.ByteCountProperty.Get(DataPointProperties.DataPointParameters.Get(x)))).OrderBy(x => x.DataOffset).ToArray();
            var outputOffsets = map.Where(x => DataPointProperties.GroupTypeProperty.Get(x) == GroupTypeEnum.WriteOnly).Select(x => new DataItem(PiranhaDataPointParameters.DataOffsetProperty.Get(DataPointProperties.DataPointParameters.Get(x)), PiranhaDataPointParameters.ByteCountProperty.Get(DataPointProperties.DataPointParameters.Get(x)))).OrderBy(x => x.DataOffset).ToArray();


            for (int i = 0; i < 2; i++)
            {
                var data = i == 1 ? outputOffsets : dataOffsets;
                ushort dataSize = i == 1 ?
                            PiranhaDeviceParameters.DataOutAreaSizeProperty.Get(param) :
                            PiranhaDeviceParameters.DataInAreaSizeProperty.Get(param);
                DataChains chains = new DataChains();
                var chain = chains.Construct(data);
                // When the chain covers less than the configured area size, a trailing item from
                // the chain's end fills the rest. A 16-byte area with a 10-byte chain gains a
                // 6-byte item at offset 10.
                if (chain.ByteCount < dataSize)
                    chain.Items.Add(new DataItem(chain.ByteCount, dataSize - chain.ByteCount));

                for (int j = 0; j < chain.Items.Count; j++)
                {
                    if (i == 1)
                    {
                        outputs.Add((byte)chain.Items[j].ByteCount);
                    }
                    else
                    {
                        inputs.Add((byte)chain.Items[j].ByteCount);
                    }
                }
            }
        }

        static uint GetUsedSegmentsCount(bool inMem, Dictionary<Item, ushort> offsets)
        {
            // The first item, then only a strictly greater offset, sets the maximum, so an empty
            // map gives 0 segments.
            ushort maxOffset = 0;
            uint result = 0;
            Item maxOffsetItem = null;
            foreach (var offset in offsets)
            {
                if (maxOffsetItem == null || offset.Value > maxOffset)
                {
                    maxOffset = offset.Value;
                    maxOffsetItem = offset.Key;
                }
            }
            if (maxOffsetItem != null)
            {
                // The area size comes from the device with the largest offset: the in area when
                // inMem is true, the out area otherwise.
                var param = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(maxOffsetItem);
                ushort currentSize = inMem ?
                    PiranhaDeviceParameters.DataInAreaSizeProperty.Get(param) :
                    PiranhaDeviceParameters.DataOutAreaSizeProperty.Get(param);
                // Offset plus size is computed as int before the cast, and the result rounds up to
                // whole 32-unit segments. Offset 40 with size 30 ends at 70, which gives 2 with
                // remainder 6, so the result is 3.
                result = (uint)(offsets[maxOffsetItem] + currentSize) / 32;
                if (((offsets[maxOffsetItem] + currentSize) % 32) != 0)
                    result++;
            }
            return result;
        }
    }
}
