/*
 * Writes operation-scoped trace output for the messaging engine and correlates entries by activity
 * Guids. A static map links conversation objects, held through weak references, to Guids. A second
 * map, optionally persisted, links string aliases to those Guids, so a new instance created with a
 * known alias resumes the earlier activity. Each logging method swaps
 * Trace.CorrelationManager.ActivityId to the target's Guid, traces inside a logical operation,
 * flushes, and restores the previous id. Shared maps are accessed through a re-entrant wrapper
 * over a static SpinLock, and message helpers also write delivery entries to MessageLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

using RALROVO.AlarmServer.Messaging.EngineV2.Channels;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.Core.Configuration;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.AlarmServer.Shared;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    /// <summary>
    /// Logging options for operation specific trace output
    /// </summary>
    public class MessagingTraceLogOp_
    {
        /// <summary>
        /// Target of conversation, target of this logging
        /// </summary>
        object m_Target;

        /// <summary>
        /// Category of logging
        /// </summary>
        string m_Cathegory;

        /// <summary>
        /// Dictionary of activities for object Targets
        /// </summary>
        static Dictionary<object, Guid> m_Activities = new Dictionary<object, Guid>();

        /// <summary>
        /// Spin lock
        /// </summary>
        static SpinLock m_Lock;

        /// <summary>
        /// Size of m_Activities at which entries of collected targets are dropped next
        /// </summary>
        static int m_PurgeAt;

        /// <summary>
        /// critical section lock
        /// </summary>
        static object m_AliasesLock = new object();

        
        /// <summary>
        /// Directory of string aliases referencing activities convarsation - messages
        /// </summary>
        static PersistentHashtable<string, Guid> m_ActivitiesStringAliases = new PersistentHashtable<string, Guid>();

        #region meessages
        /// <summary>
        /// Records logging of message been sent throug <see cref="GsmChannel"/>
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="channel"></param>
        /// <param name="msg"></param>
        public void LogMessageSent(RalrovoTraceSource trace, GsmChannel channel, MessageDefinition msg)
        {
            // Uses the first telephone number unless it is null, then the second; an empty first
            // number is still used.
            LogMessageSentInternal(trace, channel, msg, msg.TargetUser.TelephoneNumber1 == null ? msg.TargetUser.TelephoneNumber2 : msg.TargetUser.TelephoneNumber1);
        }

        public void LogMessageSent(RalrovoTraceSource trace, SmtpServer channel, MessageDefinition msg)
        {
            // Same null fallback as the GSM overload, applied to the two e-mail addresses.
            LogMessageSentInternal(trace, channel, msg, msg.TargetUser.Email1 == null ? msg.TargetUser.Email2 : msg.TargetUser.Email1);
        }

        public void LogMessageSent(RalrovoTraceSource trace, TelrirelWebService channel, MessageDefinition msg)
        {
            // This channel passes no per-user address, so the literal N/A is logged as recipient
            // address.
            LogMessageSentInternal(trace, channel, msg, "N/A");
        }

        public void LogMessageSent(RalrovoTraceSource trace, TwitterChannel channel, MessageDefinition msg)
        {
            LogMessageSentInternal(trace, channel, msg, msg.TargetUser.Twitter);
        }

        public void LogMessageSent(RalrovoTraceSource trace, SkypeChannel channel, MessageDefinition msg)
        {
            LogMessageSentInternal(trace, channel, msg, msg.TargetUser.Skype);
        }
        /// <summary>
        /// Records logging of message been sent throug <see cref="DummyChannel"/>
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="channel"></param>
        /// <param name="msg"></param>
        public void LogMessageSent(RalrovoTraceSource trace, DummyChannel channel, MessageDefinition msg)
        {
            // With an empty address the recipient appears blank unless the user has a Name.
            LogMessageSentInternal(trace, channel, msg, string.Empty);
        }

        void LogMessageSentInternal(RalrovoTraceSource trace, ChannelBase channel, MessageDefinition msg, string userid)
        {
            // The recipient shown is the user's Name when set, otherwise the channel address. Line
            // breaks in the text are re-indented so the message stays aligned under its heading.
            LogEvent(trace, TraceEventType.Verbose, "\n\tsent MESSAGE\n\t\t\"{0}\"\n\tTO\n\t\t{1}\n",
                msg.Text.Replace(Environment.NewLine, "\n\t\t"),
                msg.TargetUser.Name != null ? msg.TargetUser.Name : userid);

            // Tags the end of sending with the activity Guid of the message's originator, creating
            // one if that object has none yet.
            LogTaggedEvent(MessagingTraces.Tagged, null, "sending_finished", GetActivityIdForObject(msg.Originator).ToString());
        }

        /// <summary>
        /// Classifies by the wrapped OriginalChannel; any other type, including a null
        /// OriginalChannel, is reported as Email.
        /// </summary>
        Channel GetChannelType(ChannelBase channel)
        {
            if (channel.OriginalChannel is GsmChannel)
                return Channel.SMS;
            if (channel.OriginalChannel is SmtpServer)
                return Channel.Email;
            if (channel.OriginalChannel is TwitterChannel)
                return Channel.Twitter;
            if (channel.OriginalChannel is SkypeChannel)
                return Channel.Skype;

            return Channel.Email;
        }

        public void LogMessage(RalrovoTraceSource trace, ChannelBase channel, MessageDefinition msg)
        {
            // The logged metadata flag makes this idempotent per message, so a second call for the
            // same message writes nothing.
            if (msg.TryGetMetadata<bool>("logged", false))
            {
                return;
            }
            msg.SetMetadata("logged", true);
            // Messages addressed to a UserInfo are recorded as Delivered, all others as Sent.
            bool destinationTypeIsUser = msg.Target is UserInfo;
            string messageText = msg.Text.Replace(Environment.NewLine, "\n");
            // Linked alarm points come from metadata read with a null key, and an empty array is
            // logged when it is absent. The user falls back to the originator when there is no
            // target user.
            AlarmPoint[] linkedAlarmPoint = msg.TryGetMetadata<AlarmPoint[]>((string)null);
            MessageLog.WriteMessage(new Message(destinationTypeIsUser ? DeliveryReceipt.Delivered : DeliveryReceipt.Sent,
                                 GetChannelType(channel),
                                 DateTime.UtcNow,
                                msg.TargetUser ?? msg.OriginatorUser,
                                messageText,
                                linkedAlarmPoint ?? new AlarmPoint[0]));
        }

        public void LogMessage(RalrovoTraceSource trace, ReactionSend reaction, ReactionSendInst instance, List<MessageDefinition> msgs)
        {
            StringBuilder sb = new StringBuilder();
            // The verbose path logs every message text and the recipient names as a multi-line
            // Verbose event. Otherwise only the reaction kind and the names are logged, e.g. "Kind
            // => a, b, " with a trailing separator.
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                sb.AppendLine("\thave MESSAGE(s)");
                sb.Append("\t"); msgs.ForEach(x => sb.AppendLine(x.Text.Replace(Environment.NewLine, "\n\t\t")));
                sb.AppendLine("\tFOR");
                sb.Append("\t\t"); reaction.GetRecipient().ToList().ForEach(x => { sb.Append(x.Name); sb.Append(", "); });

                LogSpecEventV(trace, "started", reaction.Kind.ToString(), sb.ToString());
            }
            else
            {
                sb.Append(reaction.Kind.ToString());
                sb.Append(" => ");
                reaction.GetRecipient().ToList().ForEach(x => { sb.Append(x.Name); sb.Append(", "); });

                LogSpecEvent(trace, "started", sb.ToString());
            }

            // Whatever the trace level, a fresh builder produces the tagged event. It is tagged
            // with the reaction kind and "message" and correlated with the reaction instance's
            // activity Guid.
            sb = new StringBuilder();
            sb.Append("\t"); msgs.ForEach(x => sb.AppendLine(x.Text.Replace(Environment.NewLine, "\n\t\t")));
            sb.AppendLine("\tFOR");
            sb.Append("\t\t"); reaction.GetRecipient().ToList().ForEach(x => { sb.Append(x.Name); sb.Append(", "); });
            LogTaggedEvent(MessagingTraces.Tagged, sb.ToString(), reaction.Kind.ToString(), "message", GetActivityIdForObject(instance).ToString());
        }
        #endregion

        /// <summary>
        /// Static Ctor, loads the alias map and sets up the message log directory
        /// </summary>
        static MessagingTraceLogOp_()
        {
            // When persistence is enabled, the alias map is read from ActivityGuidFile. A read
            // failure is logged and the map starts empty instead of failing type initialization.
            if (MessagingSettings.PersistActivitiesGuid)
                try
                {
                    // load directory from storage if so specified by settings
                    m_ActivitiesStringAliases = new RalrovoXmlSerializer(MessagingSettings.ActivityGuidFile).ReadRoot<PersistentHashtable<string, Guid>>("default", "guidCache");
                } catch (Exception e)
                {
                    MessagingEngineTrace.LogError("guidPersistence", "error during loading of a guid <-> activities map file", e);
                    m_ActivitiesStringAliases = new PersistentHashtable<string, Guid>();
                }
            else
            {
                m_ActivitiesStringAliases = new PersistentHashtable<string, Guid>();
            }

            // The MessageLog output directory is resolved through AppSettingsGetter for
            // messageLogDir.
            MessageLog.MessageLogDirectory = AppSettingsGetter.ResolveValue<string>(null, ".\\", "messageLogDir");
        }

        #region Critical section
        /// <summary>
        /// SpinLock is not re-entrant, so when the current thread already holds it the action runs
        /// directly. This lets GetActivityIdForObject be called from inside the constructor's
        /// locked block.
        /// </summary>
        private static void CallInLock(Action a)
        {
            if (!m_Lock.IsHeldByCurrentThread)
            {
                bool lockTaken = false;
                m_Lock.Enter(ref lockTaken);
                try
                {
                    a.Invoke();
                }
                finally
                {
                    // lockTaken guards Exit, so the lock is released only if Enter actually
                    // acquired it.
                    if (lockTaken)
                        m_Lock.Exit();
                }
            }
            else
            {
                a.Invoke();
                return;
            }
        }

        /// <summary>
        /// Value-returning counterpart of CallInLock, with the same re-entrancy rule.
        /// </summary>
        private static T CallInLock<T>(Func<T> a)
        {
            if (!m_Lock.IsHeldByCurrentThread)
            {
                bool lockTaken = false;
                m_Lock.Enter(ref lockTaken);
                try
                {
                    return a.Invoke();
                }
                finally
                {
                    if (lockTaken)
                        m_Lock.Exit();
                }
            }
            else
            {
                return a.Invoke();
            }
        }
        #endregion

        /// <summary>
        /// Storage of alias string and guid (session to activity guid) map
        /// </summary>
        public static void PersistMap()
        {
            // save alias map to file
            if (!MessagingSettings.PersistActivitiesGuid)
                return;

            // Serialization runs under the lock so the alias map cannot change while being
            // written. Write errors are logged and never reach the caller.
            CallInLock(() =>
                {
                    try
                    {
                        new RalrovoXmlSerializer(MessagingSettings.ActivityGuidFile).WriteRoot("default", "guidCache", m_ActivitiesStringAliases);
                    } catch (Exception e)
                    {
                        MessagingEngineTrace.LogError("guidPersistence", "error during storing of a guid <-> activities map file", e);
                    }
                });
        }

        /// <summary>
        /// Creates instance of logging class
        /// </summary>
        /// <param name="trac">trace object to be remebered</param>
        /// <param name="obj">object of conversation (what we are talking about)</param>
        /// <param name="cat">general category of the conversation</param>
        /// <param name="activityId">special token, which is used to link multiple conversations into...</param>
        public MessagingTraceLogOp_(RalrovoTraceSource trac, object obj, string cat, string activityId)
        {
            // Starts as Start and becomes Resume only when the alias is already known.
            TraceEventType TEType = TraceEventType.Start;

            CallInLock(() =>
                {
                    m_Target = obj;
                    // Category is normalised to exactly 60 characters. An 80-character value keeps
                    // its first 25 and last 25 characters joined by a 10-character marker
                    // (25+10+25 = 60); shorter values are right-padded with spaces.
                    m_Cathegory = cat.Length > 60 ? (cat.Remove(25) + " ........ " + cat.Substring(cat.Length - 25)).PadRight(60) : cat.PadRight(60);
                    Guid g;
                    // For an unknown alias, the object gets or keeps its own activity Guid, the
                    // alias is recorded for later instances, and the event stays a Start.
                    if (!m_ActivitiesStringAliases.TryGetValue(activityId, out g))
                    {
                        g = GetActivityIdForObject(obj);

                        m_ActivitiesStringAliases[activityId] = g;
                        return;
                    }
                    // For a known alias, this object is mapped through a weak reference to the
                    // alias's existing Guid, replacing any Guid it had, so its later log lines
                    // join that earlier activity.
                    lock (m_AliasesLock)
                    {
                        MyWeakRef key = new MyWeakRef(obj);
                        PurgeDeadActivities();
                        m_Activities[key] = g;
                    }
                    TEType = TraceEventType.Resume;
                });
            // Logged outside the lock, with the padded category itself as the event text.
            LogEvent(trac, TEType, m_Cathegory, string.Empty);
        }


        /// <summary>
        /// Keeps map entries from holding their objects alive. It hashes with the target's hash
        /// taken at construction, so the target must not be null. It compares equal to any object
        /// that equals its still-live target, so lookups with the plain object find it; after
        /// collection it matches nothing.
        /// </summary>
        private class MyWeakRef : WeakReference
        {
            int m_Hash;

            public MyWeakRef(object target)
                : base(target)
            {
                m_Hash = target.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                object l_Target = Target;
                if (l_Target == null)
                    return false;

                return obj.Equals(l_Target);
            }

            public override int GetHashCode()
            {
                return m_Hash;
            }

        }

        /// <summary>
        /// Logs the transition between one activity to next
        /// </summary>
        /// <param name="trace"></param>
        /// <param name="catFrom"></param>
        /// <param name="catTo"></param>
        public void LogTransition(RalrovoTraceSource trace, object catFrom, object catTo)
        {
            // Sets the ambient id to the Guid of catFrom so the transfer record goes from that
            // activity to the Guid of catTo. Both Guids are created if missing, and the caller's
            // id is restored afterwards.
            Guid g = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = GetActivityIdForObject(catFrom);
            trace.TraceTransfer(0, string.Empty, GetActivityIdForObject(catTo));
            Trace.CorrelationManager.ActivityId = g;
        }

        /// <summary>
        /// Log information with variable number of parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="prm"></param>
        public void LogInformation(RalrovoTraceSource trace, string message, params object[] prm)
        {
            // Same bracket as the other log methods: swap in the target's Guid, trace inside a
            // logical operation named by the category, flush, then restore the caller's activity
            // id.
            Guid g = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = GetActivityIdForObject(m_Target);
            trace.StartLogicalOperation(m_Cathegory);
            trace.TraceInformation(MessagingEngineTrace.CommonFormat, m_Cathegory, string.Format(message, prm));
            trace.Flush();
            trace.StopLogicalOperation();
            Trace.CorrelationManager.ActivityId = g;
        }

        /// <summary>
        /// Log information with variable number of parameters
        /// </summary>
        /// <param name="message"></param>
        /// <param name="prm"></param>
        public void LogEvent(RalrovoTraceSource trace, TraceEventType etype, string message, params object[] prm)
        {
            Guid g = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = GetActivityIdForObject(m_Target);
            trace.StartLogicalOperation(m_Cathegory);
            trace.TraceEvent(etype, 0, MessagingEngineTrace.CommonFormat, m_Cathegory, string.Format(message, prm));
            trace.Flush();
            trace.StopLogicalOperation();
            Trace.CorrelationManager.ActivityId = g;
        }

        /// <summary>
        /// Logs the state events
        /// </summary>
        public void LogSpecEvent(RalrovoTraceSource trace, string state, string details)
        {
            // State is right-aligned in a 20-character field; e.g. started becomes 13 spaces
            // followed by started inside the brackets.
            LogEvent(trace, TraceEventType.Information, "[{0,20}]\t[{1}]", state, details);
        }

        /// <summary>
        /// Logs the state events
        /// </summary>
        public void LogSpecEvent(RalrovoTraceSource trace, string state)
        {
            LogEvent(trace, TraceEventType.Information, "[{0,20}]", state);
        }

        public void LogSpecEvent(RalrovoTraceSource trace, string state, string stateDetails, string details)
        {
            LogEvent(trace, TraceEventType.Information, "[{0,20}]\t[{1}]\n{2}", state, stateDetails, details);
        }

        /// <summary>
        /// Same layout as the three-argument LogSpecEvent but at Verbose level, so it is filtered
        /// out unless the switch allows Verbose.
        /// </summary>
        public void LogSpecEventV(RalrovoTraceSource trace, string state, string stateDetails, string details)
        {
            LogEvent(trace, TraceEventType.Verbose, "[{0,20}]\t[{1}]\n{2}", state, stateDetails, details);
        }

        /// <summary>
        /// Logs the events marked by a tags
        /// </summary>
        /// <param name="tags"></param>
        public void LogTaggedEvent(RalrovoTraceSource trace, string information, params string[] tags)
        {
            // Tags are joined with comma and space and become the event's label. Without
            // information the category alone is the text; otherwise it is the information, a
            // newline, two tabs, the category and a newline.
            if (information == null)
            {
                LogTaggedEvent(trace, TraceEventType.Information, string.Join(", ", tags), m_Cathegory);
            }
            else
            {
                LogTaggedEvent(trace, TraceEventType.Information, string.Join(", ", tags), "{1}{0}\t\t{2}{0}", Environment.NewLine, information, m_Cathegory);
            }
        }

        public void LogTaggedEvent(RalrovoTraceSource trace, TraceEventType etype, string tags, string message, params object[] prm)
        {
            Guid g = Trace.CorrelationManager.ActivityId;
            // Unlike the other methods, the logical operation here is named by the tags, not the
            // category.
            Trace.CorrelationManager.ActivityId = GetActivityIdForObject(m_Target);
            trace.StartLogicalOperation(tags);
            trace.TraceEvent(etype, 0, MessagingEngineTrace.CommonFormat, tags, string.Format(message, prm));
            trace.Flush();
            trace.StopLogicalOperation();
            Trace.CorrelationManager.ActivityId = g;
        }

        /// <summary>
        /// Log error event, encapsulating exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="e"></param>
        public void LogError(RalrovoTraceSource trace, string message, Exception e)
        {
            Guid g = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = GetActivityIdForObject(m_Target);
            trace.StartLogicalOperation(m_Cathegory);
            // A null exception logs the word null. An inner exception adds a second Error event
            // with its message, only one level deep.
            trace.TraceEvent(TraceEventType.Error, 0, MessagingEngineTrace.CommonErrorFormat, m_Cathegory, message, e != null ? e.Message : "null");
            if (e != null && e.InnerException != null)
                trace.TraceEvent(TraceEventType.Error, 0, MessagingEngineTrace.CommonErrorInnerExcFormat, m_Cathegory, message, e.InnerException.Message);
            trace.Flush();
            trace.StopLogicalOperation();
            Trace.CorrelationManager.ActivityId = g;
        }

        /// <summary>
        /// Log error event
        /// </summary>
        /// <param name="message"></param>
        public void LogError(RalrovoTraceSource trace, string message)
        {
            Guid g = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = GetActivityIdForObject(m_Target);
            trace.StartLogicalOperation(m_Cathegory);
            trace.TraceEvent(TraceEventType.Error, 0, MessagingEngineTrace.CommonErrorFormat_2, m_Cathegory, message);
            trace.Flush();
            trace.StopLogicalOperation();
            Trace.CorrelationManager.ActivityId = g;
        }

        /// <summary>
        /// Search for guid in the object -> guid map
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Guid GetActivityIdForObject(object obj)
        {
            // obj must not be null, since the dictionary lookup rejects a null key. A miss assigns
            // a new random Guid, so an object keeps the same Guid while it stays alive, and equal
            // objects share it.
            return CallInLock<Guid>(() =>
            {
                Guid value;
                if (!m_Activities.TryGetValue(obj, out value))
                {
                    MyWeakRef r = new MyWeakRef(obj);
                    value = Guid.NewGuid();
                    // Entries whose target was collected can no longer be matched; they are
                    // dropped whenever the map has doubled in size since the last purge.
                    PurgeDeadActivities();
                    m_Activities[r] = value;
                }

                return value;
            });
        }

        /// <summary>
        /// Rebuilds the object -> guid map without entries of collected targets. Called under the lock.
        /// </summary>
        private static void PurgeDeadActivities()
        {
            // m_PurgeAt starts at 0, so the first call rebuilds the map. After that it waits until
            // the map reaches twice its live size plus one; e.g. 5 live entries give a threshold
            // of 11.
            if (m_Activities.Count < m_PurgeAt)
                return;
            // Keys that are not weak references are always kept, and weak references whose target
            // was collected are dropped. The rebuild replaces the dictionary instance, which is
            // why it runs under the lock.
            m_Activities = m_Activities.Where(kv => !(kv.Key is WeakReference) || ((WeakReference)kv.Key).IsAlive).ToDictionary(kv => kv.Key, kv => kv.Value);
            m_PurgeAt = m_Activities.Count * 2 + 1;
        }
    }
}
