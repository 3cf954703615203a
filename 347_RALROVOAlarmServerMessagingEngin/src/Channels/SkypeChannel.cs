/*
 * Sends messages as Skype chat messages through the SKYPE4COMLib automation client. A message is
 * skipped when the client isn't running or online, or when the target user has no Skype contact.
 * m_State counts the sends in progress. Finish waits until it is zero and then swaps in
 * int.MinValue, which makes every later Send see a negative value and return. Errors are logged
 * rather than thrown.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    using RALROVO.Core.Persistence.Serialization;

    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    [SerializationGuid("C3126475-25D4-4ff0-93DD-B374A1DC3400")]
    public partial class SkypeChannel : ChannelBase
    {
        #region constants ...................................................................................

        public const string SkypeLogCat = "SKYPE_CHANNEL";
        private const int FINISHED = 1;
        private const int OCCUPIED = 2;
        #endregion

        #region instance data ...............................................................................

        /// <summary>
        /// Static, so every instance shares one client object, lock, error-log time and user
        /// dictionary.
        /// </summary>
        private static volatile SKYPE4COMLib.Skype m_Skype;
        private int m_State;

        private static object m_Lock = new object();
        private static DateTime m_SkypeLastErrorLog = DateTime.UtcNow;
        private static Dictionary<string, int> m_UserToMsgID = new Dictionary<string, int>();
        #endregion

        #region constructors ................................................................................

        public SkypeChannel()
            : base()
        {
            LogCatType = SkypeLogCat;
        }
        #endregion

        #region interface implementation ....................................................................

        internal override void Send(MessageDefinition msg)
        {
            // The increment registers this send before the check. Once Finish has swapped in
            // int.MinValue the result stays negative, so the send returns without decrementing.
            if (Finished || Interlocked.Increment(ref m_State) < 0)
                return;

            try
            {
                if (Skype != null && Skype.Client.IsRunning && Skype.ConnectionStatus == SKYPE4COMLib.TConnectionStatus.conOnline)
                {
                    try
                    {
                        Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);
                        if (msg.TargetUser.Skype != null && msg.TargetUser.Skype != string.Empty)
                        {
                            Skype.SendMessage(msg.TargetUser.Skype, msg.Text);
                            Trace.LogMessageSent(MessagingTraces.Channels, this, msg);
                        }
                        else
                        {
                            Trace.LogEvent(MessagingTraces.Channels, TraceEventType.Warning, LogCat, "user {0} has not set skype contact", msg.TargetUser);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(MessagingTraces.Channels, "An exception has occured during sending a message", e);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.LogError(MessagingTraces.Channels, "An exception has occured during accessing a Skype application", e);
            }
            Interlocked.Decrement(ref m_State);
        }

        internal override void Finish()
        {
            Finished = true;
            // Swaps only when no send is running. With two sends in progress m_State is 2, and the
            // loop polls every second until both have decremented it to 0.
            while (Interlocked.CompareExchange(ref m_State, int.MinValue, 0) != 0)
            {
                Trace.LogEvent(MessagingTraces.Channels, TraceEventType.Verbose, "the channel is occupied, waiting before finish");
                Thread.Sleep(1000);
            }
            // Logs the stop and sets Finished again, now that all sends have drained.
            base.Finish();
        }
        #endregion
    }
}
