using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.CommunicationModel
{
    /// <summary>
    /// A connected debug channel: how the channel state of 375's checks and 371's wait is spelled.
    /// </summary>
    public static class ChannelState
    {
        public const CommunicationState Connected = CommunicationState.Running;
    }

    /// <summary>
    /// Written from its callers (the debug-mode switch, the debugger and alarm commands, the state
    /// wait): a controller's debug communication while the IDE is in remote debug. Open gives the controller
    /// its channel (closing one it had) and starts it on a thread of its own: it logs in, then every cycle
    /// carries out the actions handed to it, reads the controller's state into its StateModel and the values
    /// of the variables the views stamped lately (VariableValueNode.PriorityStamp) into their nodes. Pause
    /// keeps the connection and stops the cycles; a failed cycle leaves the channel Faulted and the next one
    /// connects again. The cycle's period and how long a stamp keeps a variable read are chosen here.
    /// </summary>
    public class DebugChannel : PropertyChangedNotifierBase
    {
        private static readonly TimeSpan CyclePeriod = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan PriorityWindow = TimeSpan.FromSeconds(10);

        private readonly ItemReference m_Controller;
        private readonly ConcurrentQueue<Action<SharkClient<byte>, byte>> m_Actions = new ConcurrentQueue<Action<SharkClient<byte>, byte>>();
        private readonly ManualResetEventSlim m_Wake = new ManualResetEventSlim();
        private volatile bool m_Closing;
        private volatile bool m_Paused;
        private CommunicationState m_State = CommunicationState.Closed;
        private SharkClient<byte> m_Client;
        private byte m_SlaveAddress;

        private DebugChannel(Item controller)
        {
            m_Controller = controller.GetRef();
        }

        public CommunicationState State
        {
            get { return m_State; }
            private set { DoPropertyChange(ref m_State, nameof(State), value); }
        }

        /// <summary>
        /// Gives the controller a new channel and starts it.
        /// </summary>
        public static DebugChannel Open(Item controller)
        {
            ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(controller)?.Close();
            var channel = new DebugChannel(controller);
            ControllerProperties_Communication.DebugCommunicationChannelProperty.Set(controller, channel);
            new Thread(channel.Run) { IsBackground = true, Name = "Debug channel" }.Start();
            return channel;
        }

        public void Close()
        {
            m_Closing = true;
            m_Wake.Set();
        }

        public void Pause()
        {
            m_Paused = true;
            State = CommunicationState.Paused;
        }

        public void Resume()
        {
            m_Paused = false;
            m_Wake.Set();
        }

        /// <summary>
        /// Runs the action on the channel's thread with its client and the controller's slave address, before
        /// the next cycle's reads.
        /// </summary>
        public void IssueActionInContext(Action<SharkClient<byte>, byte> action)
        {
            m_Actions.Enqueue(action);
            m_Wake.Set();
        }

        public void AcknowledgeAlarm(AlarmImageDefinition alarm)
        {
            IssueAlarmCommand(new AlarmAction(AlarmCommand.Acknowledge, alarm));
        }

        public void ResetAlarm(AlarmImageDefinition alarm)
        {
            IssueAlarmCommand(new AlarmAction(AlarmCommand.Reset, alarm));
        }

        private void IssueAlarmCommand(AlarmAction action)
        {
            var vmInfo = action.Definition.VmInfo;
            if (vmInfo?.VariableSection == null)
                return;
            var command = new AlarmCommandDefinition(vmInfo.VariableSection.UID, vmInfo.Offset, action.Command);
            IssueActionInContext((client, slaveAddress) => client.AlarmCommand(slaveAddress, new[] { command }, Environment.UserName, string.Empty));
        }

        private void Run()
        {
            while (!m_Closing)
            {
                try
                {
                    if (m_Client == null)
                        m_Client = ConnectionParametersGroup.CreateClientAndLogin(m_Controller.Element, out m_SlaveAddress);
                    while (m_Actions.TryDequeue(out var action))
                        action(m_Client, m_SlaveAddress);
                    if (!m_Paused)
                    {
                        ReadState();
                        ReadValues();
                        State = CommunicationState.Running;
                    }
                }
                catch (Exception e) when (e is SscpErrorException || e is System.IO.IOException || e is System.Net.Sockets.SocketException || e is InvalidOperationException)
                {
                    State = CommunicationState.Faulted;
                    Disconnect();
                }
                m_Wake.Wait(CyclePeriod);
                m_Wake.Reset();
            }
            Disconnect();
            State = CommunicationState.Closed;
        }

        private void Disconnect()
        {
            try
            {
                m_Client?.Disconnect();
            }
            catch (Exception)
            {
            }
            m_Client = null;
        }

        /// <summary>
        /// The controller's statistics into its state model; the time read is the state's time.
        /// </summary>
        private void ReadState()
        {
            var controller = m_Controller.Element;
            if (controller == null || !m_Client.GetPlcStatistics(m_SlaveAddress, out var statistics))
                return;
            var state = ControllerProperties_Communication.StateProperty.Get(controller);
            state.PlcInfoVersion = statistics.Version;
            state.TaskCount = statistics.NormalTaskCount;
            state.EvalState = statistics.EvalState;
            state.RunMode = statistics.RunMode;
            state.Uptime = statistics.Uptime;
            state.RunningTasksMask = statistics.RunningTasksMask;
            state.FailedTasksMask = statistics.FailedTasksMask;
            state.LicenseStatus = statistics.LicenseStatus;
            state.StartupFlags = statistics.StartupFlags;
            state.ContainsMemoryUsage = statistics.ContainsMemoryUsage;
            state.StateValid = true;
            state.PlcUtcTime = DateTime.UtcNow;
        }

        /// <summary>
        /// The variables stamped within the priority window, read whole through the communication model's reader.
        /// </summary>
        private void ReadValues()
        {
            var controller = m_Controller.Element;
            var image = controller == null ? null : CompilationProperties.ParsedVmImageProperty.Get(controller);
            if (image == null)
                return;
            var since = DateTime.UtcNow - PriorityWindow;
            var nodes = RuntimeInfoManager.Current.GetImageValues(controller).SnapshotRootNodes()
                .Where(x => x.PriorityStamp >= since).ToArray();
            if (nodes.Length == 0)
                return;
            var reader = new DataAccess(image);
            reader.Attach(m_Client, m_SlaveAddress);
            var chunks = nodes.Select(x => new ReadChunk(x.Source, 0)).ToArray();
            var values = reader.ReadData(chunks, out var timestamp);
            for (int i = 0; i < nodes.Length; i++)
                if (values.TryGetValue(chunks[i], out var value))
                    nodes[i].UpdateReadValue(value, timestamp);
        }
    }
}
