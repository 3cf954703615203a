/*
 * Reads text commands from the channel-access part, parses each into a command name with an
 * optional alphanumeric parameter, and dispatches it to the first registered command prototype
 * that accepts it. Every state callback runs the same loop: it handles queued commands, then polls
 * the channel every 100 ms until commands are queued or a transition is issued. The loop returns
 * only once a transition is pending, so the base loop can enter the barrier. Prototypes are added
 * in GETTING_AS_CONFIG and cleared when RUNNING ends, so commands handled outside that span get
 * the fixed error reply.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.Commands;
using RALROVO.AlarmServer.Messaging.EngineV2.MessageProcessing;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    class CommandProcessor : MessagingEnginePartBase
    {
        /// <summary>
        /// Command prototypes tried in list order; the first whose CanDo accepts a parsed command
        /// handles it.
        /// </summary>
        List<Command> m_CommandProtoList = new List<Command>();

        /// <summary>
        /// Each of these accessors looks the part up by id on every call, so it returns null when
        /// no part with that id and type is present.
        /// </summary>
        public EvaluationDomain EvalDomain
        {
            get { return ParentEngine.GetPartByName<EvaluationDomain>("evaluation");  }
        }

        public ChannelAccess ChannelAcc
        {
            get { return ParentEngine.GetPartByName<ChannelAccess>("channel_access"); }
        }

        public EngineOrchestrator Orchestrator
        {
            get { return ParentEngine.GetPartByName<EngineOrchestrator>("orchestrator"); }
        }

        public AlarmsStateRefresher AsRefresh
        {
            get { return ParentEngine.GetPartByName<AlarmsStateRefresher>("as_update"); }
        }

        public CommandProcessor()
            : base("command_processor")
        {
        }

        /// <summary>
        /// The prototype list is emptied even if the loop throws, so prototypes live only from
        /// GETTING_AS_CONFIG through RUNNING.
        /// </summary>
        protected override void OnRUNNING()
        {   
            try
            {
                ProcessCommands();
            }
            finally
            {
                m_CommandProtoList.Clear();
            }
        }

        protected override void OnMSG_CHANGE_INIT()
        {
            ProcessCommands();
        }

        protected override void OnFINISHING()
        {
            ProcessCommands();
        }

        protected override void OnAS_CHANGE_INIT()
        {
            ProcessCommands();
        }

        /// <summary>
        /// Prototypes are registered before the loop starts so they can handle commands in this
        /// state and in RUNNING.
        /// </summary>
        protected override void OnGETTING_AS_CONFIG()
        {
            m_CommandProtoList.Add(new AckCommand(this));
            m_CommandProtoList.Add(new ResetCommand(this));
            m_CommandProtoList.Add(new HelpCommand(this));
            m_CommandProtoList.Add(new BlockCommand(this));
            m_CommandProtoList.Add(new StatusCommand(this));

            ProcessCommands();
        }

        protected override void OnGETTING_MSG_CONFIG()
        {
            ProcessCommands();
        }

        /// <summary>
        /// No commands are read while starting; the part only polls until a transition is issued.
        /// </summary>
        protected override void OnSTARTING()
        {
            WaitUntilTransition();
        }

        /// <summary>
        /// Returns only when a transition is pending; a queued command ends the inner wait early,
        /// so it is handled within about 100 ms of arrival.
        /// </summary>
        private void ProcessCommands()
        {
            do
            {
                ProcessCommandsCore();

                WaitUntil(() =>
                {
                    MessageDefinition msg;

                    // Drains every waiting message on each poll; with no channel-access part,
                    // nothing is read.
                    while (ChannelAcc != null && (msg = ChannelAcc.PopMessage()) != null)
                    {
                        ParseCommand(msg);
                    }

                    return m_CommandsToProcess.Count > 0 || ParentEngine.EngineState.IsTransition();
                },TimeSpan.FromMilliseconds(100));
            }
            while (!ParentEngine.EngineState.IsTransition());
        }

        /// <summary>
        /// First-in, first-out queue of parsed commands, filled by ParseCommand inside the wait
        /// condition and drained by ProcessCommandsCore.
        /// </summary>
        SynchronizedCollection<CommandDefinition> m_CommandsToProcess = new SynchronizedCollection<CommandDefinition>();

        private void ProcessCommandsCore()
        {
            bool gotIt = false;

            // The count is taken once, so commands queued during this pass wait for the next one;
            // index 0 is removed each time, which keeps arrival order.
            int c = m_CommandsToProcess.Count;

            for (int i = 0; i< c; i++)
            {
                CommandDefinition cmdDef = m_CommandsToProcess[0];
                m_CommandsToProcess.RemoveAt(0);
                
                foreach (Command cmdProto in m_CommandProtoList)
                {
                    if (cmdProto.CanDo(cmdDef))
                    {
                        MessagingTraces.CommandProc.LogTransition(cmdDef.IncomminglMessageProto.Target, cmdProto);

                        cmdProto.Do(cmdDef);

                        gotIt = true;

                        break;
                    }
                }

                // No prototype accepted the command, so the sender gets the fixed error reply
                // built from the outgoing prototype.
                if (!gotIt)
                {
                    MessagingTraces.CommandProc.LogTransition(cmdDef.IncomminglMessageProto.Target, this);
                    MessagingTraces.CommandProc.LogInformation("MESSAGE unknown command \"{0}\"", cmdDef.IncomminglMessageProto.Text);

                    if (ChannelAcc != null)
                    {
                        var msg = new MessageDefinition(cmdDef.OutgoingMessageProto);

                        msg.Text = "chybny tvar prikazu";
                        msg.Subject = "";

                        ChannelAcc.PushMessage(msg);
                    }
                }

                // Reset for each command, so one handled command does not hide a later unknown
                // one.
                gotIt = false;
            }
        }

        /// <summary>
        /// Captures letters as cmd and an optional whitespace-separated alphanumeric param; for
        /// example " ack 12 " gives cmd "ack" and param "12".
        /// </summary>
        static Regex m_Regex = new Regex(@"\s*(?<cmd>[a-zA-Z]+)(\s+(?<param>[0-9a-zA-Z]+))?\s*");

        private void ParseCommand(MessageDefinition msg)
        {
            string txt = msg.Text;

            // Reply template: a copy of the incoming message, sent from this part back to the
            // original sender.
            MessageDefinition replyMsg = new MessageDefinition(msg);

            replyMsg.Originator = this;
            replyMsg.Target = msg.Originator;

            Match m = m_Regex.Match(txt);

            // Match can succeed on a prefix, so the matched text must equal the whole message:
            // "ack 12 x" matches only "ack 12 " and is rejected, and empty text does not match at
            // all.
            if (!m.Success || m.Value!=txt)
            {
                MessagingTraces.CommandProc.LogTransition(msg.Target, this);
                MessagingTraces.CommandProc.LogInformation("MESSAGE does not understand \"{0}\"", txt);

                MessageDefinition moutMsg = new MessageDefinition(replyMsg);

                moutMsg.Text = "chybny tvar prikazu";
                moutMsg.Subject = "";

                ChannelAcc.PushMessage(moutMsg);

                return;
            }

            CommandDefinition def;

            // The command argument array holds one element, or two when a parameter was given.
            if (m.Groups["param"].Success)
            {
                def = new CommandDefinition(new object[] { m.Groups["cmd"].Value, m.Groups["param"].Value }, msg, replyMsg);
            }
            else
            {
                def = new CommandDefinition(new object[] { m.Groups["cmd"].Value }, msg, replyMsg);
            }

            m_CommandsToProcess.Add(def);
        }
    }
}
