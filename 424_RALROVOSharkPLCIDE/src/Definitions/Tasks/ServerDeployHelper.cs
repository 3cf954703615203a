/*
 * Builds server-side address structures for deployment from a tree of channels, devices and
 * datapoints gathered into a container at construction. Subclasses decide how each datapoint
 * becomes a variable address, how a device address is made and how overlaps are checked. The
 * shared grouping methods walk enabled channels and their enabled devices, turn server datapoints
 * into variable addresses, optionally sort them, and group them by device or by channel before
 * running the overlap checks. Other helpers allocate a serial port for a channel and register one
 * driver per distinct TCP or UDP endpoint for callback devices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public abstract class ServerDeployHelper
    {
        #region Safe protected fields

        /// <summary>
        /// Holds channels, the devices of each channel and the datapoints of each device, filled
        /// once in the constructor. The walks below look devices up by channel and datapoints by
        /// device, and silently skip any channel or device that has no entry.
        /// </summary>
        protected ServerDeployStructuresContainer m_StructuresContainer;
        protected DeployTaskParameters m_DeployParams;

        #endregion (Safe protected fields)


        #region protected method

        /// <summary>
        /// Returning null leaves the datapoint out: both grouping methods drop nulls before
        /// counting, sorting or building the device address.
        /// </summary>
        protected abstract ServerVariableBase CreateVariableAddress(Item datapoint, Item device, Item channel);

        /// <summary>
        /// Returning null drops the device from the grouping result, so its variables never reach
        /// an overlap check.
        /// </summary>
        protected abstract ServerDeviceAddress CreateDeviceAddress(Item device, Item channel, ServerVariableBase[] variableAddress);

        /// <summary>
        /// Receives the address and the variables to compare: in device grouping, all variables
        /// pooled under equal addresses with the same link parameters; in channel grouping, the
        /// variables merged into one listed address.
        /// </summary>
        protected abstract void CheckForOverlappingAddresses(ServerDeviceAddress deviceAddress, Item channel,
            List<ServerVariableBase> variableAddresses);

        #endregion (protected method)

        #region public method

        public abstract ChannelSection[] Deploy();

        public ServerDeployHelper(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams)
        {
            // The container is filled directly from the constructor arguments before the deploy
            // parameters are stored on the instance.
            m_StructuresContainer = ServerDeployStructuresContainer.FillUpDeployContainer(linkProtocol, communicationProtocol, deployParams);

            m_DeployParams = deployParams;
        }

        #endregion (public method)

        #region protected methods accessible to ServerDeployHelper children

        /// <summary>
        /// Resets warning and error flags to unset, but only for datapoints reached through an
        /// enabled channel and an enabled device; datapoints of disabled channels or devices keep
        /// their flags.
        /// </summary>
        protected void ClearErrorsAndWarnings()
        {
            foreach (var channel in m_StructuresContainer.Channels)
            {
                if (channel.Get(ItemProperties.EnabledProperty) == false)
                    continue;

                if (!m_StructuresContainer.Devices.TryGetValue(channel, out Item[] devices))
                    continue;

                foreach (var device in devices)
                {
                    if (device.Get(ItemProperties.EnabledProperty) == false)
                        continue;

                    if (!m_StructuresContainer.DataPoints.TryGetValue(device, out Item[] datapoints))
                        continue;

                    for (int i = 0; i < datapoints.Length; i++)
                    {
                        DataPointProperties.HasWarningProperty.Set(datapoints[i], PropertyDefinitionBase.UnsetValue);
                        DataPointProperties.HasErrorProperty.Set(datapoints[i], PropertyDefinitionBase.UnsetValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns each kept device keyed by its item, with a one-element array holding its
        /// address. Alongside, it pools addresses by the device's link parameters across all
        /// channels, so devices that share link parameters and have equal addresses are
        /// overlap-checked as one set.
        /// </summary>
        protected Dictionary<Item, ServerDeviceAddress[]> GetDeviceVariableGroups(bool dontRemoveEmptyGroups, System.Comparison<ServerVariableBase> cmpr)
        {
            Dictionary<Item, ServerDeviceAddress[]> deviceVariableGroups = new Dictionary<Item, ServerDeviceAddress[]>();

            Dictionary<DeviceParameters, DeviceVariablesWithChannel> deviceVariablesDict = new Dictionary<DeviceParameters, DeviceVariablesWithChannel>();

            foreach (var channel in m_StructuresContainer.Channels)
            {
                if (channel.Get(ItemProperties.EnabledProperty) == false)
                    continue;

                if (!m_StructuresContainer.Devices.TryGetValue(channel, out Item[] devices))
                    continue;

                foreach (var device in devices)
                {
                    if (device.Get(ItemProperties.EnabledProperty) == false)
                        continue;

                    if (!m_StructuresContainer.DataPoints.TryGetValue(device, out Item[] datapoints))
                        continue;

                    var serverVariableAddress = datapoints
                        .WhereIsItem("hw.server.datapoint")
                        .OfType<Item>()
                        .Select(dataPoint =>
                        {
                            var variableAddress = CreateVariableAddress(dataPoint, device, channel);
                            return variableAddress;

                        })
                        .Where((itm)=>itm !=null)
                        .ToArray();

                    // Example: if every datapoint of a device yields null, the device is skipped
                    // unless dontRemoveEmptyGroups is true; then it still gets a device address,
                    // with an empty variable list.
                    if (serverVariableAddress.Length == 0 && !dontRemoveEmptyGroups)
                        continue;

                    // Sorting comes before CreateDeviceAddress, so the subclass sees the variables
                    // in comparer order; a null comparer keeps the datapoint order.
                    if (cmpr != null)
                        System.Array.Sort(serverVariableAddress, cmpr);

                    var deviceAddress = CreateDeviceAddress(device, channel, serverVariableAddress);
                    if (deviceAddress != null)
                    {
                        // The returned address gets the sorted variables appended here, after the
                        // subclass has built it.
                        deviceAddress.Variables.AddRange(serverVariableAddress);
                        // Dictionary.Add throws if the same device item is reached a second time.
                        deviceVariableGroups.Add(device, new ServerDeviceAddress[] { deviceAddress });
                    }
                    else
                        continue;

                    // These link parameters are the pooling key, so two devices share a pool only
                    // when their DeviceParameters compare equal as dictionary keys.
                    var deviceParameters = DeviceProperties.DeviceLinkParameters.Get(device);
                    if (deviceVariablesDict.ContainsKey(deviceParameters))
                    {
                        var variablesInDict = deviceVariablesDict[deviceParameters].Device;
                        // Equality of ServerDeviceAddress decides merging. Two devices that
                        // compare equal are pooled together, keeping the pool's channel, so their
                        // addresses are checked together for overlaps.
                        var existingDevice = variablesInDict.FirstOrDefault(x => x.Equals(deviceAddress));
                        if (existingDevice != null)
                        {
                            deviceVariablesDict[deviceParameters] = new DeviceVariablesWithChannel(deviceVariablesDict[deviceParameters].Channel, variablesInDict.Concat(new[] { deviceAddress }).ToArray());
                        }
                        else
                        {
                            // With no equal address in the pool, the address is still appended,
                            // but the pool is relabelled with the current channel.
                            deviceVariablesDict[deviceParameters] = new DeviceVariablesWithChannel(channel, variablesInDict.Concat(new[] { deviceAddress }).ToArray());
                        }
                    }
                    else
                    {
                        deviceVariablesDict.Add(deviceParameters, new DeviceVariablesWithChannel(channel, new[] { deviceAddress }));
                    }
                }
            }
            // Each distinct address in a pool is checked once. The first entry of an equal set
            // gathers its own variables and those of all later equal entries. Example: for a pool
            // [A, B, A2] where A equals A2, i=0 checks A with the variables of A and A2, i=1
            // checks B alone, and i=2 is skipped because A comes before it.
            foreach (var dictItm in deviceVariablesDict)
            {
                for (int i = 0; i < dictItm.Value.Device.Length; i++)
                {
                    var deviceAddr = dictItm.Value.Device[i];
                    if (dictItm.Value.Device.Take(i).Any(x => x.Equals(deviceAddr)))
                        continue;
                    var pooledVariables = dictItm.Value.Device.Skip(i).Where(x => x.Equals(deviceAddr)).SelectMany(x => x.Variables).ToList();
                    CheckForOverlappingAddresses(deviceAddr, dictItm.Value.Channel, pooledVariables);
                }
            }
            return deviceVariableGroups;
        }



        /// <summary>
        /// Groups per channel instead of across channels. Within one channel, a new address equal
        /// to one already listed gives its variables to that entry, and its own device is not
        /// listed. Each listed address is then checked against its merged variables.
        /// </summary>
        protected Dictionary<Item, List<(Item, ServerDeviceAddress)>> GetChannelVariableGroups(bool dontRemoveEmptyGroups, System.Comparison<ServerVariableBase> cmpr)
        {
            Dictionary<Item, List<(Item, ServerDeviceAddress)>> channelVariableGroups = new Dictionary<Item, List<(Item, ServerDeviceAddress)>>();

            foreach (var channel in m_StructuresContainer.Channels)
            {
                if (channel.Get(ItemProperties.EnabledProperty) == false)
                    continue;

                if (!m_StructuresContainer.Devices.TryGetValue(channel, out Item[] devices))
                    continue;

                foreach (var device in devices)
                {
                    if (device.Get(ItemProperties.EnabledProperty) == false)
                        continue;

                    if (!m_StructuresContainer.DataPoints.TryGetValue(device, out Item[] datapoints))
                        continue;

                    var variableAddress = datapoints
                        .WhereIsItem("hw.server.datapoint")
                        .OfType<Item>()
                        .Select(dataPoint =>
                        {
                            var address = CreateVariableAddress(dataPoint, device, channel);
                            return address;

                        })
                        .Where((itm) => itm != null)
                        .ToArray();


                    if (variableAddress.Length == 0 && !dontRemoveEmptyGroups)
                        continue;

                    if (cmpr != null)
                        System.Array.Sort(variableAddress, cmpr);

                    var deviceAddress = CreateDeviceAddress(device, channel, variableAddress);
                    if (deviceAddress != null)
                    {
                        deviceAddress.Variables.AddRange(variableAddress);

                        if (channelVariableGroups.ContainsKey(channel))
                        {
                            var devVariablesList = channelVariableGroups[channel];
                            // FirstOrDefault over value tuples yields a default tuple when nothing
                            // matches, whose Item2 is null, which selects the add branch.
                            var existingDevice = devVariablesList.FirstOrDefault(x => x.Item2.Equals(deviceAddress)).Item2;
                            if (existingDevice != null)
                            {
                                // Only the first device with an equal address stays in the list;
                                // this device's variables are kept but its item is not recorded.
                                existingDevice.Variables.AddRange(deviceAddress.Variables);
                            }
                            else
                            {
                                devVariablesList.Add((device, deviceAddress));
                            }
                        }
                        else
                        {
                            channelVariableGroups.Add(channel, new List<(Item, ServerDeviceAddress)>() { (device, deviceAddress) });
                        }
                    }

                }
            }
            foreach (var groupItm in channelVariableGroups)
            {
                for (int i = 0; i < groupItm.Value.Count; i++)
                {
                    var deviceAddr = groupItm.Value[i].Item2;
                    CheckForOverlappingAddresses(deviceAddr, groupItm.Key, deviceAddr.Variables);
                }
            }

            return channelVariableGroups;
        }

        /// <summary>
        /// Reserves the channel's serial port in the controller's hardware resources and builds a
        /// serial channel section with the channel's parameter mapping. If the port is already
        /// reserved, it emits an error on the controller and channel, marks the deploy as failed
        /// and returns null.
        /// </summary>
        protected SerialChannelSection DeploySerialPortChannel(Item channel)
        {
            var serialParams = RealTimeChannelDeployHelper.GetSerialPortParameters(m_DeployParams, channel);

            // A failed TryToAlloc is taken to mean the port is already in use; the resource key is
            // "serial:" followed by the port number, owned by the controller and the channel.
            bool ResourceAllocAlreadyExists = !(m_DeployParams.Controller.Get(ControllerProperties.HwResources)
                .TryToAlloc(HwResourceType.SerialPort, "serial:" + serialParams.CommPortNumber, new Item[] { m_DeployParams.Controller, channel }));

            if (ResourceAllocAlreadyExists)
            {
                var Capabilities = m_DeployParams.Controller.Get(ControllerProperties.HwCapabilities);
                // Without hardware capabilities, the error message shows the raw port number
                // instead of a port name.
                var portName = Capabilities != null ? Capabilities.ConvertPortIdToName((int)serialParams.CommPortNumber) : serialParams.CommPortNumber.ToString();

                DeployTask.EmitError((m_DeployParams.Controller), new Item[] { m_DeployParams.Controller, channel }
                                , SH.Format(GT._("Port '{0}' already used, please select other port"), portName));
                m_DeployParams.ContainsError = true;
                return null;
            }
            else
            {
                // The section identifies the channel by a 32-bit FNV-1 hash of the channel's name.
                var serialPortSection =
                    new SerialChannelSection(m_DeployParams.Image, 4ul, serialParams,
                        RealTimeChannelDeployHelper.GetStringFNV1Hash32(channel.GetName()));

                //channel param mapping
                RealTimeChannelDeployHelper.PrepareParameterMappingForSerialPort(serialPortSection.ParametersMapping, m_DeployParams, channel);

                return serialPortSection;
            }
        }

        /// <summary>
        /// Only an IPEndPoint is accepted; any other EndPoint type throws ArgumentException. The
        /// port is narrowed to ushort, the local port is 0 and there is no pause between telegrams.
        /// </summary>
        public static TcpUdpEndPoint CreateTcpUdpEndpoint(ChannelSection channelSection, EndPoint endPoint,
                System.TimeSpan timeout, uint channelId, DriverSection driverSection, bool useSsl, bool certificateValidation)
        {
            TcpUdpEndPoint endpoint;
            if (endPoint is IPEndPoint ipEndpoint)
            {
                endpoint = new TcpUdpIPEndPoint(channelSection, channelId) { IPAddress = ipEndpoint.Address, Port = (ushort)ipEndpoint.Port, LocalPort = 0, Timeout = timeout, PauseBetweenTlgs = System.TimeSpan.Zero, UseSsl = useSsl, CertificateValidation = certificateValidation, DriverSection = driverSection };
            }
            else
            {
                throw new System.ArgumentException("Invalid endpoint type");
            }
            return endpoint;
        }

        /// <summary>
        /// The base version returns no driver; DeployCallbackDevice passes whatever this returns
        /// into the endpoint and the cache, even when it is null.
        /// </summary>
        protected virtual DriverSection DriverFactory(Protocol communicationProtocol, RALROVO.SharkPLC.ExecutableImage.SharkExecutableImage image)
        {
            return null;
        }

        /// <summary>
        /// Resolves the device's endpoint. The first device seen with a given endpoint creates a
        /// driver and an endpoint, registers the endpoint on the TCP or UDP channel section and
        /// caches the driver. Later devices with an equal endpoint get the cached driver back.
        /// Returns null when the device has no endpoint.
        /// </summary>
        protected DriverSection DeployCallbackDevice(Protocol communicationProtocol, ChannelSection channelSection, Dictionary<EndPoint, DriverSection> addressDictionary, Item device)
        {
            DriverSection driverSection = null;
            // The device's parent item is used as the channel to pick the channel id generator.
            Item channel = device.Parent as Item;
            var channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(device);
            RealTimeChannelDeployHelper.GetDeviceEndpointSimple(m_DeployParams, device, false, out var endpoint,
                out var port, out var useSsl, out var certValidation);
            if (endpoint != null)
            {
                if (!addressDictionary.TryGetValue(endpoint, out driverSection))
                {
                    driverSection = DriverFactory(communicationProtocol, m_DeployParams.Image);
                    var channelEndpoint = CreateTcpUdpEndpoint(channelSection, endpoint, System.TimeSpan.FromSeconds(4),
                        channelId, driverSection, useSsl, certValidation);
                    // Parameter mapping slots point at the device's parameter file ids: 0 for Ipv4
                    // and 1 for Port, plus 2 for Host on DNS endpoints.
                    if (channelEndpoint is TcpUdpIPEndPoint)
                    {
                        channelEndpoint.ParametersMapping.Add(0, m_DeployParams.GetParameterFileId(device, "Ipv4", OemKeyDataType.IP4));
                        channelEndpoint.ParametersMapping.Add(1, m_DeployParams.GetParameterFileId(device, "Port", OemKeyDataType.UInt16));
                    }
                    else if (channelEndpoint is TcpUdpDnsEndPoint)
                    {
                        channelEndpoint.ParametersMapping.Add(0, m_DeployParams.GetParameterFileId(device, "Ipv4", OemKeyDataType.IP4));
                        channelEndpoint.ParametersMapping.Add(1, m_DeployParams.GetParameterFileId(device, "Port", OemKeyDataType.UInt16));
                        channelEndpoint.ParametersMapping.Add(2, m_DeployParams.GetParameterFileId(device, "Host", OemKeyDataType.IP4));
                    }
                    // For a channel section of any other type the endpoint is not added, although
                    // the driver is still cached below.
                    if (channelSection is TcpChannelSection section)
                    {
                        section.AddEndpoints(new[] { channelEndpoint });
                    }
                    else if(channelSection is UdpChannelSection udpSection)
                    {
                        udpSection.AddEndpoints(new[] { channelEndpoint });
                    }
                    // Keys the cache by endpoint, so a second device with the same address and
                    // port adds no new endpoint and shares this driver.
                    addressDictionary.Add(endpoint, driverSection);
                }
            }
            return driverSection;
        }

        #endregion (protected methods accessible to ServerDeployHelper children)
    }
}
