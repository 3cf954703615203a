/*
 * Wraps another channel so that its Receive runs on a background worker queue and callers never
 * block on it. Each Receive hands back what the previous background read produced and, if no read
 * is pending, queues a new one; while a read is pending it returns nulls. Send goes straight to
 * the wrapped channel. Info and OriginalChannel resolve to the innermost channel, so this wrapper
 * shares its status.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using RALROVO.Core.Multithreading;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    class ReceiveQueueChannel : ChannelBase
    {
        private ThreadWorkerQueue<object> m_Queue;
        private ChannelBase m_CoreChannel;
        /// <summary>
        /// Set when a read is queued and cleared by the worker, so at most one read is pending. The
        /// first call returns nulls and queues a read; a call after that read has finished returns
        /// its result.
        /// </summary>
        volatile bool m_WorkerIsBusy = false;
        private string m_Message;
        private UserInfo m_User;


        private object m_Locker = new object();


        public sealed override ChannelInfo Info
        {
            get { return OriginalChannel.Info; }
        }

        internal sealed override ChannelBase OriginalChannel
        {
            get { return m_CoreChannel.OriginalChannel; }
        }

        public ReceiveQueueChannel(ChannelBase coreChannel)
        {
            m_CoreChannel = coreChannel;
            m_Queue = new ThreadWorkerQueue<object>(DoReceive, 1);
        }

        internal override void Send(MessageDefinition msg)
        {
            m_CoreChannel.Send(msg);
        }

        internal override void Receive(out string message, out UserInfo user)
        {
            base.Receive(out message, out user);
            lock (m_Locker)
            {
                if (!m_WorkerIsBusy)
                {
                    message = m_Message;
                    user = m_User;
                    m_Message = null;
                    m_User = null;
                    m_WorkerIsBusy = true;
                    m_Queue.Add(null);
                }
            }
        }

        private bool DoReceive(object o)
        {
            // After Finish the busy flag is never cleared, so Receive stops queuing reads.
            if (!Finished)
            {
                try
                {
                    m_CoreChannel.Receive(out m_Message, out m_User);
                }
                catch (System.Exception e)
                {
                    // A failed read is logged and the next poll reads again; an exception left to
                    // the pool thread would end the process.
                    Trace.LogError(MessagingTraces.Channels, "An exception has occured during receiving a message", e);
                }
                m_WorkerIsBusy = false;
            }
            return true;
        }

        internal override void Initialize()
        {
        }

        /// <summary>
        /// Only stops further reads; the wrapped channel is neither finished nor closed here.
        /// </summary>
        internal override void Finish()
        {
            Finished = true;
        }
    }
}
