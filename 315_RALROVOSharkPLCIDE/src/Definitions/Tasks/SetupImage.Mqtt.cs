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
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers;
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

    [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 1142)]
    private static void SetupMqtt(DeployTaskParameters deployParams)
    {
      // The inner handler turns known setup failures into errors tied to items. Any other
      // exception is traced with its message instead. In both cases the deploy is marked as
      // failed.
      try
      {
        try
        {
          var mqttDeploy = new MqttDeploy(deployParams, TcpLinkProtocol.Key);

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

    internal class MqttDeploy : RealTimeChannelDeployHelper
    {
      private Protocol m_LinkProtocol;
      private Dictionary<GroupParameters, ushort> m_GroupToTopicId;
      private Dictionary<GroupParameters, ushort> m_GroupToProcessorMap;
      private Dictionary<Item, ushort> m_DataPointToIdentifierMap;

      private const byte StringState = 100;

      public MqttDeploy(DeployTaskParameters deployParams, Protocol linkProtocol) : base(linkProtocol, MqttProtocol.Key, deployParams)
      {
        m_LinkProtocol = linkProtocol;

        m_GroupToTopicId = new Dictionary<GroupParameters, ushort>();
        m_GroupToProcessorMap = new Dictionary<GroupParameters, ushort>();
        m_DataPointToIdentifierMap = new Dictionary<Item, ushort>();
      }


      private ChannelSection[] DeployMqttTcp()
      {
        var result = new List<ChannelSection>();

        var deviceBuffer = new Dictionary<EndPoint, DriverSection>();

        var hwProps = ControllerProperties.HwResources.Get(m_DeployParams.Controller);

        foreach (var channel in m_StructuresContainer.Channels)
        {
          // One TCP channel section is added per channel, even when the channel has no devices.
          var mqttSection = new TcpChannelSection(m_DeployParams.Image,
              7,
              HwChannelIdGenerators.Current.Get(channel).ChannelId(channel)
            );

          var linkPars = ChannelProperties.CommunicationProtocol.Get(channel);

          if (m_StructuresContainer.Devices.ContainsKey(channel) && mqttSection != null)
          {
            mqttSection.ParametersMapping.Add((ushort)IOLinkMapping.Enable
              , m_DeployParams.GetParameterFileId(channel, "Enable"));

            var fqChannelErrorName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.ChannelErrorCode);
            var fqChannelStatusName = GetAttributeFqName(m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.ChannelStatus);
            var maxTelegramDuration = MqttProtocol.MaxTelegramDurationProperty.Get(linkPars);

            foreach (var device in m_StructuresContainer.Devices[channel])
            {
              if (DeviceProperties.DeviceRoleProperty.Get(device) == DeviceRole.Master)
              {
                ValidateProperties(device, device);
                ValidateProperties(DeviceProperties.DeviceParameters.Get(device), device);

                var topicIndexer = new Dictionary<string, ushort>();
                var groupIndexer = new Dictionary<string, ushort>();
                var processorIndexer = new Dictionary<IMessageProcessor, ushort>();

                // A device without groups, or with a null group list, still gets a section, with
                // empty topic and processor lists.
                if (!m_StructuresContainer.Groups.TryGetValue(device, out var groups) || groups == null) groups = Array.Empty<Item>();

                var willPerDevice = false;

                foreach (var group in groups)
                {
                  var groupParams = DataPointProperties.GroupParameters.Get(group);
                  var topic = MqttGroupParameters.TopicProperty.Get(groupParams);
                  IMessageProcessor groupProcessor = null;

                  var groupTypeValue = DataPointProperties.GroupTypeProperty.Get(group);
                  
                  switch (groupTypeValue)
                  {
                    case GroupTypeEnum.Read:

                      if (!ValidateTopic(topic, channel, device, group, GroupTypeEnum.Read)) continue;

                      // Subscribe topics and publish topics are numbered independently, starting
                      // at 0 per device. Groups that share a topic string also share its id.
                      if (!topicIndexer.TryGetValue(topic, out var subscribeTopicId))
                      {
                        // Once 65535 distinct topics exist, further groups are skipped without an
                        // error and get no topic id.
                        if (topicIndexer.Count >= UInt16.MaxValue) continue;
                        subscribeTopicId = (ushort)topicIndexer.Count;
                        topicIndexer[topic] = subscribeTopicId;
                      }

                      // Dictionary.Add throws if the same GroupParameters instance shows up twice;
                      // the outer handler reports that as an unhandled deploy exception.
                      m_GroupToTopicId.Add(groupParams, subscribeTopicId);

                      break;
                    case GroupTypeEnum.Write:

                      // The will check runs before topic validation, so a will group with an
                      // invalid topic still counts toward the one-per-device limit.
                      if (MqttGroupParameters.IsWillProperty.Get(groupParams))
                      {
                        if (willPerDevice)
                        {
                          EmitDeviceItemError(group, GT._("Will can only be set once per device"));
                        }

                        willPerDevice = true;
                      }

                      if (!ValidateTopic(topic, channel, device, group, GroupTypeEnum.Write)) continue;

                      if (!groupIndexer.TryGetValue(topic, out var publishTopicId))
                      {
                        if (groupIndexer.Count >= UInt16.MaxValue) continue;
                        publishTopicId = (ushort)groupIndexer.Count;
                        groupIndexer[topic] = publishTopicId;
                      }

                      m_GroupToTopicId.Add(groupParams, publishTopicId);

                      break;
                  }

                  var templateProp = MqttGroupParameters.PayloadTemplateProperty.Get(groupParams);

                  switch (templateProp)
                  {
                    case SimpleJPathTemplate jpathTemplate:
                      DeploySimpleJpath(group, jpathTemplate, out groupProcessor);
                      break;
                    case SimpleTextTemplate textTemplate:
                      DeploySimpleText(group, textTemplate, out var templatedBlobProcessor);
                      groupProcessor = templatedBlobProcessor;
                      break;
                    default:
                      EmitDeviceItemError(group, SH.Format(GT._("Unsupported type of template: '{0}'"), templateProp?.GetType().Name ?? "<null>"));
                      break;
                  }

                  // Processor ids follow the order in which groups are processed.
                  // MessageProcessors is built from the same dictionary's keys, and since nothing
                  // is ever removed they stay in insertion order, so each id equals its index in
                  // that array.
                  if (groupProcessor != null)
                  {
                    // The id is taken from the count before insertion, so ids run 0, 1, 2 and so
                    // on.
                    var id = (ushort)processorIndexer.Count;
                    processorIndexer.Add(groupProcessor, id);
                    m_GroupToProcessorMap.Add(groupParams, id);
                  }
                }

                if(processorIndexer.Count > UInt16.MaxValue)
                {
                  DeployTask.EmitError(this.m_DeployParams.Controller, new Item[] { channel, device }, GT._("Device cannot contain more than 65535 groups"));
                  this.m_DeployParams.ContainsError = true;
                }

                // Cleared for every device so that the base deploy only sees the sections of the
                // current device.
                deviceBuffer.Clear();
                m_DontRemoveEmptyGroups = true;

                if (base.DeployCallbackDevice(linkPars, MqttProtocol.MaxTelegramDurationProperty, MqttProtocol.PauseBetweenTelegramsProperty, mqttSection, deviceBuffer, device) is MqttTcpSection mqttTcpSection)
                {
                  var mqttnp = DeviceProperties.DeviceParameters.Get(device) as MqttDeviceParameters;
                  var mqttda = new MqttDeviceAddress(mqttTcpSection);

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

                  // Seconds are truncated, then clamped to 1..65535 to fit the 16-bit field. For
                  // example, 0.4 s becomes 1 and 100000 s becomes 65535.
                  mqttTcpSection.KeepAliveTimeoutSeconds = (ushort)Math.Max(1, Math.Min(0xFFFF, (int)MqttDeviceParameters.KeepAliveTimeoutProperty.Get(mqttnp).TotalSeconds));
                  mqttTcpSection.QoSTimeoutSeconds = (ushort)Math.Max(1, Math.Min(0xFFFF, (int)MqttDeviceParameters.QoSTimeoutProperty.Get(mqttnp).TotalSeconds));
                  // Unlike the other timeouts, the session expiry may be 0, so its lower bound is
                  // 0.
                  mqttTcpSection.SessionExpiryIntervalSeconds = (ushort)Math.Max(0, Math.Min(0xFFFF, (int)MqttDeviceParameters.SessionExpiryIntervalProperty.Get(mqttnp).TotalSeconds));

                  // Array positions have to match the ids handed out above, which are the
                  // dictionary counts at insertion time.
                  mqttTcpSection.PublishTopics = groupIndexer.Keys.ToArray();
                  mqttTcpSection.TopicFilters = topicIndexer.Keys.ToArray();
                  // At most 65535 processors are written; the overflow is already reported as an
                  // error above.
                  mqttTcpSection.MessageProcessors = processorIndexer.Keys.Take(Math.Min(ushort.MaxValue, processorIndexer.Count)).ToArray();

                  mqttTcpSection.AddDevices(new[] { mqttda });

                  var ext = DeviceProperties.DeviceExtension.Get(device);

                  // DummyDeviceExtension is treated as no extension. A device address may carry
                  // only one extension.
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

          deviceBuffer.Clear();

          result.Add(mqttSection);
        }

        return result.ToArray();
      }

      private bool ValidateTopic(string topic, Item channel, Item device, Item group, GroupTypeEnum groupType)
      {
        if (string.IsNullOrEmpty(topic))
        { 
          m_DeployParams.ContainsError = true;
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Topic cannot be empty"));
          return false;
        }

        // MQTT strings carry a 16-bit length prefix, so a topic is limited to 65535 UTF-8 bytes,
        // not 65535 characters.
        if (Encoding.UTF8.GetByteCount(topic) > ushort.MaxValue)
        {
          m_DeployParams.ContainsError = true;
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Topic cannot exceed 65535 bytes"));
          return false;
        }

        // An empty topic level ("//") is rejected for every group. The wildcards '#' and '+' are
        // allowed only in subscribe (Read) topics.
        if (topic.IndexOf("//") >= 0 || ((groupType == GroupTypeEnum.Write) && (topic.IndexOf('#') >= 0 || topic.IndexOf('+') >= 0)))
        {
          m_DeployParams.ContainsError = true;
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Invalid topic"));
          return false;
        }

        // Index 0 is always valid here because empty topics were rejected above. This case only
        // warns and returns true.
        if (topic[0] == '/' || topic[topic.Length - 1] == '/')
        {
          DeployTask.EmitWarning(m_DeployParams.Controller, new[] { channel, device, group }, GT._("Leading or trailing '/' may be ambigious"));
        }

        return true;
      }

      /// <summary>
      /// Read groups get a JPath matcher processor, while Write groups get a templated blob
      /// processor. Any other group type throws.
      /// </summary>
      private void DeploySimpleJpath(Item group, SimpleJPathTemplate pattern, out IMessageProcessor processor)
      {
        var groupType = DataPointProperties.GroupTypeProperty.Get(group);

        switch (groupType)
        {
          case GroupTypeEnum.Write:
            DeploySimpleJpath_WriteGroup(group, pattern, out var fixedProcessor);
            processor = fixedProcessor;
            return;
          case GroupTypeEnum.Read:
            break;
          default:
            throw new NotImplementedException(groupType.ToString());
        }

        var blobProcessor = new JPathProcessor();
        var groupMatchers = new Dictionary<string, (int PatternId, int MaxMatch)>();
        var inputSpan = pattern.Template;
        var constraints = pattern.DataPointNames;
        var patterns = new List<(string Pattern, JPathTokenBase[] Tokens, BitStack64 RecursiveFlags)>();
        JPathTokenBase[] tokens = default;
        BitStack64 recFlags = default;

        foreach (var kvp in pattern.Keys)
        {
          if (!JPathFactory.TryParse(kvp.AsSpan(), ref tokens, ref recFlags))
          {
            EmitDeviceItemError(group, SH.Format(GT._("Cannot parse key pattern '{0}'"), kvp));
            continue;
          }

          patterns.Add((kvp, tokens, recFlags));
        }

        byte[] temporaryBuffer = null;
        SimpleJPathTemplate.SimpleJPathDataPointMapping[] matchers;
        Utf8JsonReader jsonReader;

        try
        {
          // A rented array may be longer than requested, so only byteCount bytes are passed on.
          // The array is returned in the finally block, even when pattern creation throws.
          temporaryBuffer = ArrayPool<byte>.Shared.Rent(UTF8Helpers.GetUTF8ByteCount(inputSpan.Span));
          var byteCount = UTF8Helpers.GetUTF8Bytes(inputSpan.Span, new Span<byte>(temporaryBuffer));

          matchers = SimpleJPathTemplate.CreatePatterns(new Span<byte>(temporaryBuffer, 0, byteCount), constraints.Keys, patterns, new HashSet<string>(), out _, out var unkownDataPoints, out jsonReader);

          foreach (var u in unkownDataPoints)
            EmitDeviceItemError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), u));
        }
        finally
        {
          if (temporaryBuffer != null)
            ArrayPool<byte>.Shared.Return(temporaryBuffer);
        }

        JsonException exception = null;

        try
        {
          // A JSON error is reported with a 1-based line number. The exception's line number
          // starts at 0.
          jsonReader.Read();
        }
        catch (JsonException e)
        {
          exception = e;
        }

        if (exception != null)
        {
          if (exception.LineNumber != null)
          {
            EmitDeviceItemError(group, SH.Format(GT._("Failed to read JSON (line: {0})"), exception.LineNumber.Value + 1));
          }
          else
          {
            EmitDeviceItemError(group, GT._("Failed to read JSON Template"));
          }
        }

        if (!m_StructuresContainer.DataPoints.TryGetValue(group, out var datapointsInGroup))
          datapointsInGroup = Array.Empty<Item>();

        var datapointToMatcher = new Dictionary<Item, SimpleJPathTemplate.SimpleJPathDataPointMapping>();

        foreach (var matcher in matchers)
        {
          if (constraints.TryGetValue(matcher.DataPointName, out var constraintItem))
          {
            if (constraintItem.Element is Item dataPoint)
            {
              // A mapping with Counter 0 is ignored without an error. A data point that is already
              // mapped, or whose Counter is above 1, is reported as mapped more than once.
              if (matcher.Counter == 0) continue;
              else if (!datapointToMatcher.ContainsKey(dataPoint) && matcher.Counter == 1)
              {
                datapointToMatcher[dataPoint] = matcher;

                // Pattern ids are assigned in order of first use. MaxMatch keeps the highest match
                // index seen for each pattern.
                if (!groupMatchers.TryGetValue(matcher.Pattern, out var state))
                {
                  state.PatternId = groupMatchers.Count;
                  state.MaxMatch = matcher.MatchId;
                  groupMatchers[matcher.Pattern] = state;
                }
                else if (state.MaxMatch < matcher.MatchId)
                {
                  state.MaxMatch = matcher.MatchId;
                  groupMatchers[matcher.Pattern] = state;
                }

                // Packs the pattern index into the high byte and the match index into the low
                // byte. For example, PatternId 2 and MatchId 5 give 0x0205 (517). Both parts are
                // masked to 8 bits, so a MatchId above 255 wraps; that case is reported just
                // below.
                m_DataPointToIdentifierMap[dataPoint] = (ushort)((((state.PatternId) << 8) & 0xFF00) | (matcher.MatchId & 0xFF));

                if (matcher.MatchId > byte.MaxValue)
                {
                  EmitDeviceItemError(dataPoint, GT._("Match Id of DataPoint cannot exceed 255"));
                }

                continue;
              }
              else
              {
                EmitDeviceItemError(dataPoint, GT._("DataPoint is mapped more than once"));
                continue;
              }
            }
          }

          // Reached both when the name is not among the template's data points and when its
          // reference is not an Item.
          EmitDeviceItemError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), matcher.DataPointName));
        }

        if (groupMatchers.Count > ushort.MaxValue)
        {
          EmitDeviceItemError(group, SH.Format(GT._("Group contains more than 255 unique patterns")));
        }

        var jPathMatchers = new List<JPathFormula>();
        var tokenIndexer = new Dictionary<JPathTokenBase, int>();
        JPathTokenBase[] formulaTokens = default;
        BitStack64 formulaFlags = default;

        // Formulas are emitted in PatternId order, so a formula's index equals the high byte of
        // the identifiers built above.
        foreach (var kvp in groupMatchers.OrderBy(kvp => kvp.Value.PatternId))
        {
          if (!JPathFactory.TryParse(kvp.Key.AsSpan(), ref formulaTokens, ref formulaFlags))
          {
            EmitDeviceItemError(group, SH.Format(GT._("Cannot parse pattern '{0}'"), kvp.Key));
            continue;
          }

          // Tokens are deduplicated across all formulas. Each formula stores byte indexes into the
          // shared Tokens array, so at most 256 distinct tokens can be addressed.
          var tokenMapping = new byte[formulaTokens.Length];

          for (int i = 0; i < formulaTokens.Length; i++)
          {
            if (!tokenIndexer.TryGetValue(formulaTokens[i], out var index))
            {
              index = tokenIndexer.Count;
              tokenIndexer[formulaTokens[i]] = index;
            }

            tokenMapping[i] = (byte)index;
          }

          // MaxMatch is stored as a count, which is the highest match index plus one.
          jPathMatchers.Add(new JPathFormula { MaxMatch = (byte)(kvp.Value.MaxMatch + 1), RecursiveFlags = formulaFlags.Value, TokenMap = tokenMapping });
        }

        blobProcessor.Tokens = tokenIndexer.Keys.ToArray();
        blobProcessor.Formulas = jPathMatchers.ToArray();
        processor = blobProcessor;
      }

      private void DeploySimpleJpath_WriteGroup(Item group, SimpleJPathTemplate pattern, out TemplatedBlobProcessor templatedBlobProcessor)
      {
        var inputSpan = (ReadOnlyMemory<char>)pattern.Template;
        var constraints = pattern.DataPointNames;
        var patterns = new List<(string Pattern, JPathTokenBase[] Tokens, BitStack64 RecursiveFlags)>();
        JPathTokenBase[] tokens = default;
        BitStack64 recFlags = default;

        foreach (var kvp in pattern.Strings)
        {
          if (!JPathFactory.TryParse(kvp.AsSpan(), ref tokens, ref recFlags))
          {
            EmitDeviceItemError(group, SH.Format(GT._("Cannot parse string pattern '{0}'"), kvp));
            continue;
          }

          patterns.Add((kvp, tokens, recFlags));
        }

        // Identifiers start at 1 because 0 marks a segment that carries only static content.
        ushort datapointIdentifierCounter = 1;
        var segments = new List<TemplatedBlobProcessor.Segment>();
        var unresolvedKeySegments = SimpleJPathTemplate.CreatePatterns_WriteTemplate(UTF8Helpers.GetUTF8ByteArray(inputSpan.Span).AsMemory(), (IReadOnlyList<string>)pattern.Strings, out var jsonReader);

        foreach (var unresolvedKeySegment in unresolvedKeySegments)
        {
          if (unresolvedKeySegment.DataPointNames != null && unresolvedKeySegment.DataPointNames.Length > 0)
          {
            // The static bytes before a placeholder are attached only to the first data point in
            // that segment. Any further data points in the same segment get empty content.
            ReadOnlyMemory<byte> staticContent = unresolvedKeySegment.Segment;

            for (int i = 0; i < unresolvedKeySegment.DataPointNames.Length; i++)
            {
              // A reference counts only when it resolves to an Item whose group name equals this
              // group's name.
              if (!(pattern.DataPointNames.TryGetValue(unresolvedKeySegment.DataPointNames[i], out var reference) && (reference?.Element is Item dataPoint) && (DataPointProperties.GroupProperty.Get(dataPoint) == group.GetName())))
              {
                EmitDeviceItemError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), unresolvedKeySegment.DataPointNames[i]));
                continue;
              }

              // A data point that already has an identifier reuses it, so it can appear in several
              // segments.
              if (!m_DataPointToIdentifierMap.TryGetValue(dataPoint, out var identifier))
              {
                m_DataPointToIdentifierMap[dataPoint] = identifier = datapointIdentifierCounter++;
              }

              segments.Add(new TemplatedBlobProcessor.Segment
              {
                Content = staticContent,
                Identifier = identifier,
              });

              staticContent = ReadOnlyMemory<byte>.Empty;
            }
          }
          else
          {
            segments.Add(new TemplatedBlobProcessor.Segment
            {
              Content = unresolvedKeySegment.Segment,
              Identifier = 0,
            });
          }
        }

        JsonException exception = null;

        try
        {
          jsonReader.Read();
        }
        catch (JsonException e)
        {
          exception = e;
        }

        if (exception != null)
        {
          if (exception.LineNumber != null)
          {
            EmitDeviceItemError(group, SH.Format(GT._("Failed to read JSON (line: {0})"), exception.LineNumber.Value + 1));
          }
          else
          {
            EmitDeviceItemError(group, GT._("Failed to read JSON Template"));
          }
        }

        templatedBlobProcessor = new TemplatedBlobProcessor { Segments = segments.ToArray() };
      }

      private void DeploySimpleText(Item group, SimpleTextTemplate textFormatter, out TemplatedBlobProcessor templatedBlobProcessor)
      {
        // A doubled start marker is passed as the escape for a literal start marker.
        if (!SimpleTextTemplate.Parser.TryCreateParser(
          textFormatter.Template.Span,
          textFormatter.StartMarker.AsSpan(), textFormatter.EndMarker.AsSpan(), $"{textFormatter.StartMarker}{textFormatter.StartMarker}".AsSpan(),
          out var parser))
        {
          EmitDeviceItemError(group, SH.Format(GT._("Failed to read template.")));
          templatedBlobProcessor = null;
          return;
        }

        // A null name dictionary is treated as empty, so every placeholder is then reported as
        // unknown.
        var datapoints = textFormatter.DataPointNames ?? new Dictionary<string, ItemReference>();

        ushort datapointIdentifierCounter = 1;
        var groupType = DataPointProperties.GroupTypeProperty.Get(group);
        var segments = new List<TemplatedBlobProcessor.Segment>();
        var currentSegment = new TemplatedBlobProcessor.Segment();

        while (parser.ReadNextToken())
        {
          switch (parser.TokenKind)
          {
            case SimpleTextTemplate.Parser.Kind.Blob:
              currentSegment = new TemplatedBlobProcessor.Segment
              {
                Content = parser.GetCleanBlob()
              };
              break;
            case SimpleTextTemplate.Parser.Kind.EscapedDataPoints:
              var names = parser.GetDataPointNames();
              // In Read groups, all names in one placeholder share a single identifier. In Write
              // groups, each name gets its own segment and identifier.
              ushort identifier = 0;

              if (names.Length > 0)
              {
                // The blob read before the placeholder is closed here with the new identifier, and
                // a fresh segment is started.
                if (groupType == GroupTypeEnum.Read)
                {
                  identifier = datapointIdentifierCounter++;
                  currentSegment.Identifier = identifier;
                  segments.Add(currentSegment);
                  currentSegment = new TemplatedBlobProcessor.Segment();
                }

                for (int i = 0; i < names.Length; i++)
                {
                  if (!(datapoints.TryGetValue(names[i], out var reference) &&
                    (reference?.Element is Item dataPoint) &&
                    (DataPointProperties.GroupProperty.Get(dataPoint) == group.GetName())))
                  {
                    EmitDeviceItemError(group, SH.Format(GT._("Unknown DataPoint '{0}' reference in pattern"), names[i]));
                    continue;
                  }

                  switch (groupType)
                  {
                    case GroupTypeEnum.Read:
                      if (!m_DataPointToIdentifierMap.TryGetValue(dataPoint, out _))
                      {
                        m_DataPointToIdentifierMap[dataPoint] = identifier;
                      }
                      else
                      {
                        EmitDeviceItemError(dataPoint, GT._("DataPoint is mapped more than once"));
                      }

                      break;
                    case GroupTypeEnum.Write:
                      if (!m_DataPointToIdentifierMap.TryGetValue(dataPoint, out identifier))
                      {
                        m_DataPointToIdentifierMap[dataPoint] = identifier = datapointIdentifierCounter++;
                      }

                      currentSegment.Identifier = identifier;
                      segments.Add(currentSegment);
                      currentSegment = new TemplatedBlobProcessor.Segment();
                      break;
                  }
                }
              }

              break;
            case SimpleTextTemplate.Parser.Kind.Invalid:
              parser.GetLinePosition(out var line, out var column);
              EmitDeviceItemError(group, SH.Format(GT._("Failed to read template (Line: {0}, Column: {1})"), line, column));
              break;
            case SimpleTextTemplate.Parser.Kind.None:
            default:
              throw new NotImplementedException(parser.TokenKind.ToString());
          }
        }

        // Trailing text after the last placeholder is kept only if there is content or an
        // identifier. This avoids an empty final segment.
        if (!currentSegment.Content.IsEmpty || currentSegment.Identifier != 0)
        {
          segments.Add(currentSegment);
        }

        templatedBlobProcessor = new TemplatedBlobProcessor { Segments = segments.ToArray() };
      }

      /// <summary>
      /// Results at Error level or above are reported as errors and mark the deploy as failed.
      /// Anything lower is reported as a warning.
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
      /// The message is attached to the channel, device and item path found through the item's
      /// parents. Only errors set ContainsError; warnings do not.
      /// </summary>
      private void EmitDeviceItemError(Item item, string message)
      {
        var dev = item.ParentsFirstOrDefault("device");
        var chn = dev.ParentsFirstOrDefault("channel");
        DeployTask.EmitError(m_DeployParams.Controller, new[] { chn, dev, item }, message);
        m_DeployParams.ContainsError = true;
      }

      private void EmitDeviceItemWarning(Item item, string message)
      {
        var dev = item.ParentsFirstOrDefault("device");
        var chn = dev.ParentsFirstOrDefault("channel");
        DeployTask.EmitWarning(m_DeployParams.Controller, new[] { chn, dev, item }, message);
      }


      #region Overridden Methods

      /// <summary>
      /// Only the TCP link protocol is supported. Any other protocol yields null.
      /// </summary>
      public override ChannelSection[] Deploy()
      {
        if (m_LinkProtocol == TcpLinkProtocol.Key)
        {
          return DeployMqttTcp();
        }

        return null;
      }

      protected override DriverSection DriverFactory(SharkExecutableImage image, FqNameAndOffset fqChannelErrorName, FqNameAndOffset fqChannelPrioRefreshName, bool integrationMode)
      {
        return new MqttTcpSection(image, fqChannelErrorName, fqChannelPrioRefreshName, 1);
      }

      protected override GroupAddress CreateGroupAddress(Item group, Item device, Item channel, VariableGroup variableGroup, Item[] mappedDatapoints)
      {
        MqttGroupParameters groupPars = (MqttGroupParameters)DataPointProperties.GroupParameters.Get(@group);

        // Groups that failed topic validation or produced no processor get no address.
        if (!m_GroupToTopicId.TryGetValue(groupPars, out var topicId))
          return null;

        if (!m_GroupToProcessorMap.TryGetValue(groupPars, out var processorId))
          return null;

        ValidateProperties(group, group);
        ValidateProperties(groupPars, group);

        // Data points without an identifier are mapped to 0.
        var mapping = new ushort[mappedDatapoints?.Length ?? 0];

        for (int i = 0; i < mappedDatapoints.Length; i++)
        {
          m_DataPointToIdentifierMap.TryGetValue(mappedDatapoints[i], out var identifier);
          mapping[i] = identifier;
        }

        ushort flags = 0;
        var groupTypeValue = DataPointProperties.GroupTypeProperty.Get(group);

        switch (groupTypeValue)
        {
          case GroupTypeEnum.Write:
            var retain = MqttGroupParameters.RetainProperty.Get(groupPars);
            var qoS = MqttGroupParameters.QoSProperty.Get(groupPars);
            var isWill = MqttGroupParameters.IsWillProperty.Get(groupPars);
            var contentType = MqttGroupParameters.ContentTypeProperty.Get(groupPars);
            // Flag layout: bit 0 is will, bit 1 is retain, bits 2-3 are QoS and bits 4-7 are the
            // content type. For example, no will, retain on, QoS 1 and content type 3 give 2 | 4 |
            // 48 = 54. Read groups keep 0.
            flags = (ushort)((isWill ? 1 : 0) | (retain ? 2 : 0) | ((((int)qoS) & 3) << 2) | (((int)contentType & 15) << 4));
            break;
        }
        
        return new MqttGroupAddress(variableGroup, processorId, topicId, flags, mapping);
      }

      protected override VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device, Item channel,
        VariableGroup variableGroup)
      {
        FqNameAndOffset fqName = CreateVariableFqNameAndOffset(dataPoint, 0);

        MqttDataPointParameters dataPointParameters = (MqttDataPointParameters)DataPointProperties.DataPointParameters.Get(dataPoint);

        ValidateProperties(dataPoint, dataPoint);
        ValidateProperties(dataPointParameters, dataPoint);

        GroupTypeEnum groupTypeValue = DataPointProperties.GroupTypeProperty.Get(dataPoint);

        string[] userMappedVars = null;

        // Write groups use the reverse bindings and Read groups the forward bindings. Any other
        // group type passes null.
        if (groupTypeValue == GroupTypeEnum.Write) userMappedVars = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
        if (groupTypeValue == GroupTypeEnum.Read) userMappedVars = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;

        var mqttVarAddress = new MqttVariableAddress(variableGroup, fqName, userMappedVars);

        var formatterType = MqttDataPointParameters.FormatterTypeProperty.Get(dataPointParameters);
        
        var st = (DataPointProperties.TypeProperty.Get(dataPoint))?.Element;
        uint arrLength = DataPointProperties.ArrayTypeLength.Get(dataPoint);

        if (st == null)
        {
          DeployTask.EmitError(m_DeployParams.Controller, new[] { channel, device, dataPoint }, GT._("Unknown or invalid assigned ST type"));
          return null;
        }

        bool isSigned = false;
        int byteLength = 1;

        if (st is ElementaryType et)
        {
          isSigned = BackendHelpers.IsTypeSigned(et);
          // The type size is in bits. Sizes below one byte, and non-elementary types, are raised
          // to 1 byte.
          byteLength = BackendHelpers.GetTypeSize(et) / 8;
        }

        if (byteLength < 1) byteLength = 1;

        var suffixStr = MqttDataPointParameters.SuffixProperty.Get(dataPointParameters);
        var prefixStr = MqttDataPointParameters.PrefixProperty.Get(dataPointParameters);

        // With automatic spaces, a non-blank prefix gets a trailing space and a non-empty suffix
        // gets a leading space. For example, "°C" becomes " °C".
        if (MqttDataPointParameters.AutomatedSpacesProperty.Get(dataPointParameters))
        {
          if (!string.IsNullOrWhiteSpace(prefixStr))
            prefixStr += " ";
          if (!string.IsNullOrEmpty(suffixStr))
            suffixStr = " " + suffixStr;
        }

        var dataPointMappingType = this.GetMappingType(st);

        // A data point missing from its group's processor falls back to DefaultValue. No case
        // below matches that value, so no parser is assigned.
        if (!m_DataPointToIdentifierMap.TryGetValue(dataPoint, out ushort identifier))
        {
          EmitDeviceItemWarning(dataPoint, GT._("DataPoint isn't mapped in the group's processor"));
          formatterType = ParserType.DefaultValue;
        }

        switch (formatterType)
        {
          case ParserType.Raw:

            ushort byteOffset = MqttDataPointParameters.DataOffsetProperty.Get(dataPointParameters);
            byte bitOffset = MqttDataPointParameters.BitOffsetProperty.Get(dataPointParameters);
            ushort byteCount = MqttDataPointParameters.ByteCountProperty.Get(dataPointParameters);
            string byteOrderString = MqttDataPointParameters.ByteOrderProperty.Get(dataPointParameters);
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
              Suffix = suffixStr,
              Prefix = prefixStr,

              PadSpaces = MqttDataPointParameters.PadSpacesProperty.Get(dataPointParameters),
              ForceSign = MqttDataPointParameters.ForceSignProperty.Get(dataPointParameters),
              MinLength = MqttDataPointParameters.MinLengthProperty.Get(dataPointParameters),
            };

            break;
          case ParserType.Hex:
            byte byteSize = GetMappingTypeSize(dataPointMappingType);
            
            byteSize = 8;
            
            if (TryTransformU32ByteOrder(MqttDataPointParameters.ByteOrderProperty.Get(dataPointParameters), byteSize, out uint hexByteOrder) != ByteOrderParserResult.Success)
            {
              EmitDeviceItemError(dataPoint, GT._("Invalid byte order"));
            }

            mqttVarAddress.Parser = new HexadecimalParser
            {
              OutType = dataPointMappingType,
              Suffix = suffixStr,
              Prefix = prefixStr,

              PadSpaces = MqttDataPointParameters.PadSpacesProperty.Get(dataPointParameters),
              UpperCase = MqttDataPointParameters.UpperCaseProperty.Get(dataPointParameters),
              MinLength = MqttDataPointParameters.MinLengthProperty.Get(dataPointParameters),

              ByteOrder = hexByteOrder,
              PrefixMode = MqttDataPointParameters.HexPrefixProperty.Get(dataPointParameters),
            };

            break;
          case ParserType.Float:

            mqttVarAddress.Parser = new FloatParser
            {
              OutType = dataPointMappingType,
              Suffix = suffixStr,
              Prefix = prefixStr,

              PadSpaces = MqttDataPointParameters.PadSpacesProperty.Get(dataPointParameters),
              ForceSign = MqttDataPointParameters.ForceSignProperty.Get(dataPointParameters),
              MinLength = MqttDataPointParameters.MinLengthProperty.Get(dataPointParameters),

              WritePrecision = MqttDataPointParameters.DecimalPlacesProperty.Get(dataPointParameters),
            };

            break;
          case ParserType.StateMapping:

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
              var unknownStateMapping = stateMappingParameter.FirstOrDefault(m => m.IsUnknownValue);

              // The unknown-state entry is always placed at index 0. In Read groups its text is
              // empty and its value kept; in Write groups its text is kept and its value is 0.
              if (unknownStateMapping != null)
              {
                hasUnknownStateType = true;

                if (DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.Read)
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
              Keys = stateMappingValues,
              Values = stateMappingKeys,
              Prefix = prefixStr,
              Suffix = suffixStr,
              OutType = dataPointMappingType,
            };

            break;
          case ParserType.TimestampDate:
          case ParserType.TimestampTime:
          case ParserType.TimestampDateTime:
            var format = MqttDataPointParameters.FormatStringProperty.Get(dataPointParameters);

            if (TryParseFormatString(formatterType, format, prefixStr, suffixStr, dataPointMappingType, out var formatStringParser))
            {
              mqttVarAddress.Parser = formatStringParser;
            }
            else
            {
              EmitDeviceItemError(dataPoint, GT._("Empty or invalid format string"));
            }
            
            break;
          case ParserType.Length:

            // This is reported as an error, but the parser is still created so the rest of the
            // deploy can go on.
            if (groupTypeValue == GroupTypeEnum.Write)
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

        return mqttVarAddress;
      }

      /// <summary>
      /// Only elementary base types map to a value type. Anything else yields MappingType.Error.
      /// </summary>
      private MappingType GetMappingType(LibraryElement type)
      {
        if (BackendHelpers.GetTypeBaseType(type as RALROVO.SharkPLC.Compiler.STLib.Type) is ElementaryType elementaryType)
        {
          switch (elementaryType.Type)
          {
            default:
              break;
            case ElementaryType.Kind.SInt:
              return MappingType.Int8;
            case ElementaryType.Kind.Int:
              return MappingType.Int16;
            case ElementaryType.Kind.DInt:
              return MappingType.Int32;
            case ElementaryType.Kind.LInt:
              return MappingType.Int64;
            case ElementaryType.Kind.USInt:
              return MappingType.UInt8;
            case ElementaryType.Kind.UInt:
              return MappingType.UInt16;
            case ElementaryType.Kind.UDInt:
              return MappingType.UInt32;
            case ElementaryType.Kind.ULInt:
              return MappingType.UInt64;
            case ElementaryType.Kind.Real:
              return MappingType.Float32;
            case ElementaryType.Kind.LReal:
              return MappingType.Float64;
            case ElementaryType.Kind.Time:
              return MappingType.TimeSpan;
            case ElementaryType.Kind.TimeOfDay:
              return MappingType.TimeOfDay;
            case ElementaryType.Kind.Date:
              return MappingType.Date;
            case ElementaryType.Kind.DateAndTime:
              return MappingType.DateTime;
            case ElementaryType.Kind.Bool:
              return MappingType.Bool;
            case ElementaryType.Kind.Byte:
              return MappingType.Byte;
            case ElementaryType.Kind.Word:
              return MappingType.Word;
            case ElementaryType.Kind.DWord:
              return MappingType.DWord;
            case ElementaryType.Kind.LWord:
              return MappingType.LWord;
            case ElementaryType.Kind.String:
              return MappingType.String;
            case ElementaryType.Kind.WString:
              return MappingType.WString;
          }
        }

        return MappingType.Error;
      }

      /// <summary>
      /// Unlisted types default to 1 byte. String, error and default types count as 8 bytes.
      /// </summary>
      private byte GetMappingTypeSize(MappingType type)
      {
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
          case MappingType.DWord:
          case MappingType.UInt32:
          case MappingType.Int32:
          case MappingType.Float32:
            return 4;
          case MappingType.LWord:
          case MappingType.UInt64:
          case MappingType.Int64:
          case MappingType.Float64:
          case MappingType.String:
          case MappingType.WString:
          case MappingType.Error:
          case MappingType.DefaultValue:
            return 8;
        }
      }

      /// <summary>
      /// The returned value is the slot index into the parameter mapping for this parser type.
      /// StringState marks the fractional-seconds run, and 255 means the character is literal text.
      /// </summary>
      private static byte GetFormatStringCharState(ParserType type, char ch)
      {
        switch (type)
        {
          case ParserType.TimestampDate:
            switch (ch)
            {
              case 'y':
                return 0;
              case 'M':
                return 1;
              case 'd':
                return 2;
            }
            break;
          case ParserType.TimestampTime:
            switch (ch)
            {
              case 'd':
                return 0;
              case 'h':
                return 1;
              case 'm':
                return 2;
              case 's':
                return 3;
              case 'f':
                return StringState;
            }
            break;
          case ParserType.TimestampDateTime:
            switch (ch)
            {
              case 'y':
                return 0;
              case 'M':
                return 1;
              case 'd':
                return 2;
              case 'h':
                return 3;
              case 'm':
                return 4;
              case 's':
                return 5;
              case 'f':
                return StringState;
            }
            break;
          default:
            break;
        }

        return 255;
      }

      public static bool TryParseFormatString(ParserType type, string formatString, string prefix, string suffix, MappingType outputType, out FormatStringParser parser)
      {
        parser = null;

        // An empty or null format string cannot yield any parameter, and the caller reports it as
        // invalid.
        if (string.IsNullOrEmpty(formatString))
          return false;

        StringBuilder stringBufferBuilder = new StringBuilder();

        const byte invalidParameter = 15;

        List<FormatStringParser.FormatStringNode> parts = new List<FormatStringParser.FormatStringNode>();
        // There are eight slots because eight 4-bit entries fill the 32-bit PartOrder. The state
        // ids returned for parameters stay below 8.
        Span<int> mappings = stackalloc int[8];
        mappings.Fill(-1);
        int paramCounter = 0;
        var hadStringState = false;

        byte activeStateId = 255;
        int startIndex = 0;

        // The prefix and suffix are merged into the same text stream, so they end up as ordinary
        // static-text nodes.
        stringBufferBuilder.Append(prefix);

        for (int i = 0; i < formatString.Length; i++)
        {
          var ch = formatString[i];
          var id = GetFormatStringCharState(type, ch);

          if (activeStateId != id)
          {
            AppendFormatStringPart(parts, stringBufferBuilder, formatString, mappings, ref paramCounter, activeStateId, ref hadStringState, i - startIndex, startIndex);
            activeStateId = id;
            startIndex = 1;
          }
          else
          {
            startIndex++;
          }
        }

        AppendFormatStringPart(parts, stringBufferBuilder, formatString, mappings, ref paramCounter, activeStateId, ref hadStringState, formatString.Length - startIndex, startIndex);

        stringBufferBuilder.Append(suffix);
        AppendTextNode(parts, stringBufferBuilder);

        uint order = 0;

        for (int i = 0; i < mappings.Length; i++)
        {
          // Each of the eight slots takes 4 bits, and an unused slot is written as 15. For
          // "dd.MM.yyyy" as a date, d is seen first (slot 2 gets 0), then M (slot 1 gets 1), then
          // y (slot 0 gets 2). That gives 0xFFFFF012.
          order |= (uint)(((mappings[i] == -1) ? invalidParameter : mappings[i]) << i * 4);
        }

        parser = new FormatStringParser(type)
        {
          OutType = outputType,
          FormatString = parts.ToArray(),
          PartCount = (byte)paramCounter,
          PartOrder = order,
        };

        // If no parameter letter was found, every nibble is 15 and the order equals uint.MaxValue,
        // so the format is rejected.
        return order != uint.MaxValue;
      }

      private static void AppendFormatStringPart(List<FormatStringParser.FormatStringNode> nodeBuffer, StringBuilder blobBuffer, string formatString, Span<int> paramIndexes, ref int paramCounter, byte stateId, ref bool hadStringState, int stateStart, int stateLength)
      {
        if (stateId == StringState)
        {
          // Only the first fractional run becomes a string node; any later one is appended as
          // text.
          if (!hadStringState)
          {
            // Pending literal text is flushed first so that the nodes keep the order they have in
            // the format string.
            AppendTextNode(nodeBuffer, blobBuffer);
            hadStringState = true;
            nodeBuffer.Add(new FormatStringParser.FormatStringNode() { Type = FormatStringParser.FormatStringNode.NodeType.String, MinLength = (byte)Math.Min(255, stateLength) });
            return;
          }
        }
        else if (stateId < 255 && paramIndexes[stateId] == -1)
        {
          // Only the first run of a given parameter letter assigns its position in the output
          // order. A later run of the same letter falls through and is copied as literal text.
          paramIndexes[stateId] = paramCounter++;
          AppendTextNode(nodeBuffer, blobBuffer);
          nodeBuffer.Add(new FormatStringParser.FormatStringNode() { Type = FormatStringParser.FormatStringNode.NodeType.Parameter, MinLength = (byte)Math.Min(255, stateLength) });
          return;
        }

        blobBuffer.Append(formatString, stateStart, stateLength);
      }

      private static void AppendTextNode(List<FormatStringParser.FormatStringNode> nodeBuffer, StringBuilder blobBuffer)
      {
        if (blobBuffer.Length > 0)
        {
          var index = 0;
          // Text longer than 4 characters, or containing any non-ASCII character, is stored as one
          // LongStaticText node.
          var isLong = blobBuffer.Length > 4;

          if (!isLong)
          {
            while (index < blobBuffer.Length && !isLong)
            {
              isLong = blobBuffer[index++] > 127;
            }
          }
          

          if (isLong)
          {
            nodeBuffer.Add(new FormatStringParser.FormatStringNode() { Blob = blobBuffer.ToString(), Type = FormatStringParser.FormatStringNode.NodeType.LongStaticText });
          }
          else
          {
            index = 0;

            for (int i = 0; i < blobBuffer.Length; i++)
            {
              // Short ASCII text is emitted as one node per character. The character is carried in
              // the low 7 bits of the node type, with bit 7 set. For example, '-' (0x2D) becomes
              // type 0xAD.
              nodeBuffer.Add(new FormatStringParser.FormatStringNode() { Type = (FormatStringParser.FormatStringNode.NodeType)(0x80 | ((int)blobBuffer[i]) & 0x7F) });
            }
          }

          // The builder is reused for the next run of text, so it must be emptied after each
          // flush.
          blobBuffer.Clear();
        }
      }

      #endregion

    }
    #endregion
  }
}
