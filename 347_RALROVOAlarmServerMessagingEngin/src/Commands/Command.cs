/*
 * Defines the common shape of text commands and the helpers they use. Each Command subclass
 * answers CanDo for a parsed CommandDefinition and, when chosen, runs Do. Do validates the
 * parameter with Helpers.CheckParamValid, resolves alarm points with Helpers.ParamPoints and
 * replies through the processor's channel access. CommandResult and CallbackData carry the state
 * of a run whose points complete asynchronously: a countdown of pending points, the accumulated
 * reply text and an event signalled when the last point finishes. All commands share one static
 * run counter, and each instance lazily creates its own trace logger.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.JalmeDor.Domain.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;


namespace RALROVO.AlarmServer.Messaging.EngineV2.Commands
{
    /// <summary>
    /// Base semantic class for individual commands
    /// </summary>
    abstract class Command
    {
        /// <summary>
        /// Id of the command
        /// </summary>
        protected abstract string Id { get; }

        /// <summary>
        /// Semantic-free command sequence
        /// </summary>
        public CommandProcessor CommandProcessor { get; private set; }

        /// <summary>
        /// The field is static, so one counter is shared by every command type and instance.
        /// GetNextIndex returns 1 on its first call.
        /// </summary>
        static long m_CmdIndex;

        public Command(CommandProcessor proc)
        {
            CommandProcessor = proc;
        }

        /// <summary>
        /// Determines whether the current command can process specified command sequence
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public abstract bool CanDo(CommandDefinition command);

        /// <summary>
        /// Invokes processing of the specified command sequence
        /// </summary>
        /// <param name="command"></param>
        public abstract void Do(CommandDefinition command);

        /// <summary>
        /// The field is volatile so that a thread which sees it non-null outside the lock also sees
        /// the fully built logger.
        /// </summary>
        volatile MessagingTraceLogOp_ m_Trace;
        protected MessagingTraceLogOp_ Trace
        {
            get
            {
                // Double-checked creation: the unlocked test avoids taking the lock on every
                // access, and the second test under the lock keeps two threads from both creating
                // a logger.
                if (m_Trace == null)
                    lock (m_Lock)
                        if (m_Trace == null)
                        {
                            m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, Id, Id);
                        }
                return m_Trace;
            }
        }
        object m_Lock = new object();

        protected long GetNextIndex()
        {
            // Interlocked.Increment makes each value unique across concurrent commands. At
            // long.MaxValue it wraps to long.MinValue rather than throwing.
            return System.Threading.Interlocked.Increment(ref m_CmdIndex);
        }
    }

    #region supporting classes
    /// <summary>
    /// Class responsible for carrying command description.
    /// </summary>
    public class CommandDefinition
    {
        object[] m_CommandParts;

        /// <summary>
        /// If the command was initiated by a message, 
        /// the message is stored in this variable.
        /// It is used by those commands that needs to refer
        /// to it: e. g.: set TrueUser, set SenderUser
        /// </summary>
        public readonly MessageDefinition IncomminglMessageProto;

        /// <summary>
        /// Prototype for response to command issuer mainly
        /// specifying the right gateway (to_gate) and left gateway (from_gate)
        /// and more general "places", in other words: it does not represents 
        /// right recipient.
        /// It is also used to set user-specific variables.
        /// </summary>
        public readonly MessageDefinition OutgoingMessageProto;

        /// <summary>
        /// Returns null for any index at or past the end, so commands can test optional parts such
        /// as command[1] without checking the length. A negative index still passes the length test
        /// and throws from the array access.
        /// </summary>
        public object this[int i]
        {
            get
            {
                if (m_CommandParts.Length > i)
                    return m_CommandParts[i];

                return null;
            }
        }

        public int CommandPartsLength => m_CommandParts.Length;

        public IEnumerable<object> CommandParts => m_CommandParts;
        /// <summary>
        /// The parts array is stored as passed. CommandPartsLength and the indexer need it to be
        /// non-null.
        /// </summary>
        public CommandDefinition(object[] commandParts, MessageDefinition inm, MessageDefinition outm)
        {
            IncomminglMessageProto = inm;
            OutgoingMessageProto = outm;
            m_CommandParts = commandParts;
        }
    }

    class BlockCommand : Command
    {
        protected override string Id => "BLOCK_COMMAND";

        public BlockCommand(CommandProcessor proc) : base(proc) { }

        public override bool CanDo(CommandDefinition command)
        {
            // Block requires exactly a keyword and a string target and has no bare form.
            // CheckParamValid is called without allowAll, so "all" is rejected as an invalid
            // parameter.
            if (command.CommandPartsLength == 2 && Helpers.Compare(command[0],
                                "b", "bl", "block", "blk", "blok") && command[1] is string)
            {
                return true;
            }
            return false;
        }

        public override void Do(CommandDefinition command)
        {
            Trace.LogEvent(MessagingTraces.CommandProc, System.Diagnostics.TraceEventType.Start, "started");

            GetNextIndex();

            ErrorSpec px_ok;
            if ((px_ok = Helpers.CheckParamValid(this.CommandProcessor, command, command[1])) == ErrorSpec.OK)
            {
                // Points whose current record does not make sense to reset are filtered out before
                // the result's countdown is set.
                CommandResult res = new CommandResult(Helpers.ParamPoints(this.CommandProcessor, command, command[1])
                                .Where(x => x.CurrentRecord.MakesSenseToBeReset()), command);
                res.Result = "ok\n";

                if (res.APs.Count > 0)
                {
                    // Only the ids of the selected points are logged here.
                    StringBuilder sb = new StringBuilder("blocked aps ");

                    foreach (AlarmServer.Shared.Definition.AlarmPoint ap in res.APs)
                    {
                        sb.Append(ap.Id + " ");
                    }

                    Trace.LogInformation(MessagingTraces.CommandProc, sb.ToString());

                    res.Finished.WaitOne();
                }
                else
                {
                    MessageDefinition msg = new MessageDefinition(res.CommandDef.OutgoingMessageProto);
                    msg.Originator = this;
                    msg.Text = string.Format("ok", command[1]);
                    msg.Subject = "";
                    CommandProcessor.ChannelAcc.PushMessage(msg);
                }
            }
            else
            {
                MessageDefinition msg = new MessageDefinition(command.OutgoingMessageProto);
                msg.Originator = this;

                switch (px_ok)
                {
                    case ErrorSpec.NOT_VALID_SOURCE:
                        msg.Text = string.Format("chyba\nnezname {0}", command[1]);
                        break;
                    case ErrorSpec.NOT_VALID_AP:
                        msg.Text = string.Format("chyba\nnezname {0}", command[1]);
                        break;
                    case ErrorSpec.NOT_VALID_PARAMETER:
                        msg.Text = string.Format("chybny tvar prikazu ({0})", command[1]);
                        break;
                }

                Trace.LogEvent(MessagingTraces.CommandProc, System.Diagnostics.TraceEventType.Error, ErrorSpec.NOT_VALID_SOURCE.ToString());

                msg.Subject = "";

                CommandProcessor.ChannelAcc.PushMessage(msg);
            }

            Trace.LogEvent(MessagingTraces.CommandProc, System.Diagnostics.TraceEventType.Stop, "finished");
        }

        /// <summary>
        /// Appends a success line for the point. When the countdown reaches zero it sends the
        /// collected text and signals Finished, the same pattern as the acknowledge callback.
        /// </summary>
        private void AckFinishedCallback(CallbackData cd, System.ComponentModel.AsyncCompletedEventArgs ar)
        {
            CommandResult res = cd.Result;
            var cmd = res.CommandDef;

            try
            {
                res.Result = res.Result + cd.Ap.Name + " ok" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Trace.LogError(MessagingTraces.CommandProc, "An error occured during block", ex);
                res.Result = res.Result + cd.Ap.Name + " chyba" + Environment.NewLine;
            }

            if (res.Dec() == 0)
            {
                MessageDefinition msg = new MessageDefinition(cmd.OutgoingMessageProto);
                msg.Originator = this;
                msg.Text = res.Result;
                msg.Subject = "";
                CommandProcessor.ChannelAcc.PushMessage(msg);
                res.Finished.Set();
            }
        }
    }

    class StatusCommand : Command
    {
        protected override string Id => "STATUS_COMMAND";

        public StatusCommand(CommandProcessor proc) : base(proc) { }

        public override bool CanDo(CommandDefinition command)
        {
            // Status takes no parameter, so any extra part makes CanDo return false.
            if (command.CommandPartsLength == 1 && Helpers.Compare(command[0], "status", "stat", "st"))
            {
                return true;
            }
            return false;
        }

        public override void Do(CommandDefinition command)
        {
            Trace.LogEvent(MessagingTraces.CommandProc, System.Diagnostics.TraceEventType.Start, "started");

            GetNextIndex();

            StringBuilder sb = new StringBuilder();

            // The report is built inside the evaluation domain's action block, where the parts are
            // enumerated. Section headers have no line break, so the first entry of each section
            // shares the header's line. The text is read right after IssueActionBlock returns.
            CommandProcessor.EvalDomain.IssueActionBlock((x, y) =>
            {
                sb.Append("Reactions found:");

                foreach (EvaluationParts.ReactionComplex rm in x.Parts.Where(p => p is EvaluationParts.ReactionComplex).Cast<EvaluationParts.ReactionComplex>())
                {
                    sb.AppendFormat("{0}:\t{1},{2},{3}", rm.Id, rm.RestartAfterTriggerChange, rm.RepeatDelay, rm.RepeatCount);
                    sb.AppendLine();
                }

                sb.Append("Send reactions found:");

                foreach (EvaluationParts.ReactionSendInst rsm in x.Parts.Where(p => p is EvaluationParts.ReactionSendInst).Cast<EvaluationParts.ReactionSendInst>())
                {
                    sb.AppendFormat("{0}:\t{1}", rsm.Id, rsm.MarkedForRemoval);
                    sb.AppendLine();
                }

                sb.Append("Filters found:");
                foreach (EvaluationParts.CollectionChangeAccumulator cnm in x.Parts.Where(p => p is EvaluationParts.CollectionChangeAccumulator).Cast<EvaluationParts.CollectionChangeAccumulator>().Select(p => p))
                {
                    sb.AppendFormat("{0}:\t{1}", cnm.Id, cnm.MarkedForRemoval);
                    sb.AppendLine();
                }
            }
            );

            MessageDefinition msg = new MessageDefinition(command.OutgoingMessageProto);
            msg.Originator = this;
            msg.Text = sb.ToString();
            msg.Subject = "";
            CommandProcessor.ChannelAcc.PushMessage(msg);

            Trace.LogEvent(MessagingTraces.CommandProc, System.Diagnostics.TraceEventType.Stop, "finished");
        }
    }

    /// <summary>
    /// Class that carryies command execution result regards
    /// to the issuer; for application related results see <see cref="CallbackData"/>  
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Counter of pending points. It starts at the number of selected points and is lowered
        /// only through Dec.
        /// </summary>
        int index;
        public readonly CommandDefinition CommandDef;
        public readonly System.Collections.Generic.IList<AlarmServer.Shared.Definition.AlarmPoint> APs;
        public string Result;
        public EventWaitHandle Finished;

        public CommandResult(IEnumerable<AlarmServer.Shared.Definition.AlarmPoint> aps, CommandDefinition cmd)
        {
            // Copying into a list enumerates the points exactly once, so exceptions from a lazy
            // source surface in this constructor.
            APs = new List<AlarmServer.Shared.Definition.AlarmPoint>(aps);
            index = APs.Count;
            CommandDef = cmd;
            // The event is auto-reset and starts unsignalled. Each Set releases one waiter, and a
            // Set that happens before WaitOne is not lost.
            Finished = new System.Threading.EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// Interlocked.Decrement returns the new value. When the number of calls equals the number
        /// of points, exactly one caller sees 0, even under concurrency.
        /// </summary>
        public int Dec()
        {
            return System.Threading.Interlocked.Decrement(ref index);
        }
    }

    /// <summary>
    /// Class that carryies callback span as application object through command procesnig 
    /// </summary>
    public class CallbackData
    {
        public readonly CommandResult Result;
        public readonly AlarmPoint Ap;

        /// <param name="res">see <see cref="Result"/></param>
        /// <param name="ap">see <see cref="Ap"/></param>
        public CallbackData(CommandResult res, AlarmPoint ap)
        {
            Result = res;
            Ap = ap;
        }
    }
    #endregion

    #region Helpers

    static class Helpers
    {
        /// <summary>
        /// Extension helper that returns true only when str is a string equal to one of the string
        /// candidates, ignoring case under the current culture. Non-string candidates are skipped,
        /// and the loop stops at the first match. Example: Compare("OK", "ack", "ok") is true,
        /// while Compare(5, "5") is false.
        /// </summary>
        public static bool Compare(this object str, params object[] strings)
        {
            bool res = false;
            if (str is string)
            {
                foreach (var item in strings)
                {
                    res |= (item is string) && ((string)item).Equals((string)str, StringComparison.CurrentCultureIgnoreCase);
                    if (res)
                        break;
                }
            }

            return res;
        }

        /// <summary>
        /// Accepts a source reference written as "s" or "S" followed by an integer. "s12" gives 12,
        /// while "s" alone or "sx" fails because the rest does not parse.
        /// </summary>
        static bool ParseParamSource(object prm, out int val)
        {
            val = 0;

            return (prm is string)
                && (((string)prm).StartsWith("s", StringComparison.CurrentCultureIgnoreCase))
                && int.TryParse((((string)prm).Substring(1)), out val);
        }

        /// <summary>
        /// Accepts a plain integer string as a point id. int.TryParse also lets a leading sign or
        /// surrounding whitespace through.
        /// </summary>
        static bool ParseParameterAp(object prm, out int val)
        {
            val = 0;

            return (prm is string) && int.TryParse((string)prm, out val);
        }

        public static ErrorSpec CheckParamValid(CommandProcessor proc, CommandDefinition command, object prm)
        {
            return CheckParamValid(proc, command, prm, false);
        }

        /// <summary>
        /// Checks run in order: source, then point, then "all". A parameter that parses as a source
        /// or point id but cannot be resolved is reported as such and never reaches the "all" test.
        /// Unresolved or unparseable input is logged as well as returned.
        /// </summary>
        public static ErrorSpec CheckParamValid(CommandProcessor proc, CommandDefinition command, object prm, bool allowAll)
        {
            int val = 0;
            ErrorSpec err;

            err = ErrorSpec.OK;

            if (ParseParamSource(prm, out val))
            {
                if (proc.Orchestrator.SourceAccess.GetSourceFor(val) == null)
                {
                    err = ErrorSpec.NOT_VALID_SOURCE;
                    MessagingEngineTrace.LogError(proc.Id, "Cannot resolve set of APs");
                }
            }
            else if (ParseParameterAp(prm, out val))
            {
                if (proc.Orchestrator.SourceAccess.GetApFor(val) == null)
                {
                    err = ErrorSpec.NOT_VALID_AP;
                    MessagingEngineTrace.LogError(proc.Id, "Cannot resolve AP");
                }
            }
            else if (!(allowAll && Compare(prm, "all", "a")))
            {
                err = ErrorSpec.NOT_VALID_PARAMETER;
                MessagingEngineTrace.LogError(proc.Id, "Cannot parse command parameter");
            }
            return err;
        }


        public static IEnumerable<AlarmServer.Shared.Definition.AlarmPoint> ParamPoints(CommandProcessor proc, CommandDefinition command, object prm)
        {
            return ParamPoints(proc, command, prm, null);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates it. The
        /// ApplicationException for an unresolved or unparseable parameter is therefore thrown at
        /// enumeration time. Callers validate first with CheckParamValid, which uses the same parse
        /// order.
        /// </summary>
        public static IEnumerable<AlarmServer.Shared.Definition.AlarmPoint> ParamPoints(CommandProcessor proc, CommandDefinition command, object prm, JalmeDor.Domain.Shared.RemoteAccess.UserInfo user)
        {
            int val = 0;

            if (ParseParamSource(prm, out val))
            {
                EvaluationParts.CollectionTreePathAp paths;
                if ((paths = proc.Orchestrator.SourceAccess.GetSourceFor(val)) != null)
                {
                    // Only AlarmPoint elements of the source collection are yielded; other
                    // elements are skipped.
                    foreach (var item in paths.ElementsValue.Value)
                    {
                        // accepting only ap!!!
                        if (item is AlarmPoint)
                        {
                            yield return (AlarmPoint)item;
                        }
                    }

                    yield break;
                }

                throw new System.ApplicationException();
            }

            if (ParseParameterAp(prm, out val))
            {
                AlarmPoint ap;
                if ((ap = proc.Orchestrator.SourceAccess.GetApFor(val)) != null)
                {
                    yield return ap;
                    yield break;
                }

                throw new System.ApplicationException();
            }

            if (Compare(prm, "all", "a"))
            {
                IEnumerable<AlarmPoint> result = null;
                // For "all", points come from every send-reaction instance whose prototype's
                // recipients match the given user. They are taken from the filtered collection of
                // that instance's trigger condition and de-duplicated. Cast throws if that
                // collection holds anything other than an AlarmPoint.
                proc.EvalDomain.IssueActionBlock((x, y) =>
                {
                    var l = x.Parts.Where(i => i is EvaluationParts.ReactionSendInst && ((EvaluationParts.ReactionSendInst)i).ProtoReactionRes.Recipients.MatchingOrDefault(user) != null)
                        .Select(i => (EvaluationParts.ReactionSendInst)i);
                    var aps = l.SelectMany(i => ((EvaluationParts.CollectionFilter)i.TrigConditionRes.LogicalValue["filtered_coll_node"]).ElementsValue.Value.Cast<AlarmPoint>(), (i, ap) => ap);
                    // ToArray materialises the points inside the block. result is read right after
                    // IssueActionBlock returns, so the loop below relies on the block having run
                    // by then.
                    result = aps.Distinct().ToArray();
                });

                foreach (var item in result)
                {
                    yield return item;
                }

                yield break;
            }

            throw new System.ApplicationException();
        }
    }
    #endregion
}
