/*
 * An evaluation part that decides once per trigger period whether to send messages. It refers to
 * its enable condition, trigger condition and send prototype by part id and resolves each part
 * when needed. On its first action step in an enabled, non-transition evaluation, it takes the
 * source and filtered collections from the trigger condition. It then builds messages for the
 * points newly added to the filtered collection and pushes a copy of each message to every
 * recipient of the prototype. SendIssued records that this decision was made, whether messages
 * were sent, skipped or could not be built.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.AlarmServer.Shared.Definition;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.JalmeDor.Domain.Shared.Extensions;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    /// <summary>
    /// Part responsible for sending a message based on specified prototype
    /// </summary>
    public class ReactionSendInst : CompositionPart
    {
        /// <summary>
        /// Property specifing that the sending was alsready done (within trigger validity period)
        /// </summary>
        public bool SendIssued { get; private set; }

        /// <summary>
        /// The id setters go through SetDependency. The matching Res properties look the part up by
        /// that id on every access.
        /// </summary>
        private string m_EnableCondition;
        /// <summary>
        /// Id of the part that represents an enable condition for sending 
        /// </summary>
        public string EnableCondition
        {
            get => m_EnableCondition;
            set => SetDependency(ref m_EnableCondition, value);
        }

        /// <summary>
        /// The part itself that relates to <see cref="EnableCondition"/> property
        /// </summary>
        public Condition EnableConditionRes
        {
            get => GetPartRes<Condition>(EnableCondition); 
        }

        private string m_TrigCondition;
        /// <summary>
        /// Id of the part that represents a trigger condition (i. e. trigger for sending message)
        /// </summary>
        public string TrigCondition
        {
            get => m_TrigCondition; 
            set => SetDependency(ref m_TrigCondition, value);
        }

        /// <summary>
        /// The part itself that relates to <see cref="TrigCondition"/> property
        /// </summary>
        public Condition TrigConditionRes
        {
            get => GetPartRes<Condition>(TrigCondition);
        }
        
        private string m_ProtoReaction;
        /// <summary>
        /// Id of the part that specifies the prototype of sending operation
        /// </summary>
        public string ProtoReaction
        {
            get => m_ProtoReaction; 
            set => SetDependency(ref m_ProtoReaction, value);
        }
        /// <summary>
        /// The part itself that relates to <see cref="ProtoReaction"/> property
        /// </summary>
        public ReactionSend ProtoReactionRes
        {
            get => GetPartRes<ReactionSend>(ProtoReaction);
        }

        /// <summary>
        /// see <see cref="CompositionPart(string, CompositionPart[])"/>
        /// </summary>
        /// <param name="id"></param>
        public ReactionSendInst(string id) : base(id) { }

        /// <summary>
        /// see <see cref="CompositionPart(string)"/>
        /// </summary>
        public ReactionSendInst() { }

        /// <summary>
        /// Trace after evaluation of the part removal
        /// </summary>
        protected override void OnBeingRemoved()
        {
            Trace.LogSpecEvent(MessagingTraces.Evaluation, "finished");
        }

        /// <summary>
        /// see <see cref="CompositionPart.ActionCore(int)"/>
        /// </summary>
        protected override void ActionCore(int i)
        {
            // Only action step 0 does any work; later steps return at once.
            if ((i > 0)) return;
            if (this.ParentEvaluation.CurrentState == EvaluationState.Enable)
            {
                // During a transition nothing is sent; only a trace entry is written.
                if (this.ParentEvaluation.IsTransition)
                {
                    this.Trace.LogSpecEvent(MessagingTraces.Evaluation, "storing info");
                }
                else
                {
                    if (EnableConditionRes.LogicalValue.Value)
                    {
                        var ea = ParentEvaluation.GetEnginePartByName<ChannelAccess>("channel_access");

                        CollectionTreePathAp coll = TrigConditionRes.LogicalValue["source_coll_node"] as CollectionTreePathAp;
                        CollectionFilter accFi = TrigConditionRes.LogicalValue["filtered_coll_node"] as CollectionFilter;
                        bool hasNewAp = false;
                        // Both collections must be present under these keys of the trigger
                        // condition's value. For these reference types, default means null.
                        if (!SendIssued && (coll != default) && (accFi != default))
                        {
                            // hasNewAp becomes true exactly when the filtered collection's added
                            // elements yield no first item. Messages are therefore built only when
                            // at least one element was added in this evaluation.
                            if (!(hasNewAp = System.Linq.Enumerable.OfType<object>(accFi.ElementsValueAdded.Value).FirstOrDefault() == default))
                            {
                                // we are sending APs delta only
                                var ms = new List<MessageDefinition>(MessageConstructor.CreateMessage(new EngineTemplateContext(coll, accFi, ProtoReactionRes)));
                                Trace.LogMessage(MessagingTraces.Evaluation, ProtoReactionRes, this, ms);
                                // Every message is copied once per recipient, each copy carrying
                                // the prototype's preferred gate. Example: two recipients and
                                // three messages give six pushes.
                                foreach (var recipient in ProtoReactionRes.GetRecipient())
                                {
                                    foreach (var m in ms)
                                    {
                                        var mn = new MessageDefinition(m);
                                        mn.Originator = this;
                                        mn.PreferredGateId = ProtoReactionRes.PreferredChannel;
                                        mn.Target = recipient;
                                        ea.PushMessage(mn);
                                    }
                                }
                                SendIssued = true;
                            }
                        }
                        // SendIssued is also set on the empty path and on the path without both
                        // collections, so a later step in the same period does not retry. Nothing
                        // in this class sets it back to false.
                        if (hasNewAp)
                        {
                            Trace.LogInformation(MessagingTraces.Evaluation,
                                "no new alarm points, cancelling the sending - {0}", this.Id);
                            SendIssued = true;
                        }
                        else if (!SendIssued)
                        {
                            // exception would be better
                            Trace.LogError(MessagingTraces.Evaluation, "cannot get source and source filter from trigger condition");
                            SendIssued = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces one line per item, using the Id for an AlarmPoint and ToString for anything
        /// else. A null source gives an empty string.
        /// </summary>
        static string GetText(EvaluationValue<IEnumerable> source)
        {
            var sb = new StringBuilder();

            if (source != default)
            {
                foreach (var item in source.Value)
                {
                    string id;

                    if (item is AlarmPoint)
                        id = (item as AlarmPoint).Id;
                    else
                        id = item.ToString();

                    sb.AppendLine(id);
                }
            }

            return sb.ToString();
        }
    }
}
