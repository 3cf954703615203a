namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System.Collections.Generic;

    using RALROVO.Core.Multithreading;
    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    /// <summary>
    /// Sends through a queue with one worker per queue ID, so sends that share an ID go out one at
    /// a time and in order.
    /// </summary>
    internal class SendQueueChannel : ChannelBase
    {
        // every SendQueueChannel has a specific queue ID which maps to a queue
        // so we can keep several queues for specific needs (maybe one for every user is a good idea)
        private string m_QueueId;

        // this channel just serializes the sendings via the coreChannel
        private ChannelBase m_CoreChannel;


        /// <summary>
        /// Static, so every instance with the same queue ID shares one queue and one worker, even
        /// across different wrapped channels.
        /// </summary>
        private static Dictionary<string, ThreadWorkerQueue<WorkItem>> m_QueueTable = new Dictionary<string, ThreadWorkerQueue<WorkItem>>();

        private static object m_Locker = new object();

        public sealed override ChannelInfo Info
        {
            get { return OriginalChannel.Info; }
        }

        internal sealed override ChannelBase OriginalChannel
        {
            get 
            {
                return m_CoreChannel.OriginalChannel;
            }
        }

        public SendQueueChannel(ChannelBase coreChannel, string queueId)
        {
            m_QueueId = queueId;
            m_CoreChannel = coreChannel;
        }

        internal override void Send(MessageDefinition msg)
        {
            ThreadWorkerQueue<WorkItem> q;
            // The lookup is made inside the lock, which keeps two callers from creating two
            // queues for the same ID.
            lock (m_Locker)
            {
                if (!m_QueueTable.TryGetValue(m_QueueId, out q))
                {
                    q = new ThreadWorkerQueue<WorkItem>(DoSend, /*workerCount*/1);
                    m_QueueTable[m_QueueId] = q;
                }
            }
            // The work item stores the underlying channel, so the worker sends through it
            // directly, whichever instance created the queue.
            q.Add(new WorkItem(OriginalChannel, msg));
        }

        internal override void Receive(out string message, out UserInfo user)
        {
            m_CoreChannel.Receive(out message, out user);
        }

        private bool DoSend(IEnumerable<WorkItem> msgs)
        {
            // Checks the Finished flag of the instance whose DoSend created the queue, not the
            // instance that added the item.
            if (!Finished)
            {
                foreach (WorkItem w in msgs)
                    w.CoreChannel.Send(w.Message);
            }
            return true;
        }

        internal override void Finish()
        {
            lock (m_Locker)
            {
                // Clearing the static table drops the queues of every SendQueueChannel, not just
                // this one; a later Send creates a new queue.
                if (m_QueueTable.Count > 0)
                    m_QueueTable.Clear();
            }

            Finished = true;
        }

        internal override void Initialize()
        {
        }

        private struct WorkItem
        {
            public ChannelBase CoreChannel;
            public MessageDefinition Message;
            public WorkItem(ChannelBase chnl, MessageDefinition msg)
            {
                CoreChannel = chnl;
                Message = msg;
            }
        }
    }
}
