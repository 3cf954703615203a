/*
 * Accepts messages and drops them, logging only the transition and the discarded text with its
 * target user. The base Check leaves the channel marked usable.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Channels
{
    using System;
    using System.Diagnostics;

    using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;

    /// <summary>
    /// used for making nothing with a result of an operation (e.g. discarding messages of a specified type)
    /// </summary>
    public class SinkChannel : ChannelBase
    {
        #region constructors ................................................................................

        /// <summary>
        /// Unlike the other channels, this one takes its Id from the constructor.
        /// </summary>
        public SinkChannel(string id)
            : base()
        {
            Id = id;
            LogCatType = "SINK_CHANNEL";
        }
        #endregion

        #region interface implementation ....................................................................

        internal override void Send(MessageDefinition msg)
        {
            Trace.LogTransition(MessagingTraces.Channels, msg.Originator, this);
            // Each line break in the text becomes a newline plus a tab, so multi-line messages
            // stay indented in the log.
            Trace.LogInformation(MessagingTraces.Channels, LogCat, "\nDISCARDING MESSAGE\n\t\"{0}\"\nFOR\n\t{1}\n", msg.Text.Replace(Environment.NewLine, "\n\t"), msg.TargetUser);
        }
        #endregion
    }
}
