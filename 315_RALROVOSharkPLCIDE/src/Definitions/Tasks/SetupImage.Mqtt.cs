/*
 * Builds the MQTT-over-TCP channel sections of a controller's executable image during deployment.
 * SetupMqtt creates an MqttDeploy, whose Deploy walks each channel's data devices. For each device
 * it checks the topics and properties, numbers the read-only topics and the write-only topics, and
 * turns each group's payload template into a message processor. It then asks the base helper for
 * the device's driver section and fills it with connection settings, topics and processors. The
 * group-to-topic, group-to-processor and data-point-to-identifier maps last across all devices:
 * the first two are filled in the group loop before DeployCallbackDevice, the third through
 * DeployAdapter, and CreateGroupAddress and CreateVariableAddress look them up. Most problems are
 * reported against the channel, device and item and set ContainsError, so the deploy goes on past
 * them.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt.Collections;
using RALROVO.SharkPLC.Compiler.Backend;
using static RALROVO.SharkPLC.Compiler.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors.Parsers;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  internal static class SetupImage
  {
    #region MQTT

    /// <summary>
    /// Runs as a SetupImage deploy step, always building the MQTT deploy for the TCP link protocol.
    /// A RealTimeChannelSetupImageException is reported as an error when it carries items, or as a
    /// trace when it does not. Any other exception is traced by the outer handler. In every failing
    /// case ContainsError is set.
    /// </summary>
    [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 1142)]
    private static void SetupMqtt(DeployTaskParameters deployParams)
    {
      try
      {
        try
        {
          var mqttDeploy = new MqttDeploy(deployParams, TcpLinkProtocol.Key);

          // Channels are added only when Deploy returns, so a deploy that throws adds none.
          deployParams.Image.RealTimePartitionCommunications.AddChannels(mqttDeploy.Deploy());
        }
        catch (RealTimeChannelSetupImageException ex)
        {
          if (ex.Items != null)
          {
            DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
          }
          else
          {
            DeployTask.EmitTrace(deployParams.Controller, GT._("Mqtt deploy error: {0}"), ex.Message);
          }

          deployParams.ContainsError = true;
        }
      }
      catch (Exception ex)
      {
        DeployTask.EmitTrace(deployParams.Controller, GT._("Mqtt deploy unhandled exception: {0}"), ex.Message);
        deployParams.ContainsError = true;
      }
    }

    /// <summary>
    /// One instance serves all channels of one controller, holding the maps that tie groups to
    /// topic and processor indexes and data points to processor identifiers.
    /// </summary>
    internal class MqttDeploy : RealTimeChannelDeployHelper
    {
      private Protocol m_LinkProtocol;
      /// <summary>
      /// Topic index of each group that passed its topic checks. Read-only and write-only groups
      /// number their topics separately, so the same value can name a filter or a publish topic.
      /// </summary>
      private Dictionary<GroupParameters, ushort> m_GroupToTopicId;
      /// <summary>
      /// Index of each group's processor within its device's MessageProcessors array.
      /// </summary>
      private Dictionary<GroupParameters, ushort> m_GroupToProcessorMap;
      /// <summary>
      /// Identifier of each data point inside its group's processor, written by the generic-parser
      /// helper through DeployAdapter and read by CreateGroupAddress and CreateVariableAddress.
      /// </summary>
      private Dictionary<Item, ushort> m_DataPointToIdentifierMap;

      public MqttDeploy(DeployTaskParameters deployParams, Protocol linkProtocol) : base(linkProtocol, MqttProtocol.Key, deployParams)
      {
        m_LinkProtocol = linkProtocol;

        m_GroupToTopicId = new Dictionary<GroupParameters, ushort>();
        m_GroupToProcessorMap = new Dictionary<GroupParameters, ushort>();
        m_DataPointToIdentifierMap = new Dictionary<Item, ushort>();
      }


      /// <summary>
      /// Returns one channel section per channel, even for a channel with no devices, and
      /// configures one MqttTcpSection per data device through the base DeployCallbackDevice.
      /// </summary>
      private ChannelSection[] DeployMqttTcp()
      {
        var result = new List<ChannelSection>();

        var deviceBuffer = new Dictionary<EndPoint, DriverSection>();

        var hwProps = ControllerProperties.HwResources.Get(m_DeployParams.Controller);

        foreach (var channel in m_StructuresContainer.Channels)
        {
          // Each channel gets its own TCP channel section, with its id taken from the current
          // channel id generator.
          var mqttSection = new TcpChannelSection(m_DeployParams.Image,
              7,
              HwChannelIdGenerators.Current.Get(channel).ChannelId(channel)
            );

          // The channel's protocol parameters, later passed to DeployCallbackDevice together with
          // the telegram duration and pause properties.
          var linkPars = ChannelProperties.CommunicationProtocol.Get(channel);

          if (m_StructuresContainer.Devices.ContainsKey(channel) && mqttSection != null)
          {
            mqttSection.ParametersMapping.Add(0x60
              , m_DeployParams.GetParameterFileId(channel, "Enable", OemKeyDataType.Boolean));

            var fqChannelErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.Error);
            var fqChannelStatusName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.CommunicationStatus);
            var maxTelegramDuration = MqttProtocol.MaxTelegramDurationProperty.Get(linkPars);

            foreach (var device in m_StructuresContainer.Devices[channel])
            {
              // Devices of any other role are skipped entirely.
              if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Data)
              {
                // Both the device and its device parameters are validated; errors mark the deploy
                // failed but do not stop work on this device.
                ValidateProperties(device, device);
                ValidateProperties(DeviceProperties.DeviceParameters.Get(device), device);

                // The indexers restart for each device, so topic and processor indexes are per
                // device. Read-only groups on "a/x", "a/y", "a/x" get ids 0, 1, 0, while a
                // write-only group on "a/x" gets its own id 0.
                var topicIndexer = new Dictionary<string, ushort>();
                var groupIndexer = new Dictionary<string, ushort>();
                var processorIndexer = new Dictionary<IMessageProcessor, ushort>();

                // A device with no group list, or a null one, is handled as having no groups.
                if (!m_StructuresContainer.Groups.TryGetValue(device, out var groups) || groups == null) groups = Array.Empty<Item>();

                // Tracks whether this device already has a will group.
                var willPerDevice = false;

                foreach (var group in groups)
                {
                  var groupParams = DataPointProperties.GroupParameters.Get(group);
                  var topic = MqttGroupParameters.TopicProperty.Get(groupParams);
                  IMessageProcessor groupProcessor = null;

                  var groupTypeValue = DataPointProperties.GroupTypeProperty.Get(group);
                  
                  switch (groupTypeValue)
                  {
                    // A failed topic check makes continue skip the rest of this group, so the
                    // group gets neither a topic id nor a processor, and CreateGroupAddress later
                    // returns null for it.
                    case GroupTypeEnum.ReadOnly:

                      if (!ValidateTopic(topic, channel, device, group, GroupTypeEnum.ReadOnly)) continue;

                      if (!topicIndexer.TryGetValue(topic, out var subscribeTopicId))
                      {
                        // At most 65535 topics of each kind per device; a group past that is
                        // skipped without a message.
                        if (topicIndexer.Count >= UInt16.MaxValue) continue;
                        subscribeTopicId = (ushort)topicIndexer.Count;
                        topicIndexer[topic] = subscribeTopicId;
                      }

                      // Add throws when the same group parameters object is met again; SetupMqtt's
                      // outer handler then reports it.
                      m_GroupToTopicId.Add(groupParams, subscribeTopicId);

                      break;
                    case GroupTypeEnum.WriteOnly:

                      // A second will group is reported as an error, but it is still given a topic
                      // and a processor.
                      if (MqttGroupParameters.IsWillProperty.Get(groupParams))
                      {
                        if (willPerDevice)
                        {
                          EmitDeviceItemError(group, GT._("Will can only be set once per device"));
                        }

                        willPerDevice = true;
                      }

                      if (!ValidateTopic(topic, channel, device, group, GroupTypeEnum.WriteOnly)) continue;

                      if (!groupIndexer.TryGetValue(topic, out var publishTopicId))
                      {
                        if (groupIndexer.Count >= UInt16.MaxValue) continue;
                        publishTopicId = (ushort)groupIndexer.Count;
                        groupIndexer[topic] = publishTopicId;
                      }

                      m_GroupToTopicId.Add(groupParams, publishTopicId);

                      break;
                  }

                  // Groups of any type other than read-only or write-only reach this point without
                  // a topic id. Their processor is still deployed, but CreateGroupAddress returns
                  // null for them.
                  var templateProp = MqttGroupParameters.PayloadTemplateProperty.Get(groupParams);

                  // The template (a JPath or text template, 424's) made into the group's processor by 424's
                  // generic-parser helper; any other template is reported there.
                  GenericParserDeployHelper.TryDeployProcessorTemplate(group, templateProp, out groupProcessor, new DeployAdapter(this));

                  // Processor ids count up from 0 per device, in the order the processors are met;
                  // Add throws if the same processor instance comes twice.
                  if (groupProcessor != null)
                  {
                    var id = (ushort)processorIndexer.Count;
                    processorIndexer.Add(groupProcessor, id);
                    m_GroupToProcessorMap.Add(groupParams, id);
                  }
                }

                // The count is checked after all groups, so the error is reported once per device;
                // MessageProcessors below is cut to at most 65535 entries.
                if(processorIndexer.Count > UInt16.MaxValue)
                {
                  DeployTask.EmitError(this.m_DeployParams.Controller, new Item[] { channel, device }, GT._("Device cannot contain more than 65535 groups"));
                  this.m_DeployParams.ContainsError = true;
                }

                // The buffer is cleared before each device, so each call gets an empty one.
                deviceBuffer.Clear();
                m_DontRemoveEmptyGroups = true;

                // DriverFactory creates MqttTcpSection instances, and only such a result is
                // configured here. This device's group and processor maps are complete before this
                // call.
                if (base.DeployCallbackDevice(linkPars, MqttProtocol.MaxTelegramDurationProperty, MqttProtocol.PauseBetweenTelegramsProperty, mqttSection, deviceBuffer, device) is MqttTcpSection mqttTcpSection)
                {
                  var mqttnp = DeviceProperties.DeviceParameters.Get(device) as MqttDeviceParameters;
                  var mqttda = new MqttDeviceAddress(mqttTcpSection);

                  // The connection settings come from the device parameters, read as
                  // MqttDeviceParameters.
                  mqttTcpSection.ClientIdentifier = MqttDeviceParameters.ClientNameProperty.Get(mqttnp);
                  mqttTcpSection.UserName = MqttDeviceParameters.UserProperty.Get(mqttnp);
                  mqttTcpSection.Password = MqttDeviceParameters.PasswordProperty.Get(mqttnp);

                  mqttTcpSection.SubscriptionOptions = new MqttSubscriptionOptions
                  {
                    QoS = MqttDeviceParameters.QoSProperty.Get(mqttnp),
                    RetainHandling = MqttDeviceParameters.RetainHandlingProperty.Get(mqttnp),
                    RetainAsPublished = MqttDeviceParameters.RetainAsPublishedProperty.Get(mqttnp),
                    NoLocal = MqttDeviceParameters.NoLocalProperty.Get(mqttnp),
                  };

                  // Durations are cut to whole seconds and clamped to the ushort range: keep-alive
                  // and QoS timeout to 1..65535, session expiry to 0..65535. For example, a
                  // keep-alive of 0.5 s gives 1, 90 s gives 90, and 20 hours (72000 s) gives
                  // 65535.
                  mqttTcpSection.KeepAliveTimeoutSeconds = (ushort)Math.Max(1, Math.Min(0xFFFF, (int)MqttDeviceParameters.KeepAliveTimeoutProperty.Get(mqttnp).TotalSeconds));
                  mqttTcpSection.QoSTimeoutSeconds = (ushort)Math.Max(1, Math.Min(0xFFFF, (int)MqttDeviceParameters.QoSTimeoutProperty.Get(mqttnp).TotalSeconds));
                  mqttTcpSection.SessionExpiryIntervalSeconds = (ushort)Math.Max(0, Math.Min(0xFFFF, (int)MqttDeviceParameters.SessionExpiryIntervalProperty.Get(mqttnp).TotalSeconds));

                  // The keys were added in order with ids 0, 1, 2 and so on. Publish topics come
                  // from write-only groups and filters from read-only ones.
                  mqttTcpSection.PublishTopics = groupIndexer.Keys.ToArray();
                  mqttTcpSection.TopicFilters = topicIndexer.Keys.ToArray();
                  mqttTcpSection.MessageProcessors = processorIndexer.Keys.Take(Math.Min(ushort.MaxValue, processorIndexer.Count)).ToArray();

                  mqttTcpSection.AddDevices(new[] { mqttda });

                  var ext = DeviceProperties.DeviceExtension.Get(device);

                  // Dummy extensions are ignored. Any other extension is converted to its image
                  // section and attached to the device address, unless one is attached already,
                  // which is an error.
                  if (ext != null && !(ext is DummyDeviceExtension))
                  {
                    if (mqttda.Extension != null)
                    {
                      m_DeployParams.ContainsError = true;
                      DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device }, GT._("Multiple extensions defined for this device"));
                    }
                    else
                      mqttda.Extension = ext.GetCorrespondingImageSection(m_DeployParams.Controller, channel, device);
                  }
                }
              }
            }
          }

          // Cleared again after each channel, so no device entries carry into the next channel.
          deviceBuffer.Clear();

          result.Add(mqttSection);
        }

        return result.ToArray();
      }

      /// <summary>
      /// Reports each failure as an error on the channel, device and group and returns false. A
      /// leading or trailing '/' only warns and still returns true.
      /// </summary>
      private bool ValidateTopic(string topic, Item channel, Item device, Item group, GroupTypeEnum groupType)
      {
        if (string.IsNullOrEmpty(topic))
        { 
          m_DeployParams.ContainsError = true;
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Topic cannot be empty"));
          return false;
        }

        // MQTT strings carry a 16-bit length, so the limit counts UTF-8 bytes, not characters. A
        // topic of 30000 two-byte characters is 60000 bytes and passes; one of 40000 such
        // characters fails.
        if (Encoding.UTF8.GetByteCount(topic) > ushort.MaxValue)
        {
          m_DeployParams.ContainsError = true;
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Topic cannot exceed 65535 bytes"));
          return false;
        }

        // An empty level such as "a//b" is invalid in any group. The wildcards '#' and '+' are
        // rejected only in write-only groups, since a published topic name cannot hold them, so
        // "plant/+/temp" passes for a read-only group.
        if (topic.IndexOf("//") >= 0 || ((groupType == GroupTypeEnum.WriteOnly) && (topic.IndexOf('#') >= 0 || topic.IndexOf('+') >= 0)))
        {
          m_DeployParams.ContainsError = true;
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Invalid topic"));
          return false;
        }

        // Reading the first and last character works because empty topics have already returned
        // above.
        if (topic[0] == '/' || topic[topic.Length - 1] == '/')
        {
          DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Leading or trailing '/' may be ambigious"));
        }

        return true;
      }

      /// <summary>
      /// Results at Error level or above become errors that set ContainsError; lower levels become
      /// warnings. Each message is prefixed with the property's display name.
      /// </summary>
      private void ValidateProperties(object target, Item sourceItem)
      {
        var validationErrors = target.CommonPropertyValidation(null, m_DeployParams.Controller);

        foreach (var validationError in validationErrors)
        {
          var propDef = validationError.Item1;
          var validationResult = validationError.Item2;

          if (validationResult.Level >= ValidationResult.Levels.Error)
          {
            EmitDeviceItemError(sourceItem, propDef.GetMetadataDisplayName() + ": " + validationResult.Message);
          }
          else
          {
            EmitDeviceItemWarning(sourceItem, propDef.GetMetadataDisplayName() + ": " + validationResult.Message);
          }
        }
      }

      /// <summary>
      /// Reports on the item together with the nearest device and channel up its parent chain, and
      /// marks the deploy failed.
      /// </summary>
      private void EmitDeviceItemError(Item item, string message)
      {
        var dev = item.ParentsFirstOrDefault("device");
        var chn = dev.ParentsFirstOrDefault("channel");
        DeployTask.EmitError(m_DeployParams.Controller, new[] { chn, dev, item }, message);
        m_DeployParams.ContainsError = true;
      }

      /// <summary>
      /// Uses the same path as EmitDeviceItemError, but a warning leaves ContainsError unchanged.
      /// </summary>
      private void EmitDeviceItemWarning(Item item, string message)
      {
        var dev = item.ParentsFirstOrDefault("device");
        var chn = dev.ParentsFirstOrDefault("channel");
        DeployTask.EmitWarning(m_DeployParams.Controller, new[] { chn, dev, item }, message);
      }

      /// <summary>
      /// The deploy as 424's generic-parser helper reports to and maps the groups' data points through
      /// (the identifiers of a group's processor, read back by CreateVariableAddress). MQTT data points get their
      /// parsers from their own parameters (CreateVariableAddress), not from the helper: no formatter or local blob
      /// is asked for here.
      /// </summary>
      private readonly struct DeployAdapter : GenericParserDeployHelper.IGenericParserDeployAdapter
      {
        /// <summary>
        /// A copy of this struct still points to the same MqttDeploy, so mappings written through
        /// it land in the owner's map.
        /// </summary>
        private readonly MqttDeploy m_Owner;

        public DeployAdapter(MqttDeploy owner)
        {
          m_Owner = owner;
        }

        /// <summary>
        /// All data point and group reports go to the owner's device-item reporters.
        /// </summary>
        public void EmitDataPointError(Item dataPoint, string message) => m_Owner.EmitDeviceItemError(dataPoint, message);

        public void EmitDataPointWarning(Item dataPoint, string message) => m_Owner.EmitDeviceItemWarning(dataPoint, message);

        public void EmitGroupError(Item group, string message) => m_Owner.EmitDeviceItemError(group, message);

        public void EmitGroupWarning(Item group, string message) => m_Owner.EmitDeviceItemWarning(group, message);

        /// <summary>False, keeping the first identifier, when the data point is mapped already.</summary>
        public bool TryMapDataPoint(Item dataPoint, ushort identifier)
        {
          if (m_Owner.m_DataPointToIdentifierMap.ContainsKey(dataPoint))
            return false;
          m_Owner.m_DataPointToIdentifierMap[dataPoint] = identifier;
          return true;
        }

        /// <summary>The data point's identifier, given the default one when it has none yet.</summary>
        public ushort GetCreateMapping(Item dataPoint, ushort defaultIdentifier, out bool isNew)
        {
          isNew = !m_Owner.m_DataPointToIdentifierMap.TryGetValue(dataPoint, out var identifier);
          if (isNew)
            m_Owner.m_DataPointToIdentifierMap[dataPoint] = identifier = defaultIdentifier;
          return identifier;
        }

        /// <summary>
        /// No local blob is supported here; the call throws with the identifier as its message.
        /// </summary>
        public int RegisterLocalBlob(string identifier) => throw new NotSupportedException(identifier);

        /// <summary>
        /// No parser type is reported as a supported formatter.
        /// </summary>
        public bool IsFormatterSupported(ParserType parserType) => false;
      }


      #region Overridden Methods

      /// <summary>
      /// Only the TCP link protocol is handled; any other protocol yields null instead of sections.
      /// </summary>
      public override ChannelSection[] Deploy()
      {
        if (m_LinkProtocol == TcpLinkProtocol.Key)
        {
          return DeployMqttTcp();
        }

        return null;
      }

      /// <summary>
      /// Every device's driver section is an MqttTcpSection.
      /// </summary>
      protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
      {
        return new MqttTcpSection(image, fqChannelErrorName, fqChannelPrioRefreshName, 1);
      }

      /// <summary>
      /// Returns null for a group with no topic id or no processor id. That covers groups that
      /// failed their topic checks, had another group type, or got no processor from their
      /// template. Only groups that pass have their properties validated.
      /// </summary>
      protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
      {
        MqttGroupParameters groupPars = (MqttGroupParameters)DataPointProperties.GroupParameters.Get(@group);

        if (!m_GroupToTopicId.TryGetValue(groupPars, out var topicId))
          return null;

        if (!m_GroupToProcessorMap.TryGetValue(groupPars, out var processorId))
          return null;

        ValidateProperties(group, group);
        ValidateProperties(groupPars, group);

        // Holds each data point's identifier in the processor, or 0 when it has none. For example,
        // points mapped to 3 and unmapped give [3, 0].
        var mapping = new ushort[mappedDatapoints?.Length ?? 0];

        for (int i = 0; i < mappedDatapoints.Length; i++)
        {
          m_DataPointToIdentifierMap.TryGetValue(mappedDatapoints[i], out var identifier);
          mapping[i] = identifier;
        }

        // Only write-only groups carry flags; other groups keep 0.
        ushort flags = 0;
        var groupTypeValue = DataPointProperties.GroupTypeProperty.Get(group);

        switch (groupTypeValue)
        {
          case GroupTypeEnum.WriteOnly:
            var retain = MqttGroupParameters.RetainProperty.Get(groupPars);
            var qoS = MqttGroupParameters.QoSProperty.Get(groupPars);
            var isWill = MqttGroupParameters.IsWillProperty.Get(groupPars);
            var contentType = MqttGroupParameters.ContentTypeProperty.Get(groupPars);
            // Bit 0 is the will flag, bit 1 retain, bits 2-3 the QoS and bits 4-7 the content
            // type, each masked to its width. A will group with QoS 1, no retain and content type
            // 2 gives 1 | 4 | 32 = 37.
            flags = (ushort)((isWill ? 1 : 0) | (retain ? 2 : 0) | ((((int)qoS) & 3) << 2) | (((int)contentType & 15) << 4));
            break;
        }
        
        return new MqttGroupAddress(variableGroup, processorId, topicId, flags, mapping);
      }

      /// <summary>
      /// Builds the data point's address with its user-mapped variables and the parser chosen by
      /// its formatter type. An unknown ST type is an error and returns null.
      /// </summary>
      protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel,
        VariableGroup variableGroup)
      {
        FqNameAndOffset fqName = CreateVariableFqNameAndOffset(dataPoint, 0);

        MqttDataPointParameters dataPointParameters = (MqttDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);

        ValidateProperties(dataPoint, dataPoint);
        ValidateProperties(dataPointParameters, dataPoint);

        GroupTypeEnum groupTypeValue = DataPointProperties.GroupTypeProperty.Get(dataPoint);

        string[] userMappedVars = null;

        // Write-only points take the reverse user-mapped names and read-only points the forward
        // ones; other group types keep null.
        if (groupTypeValue == GroupTypeEnum.WriteOnly) userMappedVars = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
        if (groupTypeValue == GroupTypeEnum.ReadOnly) userMappedVars = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;

        var mqttVarAddress = new MqttVariableAddress(variableGroup, fqName, userMappedVars);

        var formatterType = MqttDataPointParameters.FormatterTypeProperty.Get(dataPointParameters);
        
        var st = (DataPointProperties.TypeProperty.Get(dataPoint))?.Element;
        uint arrLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);

        if (st == null)
        {
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, GT._("Unknown or invalid assigned ST type"));
          m_DeployParams.ContainsError = true;
          return null;
        }

        // Non-elementary types stay unsigned with a byte length of 1.
        bool isSigned = false;
        int byteLength = 1;

        if (st is ElementaryType et)
        {
          isSigned = BackendHelpers.IsTypeSigned(et);
          // The size is divided by 8, so a 32-bit DINT gives 4; a size under 8 gives 0, which the
          // next line raises to 1.
          byteLength = BackendHelpers.GetTypeSize(et) / 8;
        }

        if (byteLength < 1) byteLength = 1;

        var suffixStr = MqttDataPointParameters.SuffixProperty.Get(dataPointParameters);
        var prefixStr = MqttDataPointParameters.PrefixProperty.Get(dataPointParameters);

        // With automated spaces, a prefix that is not blank gains a trailing space and a non-empty
        // suffix gains a leading one: "T=" and "degC" become "T= " and " degC".
        if (MqttDataPointParameters.AutomatedSpacesProperty.Get(dataPointParameters))
        {
          if (!string.IsNullOrWhiteSpace(prefixStr))
            prefixStr += " ";
          if (!string.IsNullOrEmpty(suffixStr))
            suffixStr = " " + suffixStr;
        }

        // NotAvailable when the type has no elementary base.
        var dataPointMappingType = this.GetMappingType(st);

        // A data point missing from its group's processor falls back to None. No case
        // below matches that value, so no parser is assigned.
        if (!m_DataPointToIdentifierMap.TryGetValue(dataPoint, out ushort identifier))
        {
          EmitDeviceItemWarning(dataPoint, GT._("DataPoint isn't mapped in the group's processor"));
          formatterType = ParserType.None;
        }

        switch (formatterType)
        {
          // The raw parser is given the byte offset, bit offset and byte count, with the array
          // length and signedness. The byte-order text is checked against that byte count; a
          // failure is reported, but the parser is still assigned.
          case ParserType.Raw:

            ushort byteOffset = MqttDataPointParameters.DataOffsetProperty.Get(dataPointParameters);
            byte bitOffset = MqttDataPointParameters.BitOffsetProperty.Get(dataPointParameters);
            ushort byteCount = MqttDataPointParameters.ByteCountProperty.Get(dataPointParameters);
            var byteOrderString = MqttDataPointParameters.ByteOrderProperty.Get(dataPointParameters);
            var dataPointVariant = DataPointProperties.CommValueTypeProperty.Get(dataPoint);

            if(TryTransformU32ByteOrder(byteOrderString, (ushort)byteCount, out uint byteOrder) != ByteOrderParserResult.Success)
            {
              EmitDeviceItemError(dataPoint, GT._("Invalid byte order"));
            }

            mqttVarAddress.Parser = new RawParser
            {
              BaseParameters = new IOBinaryParsingBaseParameters(dataPointVariant, byteOffset, bitOffset, byteCount, arrLength, isSigned),
              ByteOrder = byteOrder
            };

            break;
          case ParserType.Integer:

            mqttVarAddress.Parser = new IntegerParser
            {
              OutType = dataPointMappingType,
              Suffix = new ShortString(suffixStr),
              Prefix = new ShortString(prefixStr),

              PadSpaces = MqttDataPointParameters.PadSpacesProperty.Get(dataPointParameters),
              ForceSign = MqttDataPointParameters.ForceSignProperty.Get(dataPointParameters),
              MinLength = MqttDataPointParameters.MinLengthProperty.Get(dataPointParameters),
            };

            break;
          case ParserType.Hexadecimal:
            // The hexadecimal byte order is checked against the mapping type's size, for example 2
            // bytes for UInt16 or 8 for Float64.
            byte byteSize = GetMappingTypeSize(dataPointMappingType);
            
            if (TryTransformU32ByteOrder(MqttDataPointParameters.ByteOrderProperty.Get(dataPointParameters), byteSize, out uint hexByteOrder) != ByteOrderParserResult.Success)
            {
              EmitDeviceItemError(dataPoint, GT._("Invalid byte order"));
            }

            mqttVarAddress.Parser = new HexadecimalParser
            {
              OutType = dataPointMappingType,
              Suffix = new ShortString(suffixStr),
              Prefix = new ShortString(prefixStr),

              PadSpaces = MqttDataPointParameters.PadSpacesProperty.Get(dataPointParameters),
              UpperCase = MqttDataPointParameters.UpperCaseProperty.Get(dataPointParameters),
              MinLength = MqttDataPointParameters.MinLengthProperty.Get(dataPointParameters),

              ByteOrder = hexByteOrder,
              PrefixMode = MqttDataPointParameters.HexPrefixProperty.Get(dataPointParameters),
            };

            break;
          case ParserType.FloatingPoint:

            mqttVarAddress.Parser = new FloatParser
            {
              OutType = dataPointMappingType,
              Suffix = new ShortString(suffixStr),
              Prefix = new ShortString(prefixStr),

              PadSpaces = MqttDataPointParameters.PadSpacesProperty.Get(dataPointParameters),
              ForceSign = MqttDataPointParameters.ForceSignProperty.Get(dataPointParameters),
              MinLength = MqttDataPointParameters.MinLengthProperty.Get(dataPointParameters),

              WritePrecision = MqttDataPointParameters.DecimalPlacesProperty.Get(dataPointParameters),
            };

            break;
          // Mapping texts go into the parser's Keys and numbers into its Values. An empty or
          // missing mapping list is an error, but it still yields a parser with empty arrays.
          case ParserType.Mapping:

            string[] stateMappingValues;
            int[] stateMappingKeys;
            bool hasUnknownStateType = false;
            StateMappings stateMappingParameter = MqttDataPointParameters.StateMappingsProperty.Get(dataPointParameters);

            if (stateMappingParameter == null || stateMappingParameter.Count == 0)
            {
              stateMappingValues = Array.Empty<string>();
              stateMappingKeys = Array.Empty<int>();

              EmitDeviceItemError(dataPoint, SH.Format(GT._("Missing {0}"), MqttDataPointParameters.StateMappingsProperty.GetMetadataDisplayName()));
            }
            else
            {
              stateMappingValues = new string[stateMappingParameter.Count];
              stateMappingKeys = new int[stateMappingParameter.Count];

              var i = 0;
              // Only the first unknown-value entry is moved to the front; any later ones stay in
              // place as ordinary entries.
              var unknownStateMapping = stateMappingParameter.FirstOrDefault(m => m.IsUnknownValue);

              if (unknownStateMapping != null)
              {
                hasUnknownStateType = true;

                // In a read-only group the unknown entry keeps its number with an empty text;
                // otherwise it keeps its text with 0. With Off=0, On=1 and unknown 99/"?", a
                // read-only group gets Keys ["", "Off", "On"] and Values [99, 0, 1].
                if (DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.ReadOnly)
                {
                  stateMappingValues[i] = string.Empty;
                  stateMappingKeys[i++] = (int)unknownStateMapping.Value;
                }
                else
                {
                  stateMappingValues[i] = unknownStateMapping.Text;
                  stateMappingKeys[i++] = 0;
                }
              }

              foreach (var mapping in stateMappingParameter)
              {
                if (mapping != unknownStateMapping)
                {
                  stateMappingValues[i] = mapping.Text;
                  stateMappingKeys[i++] = (int)mapping.Value;
                }
              }
            }

            mqttVarAddress.Parser = new StateMappingParser()
            {
              HasUnknownState = hasUnknownStateType,
              Keys = stateMappingValues.Select(text => new ShortString(text)).ToArray(),
              Values = stateMappingKeys,
              Prefix = new ShortString(prefixStr),
              Suffix = new ShortString(suffixStr),
              OutType = dataPointMappingType,
            };

            break;
          // Date, time and date-time points need a format string the helper can parse. On failure
          // no parser is assigned and an error is reported.
          case ParserType.Date:
          case ParserType.Time:
          case ParserType.DateTime:
            var format = MqttDataPointParameters.FormatStringProperty.Get(dataPointParameters);

            if (GenericParserDeployHelper.TryParseFormatString(formatterType, format, prefixStr, suffixStr, dataPointMappingType, out var formatStringParser))
            {
              mqttVarAddress.Parser = formatStringParser;
            }
            else
            {
              EmitDeviceItemError(dataPoint, GT._("Empty or invalid format string"));
            }
            
            break;
          case ParserType.Length:

            // A length parser in a write-only group is reported as an error but still assigned.
            if (groupTypeValue == GroupTypeEnum.WriteOnly)
            {
              EmitDeviceItemError(dataPoint, GT._("Length is supported only in Read groups"));
            }

            mqttVarAddress.Parser = new LengthParser()
            {
              OutType = dataPointMappingType,
              LengthType = MqttDataPointParameters.MeasureTypeProperty.Get(dataPointParameters),
            };

            break;
        }

        // Any formatter type without a case above, including None, returns the address with no
        // parser.
        return mqttVarAddress;
      }

      /// <summary>
      /// Only elementary base types map to a value type. Anything else yields MappingType.NotAvailable.
      /// </summary>
      private MappingType GetMappingType(LibraryElement type)
      {
        // The type's base type is what is checked, so a type whose base is DINT maps to Int32.
        if (BackendHelpers.GetTypeBaseType(type as RALROVO.SharkPLC.Compiler.STLib.Type) is ElementaryType elementaryType)
        {
          switch (elementaryType.Type)
          {
            default:
              break;
            case ElementaryType.Kind.Sint:
              return MappingType.Int8;
            case ElementaryType.Kind.Int:
              return MappingType.Int16;
            case ElementaryType.Kind.Dint:
              return MappingType.Int32;
            case ElementaryType.Kind.Lint:
              return MappingType.Int64;
            case ElementaryType.Kind.Usint:
              return MappingType.UInt8;
            case ElementaryType.Kind.Uint:
              return MappingType.UInt16;
            case ElementaryType.Kind.Udint:
              return MappingType.UInt32;
            case ElementaryType.Kind.Ulint:
              return MappingType.UInt64;
            case ElementaryType.Kind.Real:
              return MappingType.Float32;
            case ElementaryType.Kind.Lreal:
              return MappingType.Float64;
            case ElementaryType.Kind.Time:
              return MappingType.Time;
            case ElementaryType.Kind.Tod:
              return MappingType.Tod;
            case ElementaryType.Kind.Date:
              return MappingType.Date;
            case ElementaryType.Kind.Dt:
              return MappingType.DT;
            case ElementaryType.Kind.Bool:
              return MappingType.Bool;
            case ElementaryType.Kind.Byte:
              return MappingType.Byte;
            case ElementaryType.Kind.Word:
              return MappingType.Word;
            case ElementaryType.Kind.Dword:
              return MappingType.Dword;
            case ElementaryType.Kind.Lword:
              return MappingType.Lword;
            case ElementaryType.Kind.String:
              return MappingType.String;
          }
        }

        return MappingType.NotAvailable;
      }

      /// <summary>
      /// Unlisted types default to 1 byte. String and not-available types count as 8 bytes.
      /// </summary>
      private byte GetMappingTypeSize(MappingType type)
      {
        // Gives the byte count the hexadecimal byte order is checked against.
        switch (type)
        {
          default:
          case MappingType.Byte:
          case MappingType.UInt8:
          case MappingType.Int8:
          case MappingType.Bool:
            return 1;
          case MappingType.Word:
          case MappingType.UInt16:
          case MappingType.Int16:
            return 2;
          case MappingType.Dword:
          case MappingType.UInt32:
          case MappingType.Int32:
          case MappingType.Float32:
            return 4;
          case MappingType.Lword:
          case MappingType.UInt64:
          case MappingType.Int64:
          case MappingType.Float64:
          case MappingType.String:
          case MappingType.NotAvailable:
            return 8;
        }
      }

      #endregion

    }
    #endregion
  }
}
