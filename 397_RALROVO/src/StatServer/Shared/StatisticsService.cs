/*
 * Provides the entry points for rating calls and a pooled base for services that send statistics.
 * The extension methods return a no-op monitor when no service is given and otherwise a
 * StatisticsMonitor, with RateClientCall adding service context. CachingStatisticsService keeps
 * stacks of reusable Message and MessageData objects behind one lock: CreateNewMessage and
 * CreateNewMessageData take from them, and SendMessage can return a sent message and its items to
 * them. A derived class calls Init once to set the client and sender identity;
 * NullStatisticsService does this with a NullStatServerClient and reports no client info.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.StatServer.Shared
{
    public static class IStatisticsServiceExtension
    {
        /// <summary>
        /// Both branches return a monitor, so the result can always be used in a using block.
        /// </summary>
        public static IStatisticsMonitor Rate(this IStatisticsService statisticsService, string hiKey, string loKey)
        {
            if (statisticsService == null)
            {
                return new StatisticsMonitorMock();
            }
            return new StatisticsMonitor(statisticsService, hiKey, loKey);
        }

        public static IStatisticsMonitor RateClientCall(this IStatisticsService statisticsService, string serviceType, string serviceId, string serviceAddress, string callName)
        {
            if (statisticsService == null)
            {
                return new StatisticsMonitorMock();
            }
            // hiKey is "client" joined to serviceType with no separator, e.g. "Http" gives
            // "clientHttp", and callName becomes the loKey.
            IStatisticsMonitor monitor = new StatisticsMonitor(statisticsService, "client" + serviceType, callName);
            monitor.AddContextData("ServiceType", serviceType, true);
            monitor.AddContextData("ServiceId", serviceId, true);
            monitor.AddContextData("ServiceAddress", serviceAddress, true);
            return monitor;
        }
    }
    public class StatisticsValue
    {
        public string Id;
        public double Value;
        public string Unit;
        public MessageOperation Operation;

        /// <summary>
        /// Defaults to SET_ACTUAL with no unit.
        /// </summary>
        public StatisticsValue(string name, double value, string unit = null, MessageOperation operation = MessageOperation.SET_ACTUAL)
        {
            this.Id = name;
            this.Value = value;
            this.Unit = unit;
            this.Operation = operation;
        }

        /// <summary>
        /// The Units value is stored by its enum name.
        /// </summary>
        public StatisticsValue(string id, double value, Units unit, MessageOperation operation) : this(id, value, unit.ToString(), operation)
        {
        }
    }

    public abstract class CachingStatisticsService
    {
        private volatile bool initialized;

        /// <summary>
        /// Both stacks are guarded by locking _MessagesPool_ReqOwnLock, including the MessageData
        /// stack. The 100 is only the initial capacity, so the stacks can grow without limit.
        /// </summary>
        private readonly Stack<Message> _MessagesPool_ReqOwnLock;
        private readonly Stack<MessageData> _MessageDataPool_ReqMessageLock;

        public IStatServerClient StatServerClient { get; private set; }
        protected string ServerId { get; private set; }
        protected string DataSource { get; private set; }

        public CachingStatisticsService()
        {
            this._MessagesPool_ReqOwnLock = new Stack<Message>(100);
            this._MessageDataPool_ReqMessageLock = new Stack<MessageData>(100);
        }

        /// <summary>
        /// New messages take ServerId and DataSource from here, so Init must run before
        /// CreateNewMessage; a second call throws.
        /// </summary>
        protected void Init(IStatServerClient client, string serverId, string dataSource)
        {
            if (initialized)
                throw new InvalidOperationException("Cannot be initialized twice.");
            initialized = true;
            this.StatServerClient = client;
            this.ServerId = serverId;
            this.DataSource = dataSource;
        }

        public Message CreateNewMessage(bool tryToUsePool)
        {
            lock (_MessagesPool_ReqOwnLock)
            {
                // A pooled message keeps the ServerId, DataSource and context list it had; only
                // its items are cleared.
                if (tryToUsePool && _MessagesPool_ReqOwnLock.Count > 0)
                {
                    var m = _MessagesPool_ReqOwnLock.Pop();
                    if(m.MessageData.Count > 0)
                        m.MessageData.Clear();
                    return m;
                }
                return new Message(ServerId, DataSource);
            }
        }

        /// <summary>
        /// A recycled item has all five fields overwritten by SetParams, so no value from its
        /// earlier use remains.
        /// </summary>
        public MessageData CreateNewMessageData(bool tryToUsePool, string id, object value1, double value2, MessageOperation operation, string unit)
        {
            lock (_MessagesPool_ReqOwnLock)
            {
                if (tryToUsePool && _MessageDataPool_ReqMessageLock.Count > 0)
                {
                    var m = _MessageDataPool_ReqMessageLock.Pop();
                    m.SetParams(id, value1, value2, operation, unit);
                    return m;
                }
                return new MessageData(id, value1, value2, operation, unit);
            }
        }

        public void SendMessage(Message msg, bool returnEverythingToPool)
        {
            // The finally block returns objects to the pools even when sending throws. After a
            // call with returnEverythingToPool set, msg and its items belong to the pool and can
            // be handed out again, so the caller must not keep using them.
            try
            {
                this.StatServerClient?.SendMessage(msg, null);
            }
            finally
            {
                if(returnEverythingToPool)
                {
                    lock (_MessagesPool_ReqOwnLock)
                    {
                        for(int i=0;i< (msg.MessageData?.Count ?? 0);i++)
                        {
                            var md = msg.MessageData[i];
                            // Null entries are skipped, so the pool never hands out null.
                            if(md != null)
                                _MessageDataPool_ReqMessageLock.Push(md);
                        }
                        msg.MessageData.Clear();
                        _MessagesPool_ReqOwnLock.Push(msg);
                    }
                }
            }
        }
    }

    public class NullStatisticsService : CachingStatisticsService, IStatisticsService
    {
        public NullStatisticsService()
        {
            // Init runs here with empty ServerId and DataSource.
            Init(new NullStatServerClient(), string.Empty, string.Empty);
        }

        public StatisticsClientInfo GetCurrentClientInfo()
        {
            // Null client info makes StatisticsMonitor.Dispose return before building a message.
            return null;
        }

        public bool Enabled => false;

        /// <summary>
        /// Values passed here are dropped without being sent.
        /// </summary>
        public void SendServiceValue(string key, double value, string unit = null, MessageOperation operation = MessageOperation.SET_ACTUAL)
        {
           
        }

        public void SendServiceValues(params StatisticsValue[] values)
        {
            
        }
    }
}
