/*
 * Builds the text-parser communication part of the executable image from the configured channels,
 * devices, groups and data points, and skips all of it when an earlier deploy step has already
 * flagged an error. SetupFileIO runs two passes, each with a fresh TextParserDeploy: DeployWeb for
 * TCP link channels and DeployLocal for file link channels. Each pass adds its real-time and
 * integration channel sections to the image. Within a pass, each device gets empty regex, XPath
 * and JPath formula lists. While the device's variable groups are built, the CreateGroupAddress
 * and CreateVariableAddress overrides fill these lists and the data point identifier maps, and the
 * lists are then copied onto the device's driver section. Configuration problems are reported
 * through DeployTask and set ContainsError instead of stopping the deploy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class SetupImageTextParser
    {
        /// <summary>
        /// Each pass has its own try block, so a RealTimeChannelSetupImageException in the web pass
        /// is reported and the local pass still runs. Any other exception leaves both passes and is
        /// only emitted as a trace by the outer handler.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 652)]
        private static void SetupFileIO(DeployTaskParameters deployParams)
        {
            // An earlier failure skips this task completely, so no text-parser channels are added
            // to the image.
            if (deployParams.ContainsError) { return; }
            try
            {
                try
                {
                    var textParserDeploy = new TextParserDeploy(TcpLinkProtocol.Key, TextParserProtocol.Key, deployParams);
                    List<TcpChannelSection> realTimeChannels;
                    List<ChannelSection> integrationChannels;

                    // Both lists are filled by DeployWeb and reach the image only if it returns
                    // without throwing.
                    textParserDeploy.DeployWeb(out realTimeChannels, out integrationChannels);

                    deployParams.Image.RealTimePartitionCommunications.AddChannels(realTimeChannels);
                    deployParams.Image.IntegrationPartitionCommunications.AddChannels(integrationChannels);
                }
                catch (RealTimeChannelSetupImageException rtEx)
                {
                    // The exception carries the items to pin the error to. Setting ContainsError
                    // lets later tasks see that the deploy failed.
                    DeployTask.EmitError(deployParams.Controller, rtEx.Items, rtEx.Message);
                    deployParams.ContainsError = true;
                }

                try
                {
                    // The second pass uses a new instance, so its blob keys, group processors and
                    // identifier maps start empty and nothing carries over from the web pass.
                    var textParserDeploy = new TextParserDeploy(FileLinkProtocol.Key, TextParserProtocol.Key, deployParams);
                    List<TcpChannelSection> realTimeChannels;
                    List<ChannelSection> integrationChannels;

                    textParserDeploy.DeployLocal(out realTimeChannels, out integrationChannels);

                    deployParams.Image.RealTimePartitionCommunications.AddChannels(realTimeChannels);
                    deployParams.Image.IntegrationPartitionCommunications.AddChannels(integrationChannels);
                }
                catch (RealTimeChannelSetupImageException rtEx)
                {
                    DeployTask.EmitError(deployParams.Controller, rtEx.Items, rtEx.Message);
                    deployParams.ContainsError = true;
                }                
            }
            catch (Exception ex)
            {
                // This also catches NotImplementedException from DriverFactory,
                // InvalidOperationException from Deploy and the plain Exception thrown for an
                // unknown evaluator type. If one of these is thrown in the web pass, the local
                // pass never runs.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("TextParser deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }

        /// <summary>
        /// Client driver for polled integration devices accessed by HTTP or File.
        /// </summary>
        internal class TextParserDeploy : RealTimeChannelDeployHelper
        {
            // the accumulated input parsers
            private List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex.RegexDefinition> m_RegexParsers;
            /// <summary>
            /// XPath formulas for the current device. A group's FormulaId is an index into this
            /// list. The list is recreated for each device in both deploy methods.
            /// </summary>
            private List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath.XPathDefinition> m_XPathParsers;
            /// <summary>
            /// JPath formulas for the current device, indexed and reset the same way as the XPath
            /// list.
            /// </summary>
            private List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath.JPathDefinition> m_JPathParsers;

            /// <summary>
            /// Used to choose between the web driver section and web group addresses (TCP link) and
            /// the plain text-parser group address (any other link).
            /// </summary>
            private Protocol m_LinkProtocol;
            /// <summary>
            /// Holds the data point identifiers for the group being built. It is cleared at the
            /// start of every CreateGroupAddress call and filled through DeployAdapter while a
            /// processor template is deployed. CreateGroupAddress and CreateVariableAddress read it
            /// to find each data point's identifier.
            /// </summary>
            private Dictionary<Item, ushort> m_DataPointToIdentifierMap;
            /// <summary>
            /// Records the processor built for each processor-template group. Dictionary.Add throws
            /// if the same parameters object is added a second time.
            /// </summary>
            private Dictionary<GroupParameters, IMessageProcessor> m_GroupToProcessorMap;
            /// <summary>
            /// Holds the 1-based pairing key of each group that some other group on the current
            /// device names as its master. It is rebuilt per device only in DeployWeb and read only
            /// for web group addresses.
            /// </summary>
            private Dictionary<Item, byte> m_GroupPairings;

            // Maps a blob key to its 1-based identifier.
            private Dictionary<string, int> m_KeyToIdentifierMap;

            // Emits a warning/error pinned to the item together with its owning device and channel.
            private void EmitDeviceItemWarning(Item item, string message)
            {
                // The items are passed from channel to device to the item itself, so the
                // diagnostic carries the full path down to the item.
                var device = item.ParentsFirstOrDefault("device");
                var channel = device.ParentsFirstOrDefault("channel");
                DeployTask.EmitWarning(m_DeployParams.Controller, new Item[] { channel, device, item }, message);
            }

            /// <summary>
            /// Same as the warning variant, but it also sets ContainsError so the deploy is marked
            /// as failed.
            /// </summary>
            private void EmitDeviceItemError(Item item, string message)
            {
                var device = item.ParentsFirstOrDefault("device");
                var channel = device.ParentsFirstOrDefault("channel");
                DeployTask.EmitError(m_DeployParams.Controller, new Item[] { channel, device, item }, message);
                m_DeployParams.ContainsError = true;
            }

            /// <summary>
            /// The communication protocol is only passed on to the base helper. Only the link
            /// protocol is kept here, to pick the driver and group address types.
            /// </summary>
            public TextParserDeploy(Protocol linkProtocol, Protocol communicationProtocol, DeployTaskParameters deployParams)
                : base(linkProtocol, communicationProtocol, deployParams)
            {
                m_LinkProtocol = linkProtocol;
                m_DataPointToIdentifierMap = new Dictionary<Item, ushort>();
                m_GroupToProcessorMap = new Dictionary<GroupParameters, IMessageProcessor>();
                m_KeyToIdentifierMap = new Dictionary<string, int>();

                // Individual groups can be disabled
                m_DontRemoveEmptyGroups = true;
            }

            /// <summary>
            /// Only the TCP link produces a driver section here, a web text parser section. Any
            /// other link throws. DeployLocal therefore builds its LocalTextParserSection directly
            /// instead of going through this factory.
            /// </summary>
            protected override RALROVO.SharkPLC.ExecutableImage.DriverSection DriverFactory(SharkExecutableImage image,
                FqNameAndOffset fqChannelErrorName,
                FqNameAndOffset fqChannelPrioRefreshName,
                bool integrationMode)
            {
                RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextParserBaseSection deviceAdapter;

                if (m_LinkProtocol == TcpLinkProtocol.Key)
                {
                    deviceAdapter = new WebTextParserSection(image, 3);
                }
                else
                {
                    throw new NotImplementedException(m_LinkProtocol?.ToString());
                }

                // The channel's error and priority-refresh attribute names are attached to the
                // driver section returned for the device.
                deviceAdapter.CommErrorVariable = fqChannelErrorName;
                deviceAdapter.PrioRefreshVariable = fqChannelPrioRefreshName;

                return deviceAdapter;
            }

            /// <summary>
            /// Deploy HTTP clients using TCP channels.
            /// </summary>
            /// <param name="realTimeChannels"></param>
            /// <param name="integrationChannels"></param>
            public void DeployWeb(out List<TcpChannelSection> realTimeChannels, out List<ChannelSection> integrationChannels)
            {
                // Both outputs start empty. Only the helper call at the end fills
                // realTimeChannels.
                realTimeChannels = new List<TcpChannelSection>();
                integrationChannels = new List<ChannelSection>();

                // Shared by every channel in this pass and passed to each DeployCallbackDevice
                // call, which keys earlier devices by network endpoint.
                var usedDevices = new Dictionary<System.Net.EndPoint, DriverSection>();

                //
                // Channels and Units
                //
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    // The channel number comes from the channel id generator currently registered
                    // for this channel.
                    var channelNumber = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);

                    // Every channel gets a section, and that section is added to
                    // integrationChannels even when the channel has no devices.
                    var channelSection = new TcpChannelSection(m_DeployParams.Image, 7, channelNumber);

                    // Channels without entries in Devices skip device deployment but still produce
                    // an empty channel section.
                    if (m_StructuresContainer.Devices.ContainsKey(channel))
                    {
                        var channelErrorAttr = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        var channelPrioRefreshAttr = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                        // The as cast yields null when the channel's protocol is not a
                        // TextParserProtocol, and that null is passed on unchanged.
                        var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as TextParserProtocol;

                        foreach (var device in m_StructuresContainer.Devices[channel])
                        {
                            // The formula lists are reset per device, so formula indexes restart
                            // at 0 for each device's driver section.
                            m_RegexParsers = new List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex.RegexDefinition>();
                            m_XPathParsers = new List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath.XPathDefinition>();
                            m_JPathParsers = new List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath.JPathDefinition>();

                            var deviceAdapter = DeployCallbackDevice(
                                    protocol,
                                    null,
                                    null,
                                    channelSection,
                                    usedDevices,
                                    device) as RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextParserBaseSection;

                            // A device whose callback result is not a text-parser section is
                            // skipped without a diagnostic here.
                            if (deviceAdapter == null) { continue; }

                            // First loop: collect every group that another group names as its
                            // master.
                            m_GroupPairings = new Dictionary<Item, byte>();
                            var masterGroups = new HashSet<Item>();

                            Item[] groups;
                            // TryGetValue leaves null for a device with no groups, and the next
                            // line turns that into an empty array.
                            m_StructuresContainer.Groups.TryGetValue(device, out groups);
                            groups = groups ?? new Item[0];

                            foreach (var group in groups)
                            {
                                var groupParams = DataPointProperties.GroupParameters.Get(group);

                                var webGroupType = TextParserGroupParameters.WebGroupTypeProperty.Get(groupParams);
                                var refGroup = TextParserGroupParameters.MasterGroupProperty.Get(groupParams)?.Element;

                                if (refGroup != null)
                                {
                                    masterGroups.Add(refGroup);
                                }
                            }

                            // Second loop: number the referenced groups 1, 2, … in the device's
                            // group order. For groups [A, B, C, D], where B names A and D names C,
                            // A gets 1 and C gets 2. A master that is not in this device's group
                            // list gets no key.
                            for (var i = 0; i < groups.Length; i++)
                            {
                                if (masterGroups.Contains(groups[i]))
                                {
                                    m_GroupPairings[groups[i]] = (byte)(m_GroupPairings.Count + 1);
                                }
                            }

                            // The keys are stored as bytes, so once the count grows past 255 the
                            // cast above wraps, and the 256th key becomes 0. The error is emitted
                            // as soon as 255 or more groups are referenced, and deployment of the
                            // device continues.
                            if (m_GroupPairings.Count >= 255)
                            {
                                this.EmitError(
                                    SH.Format(GT._("Device contains more than 254 '{0}' unique references"), TextParserGroupParameters.MasterGroupProperty.GetMetadataDisplayName()),
                                    device, channel);
                            }

                            DeviceParameters deviceParams = DeviceProperties.DeviceParameters.Get(device);

                            var textParserAddress = new TextParserDeviceAddress(deviceAdapter);
                            // Both the device item and its parameters are validated. Any errors
                            // only mark the deploy as failed and do not stop this device.
                            ValidateProperties(device, device, channel);
                            ValidateProperties(deviceParams, device, channel);

                            var path = TextParserDeviceParameters.PathProperty.Get(deviceParams);
                            // For web sections a slash is put in front of a non-empty path that
                            // lacks one, so "status" becomes "/status". A null or empty path is
                            // left as it is.
                            if (deviceAdapter is RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebTextParserSection)
                            {
                                if (!string.IsNullOrEmpty(path) && path[0] != '/')
                                {
                                    path = "/" + path;
                                }
                            }
                            textParserAddress.Path = path;
                            textParserAddress.MaxResponseBuffer = TextParserDeviceParameters.MaxResponseSizeProperty.Get(deviceParams);
                            // The timeout is converted to milliseconds and the fraction is
                            // truncated: 2.5 s becomes 2500, and 1.0004 ms becomes 1.
                            textParserAddress.CommunicationTimeout = (uint)TextParserDeviceParameters.CommunicationTimeoutProperty.Get(deviceParams).TotalMilliseconds;

                            var commDevice = new IntegrationDevice(
                                channelSection,
                                channelErrorAttr,
                                channelPrioRefreshAttr,
                                textParserAddress);

                            // Building the variable groups is what runs CreateGroupAddress and
                            // CreateVariableAddress. The formula lists are only filled from there,
                            // so the evaluator arrays below must be taken after this call.
                            var variableGroups = GetDeviceVariableGroups(device, deviceAdapter);
                            commDevice.AddVariableGroups(variableGroups);

                            deviceAdapter.AddDevice(commDevice);

                            // Array snapshots of the device's lists. A group's FormulaId indexes
                            // the array that matches its evaluator type.
                            deviceAdapter.RegexEvaluators = m_RegexParsers.ToArray();
                            deviceAdapter.XPathEvaluators = m_XPathParsers.ToArray();
                            deviceAdapter.JPathEvaluators = m_JPathParsers.ToArray();
                        }
                    }

                    integrationChannels.Add(channelSection);
                }

                // The real-time channels are derived from the integration channels built in this
                // pass.
                SetupImageNetHelpers.CreateRtNetChannelsFromIntegrationChannels(m_DeployParams, realTimeChannels, integrationChannels);
            }

            /// <summary>
            /// This is the file link counterpart of DeployWeb. Each channel gets a single
            /// LocalTextParserSection that holds all of its devices, no DeployCallbackDevice or
            /// DriverFactory is used, device paths are not changed, and no group pairings are
            /// computed.
            /// </summary>
            public void DeployLocal(out List<TcpChannelSection> realTimeChannels, out List<ChannelSection> integrationChannels)
            {
                realTimeChannels = new List<TcpChannelSection>();
                integrationChannels = new List<ChannelSection>();

                var usedDevices = new Dictionary<System.Net.EndPoint, DriverSection>();

                //
                // Channels and Units
                //
                foreach (var channel in m_StructuresContainer.Channels)
                {
                    var channelId = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);

                    // A file channel section is created for every channel, and it is added to
                    // integrationChannels even if the channel has no devices.
                    var channelSection = new RALROVO.SharkPLC.ExecutableImage.Communications.Channels.FileChannelSection(m_DeployParams.Image, 1, channelId);

                    Item[] devices;

                    if (m_StructuresContainer.Devices.TryGetValue(channel, out devices))
                    {
                        var channelErrorAttr = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
                        var channelPrioRefreshAttr = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.PriorityRefresh);

                        var protocol = ChannelProperties.CommunicationProtocol.Get(channel) as FileLinkProtocol;

                        // One driver section is created per channel, and every device of the
                        // channel is added to it below.
                        var deviceAdapter = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.LocalTextParserSection(m_DeployParams.Image, 3);
                        deviceAdapter.CommErrorVariable = channelErrorAttr;
                        deviceAdapter.PrioRefreshVariable = channelPrioRefreshAttr;

                        channelSection.DriverSection = deviceAdapter;

                        foreach (var device in devices)
                        {
                            // The formula lists are reset per device, as in DeployWeb, before the
                            // device's groups are built.
                            m_RegexParsers = new List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex.RegexDefinition>();
                            m_XPathParsers = new List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath.XPathDefinition>();
                            m_JPathParsers = new List<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath.JPathDefinition>();

                            DeviceParameters deviceParams = DeviceProperties.DeviceParameters.Get(device);

                            var textParserAddress = new TextParserDeviceAddress(deviceAdapter);

                            ValidateProperties(device, device, channel);
                            ValidateProperties(deviceParams, device, channel);

                            // Unlike the web pass, the configured path is used exactly as it is.
                            textParserAddress.Path = TextParserDeviceParameters.PathProperty.Get(deviceParams);
                            textParserAddress.MaxResponseBuffer = TextParserDeviceParameters.MaxResponseSizeProperty.Get(deviceParams);
                            textParserAddress.CommunicationTimeout = (uint)TextParserDeviceParameters.CommunicationTimeoutProperty.Get(deviceParams).TotalMilliseconds;

                            var commDevice = new IntegrationDevice(
                                channelSection,
                                channelErrorAttr,
                                channelPrioRefreshAttr,
                                textParserAddress);

                            var variableGroups = GetDeviceVariableGroups(device, deviceAdapter);
                            commDevice.AddVariableGroups(variableGroups);

                            deviceAdapter.AddDevice(commDevice);

                            deviceAdapter.RegexEvaluators = m_RegexParsers.ToArray();
                            deviceAdapter.XPathEvaluators = m_XPathParsers.ToArray();
                            deviceAdapter.JPathEvaluators = m_JPathParsers.ToArray();
                        }
                    }

                    integrationChannels.Add(channelSection);
                }

                // The same helper as in DeployWeb derives the real-time channels from this pass's
                // integration channels.
                SetupImageNetHelpers.CreateRtNetChannelsFromIntegrationChannels(m_DeployParams, realTimeChannels, integrationChannels);
            }

            /// <summary>
            /// Common deploy not supported for text parser client driver.
            /// </summary>
            /// <returns></returns>
            public override ChannelSection[] Deploy()
            {
                // Callers must use DeployWeb or DeployLocal, which return their channels through
                // out parameters.
                throw new InvalidOperationException("Use Deploy(out List<ChannelSection>, out List<ChannelSection>)");
            }

            /// <summary>
            /// Create a polling group and add to the variable group.
            /// </summary>
            /// <param name="group"></param>
            /// <param name="device"></param>
            /// <param name="channel"></param>
            /// <param name="variableGroup"></param>
            /// <param name="mappedDatapoints"></param>
            /// <returns>The created group, or null when the configured data is invalid (a diagnostic has been emitted).</returns>
            protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
            {
                // Clearing the map means only mappings made while building this group are seen
                // when its identifiers are collected below.
                m_DataPointToIdentifierMap.Clear();

                // When the parameters are not text-parser group parameters, the as cast gives
                // null, an error is emitted on the group, device and channel, and no group address
                // is created.
                var groupParams = DataPointProperties.GroupParameters.Get(group) as TextParserGroupParameters;

                if (groupParams == null)
                {
                    this.EmitError(GT._("Invalid group parameters"), group, device, channel);
                    return null;
                }

                ValidateProperties(group, group, device, channel);
                ValidateProperties(groupParams, group, device, channel);

                RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextParserGroupAddress groupAddress;

                // Only the TCP link gets a web group address carrying the HTTP method settings.
                // Any other link uses the plain text-parser group address.
                if (m_LinkProtocol == TcpLinkProtocol.Key)
                {
                    groupAddress = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebTextParserGroupAddress(variableGroup, 0)
                    {
                        HttpMethodType = TextParserGroupParameters.HttpMethodProperty.Get(groupParams),
                        CustomHttpMethodName = TextParserGroupParameters.CustomHttpMethodProperty.Get(groupParams)
                    };
                }
                else
                {
                    groupAddress = new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextParserGroupAddress(variableGroup, 0);
                }

                byte parserId;

                // The formula id is an index into the device's list for the chosen evaluator, and
                // matching text reuses an existing entry. For regexes "a", "b", "a" with the same
                // flags, the ids are 0, 1, 0.
                switch (groupParams.EvaluatorType)
                {
                    case RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextEvaluatorType.Regex:
                        parserId = this.EnsureRegexParser(groupParams.RegexPattern, groupParams.RegexFlags);
                        break;
                    case RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextEvaluatorType.JPath:
                        parserId = this.EnsureJPathParser(groupParams.JPath);
                        break;
                    case RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextEvaluatorType.XPath:
                        parserId = this.EnsureXPathParser(groupParams.XPath);
                        break;
                    case RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.TextEvaluatorType.ProcessorTemplate:
                        // Processor-template groups use no formula list and always store formula
                        // id 0.
                        parserId = 0;

                        var template = TextParserGroupParameters.PayloadTemplateProperty.Get(groupParams);

                        var adapter = new DeployAdapter(this);

                        // On failure the processor is set to null. The helper reports its problems
                        // through the adapter as device-item diagnostics.
                        if (!GenericParserDeployHelper.TryDeployProcessorTemplate<DeployAdapter>(
                            group,
                            template, out IMessageProcessor p, adapter))
                        {
                            p=null;
                        }

                        groupAddress.MessageProcessor = p;

                        // One identifier is stored per mapped data point, in the same order. A
                        // data point the template did not map gets the default 0. A null
                        // mappedDatapoints gives an empty array.
                        var identifiers = new ushort[mappedDatapoints != null ? mappedDatapoints.Length : 0];
                        for (int i = 0; i < identifiers.Length; i++)
                        {
                            m_DataPointToIdentifierMap.TryGetValue(mappedDatapoints[i], out var identifier);
                            identifiers[i] = identifier;
                        }
                        groupAddress.IdentifierMap = identifiers;

                        m_GroupToProcessorMap.Add(groupParams, p);

                        break;
                    default:
                        // Any other evaluator type throws a plain Exception, which is caught by
                        // SetupFileIO's outer handler.
                        throw new Exception();
                }

                groupAddress.EvaluatorType = groupParams.EvaluatorType;
                groupAddress.ExpectedStatusCode = groupParams.ExpectedStatusCode;
                groupAddress.FormulaId = parserId;

                // The HTTP-specific settings below apply only to web group addresses.
                if (groupAddress is RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebTextParserGroupAddress webGroup)
                {
                    var type = TextParserGroupParameters.WebGroupTypeProperty.Get(groupParams);

                    // Argument-field groups and header groups both store their name in HeaderName.
                    // Argument fields are accepted only on write-only groups, but the name is set
                    // even when that error is emitted.
                    if (type == RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebGroupType.ArgumentField ||
                        type == RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebGroupType.Header)
                    {
                        string headerName;

                        if (type == RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebGroupType.ArgumentField)
                        {
                            headerName = TextParserGroupParameters.UrlArgumentNameProperty.Get(groupParams);
                        }
                        else
                        {
                            headerName = TextParserGroupParameters.HeaderNameProperty.Get(groupParams);
                        }

                        if (type == RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebGroupType.ArgumentField && DataPointProperties.GroupTypeProperty.Get(group) != GroupTypeEnum.WriteOnly)
                        {
                            EmitDeviceItemError(group, SH.Format(GT._("{0} is only supported by {1} groups"),
                                RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebGroupType.ArgumentField.GetLocalized(),
                                GroupTypeEnum.WriteOnly.GetLocalized()));
                        }

                        webGroup.HeaderName = headerName;
                    }

                    // A response-base group takes its pairing key only if some other group on the
                    // device named it as master. Otherwise the key is left unset.
                    if (type == RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.WebGroupType.ResponseBase)
                    {
                        if (m_GroupPairings.TryGetValue(group, out var key))
                        {
                            webGroup.PairingKey = key;
                        }
                    }
                    else
                    {
                        // Every other group type must name a master group that received a key on
                        // this device. A missing reference, a reference whose element is null, or
                        // a master that was never keyed each produce an error.
                        var refGroupProperty = TextParserGroupParameters.MasterGroupProperty.Get(groupParams);
                        if (refGroupProperty != null)
                        {
                            var refGroup = refGroupProperty.Element;

                            if (refGroup == null || !m_GroupPairings.TryGetValue(refGroup, out var key))
                            {
                                EmitDeviceItemError(group, SH.Format(GT._("Cannot resolve the response group '{0}'"), refGroupProperty));
                            }
                            else
                            {
                                webGroup.PairingKey = key;
                            }
                        }
                        else
                        {
                            EmitDeviceItemError(group, SH.Format(GT._("Cannot resolve the response group '{0}'"), "null"));
                        }
                    }

                    webGroup.WebGroupType = type;
                    webGroup.ProcessingMode = TextParserGroupParameters.ProcessingModeProperty.Get(groupParams);
                }

                return groupAddress;
            }

            // Registers an XPath formula, reusing one with the same path text. Returns its index.
            private byte EnsureXPathParser(string xPath)
            {
                // Linear search for identical path text. The index is returned whether the path
                // was found or appended. With more than 256 distinct paths the byte cast wraps, so
                // index 256 becomes 0.
                int i = 0;
                for (; i < m_XPathParsers.Count; i++)
                {
                    if (m_XPathParsers[i].XPath == xPath)
                    {
                        break;
                    }
                }

                if (i == m_XPathParsers.Count)
                {
                    m_XPathParsers.Add(new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.XPath.XPathDefinition() { XPath = xPath });
                }

                return (byte)i;
            }

            // Registers a JPath formula, reusing one with the same JPath text. Returns its index.
            private byte EnsureJPathParser(string jPath)
            {
                // Works the same way as EnsureXPathParser, comparing the JPath text. Index 256 and
                // above wrap through the byte cast in the same way.
                int i = 0;
                for (; i < m_JPathParsers.Count; i++)
                {
                    if (m_JPathParsers[i].JPath== jPath)
                    {
                        break;
                    }
                }

                if (i == m_JPathParsers.Count)
                {
                    m_JPathParsers.Add(new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.JPath.JPathDefinition() { JPath= jPath });
                }

                return (byte)i;
            }

            // Registers a RegEx formula keyed on the (pattern, flags) pair. Returns its index.
            private byte EnsureRegexParser(string pattern, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex.RegexFlags flags)
            {
                // A pattern matches only when its flags are equal too, so the same pattern with
                // different flags gets its own entry and its own index.
                int i = 0;
                for (; i < m_RegexParsers.Count; i++)
                {
                    if (m_RegexParsers[i].Pattern == pattern && m_RegexParsers[i].Flags == flags)
                    {
                        break;
                    }
                }

                if (i == m_RegexParsers.Count)
                {
                    m_RegexParsers.Add(new RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex.RegexDefinition() { Pattern = pattern, Flags = flags });
                }

                return (byte)i;
            }

            /// <summary>
            /// Create the variable address for a data point.
            /// The deploy process will add the variable address to the group.
            /// </summary>
            /// <param name="dataPoint"></param>
            /// <param name="group"></param>
            /// <param name="device"></param>
            /// <param name="channel"></param>
            /// <param name="variableGroup"></param>
            /// <returns>The created variable address, or null when the configured data is invalid (a diagnostic has been emitted).</returns>
            protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel, VariableGroup variableGroup)
            {
                // When the parameters are not text-parser data point parameters, the error is
                // pinned to the group, device and channel rather than to the data point, and null
                // is returned.
                var datapointParams = DataPointProperties.DataPointParameters.Get(dataPoint) as TextParserDataPointParameters;

                if (datapointParams == null)
                {
                    this.EmitError(GT._("Invalid datapoint parameters"), group, device, channel);
                    return null;
                }

                ValidateProperties(dataPoint, dataPoint, device, channel);
                ValidateProperties(datapointParams, dataPoint, device, channel);

                FqNameAndOffset fqName = CreateVariableFqNameAndOffset(dataPoint, 0);

                var mappingType = DataPointProperties.GroupTypeProperty.Get(dataPoint);

                string[] fqUserdefinedMaps = null;

                // Write-only data points take the reverse user mappings and read-only ones the
                // forward mappings. Any other group type leaves the mapping list null.
                if (mappingType == GroupTypeEnum.WriteOnly) // Rx
                {
                    fqUserdefinedMaps = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
                }

                if (mappingType == GroupTypeEnum.ReadOnly) // Tx
                {
                    fqUserdefinedMaps = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
                }

                var valueType = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

                // Array and ASCII string values produce an error, but the address is still built
                // and returned.
                if (valueType == IOBinaryParsingBaseParameters.VariableType.Array ||
                    valueType == IOBinaryParsingBaseParameters.VariableType.StringAscii)
                {
                    this.EmitError(SH.Format(GT._("Datapoint cannot be mapped as type: {0}"), valueType), device, dataPoint);
                }

                var libRef = DataPointProperties.TypeProperty.Get(dataPoint);
                TextParserVariableType textType;
                var configuredType = TextParserDataPointParameters.VariableTypeProperty.Get(datapointParams);
                var targetType = libRef.Element.GetStTargetType(true);

                // For ParserValue, a Bit value type or a Bool target gives Boolean, and any other
                // type is resolved from the library type. A type chosen explicitly is converted to
                // TextParserVariableType by its numeric enum value.
                if (configuredType == TextParserUserVariableType.ParserValue)
                {
                    if (valueType == IOBinaryParsingBaseParameters.VariableType.Bit ||
                        targetType == StTargetType.Bool)
                    {
                        textType = TextParserVariableType.Boolean;
                    }
                    else
                    {
                        textType = ResolveParserValueType(libRef);
                    }
                }
                else
                {
                    textType = (TextParserVariableType)configuredType;
                }

                // Index and SubIndex are truncated to bytes, so a configured 300 becomes 44.
                var var = new TextParserVariableAddress(variableGroup, fqName, fqUserdefinedMaps, targetType)
                {
                    Type = textType,
                    Index = (byte)TextParserDataPointParameters.IndexProperty.Get(datapointParams),
                    SubIndex = (byte)TextParserDataPointParameters.SubindexProperty.Get(datapointParams),
                };

                // The generic parser is kept only if it deploys successfully and the group's
                // processor template mapped this data point. Otherwise Parser is set to null, and
                // an unmapped data point also gets a warning.
                if (textType == TextParserVariableType.GenericParser)
                {
                    // Register the generic parser

                    var adapter = new DeployAdapter(this);
                    if (!GenericParserDeployHelper.TryDeployGenericParser<DeployAdapter>(
                        dataPoint, mappingType,
                        DataPointParametersGenericParser.GenericParserProperty.Get(datapointParams), 
                        GenericParserDeployHelper.GetMappingType(libRef?.Element),
                        out var genericParser, adapter))
                    {
                        genericParser = null;
                    }

                    // The data point must have been mapped by the group's processor.
                    if (!m_DataPointToIdentifierMap.TryGetValue(dataPoint, out var identifier))
                    {
                        this.EmitDeviceItemWarning(dataPoint, GT._("DataPoint isn't mapped in the group's processor"));
                        genericParser = null;
                    }

                    var.Parser = genericParser;
                }
                else if (textType == TextParserVariableType.Mappings)
                {
                    // Missing mappings are treated as an empty set. Each value is narrowed to
                    // ushort, and the entries are ordered by state text with the comparer defined
                    // below.
                    var mappings = TextParserDataPointParameters.StateMappingsProperty.Get(datapointParams);

                    if (mappings == null)
                    {
                        mappings = new StateMappings();
                    }

                    var.StateMappings = mappings
                        .Select(m => new TextParserStateMapping()
                        {
                            Text = m.Text,
                            Value = (ushort)m.Value
                        })
                        .OrderBy(m => m, m_MappingComparer)
                        .ToArray();

                    // The unknown-state value is optional. Its presence is stored as a flag, and
                    // the value defaults to 0 when it is absent.
                    var unknownValueMapping = TextParserDataPointParameters.UnknownStateValueProperty.Get(datapointParams);

                    var.UnknownValueMappingPresent = unknownValueMapping != null;
                    var.UnknownValueMapping = unknownValueMapping ?? 0;
                }

                return var;
            }

            /// <summary>
            /// Maps a library type to a numeric parser type. Any type other than the ten integer
            /// and float types listed gives Invalid.
            /// </summary>
            private TextParserVariableType ResolveParserValueType(LibraryElementReference userTypeRef)
            {
                // The library reference is reduced to its built-in type id. Bool is not listed
                // because the caller handles it as Boolean before calling this method.
                var builtInType = VmHelpers.GetBuiltInTypeUid(userTypeRef);

                switch (builtInType)
                {
                    case BuiltInTypeVmUids.SINT8: return TextParserVariableType.Int8;
                    case BuiltInTypeVmUids.UINT8: return TextParserVariableType.Uint8;

                    case BuiltInTypeVmUids.SINT16: return TextParserVariableType.Int16;
                    case BuiltInTypeVmUids.UINT16: return TextParserVariableType.Uint16;

                    case BuiltInTypeVmUids.SINT32: return TextParserVariableType.Int32;
                    case BuiltInTypeVmUids.UINT32: return TextParserVariableType.Uint32;

                    case BuiltInTypeVmUids.SINT64: return TextParserVariableType.Int64;
                    case BuiltInTypeVmUids.UINT64: return TextParserVariableType.Uint64;

                    case BuiltInTypeVmUids.FLOAT32: return TextParserVariableType.Float32;
                    case BuiltInTypeVmUids.FLOAT64: return TextParserVariableType.Float64;

                    default: return TextParserVariableType.Invalid;
                }
            }

            // Emits an error pinned to the given items and marks the deploy as failed.
            private void EmitError(string message, params Item[] items)
            {
                DeployTask.EmitError(m_DeployParams.Controller, items, message);
                m_DeployParams.ContainsError = true;
            }

            /// <summary>
            /// Unlike EmitError, a warning does not set ContainsError.
            /// </summary>
            private void EmitWarning(string message, params Item[] items)
            {
                DeployTask.EmitWarning(m_DeployParams.Controller, items, message);
            }

            /// <summary>
            /// Re-query the deploy params properties and emit any warnings.
            /// </summary>
            /// <param name="target"></param>
            /// <param name="items"></param>
            private void ValidateProperties(object target, params Item[] items)
            {
                // Each validation result pairs a property with its result. Results at Error level
                // or above become errors, and all others become warnings. The message is the
                // property's display name, then ": ", then the validation message.
                foreach (var validationResult in target.CommonPropertyValidation(null, m_DeployParams.Controller))
                {
                    PropertyDefinitionBase p = validationResult.Item1;
                    ValidationResult vr = validationResult.Item2;

                    if (vr.Level >= ValidationResult.Levels.Error)
                    {
                        this.EmitError(p.GetMetadataDisplayName() + ": " + vr.Message, items);
                    }
                    else
                    {
                        this.EmitWarning(p.GetMetadataDisplayName() + ": " + vr.Message, items);
                    }
                }
            }

            /// <summary>
            /// One shared comparer orders state mappings with
            /// TextParserVariableAddress.CompareStateText, so the stored array follows the order
            /// that comparison defines.
            /// </summary>
            private static IComparer<TextParserStateMapping> m_MappingComparer = Comparer<TextParserStateMapping>.Create((a, b) =>
            {
                return TextParserVariableAddress.CompareStateText(a.Text, b.Text);
            });

            /// <summary>
            /// Adapter struct so <see cref="GenericParserDeployHelper"/> can talk to this deploy without
            /// knowing its nested types. Owner errors are emitted via EmitDeviceItem{Error,Warning}.
            /// </summary>
            private readonly struct DeployAdapter : GenericParserDeployHelper.IGenericParserDeployAdapter
            {
                /// <summary>
                /// Every copy of this struct refers to the same owner, so all mappings and
                /// diagnostics go to that owner's maps and diagnostic helpers.
                /// </summary>
                private readonly TextParserDeploy m_Owner;

                public DeployAdapter(TextParserDeploy owner)
                {
                    m_Owner = owner;
                }

                public void EmitDataPointError(Item dataPoint, string message)
                {
                    // Data point and group diagnostics alike are pinned with their device and
                    // channel. The error variants also mark the deploy as failed.
                    m_Owner.EmitDeviceItemError(dataPoint, message);
                }

                public void EmitDataPointWarning(Item dataPoint, string message)
                {
                    m_Owner.EmitDeviceItemWarning(dataPoint, message);
                }

                public void EmitGroupError(Item group, string message)
                {
                    m_Owner.EmitDeviceItemError(group, message);
                }

                public void EmitGroupWarning(Item group, string message)
                {
                    m_Owner.EmitDeviceItemWarning(group, message);
                }

                /// <summary>
                /// Returns the existing identifier if there is one; otherwise stores the default.
                /// Calling with (dp, 5) and then (dp, 7) returns 5 with isNew true, then 5 with
                /// isNew false.
                /// </summary>
                public ushort GetCreateMapping(Item dataPoint, ushort defaultIdentifier, out bool isNew)
                {
                    var map = m_Owner.m_DataPointToIdentifierMap;
                    isNew = false;

                    if (!map.TryGetValue(dataPoint, out var identifier))
                    {
                        map.Add(dataPoint, defaultIdentifier);
                        identifier = defaultIdentifier;
                        isNew = true;
                    }

                    return identifier;
                }

                public bool IsFormatterSupported(ParserType parserType)
                {
                    // Parser types compatible with Text Parser use the output of the value extractor but do
                    // not advance the input buffer.
                    switch (parserType)
                    {
                        case ParserType.Utf8:
                        case ParserType.Ascii:
                        case ParserType.IbmHost:
                        case ParserType.IsriM3964R:
                        case ParserType.BigUInt16:
                        case ParserType.BigUInt32:
                        case ParserType.BigUInt64:
                        case ParserType.LittleUInt16:
                        case ParserType.LittleUInt32:
                        case ParserType.LittleUInt64:
                            return true;
                    }

                    // Any parser type not listed above is reported as unsupported.
                    return false;
                }

                public int RegisterLocalBlob(string key)
                {
                    // Returns a 1-based identifier for the supplied key; the same key always gets the same identifier.
                    var map = m_Owner.m_KeyToIdentifierMap;

                    if (!map.TryGetValue(key, out var identifier))
                    {
                        // The map lives for the whole TextParserDeploy instance, so numbering
                        // continues across devices and channels in a pass: key x gives 1, key y
                        // gives 2, and x again gives 1.
                        identifier = map.Count + 1;
                        map.Add(key, identifier);
                    }

                    return identifier;
                }

                public bool TryMapDataPoint(Item dataPoint, ushort identifier)
                {
                    var map = m_Owner.m_DataPointToIdentifierMap;

                    // The first mapping wins. A data point that is already mapped keeps its
                    // identifier and the call returns false.
                    if (!map.ContainsKey(dataPoint))
                    {
                        map.Add(dataPoint, identifier);
                        return true;
                    }

                    return false;
                }
            }
        }
    }
}
