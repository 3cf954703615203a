/*
 * Handles the reset command from incoming messages: a two-part command whose first part matches
 * "rst" or "rs" and whose second part names the points to reset. Do validates the parameter and
 * picks the matching access points whose current record makes sense to reset. It pushes a new
 * record with the Reset command for each point through CommandProcessor.AsRefresh. Each
 * acknowledgement callback appends a line for its point to a shared CommandResult. When Dec
 * reaches zero, the collected text goes back as one reply and Finished is set; Do waits on
 * Finished before returning.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.Commands
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    using RALROVO.AlarmServer.Shared.Definition;
    using RALROVO.AlarmServer.Shared.RemoteAccess;
    using RALROVO.AlarmServer.Messaging.Definition;
    using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
    using RALROVO.AlarmServer.Shared;
    using RALROVO.AlarmServer.Shared.Data;

    class ResetCommand : Commands.Command
    {
        protected override string Id
        {
            get
            {
                return "RESET_COMMAND";
            }
        }
        public ResetCommand(CommandProcessor proc)
            : base(proc)
        {
        }

        /// <summary>
        /// Only the shape is checked here; Do decides whether the parameter names real points.
        /// </summary>
        public override bool CanDo(CommandDefinition command)
        {
            if (
                command.CommandPartsLength == 2
                && Helpers.Compare(command[0], "rst", "rs")
                && command[1] is string 
                )
                return true;
            return false;
        }

        public override void Do(CommandDefinition command)
        {
            Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Start, "started");

            // Stored as ApplicationTag on every record this run pushes.
            var idx = this.GetNextIndex();
            var s = Helpers.CheckParamValid(this.CommandProcessor, command, command[1]);
            CommandResult cc;
            if (s == ErrorSpec.OK)
            {
                var aps = Helpers.ParamPoints(this.CommandProcessor, command, command[1]);
                // Points whose record doesn't make sense to reset are dropped before any change is
                // pushed. The reply text starts with an ok line, and the per-point results are
                // appended to it.
                cc = new CommandResult(aps.Where((x) => x.CurrentRecord.MakesSenseToBeReset()), command)
                {
                    Result = "ok" + Environment.NewLine
                };

                if (cc.APs.Count > 0)
                {
                    var sb = new StringBuilder("Reset aps ");
                    foreach (var ap in cc.APs)
                    {
                        // Each point gets its own Reset record built from its current one. The
                        // submitter id and the submitter name both carry this client's id.
                        var newRecord = ap.CurrentRecord.Clone();
                        newRecord.Command = Shared.Data.AlarmCommand.Reset;
                        newRecord.ChangeMethod = "SMS/Mail/other";
                        newRecord.Kind = RecordKind.Command;
                        newRecord.LogLine = "an user sent a reset";
                        newRecord.SubmitterInstanceId = CommandProcessor.Orchestrator.ClientDefinition.ClientId;
                        newRecord.SubmitterInstanceName = CommandProcessor.Orchestrator.ClientDefinition.ClientId;
                        newRecord.ApplicationTag = idx.ToString();
                        newRecord.SubmitterTypeId = Guid.Empty;
                        try
                        {
                            // The callback captures cc and this point, so its reply line can name
                            // the point. Lines appear in the order the callbacks run: with points
                            // A and B where B answers first, the reply reads ok, B ok, A ok, each
                            // on its own line.
                            CommandProcessor.AsRefresh.PushChangeAs(newRecord, command.OutgoingMessageProto.TargetUser, (args) => AckFinishedCallback(new CallbackData(cc, ap), args));
                        }
                        catch (Exception e)
                        {
                            // A failed push never gets a callback, so the count is lowered here;
                            // if this was the last pending point, the reply is sent and the waiting
                            // thread is released.
                            cc.Result = string.Concat(cc.Result, ap.Name, " chyba", Environment.NewLine);
                            if (cc.Dec() == 0)
                            {
                                CommandProcessor.ChannelAcc.PushMessage(new Messaging.EngineV2.MessageProcessing.MessageDefinition(cc.CommandDef.OutgoingMessageProto)
                                {
                                    Originator = this,
                                    Text = cc.Result,
                                    Subject = "",
                                });
                                cc.Finished.Set();
                            }
                            Trace.LogInformation(MessagingTraces.CommandProc, "it was not possible to commit change to AS", e);
                        }

                        sb.Append(ap.Id + " ");
                    }
                    Trace.LogInformation(MessagingTraces.CommandProc, sb.ToString());
                    // Blocks this thread until the last callback or failed push brings Dec to zero
                    // and sets Finished.
                    cc.Finished.WaitOne();
                }
                else
                {
                    // With no point to reset, the reply is a plain ok and nothing is pushed.
                    var mdef = new Messaging.EngineV2.MessageProcessing.MessageDefinition(cc.CommandDef.OutgoingMessageProto)
                    {
                        Originator = this,
                        Text = string.Format("ok"),
                        Subject = "",
                    };
                    CommandProcessor.ChannelAcc.PushMessage(mdef);
                }

            }
            else
            {
                var mdef = new Messaging.EngineV2.MessageProcessing.MessageDefinition(command.OutgoingMessageProto)
                {
                    Originator = this,
                };

                // An unknown source and an unknown point give the same reply text; a malformed
                // parameter gets its own text.
                switch (s)
                {
                case ErrorSpec.NOT_VALID_SOURCE:
                    {
                        mdef.Text = string.Format("chyba\nnezname {0}", command[1]);
                        break;
                    }
                case ErrorSpec.NOT_VALID_AP:
                    {
                        mdef.Text = string.Format("chyba\nnezname {0}", command[1]);
                        break;
                    }
                case ErrorSpec.NOT_VALID_PARAMETER:
                    {
                        mdef.Text = string.Format("chybny tvar prikazu ({0})", command[1]);
                        break;
                    }
                }
                Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Error, ErrorSpec.NOT_VALID_SOURCE.ToString());
                mdef.Subject = "";
                CommandProcessor.ChannelAcc.PushMessage(mdef);
            }

            Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Stop, "finished");
        }

        /// <summary>
        /// Runs once per pushed point. An error in the arguments is rethrown, so success and
        /// failure share one path. The point's line ends in ok on success and otherwise in the same
        /// text used for failed pushes.
        /// </summary>
        private void AckFinishedCallback(CallbackData cd, AsyncCompletedEventArgs ar)
        {
            var cr = cd.Result;
            var cdef = cr.CommandDef;
            try
            {
                if (ar.Error != null)
                    throw new InvalidOperationException("reset was not acknowledged", ar.Error);
                cr.Result = string.Concat(cr.Result, cd.Ap.Name, " ok", Environment.NewLine);
            }
            catch (Exception e)
            {
                Trace.LogError(MessagingTraces.CommandProc, "An error occured during reset", e);
                cr.Result = string.Concat(cr.Result, cd.Ap.Name, " chyba", Environment.NewLine);
            }
            // Only the call that brings the count to zero sends the reply and releases Do.
            if (cr.Dec() == 0)
            { 
                var mdef = new Messaging.EngineV2.MessageProcessing.MessageDefinition(cdef.OutgoingMessageProto)
                {
                    Originator = this,
                    Text = cr.Result,
                    Subject = "",
                };
                CommandProcessor.ChannelAcc.PushMessage(mdef);
                cr.Finished.Set();
            }
        }
    }
}
