/*
 * Adds IEC 62056-21 channels to the controller image as a deploy task step. For each channel, it
 * reserves the COM port as a controller hardware resource and builds a serial channel section
 * holding an IEC driver section with the channel's read and byte timeouts. It then checks how many
 * data devices lack an address and attaches the channel's variable groups. Group and variable
 * addresses come from this helper's overrides of CreateGroupAddress and CreateVariableAddress.
 * Errors are reported through DeployTask and recorded in ContainsError rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Iec62056;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// Generate image for controller deployment.
    /// </summary>
    static class SetupImage
    {
        [Task( "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode" )]
        static void SetupIec6205621( DeployTaskParameters deployParams )
        {
            try
            {
                // Channels are appended to the image only if Deploy returns. An exception from
                // Deploy leaves the image's channel list unchanged and is turned into a trace
                // below.
                var i = new Iec6205621Deploy( deployParams );
                deployParams.Image.RealTimePartitionCommunications.Channels.AddRange( i.Deploy() );
            }
            catch(RealTimeChannelSetupImageException ex)
            {
                // A RealTimeChannelSetupImageException is reported with its message as a trace and
                // marks the deployment as failed instead of propagating.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("IEC 62056-21 deploy error: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
            catch(Exception ex)
            {
                // Any other exception, including an InvalidCastException from the parameter casts
                // in Deploy, is caught here and is likewise only traced and flagged.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("M-Bus deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

        internal class Iec6205621Deploy : RealTimeChannelDeployHelper
        {
            public Iec6205621Deploy(DeployTaskParameters deployParams)
                : base(SerialLineLinkProtocol.Key, Iec6205621Protocol.Key, deployParams)
            { }

            override public ChannelSection[] Deploy()
            {
                // Collects one section per channel whose port could be reserved; channels whose
                // port is already taken contribute nothing.
                List <ChannelSection> Channels = new List<ChannelSection> ();
                foreach(var channel in m_StructuresContainer.Channels)
                {
                    var linkProtocol = (SerialLineLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
                    var serialParameters = GetSerialPortParameters ( m_DeployParams, channel );
                    // The resource key is "serial:" plus the port number, so port 3 gives
                    // "serial:3". A second channel on the same port fails to allocate and takes
                    // the else branch.
                    if ( ControllerProperties.HwResources.Get ( m_DeployParams.Controller ).TryToAlloc ( HwResourceType.SerialPort, "serial:" + serialParameters.CommPortNumber, m_DeployParams.Controller, channel ) )
                    {
                        // Identifies the channel by GetStringFNV1Hash32 of its name, together with
                        // the serial parameters read above.
                        var IecChannel = new SerialChannelSection(base.m_DeployParams.Image, Hw.Base.DeployDefinitions.ExecutableImageRealTimeSerialChannelSectionVersion, serialParameters, GetStringFNV1Hash32(channel.GetName()) );
                        // The channel's Error and PriorityRefresh attribute names are handed to
                        // the driver section as its object system name and its state memory
                        // address path.
                        var controllerDriverObSysName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        var controllerDriverStateObMemAddrPath = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);
                        // Timeouts come from the channel's protocol object, cast to
                        // Iec6205621Protocol. If they were never set, they fall back to the
                        // definition defaults of 1000 ms and 100 ms.
                        var editableChannelParameters = (Iec6205621Protocol)(ChannelProperties.CommunicationProtocol.Get(channel));
                        var readTimeout = Iec6205621Protocol.ReadTimeoutMsProperty.Get(editableChannelParameters);
                        var byteTimeout = Iec6205621Protocol.ByteTimeoutMsProperty.Get ( editableChannelParameters );
                        IecChannel.ClientDriverSection = new Iec6205621Section
                            (
                             base.m_DeployParams.Image,
                             controllerDriverObSysName,
                             controllerDriverStateObMemAddrPath,
                             DeployDefinitionsInt.ExecutableImageIec6205621Version,
                             readTimeout,
                             byteTimeout
                            );

                        // The list starts with the channel itself, so its count is one more than
                        // the number of addressless data devices. This also puts the channel among
                        // the items passed to the warning or error.
                        var devices = new List<Item>();
                        devices.Add(channel);
                        foreach(var device in m_StructuresContainer.Devices[channel])
                        {
                            var deviceParameters = (Iec6205621DeviceParameters)(DeviceProperties.DeviceParameters).Get(device);
                            var deviceRole = (DeviceRole)(DeviceProperties.DeviceRoleProperty.Get(device));
                            // Only devices in the Data role are checked; devices in other roles
                            // are not counted even when their address is empty.
                            if ( deviceRole == DeviceRole.Data)
                            {
                                var address = Iec6205621DeviceParameters.AddressProperty.Get(deviceParameters);
                                if (address == "" || address == null)
                                    devices.Add(device);
                            }
                        }
                        // With no addressless data device the count is 1 and nothing is emitted.
                        // With one such device the count is 2 and a warning is emitted. With two
                        // or more the count is 3 or more, an error is emitted and ContainsError is
                        // set.
                        if(devices.Count > 1)
                        {
                            if(devices.Count > 2)
                            {
                                DeployTask.EmitError(m_DeployParams.Controller, devices.ToArray(), GT._("Found multiple devices with empty address"));
                                m_DeployParams.ContainsError = true;
                            }
                            else
                            {
                                DeployTask.EmitWarning(m_DeployParams.Controller, devices.ToArray(), GT._("Found device with empty address"));
                            }
                        }

                        // Built after the driver section exists because that section is passed to
                        // GetChannelVariableGroups.
                        var variableGroups = GetChannelVariableGroups(channel, IecChannel.ClientDriverSection);
                        IecChannel.ClientDriverSection.AddVariableGroups(variableGroups);

                        Channels.Add (IecChannel);

                    }
                    else
                    {
                        // The error references both the controller and the channel, and
                        // ContainsError is set. The loop still continues, so every channel is
                        // checked in one run.
                        DeployTask.EmitError ( m_DeployParams.Controller, new Item[] { m_DeployParams.Controller, channel }, SH.Format( GT._("Port number {0} already used, please select other port"), serialParameters.CommPortNumber ) );
                        m_DeployParams.ContainsError = true;
                    }
                }
                return Channels.ToArray();
            }

            protected override GroupAddress CreateGroupAddress ( Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints )
            {
                var groupParameters = (IEC6205621GroupParameters)(DataPointProperties.GroupParameters).Get(group);
                var deviceParameters = (Iec6205621DeviceParameters)(DeviceProperties.DeviceParameters).Get(device);
                var identification = Iec6205621DeviceParameters.AddressProperty.Get(deviceParameters);
                var baudRate = Iec6205621DeviceParameters.BaudRateProperty.Get(deviceParameters);

                // A null address becomes an empty string, and the baud rate enum is cast to uint,
                // passing the numeric value of its member.
                return new Iec6205621GroupAddress(variableGroup, identification ?? "", (uint)baudRate);
            }

            protected override VariableAddress CreateVariableAddress ( Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup )
            {
                var variableFqNameAndOffset = CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);
                var dataPointParameter = (IEC6205621DataPointParameters)(DataPointProperties.DataPointParameters).Get(dataPoint);
                var groupParameters = (IEC6205621GroupParameters)(DataPointProperties.GroupParameters).Get(group);
                var groupType = (GroupTypeEnum)(DataPointProperties.GroupTypeProperty.Get(dataPoint));

                string[] variableFqName = null;
                // Write-only (aggregator) groups use the reverse mapped names and read-only
                // (disgregator) groups the forward ones; other group types leave the names null.
                if (groupType == GroupTypeEnum.WriteOnly)
                    variableFqName = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                if (groupType == GroupTypeEnum.ReadOnly)
                    variableFqName = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;

                var valueAddress = IEC6205621DataPointParameters.ValueAddress.Get( dataPointParameter );
                var valueOrder = IEC6205621DataPointParameters.ValueOrder.Get(dataPointParameter);
                var type = DataPointProperties.TypeProperty.Get(dataPoint);
                var arrayLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);
                var variableType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                // Array length is passed only when the comm value type is Array; any other value
                // type gets 0, even when the data point has an array length set.
                var typeParameters = VmHelpers.GetElementaryTypeParameters( type, variableType == IOBinaryParsingBaseParameters.VariableType.Array ? arrayLength : 0 );
                
                // Passes the data point's value address and value order, which default to an empty
                // string and 0 when never set.
                return new Iec6205621VariableAddress(variableGroup, variableFqNameAndOffset, variableFqName, typeParameters, valueAddress, valueOrder);
            }
        }
    }
}
