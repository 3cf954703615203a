/*
 * Base class for message channels. Subclasses override Send, Receive, Check and Finish, while the
 * base supplies an Id, a shared status object (Info), a trace logger created on first use and a
 * Finished flag. Initialize logs a start event, runs the virtual Check and logs an error if
 * Info.IsOk is still false afterwards. Finish logs a stop event and sets Finished. The default
 * operations do nothing, and Receive reports "no message" by returning nulls.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System.Diagnostics;

    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    public abstract class ChannelBase
    {
        #region instance data ...............................................................................

        private MessagingTraceLogOp_ m_Trace = null;
        /// <summary>
        /// Created on first use with double-checked locking on m_Lock, so concurrent first reads
        /// get a single logger. It captures LogCat and Id as they are at that moment.
        /// </summary>
        protected MessagingTraceLogOp_ Trace
        {
            get
            {
                if (m_Trace == null)
                {
                    lock (m_Lock)
                    {
                        if (m_Trace == null)
                            m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, LogCat, Id);
                    }
                }
                return m_Trace;
            }
        }
        #endregion

        #region properties ..................................................................................

        /// <summary>
        /// the id of this particular instance of a channnel of a given type
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        private readonly ChannelInfo m_Info = new ChannelInfo();
        public virtual ChannelInfo Info
        {
            get { return m_Info; }
        }
        #endregion

        #region constructors ................................................................................

        private object m_Lock = new object();
        public ChannelBase()
            : base()
        {
            Id = string.Empty;
            LogCatType = string.Empty;
        }
        #endregion

        #region implementation ..............................................................................

        /// <summary>
        /// can return another, possibly original channel o
        /// </summary>
        internal virtual ChannelBase OriginalChannel { get { return this; } }

        /// <summary>
        /// Built once on first read, e.g. "GSM_CHANNEL(modem1)". Setting Id or LogCatType
        /// afterwards doesn't change the cached text.
        /// </summary>
        private string m_LogCat = null;
        public string LogCat
        {
            get
            {
                if (m_LogCat == null)
                    m_LogCat = LogCatType + "(" + Id + ")";
                return m_LogCat;
            }
        }

        protected string LogCatType
        {
            get;
            set;
        }


        internal virtual void Send(MessageDefinition msg)
        {

        }

        /// <summary>
        /// Null in both outputs means no message. Derived Receive methods that call this first
        /// start from that state.
        /// </summary>
        internal virtual void Receive(out string message, out UserInfo user)
        {
            message = null;
            user = null;
        }

        internal virtual void Initialize()
        {
            Trace.LogEvent(MessagingTraces.Channels, TraceEventType.Start, LogCatType, string.Empty);
            Check();
            if (!Info.IsOk)
                Trace.LogError(MessagingTraces.Channels, "cannot initialize ");
        }

        internal virtual void Finish()
        {
            Trace.LogEvent(MessagingTraces.Channels, TraceEventType.Stop, LogCatType, string.Empty);
            Finished = true;
        }

        /// <summary>
        /// The default check marks the channel usable. GsmChannel overrides it with a real modem
        /// test.
        /// </summary>
        internal virtual void Check()
        {
            Info.IsOk = true;
        }
        #endregion

        #region other state ..................................................................................

        /// <summary>
        /// Volatile because the queue wrappers read it on worker threads while another thread calls
        /// Finish.
        /// </summary>
        protected volatile bool Finished = false;
        #endregion
    }
}
