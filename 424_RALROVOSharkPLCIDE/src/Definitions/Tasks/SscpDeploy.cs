/*
 * Builds the SSCP part of a controller's executable image. Deploy picks the serial or TCP path
 * from the channel link protocol. The TCP path walks each channel and its devices, and turns each
 * device into an SscpTcpSection that gets the device's address, credentials and proxy id.
 * GetDeviceEndpoint finds where a device is reached and leaves the SSCP address and proxy id in
 * the shared fields m_CurrentDeviceAddress and m_CurrentProxyId for the TCP loop to copy.
 * CreateGroupAddress and CreateVariableAddress turn group and data point settings into image
 * addresses, and problems are reported through DeployTask.EmitError plus ContainsError so one run
 * collects every error instead of stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communication.Drivers.Client.Sscp;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using GT = RALROVO.Core.Gettext.GT;
using SH = RALROVO.Core.Gettext.SH;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	static partial class SetupImage
	{
        internal partial class SscpDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Builds an SscpTcpSection from the image and the two qualified names it is given.
            /// </summary>
            protected override DriverSection DriverFactory(
                SharkExecutableImage image,
                FqNameAndOffset fqChannelErrorName,
                FqNameAndOffset fqChannelPrioRefreshName,
                bool integrationMode)
            {
                return new SscpTcpSection( image, fqChannelErrorName, fqChannelPrioRefreshName, 2 );
            }

            /// <summary>
            /// Resolves how a device is reached. The endpoint can be a named endpoint of a source
            /// controller, a custom endpoint, or the host and port of an SSCP TCP data source. It
            /// then validates the SSCP address and credentials. Each failed check emits its own
            /// error and sets ContainsError, and the method goes on, so several errors can come
            /// from one device. On success it also stores the device address and proxy id in the
            /// shared fields read later by DeploySscpTcp.
            /// </summary>
            protected override void GetDeviceEndpoint(
                DeployTaskParameters deployParams,
                Item device,
                bool forceDns,
                out EndPoint endPoint,
                out UInt16 localPort,
                out bool ssl,
                out bool certificateValidation)
            {
                // Path attached to every error below: the device's parent followed by the device
                // itself.
                var itemIdPath = new[] {((RALROVO.ApplicationModel.Data.TreeModel) device).Parent as Item, device};

                // Reset on each search
                m_CurrentDeviceAddress = 0;
                m_CurrentProxyId = null;

                // Defaults for the not-found case. Only the Custom branch assigns localPort, so
                // every other branch leaves it 0.
                endPoint = null;
                localPort = 0;
                ssl = false;
                certificateValidation = false;

                var sscpDeviceParameters = (SscpDeviceParameters) DeviceProperties.DeviceParameters.Get(device);
                var sourceController = SscpDeviceParameters.ControllerProperty.Get(sscpDeviceParameters);

                // When the controller reference is missing, the address stays 0, so the address
                // range check below also reports an error for this device.
                if (sourceController == null || sourceController.Element == null)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, itemIdPath, GT._("Undefined source controller"));
                    m_DeployParams.ContainsError = true;
                }
                else
                {
                    var endpoints = ControllerProperties.EndPoints.Get(sourceController.Element);

                    // Sub-controller
                    bool found = false;
                    // A source element of type "controller" is reached through one of its
                    // configured endpoints, chosen by the device's endpoint setting. An endpoint
                    // setting with no matching case leaves found false.
                    if (sourceController.Element.TypeId == "controller")
                    {
                        var type = SscpDeviceParameters.EndPointProperty.Get(sscpDeviceParameters);
                        switch(type)
                        {
                            case SscpDeviceEndPoint.HwConfiguration:
                            {
                                var ep = endpoints.GetEndpoint("hwconfig");
                                // Only IPv4 endpoints are accepted. A missing "hwconfig" endpoint,
                                // or one with a non-IPv4 address, falls through to the invalid
                                // connection type error.
                                if (ep != null && ep.EndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    found = true;
                                    endPoint = ep.EndPoint;
                                    m_CurrentDeviceAddress = SscpDeviceParameters.DeviceAddressProperty.Get(sscpDeviceParameters);
                                    m_CurrentProxyId = SscpDeviceParameters.ProxyIdProperty.Get(sscpDeviceParameters);
                                    ssl = ep.Ssl;
                                    certificateValidation = ep.CertificateValidation;
                                }
                                break;
                            }
                            case SscpDeviceEndPoint.Deploy:
                            {
                                var ep = endpoints.GetEndpoint("deploy");
                                // Same rule as the hardware configuration case, but applied to the
                                // controller's "deploy" endpoint.
                                if (ep != null && ep.EndPoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    found = true;
                                    endPoint = ep.EndPoint;
                                    m_CurrentDeviceAddress = SscpDeviceParameters.DeviceAddressProperty.Get(sscpDeviceParameters);
                                    m_CurrentProxyId = SscpDeviceParameters.ProxyIdProperty.Get(sscpDeviceParameters);
                                    ssl = ep.Ssl;
                                    certificateValidation = ep.CertificateValidation;
                                }
                                break;
                            }
                            case SscpDeviceEndPoint.Custom:
                            {
                                found = true;

                                // The endpoint, local port and TLS flags come from the simpler
                                // lookup, called with the stored deploy parameters and forceDns
                                // set to true. The address and proxy id are then read from the
                                // device parameters as in the other cases.
                                GetDeviceEndpointSimple(m_DeployParams, device, true, out endPoint, out localPort, out ssl, out certificateValidation);

                                m_CurrentDeviceAddress = SscpDeviceParameters.DeviceAddressProperty.Get(sscpDeviceParameters);
                                m_CurrentProxyId = SscpDeviceParameters.ProxyIdProperty.Get(sscpDeviceParameters);
                                break;
                            }
                        }
                    }
                    else if (sourceController.Element.TypeId == "dataSource")
                    {
                        // A "dataSource" element counts only when its connection definition is
                        // SSCP over TCP; any other definition leaves found false.
                        var ds = DataSourceProperties.ConnectionParameters.Get(sourceController.Element);
                        var dss = DataSourceConnectionParameters.ConnectionParametersDefinition.Get(ds);
                        if (dss is DataSource.SscpTcpDataSourceParameters)
                        {
                            var dsp = (DataSource.SscpTcpDataSourceParameters) dss;

                            var host = DataSource.SscpTcpDataSourceParameters.Host.Get(dsp);
                            var port = (UInt16)DataSource.SscpTcpDataSourceParameters.TcpPort.Get(dsp);

                            // A DnsEndPoint keeps the host name unresolved, unlike the controller
                            // cases, which use the stored endpoint object.
                            endPoint = new DnsEndPoint(host, port);
                            found = true;
                            m_CurrentDeviceAddress = SscpDeviceParameters.DeviceAddressProperty.Get(sscpDeviceParameters);
                            m_CurrentProxyId = SscpDeviceParameters.ProxyIdProperty.Get(sscpDeviceParameters);
                            ssl = DataSource.SscpTcpDataSourceParameters.UseSsl.Get(dsp);
                            certificateValidation = DataSource.SscpTcpDataSourceParameters.ValidateCertificate.Get(dsp);
                        }
                    }

                    // Also reached for a source element whose type is neither "controller" nor
                    // "dataSource".
                    if (!found)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, itemIdPath, GT._("Invalid connection type for controller {0}"), sourceController.Element.GetName());
                        m_DeployParams.ContainsError = true;
                    }
                }

                // Username and password
                {
                    var username = SscpDeviceParameters.UsernameProperty.Get(sscpDeviceParameters);
                    var password = SscpDeviceParameters.PasswordProperty.Get(sscpDeviceParameters);

                    // The valid SSCP address range is 1 to 249 inclusive. For example, 249 passes,
                    // while 0 (the reset value) and 250 are rejected.
                    if (m_CurrentDeviceAddress < 1 || m_CurrentDeviceAddress >= 250)
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, itemIdPath, SH.Format(GT._("Invalid value {0} for SSCP address"), m_CurrentDeviceAddress));
                        m_DeployParams.ContainsError = true;
                    }
                    // Null and empty credentials are treated alike.
                    if(string.IsNullOrEmpty(username))
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, itemIdPath, GT._("Empty username for device"));
                        m_DeployParams.ContainsError = true;
                    }
                    if(string.IsNullOrEmpty(password))
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, itemIdPath, GT._("Empty password for device"));
                        m_DeployParams.ContainsError = true;
                    }
                }
            }

            /// <summary>
            /// Deploy Sscp over TCP
            /// </summary>
            private ChannelSection[] DeploySscpTcp()
            {
                // Return object
                var channels = new List<ChannelSection>();

                // Endpoint-to-driver map handed to DeployCallbackDevice for every device of the
                // current channel.
                var endpoints = new Dictionary<EndPoint, DriverSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {
                    // One TCP channel section per channel, identified by the id the current
                    // channel id generator assigns to that channel.
                    var hwImageChannel = new TcpChannelSection(
                        m_DeployParams.Image,
                        7,
                        HwChannelIdGenerators.Current.Get(channel).ChannelId(channel));

                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        var errLedFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.ErrLed);

                        var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as SscpProtocol;

                        foreach (var device in m_StructuresContainer.Devices[channel])
                        {
                            var idPath = new[] {channel, device};
                            var sscpParams = DeviceProperties.DeviceParameters.Get(device) as SscpDeviceParameters;
                            // The callback gets the SSCP protocol object (null if the channel's
                            // protocol is another type) together with the Modbus telegram duration
                            // and pause property descriptors. Its result is kept only when it is
                            // an SscpTcpSection.
                            var deploySection = DeployCallbackDevice(protocol, ModbusProtocol.MaxTelegramDurationProperty, ModbusProtocol.PauseBetweenTelegramsProperty, hwImageChannel, endpoints, device) as SscpTcpSection;
                            if (deploySection != null)
                            {
                                var username = SscpDeviceParameters.UsernameProperty.Get(sscpParams);
                                var password = SscpDeviceParameters.PasswordProperty.Get(sscpParams);
                                // The address and proxy id copied here are whatever
                                // GetDeviceEndpoint last stored in the shared fields; that method
                                // is the only code shown that sets them.
                                deploySection.SlaveAddress = m_CurrentDeviceAddress;
                                deploySection.Username = username;
                                deploySection.Password = password;
                                deploySection.ProxyId = m_CurrentProxyId;
                            }
                        }
                    }
                    // Clearing per channel keeps devices on different channels from sharing an
                    // entry in the endpoint map.
                    endpoints.Clear();

                    // A channel is added even when it has no devices or when every device failed.
                    channels.Add(hwImageChannel);
                }

                return channels.ToArray();
            }

            /// <summary>
            /// Deploy Sscp over serial
            /// </summary>
            private ChannelSection[] DeploySscpSerial()
            {
                // Return object
                var channels = new List<ChannelSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {
                    var linkParams = (SerialLineLinkProtocol) ChannelProperties.LinkProtocol.Get(channel);
                    var portSettings = GetSerialPortParameters(m_DeployParams, channel);

                    var serialClaim = ControllerProperties.HwResources.Get(m_DeployParams.Controller);
                    // The port is claimed as a hardware resource keyed as "serial:" plus the port
                    // number, so a second channel on the same port fails the claim.
                    if (serialClaim.TryToAlloc(HwResourceType.SerialPort, $"serial:{portSettings.CommPortNumber}", new [] {m_DeployParams.Controller, channel}))
                    {
                        new SerialChannelSection(
                            m_DeployParams.Image,
                            4,
                            portSettings,
                            GetStringFNV1Hash32(channel.GetName()));

                        var errLedFqName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.ErrLed);

                        // After a successful port claim, each channel still ends in this error and
                        // is skipped, so the returned array contains no channels.
                        DeployTask.EmitError(m_DeployParams.Controller, null, GT._("Serial SSCP not available"));

                        m_DeployParams.ContainsError = true;
                        continue;
                    }
                    else
                    {
                        // Reached when the port was already claimed by another channel or item;
                        // the error path points at the controller and this channel.
                        DeployTask.EmitError(m_DeployParams.Controller, new [] {m_DeployParams.Controller, channel}, SH.Format(GT._("Port number {0} already used, please select other port"), portSettings.CommPortNumber));
                        m_DeployParams.ContainsError = true;
                    }
                }

                return channels.ToArray();
            }

            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == SerialLineLinkProtocol.Key)
                {
                    return DeploySscpSerial();
                }

                if (m_LinkProtocol == TcpLinkProtocol.Key)
                {
                    return DeploySscpTcp();
                }

                // Any link protocol other than serial or TCP yields null rather than an empty
                // array.
                return null;
            }

            /// <summary>
            /// Copies the group's registration flag, registered group id and changes-only flag into
            /// the image's group address; the channel's protocol is cast to SscpProtocol, so a
            /// channel with another protocol type throws here.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                var sscpGroupParameters = (SscpGroupParameters) DataPointProperties.GroupParameters.Get(group);

                var registerAsGroup = SscpGroupParameters.RegisterAsGroupProperty.Get(sscpGroupParameters);
                var registeredGroupId = SscpGroupParameters.RegisteredGroupIdProperty.Get(sscpGroupParameters);
                var readChangesOnly = SscpGroupParameters.ReadChangesOnlyProperty.Get(sscpGroupParameters);

                var protocol = (SscpProtocol) ChannelProperties.CommunicationProtocol.Get(channel);

                return new SscpGroupAddress(variableGroup, registerAsGroup, registeredGroupId, readChangesOnly);
            }

            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                // The variable's qualified name is built with offset 0. The SSCP offset and length
                // read below are passed to the address separately.
                var fqName = CreateVariableFqNameAndOffset(dataPoint, 0);                

                var dataPointParams = (SscpDataPointParameters) DataPointProperties.DataPointParameters.Get(dataPoint);

                var commUid = SscpDataPointParameters.CommUidProperty.Get(dataPointParams);
                var offset = SscpDataPointParameters.OffsetProperty.Get(dataPointParams);
                var length = SscpDataPointParameters.LengthProperty.Get(dataPointParams);

                var devPars = (SscpDeviceParameters) DeviceProperties.DeviceParameters.Get(device);

                var sourceController = SscpDeviceParameters.ControllerProperty.Get(devPars);
                if (sourceController != null && sourceController.Element != null)
                {
                    var controller = sourceController.Element;

                    var controllerName = device.GetName() + "." + dataPoint.GetName();

                    // The group type decides which side of the data point's binding supplies the
                    // user-mapped names. Write-only groups use the reverse names, read-only groups
                    // use the forward names, and any other type leaves them null.
                    var groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                    string[] userMappedFqName = null;

                    if (groupType == GroupTypeEnum.WriteOnly)
                    {
                        // Indexing Bindings assumes every data point reaching this branch has a
                        // binding entry.
                        userMappedFqName = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames; 
                    }

                    if (groupType == GroupTypeEnum.ReadOnly)
                    {
                        userMappedFqName = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                    }

                    // The address ties the communication uid, offset and length to the variable
                    // group and the mapped names.
                    var imageAddress = new SscpVariableAddress(
                        variableGroup,
                        fqName,
                        userMappedFqName,
                        commUid,
                        offset,
                        length);


                    // Save link to update all bindings
                    SscpDataPointParameters.DataPointForDeployProperty.Set(
                        dataPointParams, new Tuple<Item, VariableAddress>(controller, imageAddress));

                    // Check
                    var variablePath = SscpDataPointParameters.VariableProperty.Get(dataPointParams);
                    // A missing variable path or an empty escaped identifier is reported as an
                    // error, but the address built above is still returned.
                    if (variablePath == null || ((IIdentifier) variablePath.EnclosingGlobalOrSelfIdentifier).EscapedValue == "")
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new[] {device, channel, dataPoint}, GT._("Undefined source variable"));
                        m_DeployParams.ContainsError = true;
                    }

                    return imageAddress;
                }

                // Without a source controller no address is produced and no error is raised here;
                // GetDeviceEndpoint already reports that case for the device.
                return null;
            }
        }
	}
}
