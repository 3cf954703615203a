/*
 * Runs within the SetupImage deploy task for controllers whose platform uses the native internal
 * bus and adds one uPLC internal bus channel section to the image's real-time communications.
 * UPLCInternalBusDeploy.Deploy checks that at most one channel is enabled, builds the channel and
 * client driver sections, computes each device's initial register configuration through
 * InternalBusSetupImageHelpers, and then builds the variable groups. CreateVariableAddress reads
 * those stored configurations to choose each variable's hardware type and attaches the bound
 * variable names. Exceptions thrown inside the deploy are logged as traces and mark the deploy as
 * failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using static RALROVO.Core.Gettext.GT;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.UPLCInternalBus;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class SetupImage
    {
        internal class UPLCInternalBusDeploy : RealTimeChannelDeployHelper
        {
            /// <summary>
            /// Per-device register maps from CreateModuleInitialConfiguration, keyed by device
            /// item; Deploy fills them and CreateVariableAddress reads them.
            /// </summary>
            Dictionary<Item, Dictionary<int, Dictionary<byte, ushort>>> m_DeviceDefinitions = new Dictionary<Item, Dictionary<int, Dictionary<byte, ushort>>>();
            public UPLCInternalBusDeploy(DeployTaskParameters deployParams) : base(
                UPLCInternalBusLinkProtocol.Key, UPLCInternalBusProtocol.Key,
                deployParams)
            { }

            public override ChannelSection[] Deploy()
            {
                // Disabled channels are ignored; with more than one enabled, the error is emitted,
                // ContainsError is set and null is returned, while with none enabled an empty
                // array is returned.
                Item[] channels = m_StructuresContainer.Channels.Where(x => ItemProperties.EnabledProperty.Get(x)).ToArray();
                if (channels.Length > 1)
                {
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[0], GT._("Only one enabled uPLC Internal bus channel allowed for controller"));
                    m_DeployParams.ContainsError = true;
                    return null;
                }
                List<ChannelSection> sections = new List<ChannelSection>();
                foreach (Item cnl in channels)
                {
                    var linkProtocol = (UPLCInternalBusLinkProtocol)ChannelProperties.LinkProtocol.Get(cnl);
                    // The channel section is identified by GetStringFNV1Hash32 of the channel's
                    // name, so renaming the channel changes that identifier.
                    SharkPLC.ExecutableImage.Communications.Channels.UPLCInternalBusChannelSection channel = new SharkPLC.ExecutableImage.Communications.Channels.UPLCInternalBusChannelSection(m_DeployParams.Image, 1, GetStringFNV1Hash32(cnl.GetName()));
                    String clientDriverName = RealTimeChannelDeployHelper.GetChannelAttributeFullName(m_StructuresContainer.ChannelAttributes[cnl], DataPointAttributeRole.Common); // Is Full Name!!!
                    var communicationProtocol = (UPLCInternalBusProtocol)ChannelProperties.CommunicationProtocol.Get(cnl);
                    channel.ClientDriverSection = new SharkPLC.ExecutableImage.Communications.Drivers.Client.UPLCInternalBus.UPLCInternalBusSection(m_DeployParams.Image, clientDriverName, 1);


                    //Create Modules configuration
                    foreach (Item dev in m_StructuresContainer.Devices[cnl])
                    {
                        // Device configurations are stored before the variable groups are built;
                        // CreateVariableAddress falls back to Voltage10 for any device missing
                        // here, and Add throws on a device listed twice, which the catch in
                        // SetupUPLCInternalBus turns into a failed deploy.
                        Dictionary<int, Dictionary<byte, ushort>> moduleconfig = InternalBusSetupImageHelpers.CreateModuleInitialConfiguration(m_DeployParams.Controller, cnl, dev);
                        m_DeviceDefinitions.Add(dev, moduleconfig);
                    }
                    channel.ClientDriverSection.VariableGroups.AddRange(GetChannelVariableGroups(cnl, channel.ClientDriverSection));
                    sections.Add(channel);
                }
                return sections.ToArray();
            }

            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                var groupPars = (UPLCInternalBusGroupParameters)DataPointProperties.GroupParameters.Get(group);
                var devPars = (UPLCInternalBusDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                return new UPLCInternalBusGroupAddress(variableGroup);
            }

            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                FqNameAndOffset fqNameAndOffset = CreateVariableFqNameAndOffset(channel, device, dataPoint, 0);
                var variableParameters = (UPLCInternalBusDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);
                var msgType = UPLCInternalBusDataPointParameters.DataTypeProperty.Get(variableParameters);

                // The data point's element number is used as the register number and, combined
                // with the message type, as the lookup key into the device configuration.
                UInt16 register = UPLCInternalBusDataPointParameters.ElementNumberProperty.Get(variableParameters);

                UPLCInternalBusHwType ibType = UPLCInternalBusHwType.Voltage10;
                if (m_DeviceDefinitions.ContainsKey(device))
                {
                    // Looks up the device map under key register + (msgType << 8), e.g. register 3
                    // with message type 1 gives 259, and takes the word at register 0 as the
                    // hardware type; if either key is absent, Voltage10 is kept.
                    int index = register + ((byte)msgType << 8);
                    if (m_DeviceDefinitions[device].ContainsKey(index) && m_DeviceDefinitions[device][index].ContainsKey(0))
                    {
                        ibType = (UPLCInternalBusHwType)m_DeviceDefinitions[device][index][0];
                    }
                }

                var groupParameters = (UPLCInternalBusGroupParameters)DataPointProperties.GroupParameters.Get(group);
                GroupTypeEnum t = DataPointProperties.GroupTypeProperty.Get(dataPoint);
                String[] variableFullNames = null;
                // Write-only points take the reverse-mapped variable names and read-only points
                // the forward-mapped ones, other group types pass null, and First throws if the
                // data point has no binding.
                if (t == GroupTypeEnum.WriteOnly)
                {
                    variableFullNames = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.RevUserMappedVariableFqNames).First();
                }
                if (t == GroupTypeEnum.ReadOnly)
                {
                    variableFullNames = m_DeployParams.Bindings.Where(y => y.Key == dataPoint).Select(y => y.Value.FwdUserMappedVariableFqNames).First();
                }
                return new SharkPLC.ExecutableImage.Communications.Drivers.Client.UPLCInternalBus.UPLCInternalBusVariableAddress(variableGroup, 
                    fqNameAndOffset, variableFullNames, 
                    (byte)msgType, (byte)ibType, register);
            }
        }

        /// <summary>
        /// Registered as part of the SetupImage task under RecompileCode, at scheduler position
        /// 275.
        /// </summary>
        [TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true,
           parent: "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", schedulerPosition: 275)] 
        static void SetupUPLCInternalBus(DeployTaskParameters deployParams)
        {
            // Controllers on platforms registered through AddNonNativeInternalBusPlatform get
            // nothing from this step.
            if (!InternalBusSetupImageHelpers.IsNativeInternalBusPlatform(HwPlatformModel.PlatformsManager.Current.Get(deployParams.Controller)))
                return;

            try
            {
                UPLCInternalBusDeploy deployHelper = new UPLCInternalBusDeploy(deployParams);
                var sections = deployHelper.Deploy();
                var linkSection = deployParams.Image.RealTimePartitionCommunications;
                // A null result means Deploy has already reported the too-many-channels error.
                if (sections != null)
                {
                    linkSection.Channels.AddRange(sections);
                }

            }
            catch (RealTimeChannelSetupImageException ex)
            {
                // Both handlers log the message as a trace and set ContainsError; the more
                // specific setup exception is matched first.
                DeployTask.EmitTrace(deployParams.Controller, GT._("uPLCInternalBus deploy error: {0}"), ex.Message);
                deployParams.ContainsError = true;
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, GT._("uPLCInternalBus deploy unhandled exception: {0}"), ex.Message);
                deployParams.ContainsError = true;
            }
        }
    }
}
