/*
 * Adds SmaNet serial channels to the real-time communications of the image being deployed.
 * SetupSmaNet creates a SmaNetDeploy, whose Deploy method walks the channels held by its base
 * helper. For each channel it reserves the serial port, builds a serial channel section with a
 * SmaNet client driver section, and attaches variable groups sorted by data offset.
 * CreateGroupAddress and CreateVariableAddress override the base helper's factories, turning group
 * and data-point items into SmaNet addresses. Problems are reported through DeployTask and
 * recorded in ContainsError instead of being thrown out of the deploy step.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.CodeDom;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;
using static RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SmaNet.SmaNetVariableAddress;
using static RALROVO.SharkPLC.ExecutableImage.IOBinaryParsingBaseParameters;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.Core.Gettext;
    using System;
    using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure;




    static class SetupImage
    {


        /// <summary>
        /// Deploy step that appends the SmaNet channel sections to the image. Failures are reported
        /// and flagged on deployParams.ContainsError rather than passed to the caller.
        /// </summary>
        [TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 185)]
        static void SetupSmaNet(DeployTaskParameters deployParams)
        {
            try
            {
                // The inner handler deals with channel-setup exceptions, which may name the items
                // involved. The outer handler catches every other exception, including any thrown
                // while the inner handler is reporting.
                try
                {
                    var smaNetDeploy = new SmaNetDeploy(deployParams);
                    // Deploy finishes building the whole array before AddChannels runs. If it
                    // throws, none of this step's channels reach the image.
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(smaNetDeploy.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // When the exception names items, the error is attached to them. Otherwise
                    // only a trace line with the message is written.
                    if (ex.Items != null)
                        DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
                    else
                        DeployTask.EmitTrace(deployParams.Controller, GT._("SmaNet deploy error: {0}"), ex.Message);

                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, GT._("SmaNet deploy unhandled exception: {0}"), ex.Message);
                deployParams.ContainsError = true;
            }
        }

        internal class SmaNetDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Passes the serial-line link protocol key and the SmaNet protocol key to the base
            /// helper. The base helper supplies m_StructuresContainer and m_DeployParams, which are
            /// used below.
            /// </summary>
            public SmaNetDeploy(DeployTaskParameters deployParams) : base(SerialLineLinkProtocol.Key, SmaNetProtocol.Key, deployParams) { }

            public override ChannelSection[] Deploy()
            {
                var returnValue = new List<ChannelSection>();

                foreach (var channel in m_StructuresContainer.Channels)
                {
                    var protocol = (SerialLineLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);


                    var serialParameters = GetSerialPortParameters(m_DeployParams, channel);

                    // The resource key combines the prefix with the port number, so port 3 becomes
                    // "serial:3". A second channel asking for the same key fails TryToAlloc; it is
                    // reported and skipped, and the remaining channels are still processed.
                    var serialPort = $"serial:{serialParameters.CommPortNumber}";
                    if (!ControllerProperties.HwResources.Get(m_DeployParams.Controller).TryToAlloc(HwResourceType.SerialPort, serialPort, m_DeployParams.Controller, channel))
                    {
                        DeployTask.EmitError(m_DeployParams.Controller, new Item[] { m_DeployParams.Controller, channel }, SH.Format(GT._("Port number {0} already used, please select other port"), serialParameters.CommPortNumber));
                        m_DeployParams.ContainsError = true;
                        continue;
                    }

                    // The section is tagged with the 32-bit FNV-1 hash of the channel's name.
                    var image = new SerialChannelSection(m_DeployParams.Image, 2ul, serialParameters, RealTimeChannelDeployHelper.GetStringFNV1Hash32(channel.GetName()));

                    // The names of the channel's Error and PriorityRefresh attribute variables are
                    // passed to SmaNetSection in that order as its two offset names.
                    string dataOffsetFQName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                    string timeOffsetFQName = GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                    var client = (SmaNetProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

                    // The driver section must be assigned before the groups are collected, because
                    // GetChannelVariableGroups receives it.
                    image.ClientDriverSection = new SmaNetSection(
                                m_DeployParams.Image,
                                dataOffsetFQName,
                                timeOffsetFQName,
                                1ul);

                    var varGroups = GetChannelVariableGroups(channel, image.ClientDriverSection);
                    {
                        foreach (VariableGroup varGroup in varGroups)
                        {
                            // Orders the variables in each group by ascending DataOffset, so
                            // offsets 12, 4, 8 become 4, 8, 12. The casts assume every address in
                            // the group is a SmaNetVariableAddress.
                            varGroup.SortVariables(delegate (VariableAddress x, VariableAddress y)
                            {
                                SmaNetVariableAddress xVariableAddress = (SmaNetVariableAddress)x;
                                SmaNetVariableAddress yVariableAddress = (SmaNetVariableAddress)y;

                                ushort xOffset = xVariableAddress.BaseParameters.DataOffset;
                                ushort yOffset = yVariableAddress.BaseParameters.DataOffset;

                                return xOffset.CompareTo(yOffset);
                            });
                        }

                        ((SmaNetSection)image.ClientDriverSection).AddVariableGroups(varGroups);
                    }

                    // Channels skipped because of a port conflict never reach this point, so they
                    // produce no section.
                    returnValue.Add(image);
                }

                return returnValue.ToArray();
            }

            /// <summary>
            /// Reads the device address and serial number from the device's parameters. It reads
            /// channel type, channel index and write PQ type from the group's parameters.
            /// </summary>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                var groupParameters = (SmaNetGroupParameters)DataPointProperties.GroupParameters.Get(group);
                var channelType = SmaNetGroupParameters.ChannelTypeProperty.Get(groupParameters);
                var channelIndex = SmaNetGroupParameters.ChannelIndexProperty.Get(groupParameters);
                var writePQ = SmaNetGroupParameters.WritePQType.Get(groupParameters);
                // Combines the SPECSPEC operation-class key with the write PQ type by bitwise OR.
                // The PQ value is cast to byte first, so only its low eight bits can reach the
                // resulting ushort.
                var channelConfig = (ushort)((int)SmaNetProtocol.SmaNetOperationClassConfigKey.SPECSPEC | (byte)writePQ);

                var deviceParameters = (SmaNetDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                var deviceAddress = SmaNetDeviceParameters.DeviceAddress.Get(deviceParameters);
                var serialNumber = SmaNetDeviceParameters.SerialNumber.Get(deviceParameters);




                return new SmaNetGroupAddress(
                                    variableGroup,
                                    deviceAddress,
                                    serialNumber,
                                    channelType,
                                    channelIndex,
                                    channelConfig);
            }

            /// <summary>
            /// Builds one data point's address from its data offset and its byte size. It adds the
            /// user variable names bound to the data point, chosen by group type.
            /// </summary>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                var fqNameAndOffset = CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);
                var sparameters = (SmaNetDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                var gparameters = (SmaNetGroupParameters)DataPointProperties.GroupParameters.Get(group);
                var groupType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                // Stays null for any group type other than ReadOnly or WriteOnly. ReadOnly points
                // take the reverse-mapped names and WriteOnly points take the forward-mapped
                // names.
                string[] revUserMappedVariableFqName = null;
                // The indexer throws when no binding refers to this data point, and the outer
                // handler turns that into a deploy error.
                if (groupType == GroupTypeEnum.ReadOnly)
                    revUserMappedVariableFqName = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                if (groupType == GroupTypeEnum.WriteOnly)
                    revUserMappedVariableFqName = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;



                var bdataOffset = SmaNetDataPointParameters.DataOffsetProperty.Get(sparameters);

                Boolean BDebugRWOperations = false;
                //Size of primitive type byte length constant definition
                ushort typeSize = (ushort)(RALROVO.SharkPLC.Compiler.Backend.BackendHelpers.GetTypeSize(DataPointProperties.TypeProperty.Get(dataPoint).Element as ElementaryType) / 8);
                if (typeSize == 0)
                    typeSize = 1;


                VariableType vtyp = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.CommValueTypeProperty.Get(dataPoint);

                var MultiByteBaseParameters = new IOBinaryParsingBaseParameters(
                    vtyp,
                    bdataOffset,
                    0, //Not relevant in this context
                    typeSize,
                    0, //Not relevant in this context
                    BDebugRWOperations);

                // For a MultiByteLen of 4 the array becomes {3, 2, 1, 0}.
                byte[] BOffset_ToCompose_DataLength = new byte[MultiByteBaseParameters.MultiByteLen];

                for (int LCurrent_Byte_Index = 0; LCurrent_Byte_Index < MultiByteBaseParameters.MultiByteLen; LCurrent_Byte_Index++)
                {
                    //This order lower first because you have to left shift values in the code
                    BOffset_ToCompose_DataLength[LCurrent_Byte_Index] = (byte)(MultiByteBaseParameters.MultiByteLen - 1 - LCurrent_Byte_Index);
                }


                // For a length of zero the loop above does nothing and the array is empty. The
                // error is recorded, but the address is still built and returned.
                if (MultiByteBaseParameters.MultiByteLen <= 0)
                {
                    m_DeployParams.ContainsError = true;
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { device, channel, dataPoint }, SH.Format("MultiByteLength have to be greater than zero"));
                }


                return new SmaNetVariableAddress(
                                                variableGroup,
                                                fqNameAndOffset,
                                                revUserMappedVariableFqName,
                                                MultiByteBaseParameters,
                                                BOffset_ToCompose_DataLength);
            }
        }
    }
}
