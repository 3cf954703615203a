/*
 * Owns the engine's message channels: channels are added before the engine runs, and on each
 * message-configuration cycle WrapChannels rebuilds layered wrappers around them, registers the
 * outermost layer under the added channel's id and picks a default layer per channel kind.
 * Initialization calls every layer's Initialize asynchronously and waits until all have returned
 * before marking the set initialized. While running, each registered channel is polled, and
 * incoming text becomes a MessageDefinition in a shared queue that PopMessage drains oldest first.
 * PushMessage routes outgoing messages by preferred gate id, then by the reaction's send kind,
 * then to the sink channel, and MyFinalize finishes all layers when configuration is re-read or
 * the engine finishes.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// <para>the channel access controls whole channels infrastructure. it handles configuration changes and the WCF channels wrapping</para>
    /// <para>normally the channel access is one of engine parts, but many methods with a control functionality are not done via the EngineOrchestrator class, but via this very direct class (cause interaction basically concerns only the EngineOchestrator, and proved that if single class methods will be used by not only engine orchestrator - we can get inconstistency of the design)</para>
    /// <para>see also <see cref="MessagingEnginePartBase.OnGETTING_MSG_CONFIG"/>, <see cref="MessagingEnginePartBase.OnMSG_CHANGE_INIT"/>, <see cref="MessagingEnginePartBase.OnRUNNING"/>, <see cref="MessagingEnginePartBase.OnFINISHING"/> methods and documentation for detailes which message flows the engine can follow</para>
    /// </summary>
    public class ChannelAccess : MessagingEnginePartBase
    {
        /// <summary>
        /// Maps each added channel's id to its outermost wrapper layer; cleared and refilled by
        /// WrapChannels, then read by GetChannel and by OnRUNNING polling.
        /// </summary>
        private Dictionary<string, ChannelBase> m_Channels;
        /// <summary>
        /// Set only after every Initialize call has returned and cleared by MyFinalize, so Finish
        /// runs at most once per initialization.
        /// </summary>
        protected volatile bool m_Initialized;
        /// <summary>
        /// Per-kind defaults hold the outermost layer of the first channel of that type; they stay
        /// null when no such channel was added, and GetChannel then returns null for that kind.
        /// </summary>
        private ChannelBase m_GsmDefaultChannel;
        private ChannelBase m_SmtpDefaultChannel;
        private ChannelBase m_TelrirelWsDefaultChannel;
        private ChannelBase m_SkypeDefaultChannel;
        private ChannelBase m_TwitterDefaultChannel;
        /// <summary>
        /// Holds every layer, inner ones and wrappers alike, so Initialize and Finish reach each of
        /// them, not only the registered outer layer.
        /// </summary>
        private List<ChannelBase> m_ChannelSet = new List<ChannelBase>();
        /// <summary>
        /// The channels as added, before any wrapping; each configuration cycle wraps these again.
        /// </summary>
        private List<ChannelBase> m_ConfiguredChannels = new List<ChannelBase>();
        /// <summary>
        /// Incoming messages wait here until PopMessage removes them.
        /// </summary>
        private System.Collections.Generic.SynchronizedCollection<MessageDefinition> m_Received = new System.Collections.Generic.SynchronizedCollection<MessageDefinition>(new object());
        /// <summary>
        /// Last-resort target used when neither a registered preferred gate nor a kind default
        /// applies.
        /// </summary>
        private ChannelBase m_SinkChannel;
        /// <summary>
        /// constructing the instance of this type
        /// </summary>
        public ChannelAccess() : base("channel_access")
        {
            this.m_Channels = new Dictionary<string, ChannelBase>();
            // The GUID suffix keeps the sink id distinct from any configured channel id.
            this.m_SinkChannel = new SinkChannel("SINK_CHANNEL" + Guid.NewGuid().ToString());
        }
        /// <summary>
        /// get the enumerable list of all channels
        /// </summary>
        public IEnumerable<ChannelBase> GetAllChannels()
        {
            // Exposes only the outermost registered layers, as a live view of the dictionary.
            return this.m_Channels.Values;
        }
        /// <summary>
        /// push some message from client /service to the message channel for further direct sending
        /// </summary>
        public void PushMessage(MessageDefinition msg)
        {
            // A null result means no route exists, and the message is neither logged nor sent.
            ChannelBase b = this.GetChannel(msg);
            if (b != null)
            {
                MessagingTraces.Evaluation.LogMessage(b, msg);
                b.Send(msg);
            }
        }
        /// <summary>
        /// pop the message from the channel for the further processing
        /// </summary>
        public MessageDefinition PopMessage()
        {
            MessageDefinition ret = null;
            // Locking SyncRoot makes the count check and the removal one step, so two callers
            // cannot take the same message.
            lock (m_Received.SyncRoot)
            {
                if (this.m_Received.Count > 0)
                {
                    ret = m_Received[0];
                    m_Received.RemoveAt(0);
                }
            }
            return ret;
        }
        /// <summary>
        /// add the communication channel to this channel access
        /// </summary>
        public void AddChannel(ChannelBase chnl)
        {
            // Adding is refused while running, because new channels are wrapped and initialized
            // only in the next message-configuration cycle.
            if (this.IsRunning) throw new ApplicationException();
            this.m_ChannelSet.Add(chnl);
            this.m_ConfiguredChannels.Add(chnl);
        }
        protected void MyFinalize()
        {
            if (m_Initialized)
            {
                // Finishes inner and wrapper layers alike, in the order they were added.
                foreach (var chnl in this.m_ChannelSet)
                {
                    chnl.Finish();
                }
                this.m_Initialized = false;
            }
        }
        protected override void OnMSG_CHANGE_INIT()
        {
            // Wrapping must come first so that m_ChannelSet holds the fresh layers that are
            // initialized below.
            WrapChannels();
            // Counter captured by the callbacks; each callback decrements it once, so zero means
            // every Initialize has returned, whether or not it failed.
            var cnt = m_ChannelSet.Count;
            foreach (var chnl in this.m_ChannelSet)
            {
                var a = new Action(chnl.Initialize);
                // The channel is passed as async state so the callback can name it in the log; an
                // exception thrown by Initialize reaches EndInvoke and is logged, not rethrown.
                a.BeginInvoke(ar =>
                {
                    var ch = ar.AsyncState as ChannelBase;
                    try
                    {
                        a.EndInvoke(ar);
                    }
                    catch (Exception ex)
                    {
                        MessagingTraces.Channels.LogError($"uncaught exception in the channel {ch.Id} of type {ch.GetType().FullName}", ex);
                    }
                    Interlocked.Decrement(ref cnt);
                }
                , chnl);
            }
            // Polls every 100 ms until all callbacks have run, then stays in this state until the
            // engine leaves it.
            WaitUntil(() => cnt == 0, TimeSpan.FromMilliseconds(100d));
            m_Initialized = true;
            WaitUntilTransition();
        }
        protected override void OnGETTING_MSG_CONFIG()
        {
            // Finishes the current layers before new configuration is read; the next
            // OnMSG_CHANGE_INIT rebuilds them from m_ConfiguredChannels.
            this.MyFinalize();
            WaitUntilTransition();
        }
        protected override void OnAS_CHANGE_INIT()
        {
            // Channel layers are left as they are during alarm server configuration phases; this
            // only pauses 100 ms.
            Thread.Sleep(100);
        }
        protected override void OnGETTING_AS_CONFIG()
        {
            Thread.Sleep(100);
        }
        protected override void OnFINISHING()
        {
            this.MyFinalize();
        }
        protected override void OnRUNNING()
        {
            // One polling pass reads each registered outer layer once; a null text means nothing
            // was received on that channel.
            foreach (var chpair in this.m_Channels)
            {
                var chnl = chpair.Value;
                chnl.Receive(out string msg, out UserInfo sourceUser);
                if (msg != null)
                {
                    MessageDefinition msgdef = new MessageDefinition();
                    msgdef.Text = msg;
                    msgdef.Originator = sourceUser;
                    // Target and PreferredGateId come from the layer's OriginalChannel, so a reply
                    // carrying this gate id goes back through that channel when the id is a key of
                    // m_Channels.
                    msgdef.Target = chnl.OriginalChannel;
                    msgdef.PreferredGateId = chnl.OriginalChannel.Id;
                    MessagingTraces.Evaluation.LogMessage(chnl, msgdef);
                    this.m_Received.Add(msgdef);
                }
            }
            // Pause between polling passes.
            Thread.Sleep(100);
        }
        /// <summary>
        /// Routing example: PreferredGateId "gsm1" registered returns that wrapper; otherwise an
        /// originator that is a ReactionSendInst with kind Mail returns the SMTP default; any other
        /// originator returns the sink channel.
        /// </summary>
        private ChannelBase GetChannel(MessageDefinition msgdef)
        {
            ChannelBase chnlLocated = null;
            var alternative = m_SinkChannel;
            string prefGateId = "";
            if (msgdef.PreferredGateId != null && m_Channels.ContainsKey(msgdef.PreferredGateId))
                prefGateId = msgdef.PreferredGateId;
            else
            {
                //first, try to decide basing on an info about channel
                if (msgdef.Originator is EvaluationParts.ReactionSendInst repr)
                {
                    // Kinds not listed here leave the sink channel as the alternative.
                    switch (repr.ProtoReactionRes.Kind)
                    {
                        case EvaluationParts.ReactionSend.SendKind.Sms:
                            alternative = this.m_GsmDefaultChannel;
                            break;
                        case EvaluationParts.ReactionSend.SendKind.Mail:
                            alternative = this.m_SmtpDefaultChannel;
                            break;
                        case EvaluationParts.ReactionSend.SendKind.Skype:
                            alternative = this.m_SkypeDefaultChannel;
                            break;
                        case EvaluationParts.ReactionSend.SendKind.Twitter:
                            alternative = this.m_TwitterDefaultChannel;
                            break;
                        case EvaluationParts.ReactionSend.SendKind.TelrirelWs:
                            alternative = this.m_TelrirelWsDefaultChannel;
                            break;
                    }
                }
            }
            this.m_Channels.TryGetValue(prefGateId, out chnlLocated);
            if (chnlLocated == null)
                chnlLocated = alternative;
            return chnlLocated;
        }
        private void WrapChannels()
        {
            // Settings are read once per wrap, so changing them takes effect only at the next
            // configuration cycle.
            var wcf_defined = MessagingSettings.DefineWcfChannel;
            var test_defined = MessagingSettings.DefineTestChannel;
            // Work from the channels as added, because m_ChannelSet is refilled with the wrapped
            // layers inside the loop.
            var chnlcurr_copy = m_ConfiguredChannels.ToArray();
            // Both collections are rebuilt from scratch so layers from the previous cycle are
            // neither initialized again nor routed to.
            m_ChannelSet.Clear();
            m_Channels.Clear();
            // Defaults are reset so a channel that is no longer configured cannot stay a routing
            // target.
            m_GsmDefaultChannel = m_SmtpDefaultChannel = m_TelrirelWsDefaultChannel = m_SkypeDefaultChannel = m_TwitterDefaultChannel = null;
            foreach (var chnl in chnlcurr_copy)
            {
                // ch_wr grows into the outermost layer, while ch_ww keeps the added channel for
                // the type tests, because ch_wr may already be a DummyChannel.
                var ch_wr = chnl;
                var ch_ww = chnl;
                var id = chnl.Id;
                string n_typ = "";
                // A duplicate id logs an error, asks the orchestrator to stop and skips the later
                // channel; the first one stays registered.
                if (this.m_Channels.ContainsKey(id))
                {
                    MessagingTraces.Channels.LogError($"there is already an channel with id {id}");
                    this.ParentEngine.GetPartByName<EngineOrchestrator>("orchestrator").RequestsStop();
                    continue;
                }
                // In test mode a DummyChannel with the same id becomes the bottom layer, and the
                // real channel is left out of m_ChannelSet, so it is neither initialized nor
                // finished.
                if (test_defined)
                {
                    ch_wr = new DummyChannel(id);
                    m_ChannelSet.Add(ch_wr);
                }
                else
                {
                    this.m_ChannelSet.Add(ch_wr); //default
                }
                // Example with WCF on: a GSM channel is stacked as itself, ReceiveQueueChannel,
                // SendQueueChannel("gsm"), then WcfChannel, which adds four entries to
                // m_ChannelSet and registers the WcfChannel under the id.
                if (ch_ww is GsmChannel)
                {
                    n_typ = "gsm";
                    ch_wr = new ReceiveQueueChannel(ch_wr);
                    m_ChannelSet.Add(ch_wr);
                    ch_wr = new SendQueueChannel(ch_wr, n_typ);
                    m_ChannelSet.Add(ch_wr);
                    if (wcf_defined)
                    {
                        ch_wr = new WcfChannel("wcf_channel" + Guid.NewGuid().ToString(), ch_wr);
                        m_ChannelSet.Add(ch_wr);
                    }
                    // Only the first GSM channel becomes the default; later ones are reachable
                    // only by preferred gate id.
                    if (m_GsmDefaultChannel == null)
                        m_GsmDefaultChannel = ch_wr;
                }
                //we populate the dependency tree with channels
                if (ch_ww is SkypeChannel)
                {
                    n_typ = "skype";
                    ch_wr = new ReceiveQueueChannel(ch_wr);
                    m_ChannelSet.Add(ch_wr);
                    ch_wr = new SendQueueChannel(ch_wr, n_typ);
                    m_ChannelSet.Add(ch_wr);
                    if (wcf_defined)
                    {
                        ch_wr = new WcfChannel("wcf_channel" + Guid.NewGuid().ToString(), ch_wr);
                        m_ChannelSet.Add(ch_wr);
                    }
                    if (m_SkypeDefaultChannel == null)
                        m_SkypeDefaultChannel = ch_wr;
                }
                if (ch_ww is SmtpServer)
                {
                    n_typ = "smtp";
                    ch_wr = new ReceiveQueueChannel(ch_wr);
                    m_ChannelSet.Add(ch_wr);
                    ch_wr = new SendQueueChannel(ch_wr, n_typ);
                    m_ChannelSet.Add(ch_wr);
                    if (wcf_defined)
                    {
                        ch_wr = new WcfChannel("wcf_channel" + Guid.NewGuid().ToString(), ch_wr);
                        m_ChannelSet.Add(ch_wr);
                    }
                    if (m_SmtpDefaultChannel == null)
                        m_SmtpDefaultChannel = ch_wr;
                }
                if (ch_ww is TelrirelWebService)
                {
                    n_typ = "abfws";
                    ch_wr = new ReceiveQueueChannel(ch_wr);
                    m_ChannelSet.Add(ch_wr);
                    ch_wr = new SendQueueChannel(ch_wr, n_typ);
                    m_ChannelSet.Add(ch_wr);
                    if (wcf_defined)
                    {
                        ch_wr = new WcfChannel("wcf_channel" + Guid.NewGuid().ToString(), ch_wr);
                        m_ChannelSet.Add(ch_wr);
                    }
                    if (m_TelrirelWsDefaultChannel == null)
                        m_TelrirelWsDefaultChannel = ch_wr;
                }
                if (ch_ww is TwitterChannel)
                {
                    n_typ = "twitter";
                    ch_wr = new ReceiveQueueChannel(ch_wr);
                    m_ChannelSet.Add(ch_wr);
                    ch_wr = new SendQueueChannel(ch_wr, n_typ);
                    m_ChannelSet.Add(ch_wr);
                    if (wcf_defined)
                    {
                        ch_wr = new WcfChannel("wcf_channel" + Guid.NewGuid().ToString(), ch_wr);
                        m_ChannelSet.Add(ch_wr);
                    }
                    if (m_TwitterDefaultChannel == null)
                        m_TwitterDefaultChannel = ch_wr;
                }
                // Channels of none of the listed types are registered as added, or as their dummy
                // in test mode, without queue layers.
                this.m_Channels[id] = ch_wr;
            }
        }
    }
}
