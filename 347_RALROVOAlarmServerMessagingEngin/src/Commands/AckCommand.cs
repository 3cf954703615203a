/*
 * Handles an acknowledge request that arrives as a message. It accepts "ack" or "ok" with an
 * optional target, resolves that target to alarm points, and submits an Acknowledge change record
 * for each point that needs one. Each submission completes asynchronously through
 * AckFinishedCallback, and Do and those callbacks share one CommandResult. That result collects
 * one status line per point and counts down the points still pending. Whichever completion brings
 * the count to zero sends the single combined reply and signals Finished, on which Do waits before
 * returning.
 */
using RALROVO.AlarmServer.Shared.Definition;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Commands
{
    /// <summary>
    /// Acknowledge command
    /// </summary>
    class AckCommand : Command
    {
        /// <summary>
        /// see <see cref="Command.Id"/>
        /// </summary>
        protected override string Id => "ACK_COMMAND";

        /// <summary>
        /// see <see cref="Command.Command(CommandProcessor)"/>
        /// </summary>
        public AckCommand(CommandProcessor proc) : base(proc) { }

        /// <summary>
        /// see <see cref="Command.CanDo(CommandDefinition)"/>
        /// </summary>
        public override bool CanDo(CommandDefinition command)
        {
            // The keyword match is case-insensitive through Helpers.Compare. A two-part command
            // needs a string target, and a bare "ack" or "ok" is accepted as well.
            if (Helpers.Compare(command[0], "ack", "ok"))
            {
                // only ack id
                // acknowledge all alarms
                if (command.CommandPartsLength == 2 && (command[1] is string))
                {
                    return true;
                }
                // acknowledge alarms relative to
                // recognized values from the incomming object
                else if (command.CommandPartsLength == 1)
                {
                    // implemented separatelly
                    return true;
                }

                return false;
            }
            else
                return false;
        }

        /// <summary>
        /// see <see cref="Command.Do(CommandDefinition)"/>
        /// </summary>
        /// <param name="command"></param>
        public override void Do(CommandDefinition command)
        {
            Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Start, "started");

            CommandResult res;
            // The index comes from a counter shared by all commands, so every acknowledge run tags
            // its records with a distinct ApplicationTag value.
            var index = GetNextIndex();

            // The indexer returns null past the last part, so a bare "ack" falls back to "a". With
            // allowAll set below, "a" selects every point reachable for the originating user.
            var param = command[1] ?? "a";
            // Because allowAll is true, "all" and "a" pass validation as well as source ids such
            // as "s12" and plain point ids such as "12".
            var px_ok = Helpers.CheckParamValid(this.CommandProcessor, command, param, true);
            if (px_ok == ErrorSpec.OK)
            {
                // CommandResult copies the points into a list, which runs the lazy ParamPoints
                // enumeration here. Points whose current record does not make sense to acknowledge
                // are dropped before the countdown is set.
                res = new CommandResult(Helpers.ParamPoints(this.CommandProcessor, command, param, command.IncomminglMessageProto.OriginatorUser)
                            .Where(x => x.CurrentRecord.MakesSenseToBeAcknowledged()), command);

                res.Result = "ok" + Environment.NewLine;

                if (res.APs.Count > 0)
                {
                    StringBuilder sb = new StringBuilder("ACKed aps ");

                    foreach (AlarmPoint ap in res.APs)
                    {
                        // The change is built on a clone, so the point's current record stays
                        // untouched. The clone is turned into a command record that names this
                        // instance's client as submitter.
                        AlarmRecord ar = ap.CurrentRecord.Clone();
                        ar.Command = AlarmCommand.Acknowledge;
                        ar.ChangeMethod = "SMS/Mail/other";
                        ar.Kind = RecordKind.Command;
                        ar.LogLine = "an user sent acknowledge";
                        ar.SubmitterInstanceId = CommandProcessor.Orchestrator.ClientDefinition.ClientId;
                        ar.SubmitterInstanceName = CommandProcessor.Orchestrator.ClientDefinition.ClientId;
                        ar.ApplicationTag = index.ToString();
                        ar.SubmitterTypeId = Guid.Empty;

                        try
                        {
                            // The callback receives the shared result together with this point so
                            // that it can append this point's own status line.
                            CommandProcessor.AsRefresh.PushChangeAs(ar, command.OutgoingMessageProto.TargetUser, (args) => { AckFinishedCallback(new CallbackData(res, ap), args); });
                        }
                        catch (Exception ex)
                        {
                            // A failed push gets no callback: its point is reported here, and the
                            // last pending point sends the reply.
                            res.Result = res.Result + ap.Name + " chyba" + Environment.NewLine;
                            // Example: with three points the counter starts at 3. If one push
                            // throws and two callbacks succeed, the decrements give 2, 1 and 0 in
                            // some order, and only the caller that sees 0 sends the reply.
                            if (res.Dec() == 0)
                            {
                                MessageDefinition msg = new MessageDefinition(res.CommandDef.OutgoingMessageProto);
                                msg.Originator = this;
                                msg.Text = res.Result;
                                msg.Subject = "";
                                CommandProcessor.ChannelAcc.PushMessage(msg);
                                res.Finished.Set();
                            }

                            Trace.LogInformation(MessagingTraces.CommandProc, "it was not possible to commit change to AS", ex);
                        }

                        sb.Append(ap.Id + " ");
                    }

                    Trace.LogInformation(MessagingTraces.CommandProc, sb.ToString());
                    // Finished is an auto-reset event that is set only when the count reaches
                    // zero. If every completion already ran inside PushChangeAs, the event stays
                    // signalled and this wait returns at once.
                    res.Finished.WaitOne();
                }
                else
                {
                    // When no point is left after filtering, there is nothing to wait for, so the
                    // short reply is sent directly.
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

                Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Error, ErrorSpec.NOT_VALID_SOURCE.ToString());

                msg.Subject = "";

                CommandProcessor.ChannelAcc.PushMessage(msg);
            }

            Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Stop, "finished");
        }

        /// <summary>
        /// Runs once per submitted point. An error reported in the completion args is rethrown so
        /// that the same catch records the point as failed. The countdown is decremented in either
        /// case, so the reply goes out after the last point.
        /// </summary>
        private void AckFinishedCallback(CallbackData cd, System.ComponentModel.AsyncCompletedEventArgs ar)
        {
            CommandResult res = cd.Result;
            var cmd = res.CommandDef;

            try
            {
                if (ar.Error != null)
                    throw ar.Error;
                res.Result = res.Result + cd.Ap.Name + " ok" + Environment.NewLine;
            }
            catch (Exception ex)
            {
                Trace.LogError(MessagingTraces.CommandProc, "An error occured during acknowledge", ex);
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
}
