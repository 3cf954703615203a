/*
 * Builds a runtime alarm definition by walking a configuration model with a visitor. Each
 * OnVisited overload adds runtime nodes to m_Definition.Definitions and records the
 * model-to-runtime mapping in m_Metadata. Runtime nodes link by string ids in ChildrenRef lists,
 * so ids must agree: send reactions use their InternalId, delay boxes and alarm point groups get
 * fresh GUIDs, and bindings may rename a reaction. Conditions are exported on demand through a
 * nested traversal, so their variable exists before a reaction refers to it.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.VisitorPattern;
using RALROVO.DataModel;
using RALROVO.DataModel.VisitorPattern;
using Bindable.Linq;


namespace RALROVO.AlarmServer.Messaging.DataModel.Imports
{
    public partial class Export : VisitorBase
    {
        #region ConverterMethods

        private readonly ConfigurationDocument m_Document;

        /// <summary>
        /// Runs one traversal of the whole model, then FillMapRefs, ResolveRefs and Validate.
        /// Bindings rewrite reaction ids during the walk, so the reference steps must come after
        /// it.
        /// </summary>
        public static Definition.RuntimeV2.RuntimeDefinition Convert(ConfigurationDocument doc)
        {
            Export exp = new Export(doc);

            new SimpleTraverser(exp).RunVisitorOn(doc.ConfigurationModel);
            Definition.RuntimeV2.DefinitionProcessing.FillMapRefs(exp.m_Definition);
            Definition.RuntimeV2.DefinitionProcessing.ResolveRefs(exp.m_Definition);
            Definition.RuntimeV2.DefinitionProcessing.Validate(exp.m_Definition);
            return exp.m_Definition;
        }

        /// <summary>
        /// Runs a nested traversal with this same exporter, sharing m_Definition and m_Metadata, so
        /// the sub-tree's runtime node can be looked up right after the call.
        /// </summary>
        private void RunVisitorOn(NodeDataModel model)
        {
            new SimpleTraverser(this).RunVisitorOn(model);
        }

        #endregion

        #region Channels

        private Definition.RuntimeV2.RuntimeDefinition m_Definition;

        private Definition.RuntimeV2.Variable m_TrueConstant;

        /// <summary>
        /// Maps each visited model node to its runtime node, used to find a condition's variable or
        /// to rename a reaction. A sequential reaction maps to null between OnVisiting and
        /// OnVisited.
        /// </summary>
        private Dictionary<NodeDataModel, Definition.RuntimeV2.NodeBase> m_Metadata = 
            new Dictionary<NodeDataModel, Definition.RuntimeV2.NodeBase>();

        /// <summary>
        /// Each channel overload copies the model settings into a runtime channel with the same Id,
        /// adds it and records it in m_Metadata.
        /// </summary>
        public void OnVisited(SmtpServerModel item)
        {   
            Definition.RuntimeV2.MailChannel channel = new Definition.RuntimeV2.MailChannel
                {
                    Id = item.Id,
                                  
                    Host = item.Host,
                    Password = item.Password,
                    Port = item.Port,
                    SecureAuthentication = item.SecureAuthentication,
                    SecureConnection = item.SecureConnection,
                    UseAuthentication = item.UseAuthentication,
                    Sender = item.Sender,
                    User = item.User
                };

            m_Definition.Definitions.Add(channel);
            m_Metadata[item] = channel;
        }

        public void OnVisited(TelrirelWebServiceChannelModel item)
        {
            Definition.RuntimeV2.TelrirelWebServiceChannel channel = new Definition.RuntimeV2.TelrirelWebServiceChannel
                {
                    Id = item.Id,
                    Host = item.Host,
                    AccessCode = item.AccessCode
                };

            m_Definition.Definitions.Add(channel);
            m_Metadata[item] = channel;
        }

        public void OnVisited(GsmChannelModel item)
        {
            Definition.RuntimeV2.GsmChannel channel = new Definition.RuntimeV2.GsmChannel
                {
                    Id =  item.Id,
                    BaudRate = item.BaudRate,
                    DataBits = item.DataBits,
                    HandShake = item.HandShake,
                    ModemType = item.ModemType,
                    Parity = item.Parity,
                    Pin = item.Pin,
                    UsePin = item.UsePin,
                    PortMode = item.PortMode,
                    PortName = item.PortName,
                    StopBits = item.StopBits
                };

            m_Definition.Definitions.Add(channel);   
            m_Metadata[item] = channel;
        }

        public void OnVisited(SkypeChannelModel item)
        {
            Definition.RuntimeV2.SkypeChannel channel = new Definition.RuntimeV2.SkypeChannel
                {
                    Id = item.Id,
                };

            m_Definition.Definitions.Add(channel);
            m_Metadata[item] = channel;
        }

        public void OnVisited(TwitterChannelModel item)
        {
            Definition.RuntimeV2.TwitterChannel channel = new Definition.RuntimeV2.TwitterChannel
                {
                    Id = item.Id,
                    Name = item.User,
                    Password = item.Password
                };

            m_Metadata[item] = channel;
            m_Definition.Definitions.Add(channel);
        }

        
        #endregion 

        #region Reactions

        /// <summary>
        /// ChildrenRef gets one delay box per successor, in successor order, then the condition's
        /// variable id last.
        /// </summary>
        public void OnVisited(SequentialReactionModel item)
        {
            var reaction = new Definition.RuntimeV2.LinearReaction {Id = item.Id};

            foreach (ReactionModel delay in item.Successors)
            {
                var childId = delay.InternalId.ToString();
                // The delay box points at the successor through its InternalId string, the id
                // OnVisited(SendReactionModel) gives a send reaction.
                var delayBox = new Definition.RuntimeV2.ReactionDelay { Id = GetRandId()};

                // Only direct send reactions carry a delay; references keep the box's default.
                if (!(delay is ReactionReferenceModel))
                {
                    if (delay is SendReactionModel)
                    {
                        delayBox.Delay = ((SendReactionModel) delay).Delay;
                    }
                }

                delayBox.ChildrenRef.Add(childId);
                reaction.ChildrenRef.Add(delayBox.Id);
                m_Definition.Definitions.Add(delayBox);
            }

            // Exported first so m_Metadata holds the condition's node; the cast requires that node
            // to be a Variable.
            RunVisitorOn(item.Condition);
            
            reaction.ChildrenRef.Add(((Definition.RuntimeV2.Variable)m_Metadata[item.Condition]).Id);
            reaction.RepeatCount = item.RepeatCount;
            reaction.RepeatDelay = item.RepeatDelay;
            reaction.RestartAfterTriggerChange = item.RestartOnTrigger;
            reaction.TrimByTrigger = item.Trim;

            m_Definition.Definitions.Add(reaction);
            m_Metadata[item] = reaction;
        }

        /// <summary>
        /// Adds one tree-path alarm point group, then one ReactionBinding per enabled successor
        /// reaction, each sharing that group.
        /// </summary>
        public void OnVisited(BindingModel item)
        {
            if (item.Disabled)
                return;

            var apGroup = new Definition.RuntimeV2.TreePathApCollection()
            {
                Id = GetRandId(),

                Path = item.Path,
                TreeId = item.TreeId
            };

            m_Definition.Definitions.Add(apGroup);
            var idx = 0;
            foreach (var succ in item.Successors)
            {
                Tuple<Definition.RuntimeV2.Variable, Definition.RuntimeV2.Variable> visitorTuple = null;
                string triggerId = null;

                // Id is item.Id with the counter appended, e.g. "B" gives "B0", "B1"; the counter
                // advances before the skip checks, so a skipped successor still uses a number.
                Definition.RuntimeV2.ReactionBinding reactionbinding =
                        new Definition.RuntimeV2.ReactionBinding
                            {
                                Id = item.Id + idx++
                            };
                
                if (succ is ReactionReferenceModel)
                {
                    // A reference reuses the referenced reaction's existing Id as the trigger
                    // target.
                    var refs = (SequentialReactionModel) ((ReactionReferenceModel) succ).Reference;

                    // is not in a scope or refers to a disabled reaction
                    if (refs == null || refs.Disabled)
                        continue;

                    triggerId = refs.Id;
                    visitorTuple = GenerateTrigger(refs, apGroup);
                }
                else
                {
                    var itm = (SequentialReactionModel) succ;
                    if (itm.Disabled)
                        continue;

                    // A direct reaction is renamed, e.g. "B0" plus "R1" gives "B0R1", on its node
                    // already in m_Metadata; its OnVisited must have run, since the null
                    // placeholder would throw here.
                    triggerId = reactionbinding.Id + itm.Id;
                    m_Metadata[itm].Id = triggerId;
                    visitorTuple = GenerateTrigger(itm, apGroup);
                }
                // Order is Item2, then Item1, then the trigger target id.
                reactionbinding.ChildrenRef.Add(visitorTuple.Item2.Id);
                reactionbinding.ChildrenRef.Add(visitorTuple.Item1.Id);
                reactionbinding.ChildrenRef.Add(triggerId);

                m_Definition.Definitions.Add(reactionbinding);
            }

        }

        /// <summary>
        /// A disabled binding is reported as not to visit; OnVisited repeats the check and adds
        /// nothing.
        /// </summary>
        public bool OnVisiting(BindingModel item)
        {
            if (item.Disabled)
                return false;

            return true;
        }

        /// <summary>
        /// Stores a null placeholder and declines disabled reactions.
        /// </summary>
        public bool OnVisiting(SequentialReactionModel item)
        {
            m_Metadata[item] = null;
            return !item.Disabled;
        }

        public void OnVisited(SendReactionModel item)
        {
            var result = new Definition.RuntimeV2.SendReaction
                             {
                                 Id = item.InternalId.ToString()
                             };

            // A SendKind without a case leaves Kind at its default.
            switch (item.SendKind)
            {
                case SendKind.Mail:
                    result.Kind = Definition.RuntimeV2.ReactionSendKind.Mail;
                    break;
                case SendKind.Sms:
                    result.Kind = Definition.RuntimeV2.ReactionSendKind.Sms;
                    break;
                case SendKind.Skype:
                    result.Kind = Definition.RuntimeV2.ReactionSendKind.Skype;
                    break;
                case SendKind.Twitter:
                    result.Kind = Definition.RuntimeV2.ReactionSendKind.Twitter;
                    break;
                case SendKind.TelrirelWs:
                    result.Kind = Definition.RuntimeV2.ReactionSendKind.TelrirelWs;
                    break;
            }

            RunVisitorOn(item.Condition);
            result.GroupOrUserIds.AddRange(item.GOURecipient);
            result.To = item.To;
            result.PreferredChannel = item.PreferredChannel != null ? item.PreferredChannel.Id : String.Empty;
            // With HasDefaultMessageTemplate set, a built-in template replaces MessageTemplate.
            result.MessageTemplate = item.HasDefaultMessageTemplate
                ? "Source\tID:{source.ackid#}\tPATH:{source.path#}\n{ap#AlarmPoint\tID:{ap.ackid#}\t\tPATH:{ap.path#}\t{ap.genericstate#}\t{ap.timestamp#}\t{ap.log#}\n}"
                : item.MessageTemplate;
            result.ChildrenRef.Add(m_Metadata[item.Condition].Id);

            m_Definition.Definitions.Add(result);
            m_Metadata[item] = result;

        }

        /// <summary>
        /// Gives nodes with no model counterpart a unique id.
        /// </summary>
        private string GetRandId()
        {

            return Guid.NewGuid().ToString();
        }

        #endregion


    }
}
