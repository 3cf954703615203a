using System;
using System.Diagnostics;
using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.Core.Logging;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// The trace calls the engine makes on its trace sources (MessagingTraces) that the library's
    /// RalrovoTraceSource lacks: logical operations, transfers and the switch of the underlying
    /// TraceSource, and the plain LogX calls, written as MessagingTraceLogOp_ writes them with the
    /// source's name as the category.
    /// </summary>
    public static class MessagingTraceSourceExtensions
    {
        static TraceSource BaseSource(RalrovoTraceSource trace)
            => (trace as RalrovoTraceSourceTraceSource)?.GetBaseTraceSource() ?? new TraceSource("JalmeDorMessagingClient_V2");

        extension(RalrovoTraceSource trace)
        {
            public SourceSwitch Switch => BaseSource(trace).Switch;
        }

        public static void StartLogicalOperation(this RalrovoTraceSource trace, object id) => Trace.CorrelationManager.StartLogicalOperation(id);

        public static void StopLogicalOperation(this RalrovoTraceSource trace) => Trace.CorrelationManager.StopLogicalOperation();

        public static void TraceTransfer(this RalrovoTraceSource trace, int id, string message, Guid relatedActivityId)
            => BaseSource(trace).TraceTransfer(id, message, relatedActivityId);

        static string Category(RalrovoTraceSource trace) => BaseSource(trace).Name.PadRight(60);

        public static void LogInformation(this RalrovoTraceSource trace, string message, params object[] prm)
        {
            trace.TraceInformation(MessagingEngineTrace.CommonFormat, Category(trace), string.Format(message, prm));
            trace.Flush();
        }

        public static void LogEvent(this RalrovoTraceSource trace, TraceEventType etype, string message, params object[] prm)
        {
            trace.TraceEvent(etype, 0, MessagingEngineTrace.CommonFormat, Category(trace), string.Format(message, prm));
            trace.Flush();
        }

        public static void LogError(this RalrovoTraceSource trace, string message, Exception e = null)
        {
            if (e == null)
                trace.TraceEvent(TraceEventType.Error, 0, MessagingEngineTrace.CommonErrorFormat_2, Category(trace), message);
            else
                trace.TraceEvent(TraceEventType.Error, 0, MessagingEngineTrace.CommonErrorFormat, Category(trace), message, e.Message);
            trace.Flush();
        }

        public static void LogTransition(this RalrovoTraceSource trace, object from, object to)
            => trace.TraceEvent(TraceEventType.Transfer, 0, MessagingEngineTrace.CommonFormat, Category(trace), string.Format("{0} -> {1}", from, to));

        // A message handed to a channel goes into the message log, as a channel's own trace writes it.
        public static void LogMessage(this RalrovoTraceSource trace, ChannelBase channel, MessageDefinition msg)
            => new MessagingTraceLogOp_(trace, channel, channel.Id, channel.Id).LogMessage(trace, channel, msg);
    }
}
