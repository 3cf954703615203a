/*
 * Answers a help request with a fixed text describing the command syntax, sent back through the
 * processor's channel access.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using System;
using System.Diagnostics;

namespace RALROVO.AlarmServer.Messaging.EngineV2.Commands
{
    /// <summary>
    /// Help command
    /// </summary>
    class HelpCommand : Command
    {
        /// <summary>
        /// see <see cref="Command.Id"/>
        /// </summary>
        protected override string Id => "HELP_COMMAND";

        /// <summary>
        /// see <see cref="Command.Command(CommandProcessor)"/>
        /// </summary>
        public HelpCommand(CommandProcessor proc) : base(proc) { }

        /// <summary>
        /// see <see cref="Command.CanDo(CommandDefinition)"/>
        /// </summary>
        public override bool CanDo(CommandDefinition command)
        {
            // Only a single-part "?", "hlp" or "help" matches, compared case-insensitively. Any
            // extra part makes CanDo return false.
            if (command.CommandPartsLength == 1 && Helpers.Compare(command[0], "?", "hlp", "help"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// see <see cref="Command.Do(CommandDefinition)"/>
        /// </summary>
        /// <param name="command"></param>
        public override void Do(CommandDefinition command)
        {
            Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Start, "started");

            {
                // The reply is built from the outgoing prototype, so it returns through the same
                // gateways as other replies. Its text is constant and does not depend on the
                // request.
                MessageDefinition msg = new MessageDefinition(command.OutgoingMessageProto);
                msg.Originator = this;
                msg.Text = "commands:" + Environment.NewLine +
                    @"potvrzeni: " + Environment.NewLine +
                    @"	ok <source id> nebo <ap id>" + Environment.NewLine +
                    @"	ack <source id> nebo <ap id>" + Environment.NewLine +
                    @"reset:" + Environment.NewLine +
                    @"	rst <source id> nebo <ap id>" + Environment.NewLine +
                    @"  rs <source id> nebo <ap id>" + Environment.NewLine +
                    "";
                msg.Subject = "";
                CommandProcessor.ChannelAcc.PushMessage(msg);
            }

            Trace.LogEvent(MessagingTraces.CommandProc, TraceEventType.Stop, "finished");
        }
    }
}
