/*
 * Downloads the v2 messaging configuration from the alarm server and turns it into three engine
 * parts: an evaluation domain, a channel access part and a fixed domain of checks. LoadDefinition
 * parses the gzip-compressed runtime definition and records the server metadata that Changed later
 * compares against. Load walks the definition's top-level nodes twice, once with EvalVisitor to
 * build filters, conditions and reactions, and once with ChannelVisitor to build channel objects.
 * Evaluation parts refer to each other by Id strings, not by object references. The NodeBase
 * overload in each visitor throws and names the node's Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Messaging.Definition.RuntimeV2;
using RALROVO.AlarmServer.Messaging.EngineV2.Actions;
using RALROVO.AlarmServer.ServerAccess;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Xml;
using RALROVO.Core.RemoteAccess;
using RALROVO.Core.VisitorPattern;

using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;


namespace RALROVO.AlarmServer.Messaging.EngineV2.Loaders
{

   public class V2MsgLoader : MsgConfigLoader
   {

      /// <summary>
      /// Server metadata recorded by the last LoadDefinition call; Changed uses its modification
      /// stamp as the baseline.
      /// </summary>
      private Metadata m_PrevMeta;
      private Content? m_PureConfigurationData;
      private Content? m_PureConfigurationDataPrev;
      /// <summary>
      /// Each assignment first moves the current value into m_PureConfigurationDataPrev, so exactly
      /// one earlier value is kept; assigning the same value twice leaves both fields equal.
      /// </summary>
      protected Content? PureConfigurationData
      {
         get { return m_PureConfigurationData; }
         set
         {
            m_PureConfigurationDataPrev = m_PureConfigurationData;
            m_PureConfigurationData = value;
         }
      }
      /// <summary>
      /// Source tag passed to MessagingEngineTrace when Load logs.
      /// </summary>
      private const string Id = @"LOADER_V2";

      public V2MsgLoader(AlarmServerClient aserver, ClientDefinition def)
         : base(aserver, def)
      {
      }

      /// <summary>
      /// Reads fresh metadata for the v2 config path and returns true only when the server's
      /// modification stamp is strictly later than the one recorded at the last load; an equal
      /// stamp gives false. It throws ApplicationException when the server reports no Id for that
      /// data.
      /// </summary>
      public override bool Changed()
      {
         var dataId = DataId.FromPath(ClientDefinition.ClientConfigPathV2);
         var meta = AlarmServerClient.GetMetadataOfPersistentData(dataId);
         if (meta.ServerPart.Id == null)
         {
            // ===> v2 configuration is not present at all 
            throw new ApplicationException();
         }

         return (meta.ServerPart.Modified > m_PrevMeta.ServerPart.Modified);
      }

      /// <summary>
      /// The download delivers the stream to the lambda, which parses it into the captured config
      /// variable. If the callback never runs, config stays null and Load rejects it.
      /// </summary>
      protected virtual RuntimeDefinition LoadDefinition()
      {
         RuntimeDefinition config = null;
         Action<System.IO.Stream> processStream = (stream) =>
                                                      {
                                                         var serializer = new RalrovoXmlSerializer(stream, null);
                                                         config = RuntimeDefinition.ReadFrom(serializer);
                                                      };
         var dataId = DataId.FromPath(ClientDefinition.ClientConfigPathV2);
         AlarmServerClient.DownloadClientData(dataId, TransferCompression.GZip, new SyncReadFromStreamDelegate(processStream));
         // Metadata is fetched after the download and becomes the baseline for later Changed
         // calls.
         m_PrevMeta = AlarmServerClient.GetMetadataOfPersistentData(dataId);
         return config;
      }

      /// <summary>
      /// Builds the parts in a fixed order: evaluation, channel access, then checks.
      /// </summary>
      public override IEnumerable<EnginePart> Load()
      {
         MessagingEngineTrace.LogEvent(TraceEventType.Verbose, Id, @"Loading ..");

         var res = new List<EnginePart>();
         var config = LoadDefinition();
         // A missing definition, or one with any parse errors, aborts the load. The exception
         // message joins the errors with newlines, or is empty when config is null.
         if ((null == config) || (config.Errors.Count > 0))
            throw new ApplicationException(null == config ? string.Empty : string.Join(Environment.NewLine, config.Errors.ToArray()));

         res.Add(GetEvaluation(config, @"evaluation"));
         res.Add(GetChannelAccess(config, @"channel_access"));
         res.Add(GetChecks(@"eval_check"));
         return res;
      }

      /// <summary>
      /// Runs EvalVisitor over each top-level definition node, calling OnVisited only when
      /// OnVisiting returns true, and then adds the collected parts in visit order. The node
      /// counter starts at 0, so reaction instance numbers restart on every load.
      /// </summary>
      protected virtual EnginePart GetEvaluation(RuntimeDefinition config, string name)
      {
         var res = new EvaluationDomain(name);

         var parts = new List<EvaluationPart>();
         var visitor = new EvalVisitor(0, parts, config);
         foreach (NodeBase nb in config.Definitions)
         {
            if (visitor.OnVisiting(nb))
               ((VisitorBase)visitor).OnVisited(nb);
         }

         foreach (EvaluationPart ep in parts)
         {
            res.AddPart(ep);
         }
         // Appends a ReportEvaluationErrors action gated by a ConditionDelayedTrueAfterInit. The
         // two are linked through the condition's fresh GUID Id, and both must be added to the
         // domain.
         var delAction = new ReportEvaluationErrors();
         var delCond = new EvaluationParts.ConditionDelayedTrueAfterInit(Guid.NewGuid().ToString());
         delAction.EnableCondition = delCond.Id;
         res.AddPart(delAction);
         res.AddPart(delCond);

         return res;
      }

      /// <summary>
      /// Uses the same OnVisiting/OnVisited walk as GetEvaluation, but collects channel objects and
      /// registers each one with the ChannelAccess part.
      /// </summary>
      protected virtual EnginePart GetChannelAccess(RuntimeDefinition config, string name)
      {
         var res = new ChannelAccess();

         var channels = new List<ChannelBase>();
         var visitor = new ChannelVisitor(channels);
         foreach (NodeBase nb in config.Definitions)
         {
            if (visitor.OnVisiting(nb))
               ((VisitorBase)visitor).OnVisited(nb);
         }

         foreach (ChannelBase ch in channels)
         {
            res.AddChannel(ch);
         }

         return res;
      }

      /// <summary>
      /// Builds a domain of three fixed parts that does not depend on the loaded definition.
      /// </summary>
      protected virtual EnginePart GetChecks(string name)
      {
         var res = new EvaluationDomain(name);

         res.AddPart(new AlarmAcknowledge());
         res.AddPart(new CheckSmsChannels());
         res.AddPart(new ReportActivity());

         return res;
      }

      /// <summary>
      /// Maps channel definition nodes to runtime channel objects and appends them to the caller's
      /// list. Variable, Reaction, ReactionDelay and ReactionBinding nodes are accepted and return
      /// true without producing anything.
      /// </summary>
      protected class ChannelVisitor : VisitorBase
      {
         #region publics

         public ChannelVisitor(List<ChannelBase> toFill)
            : base(true)
         {
            m_ToFill = toFill;
         }

         #region IDefinitionVisitor members

         public bool OnVisited(Variable o)
         {
            return true;
         }

         public bool OnVisited(Reaction o)
         {
            return true;
         }

         public bool OnVisited(ReactionDelay o)
         {
            return true;
         }
         public bool OnVisited(ReactionBinding o)
         {
            return true;
         }

         // ===> channels

         public bool OnVisited(Definition.RuntimeV2.GsmChannel o)
         {
            var channel = new Channels.GsmChannel();
            channel.BaudRate = o.BaudRate;
            channel.DataBits = o.DataBits;
            channel.HandShake = o.HandShake;
            channel.Id = o.Id;
            channel.ModemType = o.ModemType;
            channel.Parity = o.Parity;
            // When UsePin is false the stored PIN is ignored and 0 is used instead.
            channel.Pin = o.UsePin ? o.Pin : 0;
            channel.PortMode = o.PortMode;
            channel.PortName = o.PortName;
            channel.StopBits = o.StopBits;
            channel.ModemPorts = o.ModemPorts;
            m_ToFill.Add(channel as ChannelBase);
            return true;
         }

         public bool OnVisited(MailChannel o)
         {
            // Copies every mail setting, including the OAuth2 fields, into an SmtpServer channel
            // under the node's Id.
            var channel = new Channels.SmtpServer();
            channel.Host = o.Host;
            channel.Id = o.Id;
            channel.Password = o.Password;
            channel.Port = o.Port;
            channel.SecureAuthentication = o.SecureAuthentication;
            channel.SecureConnection = o.SecureConnection;
            channel.User = o.User;
            channel.Sender = o.Sender;
            channel.UseAuthentication = o.UseAuthentication;
            channel.UseOAuth2 = o.UseOAuth2;
            channel.ClientId = o.ClientId;
            channel.ClientSecret = o.ClientSecret;
            channel.Scopes = o.Scopes;
            channel.RefreshToken = o.RefreshToken;
            m_ToFill.Add(channel as ChannelBase);
            return true;
         }

         public bool OnVisited(TelrirelWebServiceChannel o)
         {
            // Carries only host, access code and Id over to the runtime channel.
            var channel = new Channels.TelrirelWebService();

            channel.Host = o.Host;
            channel.AccessCode = o.AccessCode;
            channel.Id = o.Id;
            m_ToFill.Add(channel as ChannelBase);
            return true;
         }

         public bool OnVisited(Definition.RuntimeV2.SkypeChannel o)
         {
            // Only the Id is carried over.
            var channel = new Channels.SkypeChannel();
            channel.Id = o.Id;
            m_ToFill.Add(channel as ChannelBase);
            return true;
         }

         public bool OnVisited(Definition.RuntimeV2.TwitterChannel o)
         {
            var channel = new Channels.TwitterChannel();
            channel.Name = o.Name;
            channel.Id = o.Id;
            channel.Password = o.Password;
            m_ToFill.Add(channel as ChannelBase);
            return true;
         }

         #endregion

         /// <summary>
         /// Fallback overload: it throws and names the node's Id.
         /// </summary>
         public bool OnVisited(NodeBase o)
         {
            throw new ApplicationException(string.Format(@"not covered node {0}", o.Id));
         }

         #endregion

         private readonly List<ChannelBase> m_ToFill;
      }

      /// <summary>
      /// Translates evaluation nodes into evaluation parts, keeping each node's Id so that other
      /// parts can reference it. The definition is kept for its StructureVersion, and the counter
      /// numbers the reaction instances created for bindings.
      /// </summary>
      protected class EvalVisitor : VisitorBase
      {

         #region publics

         public EvalVisitor(long nodeCnt, List<EvaluationPart> toFill, RuntimeDefinition definition)
            : base(true)
         {
            m_ToFill = toFill;
            m_NodeCounter = nodeCnt;
            m_Definition = definition;
         }

         #region IDefinitionVisitor members

         public bool OnVisited(BlockFilter o)
         {
            // Like the other filters here, it reads only the first input; LINQ First throws
            // InvalidOperationException when Inputs is empty.
            var filter = new CollectionBlockFilter(o.Id) { Source = o.Inputs.First().Id };
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(CollectionNotEmptyCondition o)
         {
            var filter = new ConditionCollectionNotEmpty(o.Id, false) { Source = o.Inputs.First().Id };
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(ComplementFilter o)
         {
            // A complement filter is represented by a NopFilter over the same source.
            var filter = new NopFilter(o.Id) { Source = o.Inputs.First().Id };
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(Constant o)
         {
            // Only logical constants are supported. Value is compared case-insensitively with
            // "true", so "TRUE" gives ConditionTrue, while any other text, such as "1" or "yes",
            // gives ConditionFalse.
            if (VariableType.Logical != o.Type)
               throw new NotImplementedException();

            Condition cond;
            if (o.Value.Equals(@"true", StringComparison.InvariantCultureIgnoreCase))
               cond = new ConditionTrue(o.Id);
            else
               cond = new ConditionFalse(o.Id);
            m_ToFill.Add(cond);

            return true;
         }

         public bool OnVisited(ElementaryExpression o)
         {
            Condition cond;
            var type = o.Kind;
            // Picks the condition class from the expression kind; any kind other than And, Not or
            // Or throws NotImplementedException.
            switch (type)
            {
               case ElementaryExpressionKind.And:
                  cond = new ConditionAnd(o.Id, true);
                  break;
               case ElementaryExpressionKind.Not:
                  cond = new ConditionNot(o.Id, false);
                  break;
               case ElementaryExpressionKind.Or:
                  cond = new ConditionOr(o.Id, false);
                  break;
               default:
                  throw new NotImplementedException();
            }
            // Child expressions are attached by Id, in the order listed.
            foreach (string cnid in o.ChildrenRef)
            {
               cond.AddSubcondition(cnid);
            }

            m_ToFill.Add(cond);

            return true;
         }

         public bool OnVisited(ChannelErrorCondition o)
         {
            // A channel error node becomes a ConditionTrue under the same Id.
            var cond = new ConditionTrue(o.Id) { };
            m_ToFill.Add(cond);

            return true;
         }

         public bool OnVisited(LinearReaction o)
         {
            // Flattens the delay groups into (delay, reaction Id) pairs. For example, delay 0 with
            // reactions A and B plus delay 60 with C gives (0,A), (0,B), (60,C). Only the first
            // enable condition is used.
            var reaction = new ReactionComplex(o.Id);
            foreach (ReactionDelay rd in o.Reactions)
            {
               foreach (Reaction r in rd.Reactions)
               {
                  reaction.AddReaction(rd.Delay, r.Id);
               }
            }
            reaction.EnableCondition = o.EnableCondition.First().Id;
            reaction.RepeatCount = o.RepeatCount;
            reaction.RepeatDelay = o.RepeatDelay;
            reaction.RestartAfterTriggerChange = o.RestartAfterTriggerChange;
            reaction.TrimByTrigger = o.TrimByTrigger;
            m_ToFill.Add(reaction);

            return true;
         }

         public bool OnVisited(MetadataFilter o)
         {
            var filter = new CollectionMetadataFilter(o.Id);
            // Copies each metadata key/value pair through the ICollection interface of the
            // filter's map.
            foreach (KeyValuePair<string, string> pair in o.MetadataMap)
            {
               ((ICollection<KeyValuePair<string, string>>)filter.MetadataMap).Add(pair);
            }
            filter.Source = o.Inputs.First().Id;
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(ChangeAccumulatorFilter o)
         {
            var filter = new CollectionChangeAccumulator(o.Id) { Source = o.Inputs.First().Id };
            m_ToFill.Add(filter);
            return true;
         }

         /// <summary>
         /// Delay nodes produce no part of their own; LinearReaction reads their delays.
         /// </summary>
         public bool OnVisited(ReactionDelay o)
         {
            return true;
         }

         /// <summary>
         /// Creates one instance part per bound reaction. The counter increments before each Id is
         /// built, so with binding "B1", reaction "R1" and a counter previously at 0 the Id is "[
         /// B1 ] [ R1, 1 ]". The counter is shared across all bindings in one walk, which keeps
         /// instance Ids distinct. Reactions that are neither LinearReaction nor SendReaction still
         /// consume a number but add nothing.
         /// </summary>
         public bool OnVisited(ReactionBinding o)
         {
            foreach (Reaction reaction in o.Reactions)
            {
               ++m_NodeCounter;
               string reactionId = string.Format(@"[ {2} ] [ {0}, {1} ]", reaction.Id, m_NodeCounter, o.Id);

               if (reaction is LinearReaction)
               {
                  var r = new ReactionComplexInst(reactionId);
                  r.ProtoReaction = reaction.Id;

                  // ===> create special SDC condition
                  if (m_Definition.StructureVersion == new Version(1, 0, 0, 0))
                  {
                     // ===> old transition layer

                     var changedCondition = new ConditionChanged(Guid.NewGuid().ToString(), false);
                     changedCondition.AddSubcondition(o.Trigger.First().Id);

                     var andCondition = new ConditionAnd(Guid.NewGuid().ToString(), true);
                     andCondition.AddSubcondition(o.Trigger.First().Id);
                     andCondition.AddSubcondition((reaction as LinearReaction).EnableCondition.First().Id);

                     m_ToFill.Add(changedCondition);
                     m_ToFill.Add(andCondition);

                     r.TriggerCondition = changedCondition.Id;
                     r.EnableCondition = andCondition.Id;
                  }
                  else
                  {
                     // ===> MTF's transition layer

                     var andCondition = new ConditionAnd(Guid.NewGuid().ToString(), true);
                     // Other versions expect at least two triggers: index 1 is the changed signal
                     // and index 0 the on/off state. With fewer than two, ElementAt throws
                     // ArgumentOutOfRangeException.
                     andCondition.AddSubcondition(o.Trigger.ElementAt(1).Id); // changed
                     andCondition.AddSubcondition((reaction as LinearReaction).EnableCondition.First().Id);

                     // The trigger is the on/off state ANDed with a fresh delayed-true-after-init
                     // condition, so this path cannot fire before that condition turns true.
                     var delayedTrueAfterInitCondition = new ConditionDelayedTrueAfterInit(Guid.NewGuid().ToString());
                     var turnTrueCondition = new ConditionAnd(Guid.NewGuid().ToString(), true);
                     turnTrueCondition.AddSubcondition(o.Trigger.ElementAt(0).Id); // on off state
                     turnTrueCondition.AddSubcondition(delayedTrueAfterInitCondition.Id); // delayed true after init

                     // The generated helper conditions go into the list alongside the instance,
                     // because the instance refers to them only by Id.
                     m_ToFill.Add(andCondition);
                     m_ToFill.Add(delayedTrueAfterInitCondition);
                     m_ToFill.Add(turnTrueCondition);

                     r.TriggerCondition = turnTrueCondition.Id;
                     r.EnableCondition = andCondition.Id;
                  }

                  m_ToFill.Add(r);
               }

               if (reaction is SendReaction)
               {
                  // Send instances use the first trigger directly and the reaction's first enable
                  // condition, with no generated helper conditions.
                  var r = new ReactionSendInst(reactionId);
                  r.TrigCondition = o.Trigger.First().Id;
                  r.ProtoReaction = reaction.Id;
                  r.EnableCondition = (reaction as SendReaction).EnableCondition.First().Id;
                  m_ToFill.Add(r);
               }
            }
            return true;
         }

         public bool OnVisited(SendReaction o)
         {
            // Copies the send settings and appends the node's group or user Ids to the part's
            // list. A Kind with no matching case leaves r.Kind at whatever value the constructor
            // gave it.
            var r = new EvaluationParts.ReactionSend(o.Id);
            r.EnableCondition = o.EnableCondition.First().Id;
            r.DefaultMessageTemplate = false;
            r.MessageTemplate = o.MessageTemplate;
            r.PreferredChannel = o.PreferredChannel;
            r.To = o.To;
            r.GroupOrUserIds.AddRange(o.GroupOrUserIds);
            switch (o.Kind)
            {
               case ReactionSendKind.Mail:
                  r.Kind = EvaluationParts.ReactionSend.SendKind.Mail;
                  break;
               case ReactionSendKind.Skype:
                  r.Kind = EvaluationParts.ReactionSend.SendKind.Skype;
                  break;
               case ReactionSendKind.Sms:
                  r.Kind = EvaluationParts.ReactionSend.SendKind.Sms;
                  break;
               case ReactionSendKind.Twitter:
                  r.Kind = EvaluationParts.ReactionSend.SendKind.Twitter;
                  break;
               case ReactionSendKind.TelrirelWs:
                  r.Kind = EvaluationParts.ReactionSend.SendKind.TelrirelWs;
                  break;
            }
            m_ToFill.Add(r);
            return true;
         }

         public bool OnVisited(SimpleDateTimeCondition o)
         {
            // Copies the day-of-week and time-range settings unchanged.
            var cond = new ConditionSimpleDateTime(o.Id, false);
            cond.DayOfWeek = o.DayOfWeek;
            cond.FromTime = o.FromTime;
            cond.ToTime = o.ToTime;
            m_ToFill.Add(cond);
            return true;
         }

         public bool OnVisited(CollectionChangedCondition o)
         {
            // Watches the first input collection for changes under the node's Id.
            var cond = new CollectionChanged(o.Id, false);
            cond.Source = o.Inputs.First().Id;
            m_ToFill.Add(cond);
            return true;
         }

         public bool OnVisited(ConditionChangedCondition o)
         {
            // Wraps the first input condition as the only subcondition of a change detector.
            var cond = new ConditionChanged(o.Id, false);
            cond.AddSubcondition(o.Inputs.First().Id);
            m_ToFill.Add(cond);
            return true;
         }

         public bool OnVisited(SimpleStateApFilter o)
         {
            // Carries over the active and non-active bit settings together with the first input as
            // source.
            var filter = new CollectionSimpleStateApFilter(o.Id);
            filter.ActiveBits = o.ActiveBits;
            filter.NonActiveBits = o.NonActiveBits;
            filter.Source = o.Inputs.First().Id;
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(SmsEnabledFilter o)
         {
            var filter = new CollectionSmsEnabledFilter(o.Id) { Source = o.Inputs.First().Id };
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(SmsNonEnabledFilter o)
         {
            var filter = new CollectionNonSmsEnabledFilter(o.Id) { Source = o.Inputs.First().Id };
            m_ToFill.Add(filter);
            return true;
         }

         public bool OnVisited(TreePathApCollection o)
         {
            // A tree-path collection takes no input Id; it is built only from a tree Id and a
            // path.
            var filter = new CollectionTreePathAp(o.Id);
            filter.Path = o.Path;
            filter.TreeId = o.TreeId;
            m_ToFill.Add(filter);
            return true;
         }

         /// <summary>
         /// Channel nodes are handled by ChannelVisitor, so here they are accepted with no part.
         /// </summary>
         public bool OnVisited(Channel o)
         {
            // ===> do nothing on the channel level - {reaction} -> {channel} is only valid path for ach level
            return true;
         }

         #endregion

         /// <summary>
         /// Fallback overload: it throws and names the node's Id.
         /// </summary>
         public bool OnVisited(NodeBase o)
         {
            throw new ApplicationException(string.Format(@"not covered node {0}", o.Id));
         }

         #endregion
         /// <summary>
         /// The list is owned by the caller; GetEvaluation reads it after the walk.
         /// </summary>
         private readonly List<EvaluationPart> m_ToFill;
         private long m_NodeCounter;
         private RuntimeDefinition m_Definition;

      }
   }
}
