/*
 * Builds the CAN server part of the executable image during deploy. SetupCanServer makes sure the
 * image has a server communication section. When the controller has an enabled CAN server channel,
 * it runs CanServerDeploy and appends the channel sections that come back. Deploy first calls
 * DeployCan, which creates a channel section, an endpoint and a CanServer driver for each channel
 * and maps each data-role device to its channel's driver. It then calls DeployFromMetaData, which
 * finds variables whose library metadata include this controller, resolves their assigned device
 * through that map, and adds device addresses and variable entries. Failures are reported through
 * deployParams.ContainsError, which is shared with the other deploy tasks.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Infrastructure.GlobalContext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Can;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server;
using RALROVO.SharkPLC.IDE.Definitions.CanServerModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Gettext;

using Image = RALROVO.SharkPLC.ImageParser.Image;
using Metadata = RALROVO.SharkPLC.IDE.Definitions.LibraryModel.Metadata;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static class SetupImage
    {
        [Task(@"RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, @"RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode",
            @"RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareMetadata")]
        static void SetupCanServer(BuildAndDeploy.DeployTaskParameters deployParams)
        {
            // If an earlier task has already flagged an error, the CAN server setup is skipped
            // entirely.
            if (deployParams.ContainsError) return;

            try
            {
                // An existing section is reused rather than replaced, so the added channels join
                // whatever it already holds.
                if (deployParams.Image.ServerCommunications == null)
                    deployParams.Image.ServerCommunications = new ServerCommunicationSection(deployParams.Image, 1);

                try
                {
                    // Deploy runs only if at least one "hw.server.channel" child uses the CAN
                    // server protocol and is enabled. Disabled CAN channels alone produce nothing.
                    if (deployParams.Controller.Children.WhereIsItem("hw.server.channel").Any(x => ChannelProperties.CommunicationProtocol.Get(x).Name == CanServerProtocol.Key.Name
                        && ItemProperties.EnabledProperty.Get(x)))
                    {
                        CanServerDeploy canServerDeploy = new CanServerDeploy(CanLinkProtocol.Key, CanServerProtocol.Key, deployParams);

                        deployParams.Image.ServerCommunications.AddChannels(canServerDeploy.Deploy());
                    }
                }    
                catch (RealTimeChannelSetupImageException ex)
                {
                    // Channel setup failures are reported as a user-visible error on the
                    // controller. Other exceptions, including the ArgumentException thrown for
                    // unsupported device types, reach the outer catch and are only traced. Both
                    // paths set ContainsError.
                    DeployTask.EmitError(deployParams.Controller, new[] { deployParams.Controller },
                        SH.Format(GT._("CAN server deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }       
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("CAN server deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

        internal class CanServerDeploy : ServerDeployHelper
        {
            /// <summary>
            /// Deploy compares this field with CanLinkProtocol.Key, and only that link protocol
            /// produces channel sections.
            /// </summary>
            readonly Protocol m_LinkProtocol;

            public CanServerDeploy(Protocol linkProtocol, Protocol communicationProtocol, BuildAndDeploy.DeployTaskParameters deployParams)
                : base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
            }
            /// <summary>
            /// Iterates the base class's channel container. Each channel gets its own
            /// CanChannelSection with one endpoint bound to a fresh CanServer driver. Only devices
            /// with the Data role are mapped to that driver, so variables assigned to devices with
            /// other roles are skipped later. Dictionary.Add throws if the same device item is
            /// listed under two channels.
            /// </summary>
            private void DeployCan(out List<ChannelSection> channelSections, out Dictionary<Item, DriverSection> devices)
            {
                channelSections = new List<ChannelSection>();
                devices = new Dictionary<Item, DriverSection>();

                foreach (Item channel in m_StructuresContainer.Channels)
                {
                    uint channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);
                    Protocol CanProtocol = ChannelProperties.LinkProtocol.Get(channel);
                    // The port number and bit rate come from the channel's link protocol item, not
                    // from the channel itself.
                    ushort canPortNumber = CanLinkProtocol.CanPortProperty.Get(CanProtocol);
                    CanPortBitRates bitrate = CanLinkProtocol.BitRateProperty.Get(CanProtocol);

                    RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels.CanChannelSection channelSection = new RALROVO.SharkPLC.ExecutableImage.Can.Communications.Channels.CanChannelSection(m_DeployParams.Image, 1, channelId);

                    // One driver section per channel is shared by the endpoint and by every data
                    // device on that channel.
                    CanServer canDrVar = new CanServer(m_DeployParams.Image, 1);

                    CanEndPoint ep = CreateCanEndpoint(m_DeployParams.Image, canPortNumber, bitrate, channelId, canDrVar);
                    channelSection.EndPoints.Add(ep);
                    // patch device
                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                        foreach (Item device in m_StructuresContainer.Devices[channel])
                            if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
                                devices.Add(device, canDrVar);

                    channelSections.Add(channelSection);
                }
            }
            static CanEndPoint CreateCanEndpoint(SharkExecutableImage image, ushort canPortNumber, CanPortBitRates bitRate, uint channelId, DriverSection driverSection)
            {
                CanEndPoint p = new CanEndPoint(image, channelId);
                p.DriverSection = driverSection;

                p.CanPortParameters = new CanPortParameters(canPortNumber, bitRate);

                return p;

            }
            /// <summary>
            /// Deduplicates device addresses within a driver section. If an equal address, as
            /// decided by Equals, is already registered, that instance is returned. This way,
            /// variables from several data points on the same device accumulate in one address's
            /// Variables list.
            /// </summary>
            CanDeviceAddress GetDevice(ServerDriverSection srvDrvSec, Item device)
            {
                CanDeviceParameters deviceParameters = (CanDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                CanDeviceAddress addr = GetAddress(m_DeployParams.Image, deviceParameters);

                CanDeviceAddress da = srvDrvSec.Devices.FirstOrDefault(x => x.Equals(addr)) as CanDeviceAddress;
                if (da != null)
                    return da;

                srvDrvSec.Devices.Add(addr);

                return addr;
            }
                       

            /// <summary>
            /// Builds the address from the device parameters' type, mode and data length, with
            /// address parameters initially null. The switch below then fills them from the FenteVo
            /// source, destination and module values.
            /// </summary>
            static CanDeviceAddress GetAddress(SharkExecutableImage image, CanDeviceParameters deviceParameters)
            {
                CanDeviceAddress addr = new CanDeviceAddress(image, 
                        CanDeviceParameters.DeviceType.Get(deviceParameters),
                        CanDeviceParameters.DeviceMode.Get(deviceParameters),
                        CanDeviceParameters.DataLength.Get(deviceParameters),
                        null);

                // Only FenteVo devices are supported. Any other type throws ArgumentException, which
                // ends up in the unhandled-exception trace of SetupCanServer.
                switch (addr.CanDeviceType)
                {
                    case CanDeviceType.FenteVoCan:
                        addr.AddressParameters = new FenteVoCanAddressParameters(image)
                        {
                            DestinationAddress = CanDeviceParameters.FenteVo_DestinationAddr.Get(deviceParameters),
                            SourceAddress = CanDeviceParameters.FenteVo_SourceAddr.Get(deviceParameters),
                            Module = CanDeviceParameters.FenteVo_Module.Get(deviceParameters),
                        };
                        break;
                    default:
                        throw new ArgumentException($"Invalid device type {addr.CanDeviceType}");
                }

                return addr;
            }

            /// <summary>
            /// Scans every "project" item in the "codeproj" lookup and flattens each project's
            /// metadata entries. It keeps entries whose IncludePlcInCanServer contains a reference
            /// whose Element is this deploy's controller; a null array counts as not included. It
            /// then yields the elements of targets that are variable model references. Those
            /// elements can be null, which DeployFromMetaData skips.
            /// </summary>
            private IEnumerable<VariableModel> GetVarModelsFromMetadata()
            {
                var projs = LookupManager.GlobalLookup["codeproj"].WhereIsItem("project").OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>();

                return projs.Select(p => p.Get(LibraryModel.MetadataProperties.Metadata)).
                    SelectMany(m => m).
                    Where(v => {
                        ItemReference[] ifnr = v.Value.GetSafe(MetadataPropertiesCan.IncludePlcInCanServer);
                        if (ifnr != null)
                            for (int i = 0; i < ifnr.Length; i++)
                                if (ifnr[i].Element == m_DeployParams.Controller)
                                    return true;

                        return false;
                    }).
                    Select(s => s.Value.Target).OfType<VariableModelReference>().Select(r => r.Element);
            }
            /// <summary>
            /// Walks DerivedType chains down to the underlying type. For example, a type derived
            /// from INT resolves to Int, which maps to S2. The resolved type is used only for
            /// validation. An undefined type emits an error but still produces a variable entry,
            /// and ContainsError is not set here.
            /// </summary>
            private ServerVariableVM GetVariableAddress(VariableModel varModel, IDictionary<CompilationModel.SectionMapKey, ProgramPartSection> sectionMap, Metadata dpMetadata, CanDeviceType canDeviceType, RALROVO.ApplicationModel.Infrastructure.Document.Item device, RALROVO.ApplicationModel.Infrastructure.Document.Item channel)
            {
                var varOrder = dpMetadata.GetSafe(MetadataPropertiesCan.CanVariableOrder);
                var varKind = dpMetadata.GetSafe(MetadataPropertiesCan.CanVariableKind);

                LibraryElement baseType = varModel.Type;
                // Find base type
                while (baseType is DerivedType)
                    baseType = (baseType as DerivedType).BaseType;

                BuiltInTypeVmUids vmType = GetVmUidType(baseType);

                if (vmType == BuiltInTypeVmUids.Undefined)
                    DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device }, SH.Format(GT._("Invalid ST type of variable '{0}'. Only communication object compatible type allowed."), varModel.VariableFullNameEscaped));

                uint offset;
                uint length;
                bool enabled;
                // The offset and length locate the variable's storage in the compiled program
                // through the controller's section map; the entry is built from them.
                varModel.GetOffsetAndLength(sectionMap, out enabled, out offset, out length);
                 
                ServerVariableVM vm = new ServerVariableVM(m_DeployParams.Image, new FqNameAndOffset(varModel.VariableFullNameEscaped, offset), length, varModel.Type.FullNameIdentifier.EscapedValue);
                // NoneTransform attaches a no-op transform to the entry.
                vm.Transform = new NoneTransform(m_DeployParams.Image);

                switch (canDeviceType)
                {
                    case CanDeviceType.FenteVoCan:
                        vm.Address = new FenteVoCanVariableAddress(m_DeployParams.Image, varOrder, varKind);
                        break;
                    default:
                        throw new ArgumentException($"Invalid device type '{canDeviceType}'");
                }

                return vm;
            }
            /// <summary>
            /// Only elementary types map to a VM type. Bool, Byte and Word map to Bit; Int and Uint
            /// map to S2; Usint maps to U1; Real maps to R4; Lreal maps to R8. Any other elementary
            /// kind, and any non-elementary type such as a structure, yields Undefined.
            /// </summary>
            private BuiltInTypeVmUids GetVmUidType(RALROVO.SharkPLC.Compiler.STLib.LibraryElement variableType)
            {
                BuiltInTypeVmUids x = BuiltInTypeVmUids.Undefined;
                // fill type
                if (variableType is ElementaryType)
                    switch ((variableType as ElementaryType).Type)
                    {
                        case ElementaryType.Kind.Bool:  x = BuiltInTypeVmUids.Bit; break;
                        case ElementaryType.Kind.Byte:  x = BuiltInTypeVmUids.Bit; break;
                        case ElementaryType.Kind.Int:   x = BuiltInTypeVmUids.S2; break;
                        case ElementaryType.Kind.Usint: x = BuiltInTypeVmUids.U1; break;
                        case ElementaryType.Kind.Real:  x = BuiltInTypeVmUids.R4; break;
                        case ElementaryType.Kind.Word:  x = BuiltInTypeVmUids.Bit; break;
                        case ElementaryType.Kind.Uint:  x = BuiltInTypeVmUids.S2; break;
                        case ElementaryType.Kind.Lreal: x = BuiltInTypeVmUids.R8; break;
                        default: x = BuiltInTypeVmUids.Undefined; break;
                    }
                return x;
            }
            #region New CAN Deploy from metadata
            /// <summary>
            /// Uses the position of this controller in IncludePlcInCanServer to pick the device
            /// from CanAssignedDevice. Example: Include = [A, B] and Assigned = [d1, d2]. Deploying
            /// controller B gives index 1 and device d2. If Assigned held only [d1], index 1 would
            /// be out of range and ContainsError would be set. The lookup uses Array.IndexOf on the
            /// controller's GetRef(), so it relies on ItemReference equality, whereas
            /// GetVarModelsFromMetadata compared Element directly.
            /// </summary>
            private void DeployFromMetaData(Dictionary<Item, DriverSection> devices)
            {
                // get list of all variables added to communication to our 
                var varModels = GetVarModelsFromMetadata();

                foreach (VariableModel varModel in varModels)
                {
                    if (varModel == null)
                        continue;

                    // get metadata for variable - contain ref for device and channel and defined address etc.
                    Metadata dpMetadata = varModel.GetRef().GetMetadata();

                    // get index of IE from metadata
                    int interfaceKey = Array.IndexOf<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference>(dpMetadata.Get(MetadataPropertiesCan.IncludePlcInCanServer), m_DeployParams.Controller.GetRef());
                    if (interfaceKey > -1)  // metadata is ok?
                    {
                        RALROVO.SharkPLC.IDE.Definitions.SolutionModel.ItemReference[] canAssignedDevices = dpMetadata.Get(MetadataPropertiesCan.CanAssignedDevice);
                        if (interfaceKey < canAssignedDevices.Length)     //- is user shrinked previously assigned devices?
                        {
                            Item device = canAssignedDevices[interfaceKey].Element;
                            // The parent channel is used only to attach any type error to both the
                            // channel and the device.
                            Item channel = device.Parent as Item;

                            DriverSection drSection;
                            // get ds by device model
                            if (devices.TryGetValue(device, out drSection))
                                if (drSection is RALROVO.SharkPLC.ExecutableImage.ServerDriverSection)
                                {
                                    ServerDriverSection drVarSection = drSection as ServerDriverSection;

                                    // add devices to driver - CAN doesnt have separated bydevice addresses
                                    CanDeviceAddress da = GetDevice(drVarSection, device);
                                    if (da != null)
                                    {
                                        // add variable address

                                        ServerVariableVM derivedVarModel = GetVariableAddress(varModel, CompilationModel.CompilationProperties.SectionMapProperty.Get(m_DeployParams.Controller), dpMetadata, da.CanDeviceType, device, channel);
                                        da.Variables.Add(derivedVarModel);
                                    }
                                }
                        }
                        else
                            m_DeployParams.ContainsError = true;    // can't deploy
                    }
                    else
                        m_DeployParams.ContainsError = true;    // metadata is bad
                }
            }
            #endregion

            /// <summary>
            /// DeployCan must run first, because DeployFromMetaData needs its device-to-driver map.
            /// For any other link protocol this returns null, and that result is what
            /// SetupCanServer passes to AddChannels.
            /// </summary>
            public override ChannelSection[] Deploy()
            {
                if (m_LinkProtocol == CanLinkProtocol.Key)
                {
                    List<ChannelSection> channelSections;
                    Dictionary<Item, DriverSection> devices; 

                    DeployCan(out channelSections, out devices);        // only generate placeholders for objects

                    DeployFromMetaData(devices);                    // final address generator

                    return channelSections.ToArray();
                }
                return null;
            }

            #region ServerDeployHelper implementation
            /// <summary>
            /// These base-class hooks return null or do nothing. The overridden Deploy builds
            /// addresses through DeployFromMetaData and does not call them.
            /// </summary>
            protected override ServerVariableBase CreateVariableAddress(Item datapoint, Item device, Item channel)
            {
                return null;
            }
            protected override ServerDeviceAddress CreateDeviceAddress(Item device, Item channel, ServerVariableBase[] variableAddress)
            {
                return null;
            }

            protected override void CheckForOverlappingAddresses(ServerDeviceAddress deviceAddress, Item channel, List<ServerVariableBase> variableAddresses)
            {
            }
            #endregion
        }
    }
}
