/*
 * Polls a controller over a Modbus driver for the address view. A one-shot timer launches a
 * background task that connects when needed, reads PLC run statistics, then walks the channels
 * whose address view editors are open, reading and writing each enabled data block and parsing
 * port monitor data. After each task, a continuation re-arms the timer at 100 ms while connected
 * or 5 s while reconnecting, and a faulted task moves the session to Reconnecting. State changes
 * are guarded by m_CommSync and checked against the current timer, so callbacks from a replaced or
 * disposed timer do not act; the channel list and its cursor are guarded by m_ChannelSync and
 * shared with editor open/close notifications. Results reach the UI through posts to the UI
 * context, successful writes queue a priority read-back of their block, and a session registers
 * itself on the controller until Close clears it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.PortMonitor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.CommunicationModel
{
    /// <summary>
    /// Holds one live communication session per controller; the constructor refuses a second one
    /// while the controller's session property is set.
    /// </summary>
    public sealed class AddressViewSession : PropertyChangedNotifierBase
    {
        /// <summary>
        /// Guards CommunicationState transitions made from the polling task, its continuations and
        /// ChangeState, so the check of the current timer and the state write happen together.
        /// </summary>
        private readonly object m_CommSync = new object();
        /// <summary>
        /// Guards m_Channels and m_ActiveChannel, which the polling task walks while editor
        /// notifications insert, move or deactivate channels.
        /// </summary>
        private readonly object m_ChannelSync = new object();
        private static readonly RalrovoTraceSource m_Trace = TraceManager.Get(typeof(AddressViewSession), new[] { "debug" });

        /// <summary>
        /// Request to service a block out of turn; ChannelId is used as is unless the block targets
        /// a device, in which case CommunicateData resolves the id again.
        /// </summary>
        public struct PriorityItem
        {
            public DataBlock Block { get; private set; }
            public uint ChannelId { get; private set; }
            public PriorityItem(DataBlock block, uint channelId)
            {
                this.Block = block;
                this.ChannelId = channelId;
            }
        }

        /// <summary>
        /// Per-channel polling record: the channel item, its channel id resolved once at creation
        /// by the current generator, whether it is visited (IsActive), and a cancellation source
        /// that stops work on it when its editor closes.
        /// </summary>
        private class ChannelWrapper : IDisposable
        {
            private CancellationTokenSource _cts;
            /// <summary>
            /// Raised while the token source is being disposed or replaced, so readers and Cancel
            /// do not touch a disposed source.
            /// </summary>
            private volatile bool m_IsTokenInvalid;

            public Item Channel { get; private set; }
            public uint Id { get; private set; }
            public bool PortMonitorEnabled { get; set; }
            /// <summary>
            /// Running timestamp for port monitor entries; absolute entries set it, delta entries
            /// advance it, and it persists across polls.
            /// </summary>
            public DateTime LastEntryTime { get; set; }
            public bool IsActive { get; set; }
            /// <summary>
            /// Also true while the source is being swapped or after disposal, so the polling loop
            /// treats a channel in transition as cancelled.
            /// </summary>
            public bool IsCancellationRequested => m_IsTokenInvalid || _cts.IsCancellationRequested;

            public ChannelWrapper(Item channel)
            {
                _cts = new CancellationTokenSource();
                Channel = channel;
                Id = HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);
                PortMonitorEnabled = false;
                LastEntryTime = DateTime.MinValue;
                IsActive = true;
            }

            /// <summary>
            /// Gives a reactivated channel a fresh, uncancelled source; the flag is raised around
            /// the dispose so concurrent checks report cancellation instead of reading the disposed
            /// source.
            /// </summary>
            public void ResetToken()
            {
                m_IsTokenInvalid = true;
                _cts.Dispose();
                m_IsTokenInvalid = false;
                _cts = new CancellationTokenSource();
            }

            /// <summary>
            /// Cancel cancels the communication for the channel.
            /// </summary>
            public void Cancel()
            {
                // Skipped while the source is being replaced or after Dispose, since cancelling a
                // disposed CancellationTokenSource throws ObjectDisposedException.
                if (!m_IsTokenInvalid)
                    _cts.Cancel();
            }

            /// <summary>
            /// Leaves the flag raised, so after disposal the channel always reports cancellation.
            /// </summary>
            public void Dispose()
            {
                m_IsTokenInvalid = true;
                _cts.Dispose();
            }
        }
        /// <summary>
        /// Channels in service order; inactive wrappers stay in the list and are skipped rather
        /// than removed.
        /// </summary>
        private LinkedList<ChannelWrapper> m_Channels;
        /// <summary>
        /// Cursor of the polling loop; editor removal may move it forward while a channel is being
        /// serviced.
        /// </summary>
        private LinkedListNode<ChannelWrapper> m_ActiveChannel;
        /// <summary>
        /// Blocks to read and write before the next regular block; filled by AddPriorityItems and
        /// by successful writes, drained by the polling task.
        /// </summary>
        private ConcurrentQueue<PriorityItem> m_Priorities;

        /// <summary>
        /// False until the first connect attempt finishes, so the first tick in Connected state
        /// opens the connection.
        /// </summary>
        private bool m_ConnectionAttempted;
        private IDisposable m_EditorSubscription;

        private CommunicationState m_CommunicationState;
        public CommunicationState CommunicationState
        {
            get => m_CommunicationState;
            private set => DoPropertyChange(ref m_CommunicationState, nameof(CommunicationState), value);
        }

        /// <summary>
        /// Set once from the constructor argument.
        /// </summary>
        public RunMode? RunModeToRestore { get; private set; }

        private ControllerDriverModbusAccess m_Access;

        /// <summary>
        /// Current one-shot polling timer; each callback carries its own timer and compares it with
        /// this field to detect that it has been replaced.
        /// </summary>
        private System.Threading.Timer m_Timer;
        /// <summary>
        /// Most recent polling task started by TimerCallback.
        /// </summary>
        private volatile Task m_RunningCommunication;

        private PlcStatistics m_PlcStatistics;

        /// <summary>
        /// Reads m_Access, so it is valid only after the constructor assigns the driver access.
        /// </summary>
        public Item Controller => m_Access.Controller;

        public PlcStatistics PlcStatistics
        {
            get => m_PlcStatistics;
            private set => ChangeProperty(ref m_PlcStatistics, value);
        }

        /// <summary>
        /// Registers the session on the controller and starts polling at once; throws
        /// ApplicationException if the controller already has a session.
        /// </summary>
        public AddressViewSession(Item controller, RunMode? restoreRunMode)
        {
            if (ControllerPropertiesHwBase.AddressViewSession.Get(controller) != null)
                throw new ApplicationException($"{controller.GetName()} already has a session.");

            // Starts as Connecting so that Open, which rejects Connected, can switch to Connected
            // and create the first timer.
            CommunicationState = CommunicationState.Connecting;
            RunModeToRestore = restoreRunMode;

            // Must precede CollectActiveChannels, whose filter reads Controller through m_Access.
            m_Access = new ControllerDriverModbusAccess(controller);

            // The lazy channel query runs here, on the constructing thread, seeding the list with
            // channels whose address view editors are already open.
            m_Channels = new LinkedList<ChannelWrapper>(CollectActiveChannels());
            m_Priorities = new ConcurrentQueue<PriorityItem>();

            // Later editor openings and closings update the channel list through
            // OnEditorOpenClose.
            m_EditorSubscription = GlobalContext.LookupManager.GlobalLookup.Subscribe<Editor>(
                "editor", (_, __) => OnEditorOpenClose(_, __));

            // Registration happens before the first tick is scheduled by Open; Close clears it
            // again.
            ControllerPropertiesHwBase.AddressViewSession.Set(controller, this);
            Open();
        }

        /// <summary>
        /// The session stays reachable through the controller property set by the constructor, so
        /// the local need not be kept.
        /// </summary>
        public static void Open(Item controller, RunMode? restoreRunMode = null)
        {
            var session = new AddressViewSession(controller, restoreRunMode);
        }

        /// <summary>
        /// Picked up by the polling task before the next block it services; a channel with no data
        /// blocks does not drain them.
        /// </summary>
        public void AddPriorityItems(IEnumerable<PriorityItem> items)
        {
            foreach (var i in items)
                m_Priorities.Enqueue(i);
        }

        #region Communication
        /// <summary>
        /// Runs on each timer expiry: the polling work runs as a task, one continuation reports
        /// failures and another re-arms the one-shot timer.
        /// </summary>
        private void TimerCallback(object callback, Timer timer)
        {
            m_RunningCommunication = Task.Factory.StartNew((t) => CommunicationLoop((System.Threading.Timer)t), timer);

            // Runs only when the task faulted: the connection is dropped ignoring errors, a
            // still-current Connected session becomes Reconnecting, and the error is traced and
            // shown.
            m_RunningCommunication.ContinueWith((task) =>
            {
                try
                {
                    m_Access.Disconnect();
                }
                catch
                {
                }
                var ae = task.Exception;
                var controllerName = Controller.GetName();
                lock (m_CommSync)
                {
                    // A stale timer, or a session that is not Connected, keeps its state.
                    if (timer == m_Timer && CommunicationState == CommunicationState.Connected)
                        CommunicationState = CommunicationState.Reconnecting;
                }
                string error = "";
                // The task's AggregateException wraps the thrown exception; protocol errors are
                // reported by their error code, anything else by the full exception text.
                if (ae.InnerException is SscpErrorException)
                    error = (ae.InnerException as SscpErrorException).ErrorCode.ToString();
                else
                    error = ae.ToString();
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.DebugEngine, GT._("Communication"), GT._("{0} failed during communication:{2}{1}"), controllerName, error, Environment.NewLine);
                m_Trace.TraceEvent(TraceEventType.Error, 0, "Communication error with controller {0}:{2}{1}", controllerName, error, Environment.NewLine);

                // force UI update for failed connection
                GlobalContext.UIContext.Post((_) => {
                    UpdateSessionStatus();
                }, null);
            },
            TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

            // Re-arms the timer after every run, faulted or not, but only for the current timer:
            // 100 ms later while Connected, 5 s later while Reconnecting; in Disconnected or
            // Connecting no further tick is scheduled. Change on a timer already disposed by
            // ChangeState throws ObjectDisposedException, which is ignored.
            m_RunningCommunication.ContinueWith((task) =>
            {
                if (timer != m_Timer)
                    return;
                try
                {
                    switch (CommunicationState)
                    {
                        case CommunicationState.Connected:
                            timer.Change(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(-1));
                            break;
                        case CommunicationState.Reconnecting:
                            timer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(-1));
                            break;
                    }
                }
                catch (Exception e) when (e is ObjectDisposedException)
                {
                    // not a problem
                }
            },
             TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// One poll: connect if needed, then, only if the session is Connected and this timer is
        /// still current, refresh statistics and exchange block data.
        /// </summary>
        private void CommunicationLoop(System.Threading.Timer sessionTimer)
        {
            InitializeSessionIfRequired(sessionTimer);
            if (CommunicationState == CommunicationState.Connected && (sessionTimer == m_Timer))
            {
                CommunicateSessionStatus();
                CommunicateData();
            }
        }

        /// <summary>
        /// Does nothing for Disconnected, Connecting or a stale timer. Connects on the first
        /// attempt or while Reconnecting; a Connected session that has already attempted once skips
        /// the connect.
        /// </summary>
        private void InitializeSessionIfRequired(System.Threading.Timer sessionTimer)
        {
            var state = CommunicationState;
            if (state == CommunicationState.Disconnected || state == CommunicationState.Connecting || sessionTimer != m_Timer)
                return;

            if (state == CommunicationState.Reconnecting || !m_ConnectionAttempted)
            {
                CommonTaskHelpers.EmitTrace($"Address View - {Controller.GetName()}", GT._("Connecting..."));
                try
                {
                    // The state is promoted under the lock and only if ChangeState has neither
                    // replaced the timer nor disconnected meanwhile.
                    m_Access.Connect();
                    lock (m_CommSync)
                    {
                        if (sessionTimer == m_Timer && CommunicationState != CommunicationState.Disconnected)
                            CommunicationState = CommunicationState.Connected;
                    }
                }
                catch (SscpErrorException sexcp)
                {
                    // A protocol error during connect leaves the session Reconnecting, so the
                    // re-arm continuation retries in 5 s; other exception types fault the task
                    // instead.
                    lock (m_CommSync)
                    {
                        if (sessionTimer == m_Timer && CommunicationState != CommunicationState.Disconnected)
                        {
                            CommunicationState = CommunicationState.Reconnecting;
                        }
                    }
                    CommonTaskHelpers.EmitError($"Address View - {Controller.GetName()}", SH.Format(GT._("Exception while connect - {0}"), sexcp.ErrorCode));
                    m_Access?.Disconnect();
                }
                // Set after a successful connect or a protocol error; an exception of another type
                // leaves it false for the next tick.
                if (!m_ConnectionAttempted)
                    m_ConnectionAttempted = true;
            }
        }

        /// <summary>
        /// Fetches PLC statistics; a protocol error clears them and marks the session Reconnecting.
        /// The overlay is refreshed on the UI thread either way.
        /// </summary>
        private void CommunicateSessionStatus()
        {
            try
            {
                PlcStatistics = m_Access.GetPlcStatistics();
            }
            catch (SscpErrorException)
            {
                PlcStatistics = null;
                lock (m_CommSync)
                {
                    CommunicationState = CommunicationState.Reconnecting;
                }
            }
            GlobalContext.UIContext.Post((_) => {
                UpdateSessionStatus();
            }, null);
        }

        /// <summary>
        /// Picks the controller's overlay icon from the last statistics' run mode; null statistics
        /// or an unlisted mode give the unknown icon. Does nothing unless the address view editing
        /// mode is current.
        /// </summary>
        private void UpdateSessionStatus()
        {
            if (!EditingModes.AddressView.IsCurrent())
                return;

            switch (m_PlcStatistics?.RunMode)
            {
                case RunMode.Run:
                    ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Running_16_Enabled.png"));
                    break;
                case RunMode.EvaluationOnly:
                    ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Evaluation_16_Enabled.png"));
                    break;
                case RunMode.CommunicationOnly:
                case RunMode.CommunicationWithTransform:
                    ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_CommunicationOnly_16_Enabled.png"));
                    break;
                case RunMode.Commissioning:
                    ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Commissioning_16_Enabled.png"));
                    break;
                default:
                    ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Unknown_16_Enabled.png"));
                    break;
            }
        }

        /// <summary>
        /// Round-robin over active channels: for each one not cancelled, fetch channel statistics,
        /// then per data block drain the priority queue and read, then write, the block if
        /// communication is enabled for it.
        /// </summary>
        private void CommunicateData()
        {
            LinkedListNode<ChannelWrapper> startNode;
            // Each poll starts from the first active channel in the list.
            lock (m_ChannelSync)
            {
                m_ActiveChannel = FindFirstActiveOrNull(m_Channels.First);
                startNode = m_ActiveChannel;
            }

            while (m_ActiveChannel != null)
            {
                var wrapper = m_ActiveChannel.Value;

                // A channel whose editor closed is skipped here but still advances the cursor
                // below.
                if (!wrapper.IsCancellationRequested)
                {
                    // Port Monitor information
                    try
                    {
                        CommunicateChannelStatus(wrapper);
                    }
                    catch (Exception)
                    {
                        //problem connecting... just ignore this for the moment:we will retry later
                    }

                    // A null or empty block list skips all block work for the channel, including
                    // draining priorities.
                    IList<DataBlock> dataBlocks = ChannelPropertiesHwBase.DataBlocksProperty.Get(wrapper.Channel);
                    if (dataBlocks?.Count > 0)
                    {
                        foreach (var block in dataBlocks)
                        {
                            // currently we service the priorities when a channel activation is requested
                            while (m_Priorities.TryDequeue(out var item))
                            {
                                // read priority
                                var priorityChannelId = item.ChannelId;
                                // Blocks that target a device address that device's channel id,
                                // resolved through the current channel's generator. Otherwise the
                                // block uses the channel id stored with the item.
                                if (item.Block.CommTarget is DeviceCommTarget dev)
                                {
                                    priorityChannelId = HwChannelIdGenerators.Current.Get(wrapper.Channel)
                                        .ChannelId(dev.DeviceRef.GetElementSafe());
                                }
                                // Read first, then write; a successful write enqueues this block
                                // again, so it is read back on the next drain.
                                CommunicateReads(priorityChannelId, item.Block);
                                CommunicateWrites(priorityChannelId, item.Block);
                            }

                            if (block.CommEnabled)
                            {
                                // Non-device blocks use the channel's own id.
                                uint channelId = wrapper.Id;
                                if (block.CommTarget is DeviceCommTarget dev)
                                {
                                    channelId = HwChannelIdGenerators.Current.Get(wrapper.Channel)
                                        .ChannelId(dev.DeviceRef.GetElementSafe());
                                }

                                // Cancellation is checked before and after the read, so a closed
                                // editor stops the block loop without starting new traffic.
                                if (wrapper.IsCancellationRequested)
                                    break;

                                //we'll try later
                                try
                                {
                                    // Read errors are swallowed here and the block is tried again
                                    // on the next poll.
                                    CommunicateReads(channelId, block);
                                }
                                catch
                                {
                                }
                                if (wrapper.IsCancellationRequested)
                                    break;

                                CommunicateWrites(channelId, block);
                            }
                        }
                    }
                }

                lock (m_ChannelSync)
                {
                    // If the cursor is still on the channel just serviced, advance to the next
                    // active one. Otherwise removal already moved it: with A then B, closing A's
                    // editor mid-service sets the cursor to B, and B is serviced next instead of
                    // being skipped.
                    if (m_ActiveChannel != null && startNode.Value.Channel == m_ActiveChannel.Value.Channel)
                    {
                        m_ActiveChannel = FindNextActiveOrNull(m_ActiveChannel);
                        startNode = m_ActiveChannel;
                    }
                    else
                    {
                        startNode = m_ActiveChannel;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers packet counters and, when port monitoring is on for the channel, its capture
        /// buffer. If the channel property says monitoring is off, the driver is asked to enable it
        /// and the property is read again.
        /// </summary>
        private void CommunicateChannelStatus(ChannelWrapper wrapper)
        {
            var statistics = m_Access.GetChannelStatistics(wrapper.Id);
            statistics.ChannelName = ItemProperties.NameProperty.Get(wrapper.Channel);

            wrapper.PortMonitorEnabled = ChannelProperties_Communication.PortMonitorEnabledProperty.Get(wrapper.Channel);
            if (!wrapper.PortMonitorEnabled)
            {
                m_Access.SetPortMonitorState(wrapper.Channel, true);
                wrapper.PortMonitorEnabled = ChannelProperties_Communication.PortMonitorEnabledProperty.Get(wrapper.Channel);
            }

            if (wrapper.PortMonitorEnabled)
            {
                try
                {
                    // A protocol error leaves PortMonitorData unset, so only the counters are
                    // processed.
                    statistics.PortMonitorData = m_Access.GetPortMonitorData(wrapper.Id);
                }
                catch (SscpErrorException)
                {
                }
            }

            ProcessChannelStatistics(wrapper, statistics);
        }

        /// <summary>
        /// Reads the block's range with the read call matching its table; write function codes read
        /// back the same table they write. The update goes to the block in every case except a
        /// protocol error after the session was disconnected.
        /// </summary>
        private void CommunicateReads(uint channelId, DataBlock block)
        {
            Memory<byte> response = Memory<byte>.Empty;
            var blockUpdate = new DataBlock.BlockUpdate(ErrorCodes.Unknown);

            try
            {
                bool retry = false;
                byte slave = block.CommTarget.GetSlave();
                while (true)
                {
                    switch (block.Function)
                    {
                        case ModbusFunctionCodeEnum.ReadCoils:
                        case ModbusFunctionCodeEnum.WriteSingleCoil:
                        case ModbusFunctionCodeEnum.WriteMultipleCoils:
                            response = m_Access.ReadCoils(channelId, slave, block.StartingElement, block.ElementCount);
                            break;
                        case ModbusFunctionCodeEnum.ReadDiscreteInputs:
                            response = m_Access.ReadDiscreteInputs(channelId, slave, block.StartingElement, block.ElementCount);
                            break;
                        case ModbusFunctionCodeEnum.ReadHoldingRegisters:
                        case ModbusFunctionCodeEnum.WriteSingleRegister:
                        case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                            response = m_Access.ReadHoldingRegisters(channelId, slave, block.StartingElement, block.ElementCount);
                            break;
                        case ModbusFunctionCodeEnum.ReadInputRegister:
                            response = m_Access.ReadInputRegister(channelId, slave, block.StartingElement, block.ElementCount);
                            break;
                    }
                    // One retry on an empty response: the first empty result sets retry and loops,
                    // a second empty result is accepted and passed on as empty data.
                    if (!response.IsEmpty || retry)
                        break;

                    // for some reasons we get empty response on modbus read coils right after writes
                    // execute again and see if we end up in the same place
                    retry = true;
                }

                // LastComm uses the controller's clock, not the local one.
                blockUpdate.LastComm = m_Access.GetPlcUtcTime();
                blockUpdate.Status = ErrorCodes.NoError;
            }
            catch (SscpErrorException sexcp)
            {
                // Once Close has run, a failed read leaves the block untouched.
                if (CommunicationState == CommunicationState.Disconnected)
                    return;
                // The retry only follows an empty result, so on failure the update always carries
                // an empty payload with the error code.
                blockUpdate.Status = sexcp.ErrorCode;
            }

            ProcessReadResponse(block, ref blockUpdate, response);
        }

        /// <summary>
        /// Attaches the payload and leaves it to the block to decide whether the update changes
        /// anything.
        /// </summary>
        private void ProcessReadResponse(DataBlock block, ref DataBlock.BlockUpdate blockUpdate, Memory<byte> response, Stopwatch st = null)
        {
            blockUpdate.Data = response;
            block.UpdateIfNeeded(blockUpdate);
        }

        /// <summary>
        /// Register functions write byte sections, all others write coil sections; the block's
        /// children must be of the matching section type, since they are cast directly.
        /// </summary>
        private void CommunicateWrites(uint channelId, DataBlock block)
        {
            if (block.IsRegisterFunction)
                CommunicateByteArrayWrites(channelId, block);
            else
                CommunicateCoilWrites(channelId, block);
        }

        /// <summary>
        /// Sends one write per coil with a pending value, using the block's write function. Any
        /// other function code throws ArgumentException when a coil has a pending value, and it is
        /// not caught here.
        /// </summary>
        private void CommunicateCoilWrites(uint channelId, DataBlock block)
        {
            Queue<DataModel.BlockSection.SectionUpdate> updates = new Queue<DataModel.BlockSection.SectionUpdate>();
            for (int i = 0; i < block.Children.Count; i++)
            {
                var bit = (CoilSection)block.Children[i];
                if (bit.TryGetValueToWrite(out var needWrite))
                {
                    var sup = new DataModel.BlockSection.SectionUpdate() { Target = bit };
                    try
                    {
                        byte slave = block.CommTarget.GetSlave();
                        switch (block.Function)
                        {
                            case ModbusFunctionCodeEnum.WriteSingleCoil:
                                m_Access.WriteSingleCoil(channelId, slave, bit.StartingElement, needWrite);
                                break;
                            case ModbusFunctionCodeEnum.WriteMultipleCoils:
                                // Multiple-coil writes still send only this one coil.
                                m_Access.WriteMultipleCoils(channelId, slave, bit.StartingElement, new[] { needWrite });
                                break;
                            default:
                                throw new ArgumentException($"Invalid function: {block.Function}");
                        }
                        // On success the section is stamped with PLC time and the block is queued
                        // for a priority read-back.
                        sup.TimeStamp = m_Access.GetPlcUtcTime();
                        sup.IsWriteProcessed = true;
                        sup.Status = ValueStatus.Valid;
                        m_Priorities.Enqueue(new PriorityItem(block, channelId));
                    }
                    catch (SscpErrorException sexcp) when (sexcp.ErrorCode != ErrorCodes.NotImplemented)
                    {
                        // A NotImplemented error is not caught and faults the poll. After Close,
                        // the method returns before posting, so updates gathered for earlier coils
                        // are dropped too.
                        if (CommunicationState == CommunicationState.Disconnected)
                            return;
                        sup.IsWriteProcessed = false;
                        sup.Status = ValueStatus.Invalid;
                    }
                    updates.Enqueue(sup);
                }
            }

            // UI Update
            GlobalContext.UIContext.Post((_) =>
            {
                // Runs on the UI thread, applying the results in coil order.
                while (updates.Count > 0)
                {
                    var item = updates.Dequeue();
                    item.Target.ProcessUpdate(item);
                }
            }, null);
        }

        /// <summary>
        /// Same flow as the coil path, but for register sections with a pending byte value.
        /// </summary>
        private void CommunicateByteArrayWrites(uint channelId, DataBlock block)
        {
            Queue<DataModel.BlockSection.SectionUpdate> updates = new Queue<DataModel.BlockSection.SectionUpdate>();
            for (int i = 0; i < block.Children.Count; i++)
            {
                var byteArray = (ByteArraySection)block.Children[i];
                if (byteArray.IsWritePending)
                {
                    var sup = new DataModel.BlockSection.SectionUpdate() { Target = byteArray };
                    try
                    {
                        byte slave = block.CommTarget.GetSlave();
                        switch (block.Function)
                        {
                            case ModbusFunctionCodeEnum.WriteSingleRegister:
                                // Single-register writes pack the first two bytes big-endian:
                                // bytes 0x12, 0x34 give 0x1234; further bytes are not sent.
                                ushort word = (ushort)((byteArray.ValueToWrite.Span[0] << 8) | byteArray.ValueToWrite.Span[1]);
                                m_Access.WriteSingleRegister(channelId, slave, byteArray.StartingElement, word);
                                break;
                            case ModbusFunctionCodeEnum.WriteMultipleRegisters:
                                // Multiple-register writes pass the element size and the whole
                                // pending byte array.
                                m_Access.WriteMultipleRegisters(channelId, slave, byteArray.StartingElement, block.TypeElementSize, byteArray.ValueToWrite.ToArray());
                                break;
                        }
                        sup.TimeStamp = m_Access.GetPlcUtcTime();
                        sup.IsWriteProcessed = true;
                        sup.Status = ValueStatus.Valid;
                        m_Priorities.Enqueue(new PriorityItem(block, channelId));
                    }
                    catch (SscpErrorException sexcp) when (sexcp.ErrorCode != ErrorCodes.NotImplemented)
                    {
                        if (CommunicationState == CommunicationState.Disconnected)
                            return;
                        sup.IsWriteProcessed = false;
                        sup.Status = ValueStatus.Invalid;
                        // When no PLC time was stamped before the failure, the local UTC clock is
                        // used.
                        if (sup.TimeStamp == DateTime.MinValue)
                            sup.TimeStamp = DateTime.UtcNow;
                    }
                    updates.Enqueue(sup);
                }
            }

            // UI Update
            GlobalContext.UIContext.Post((u) =>
            {
                // The queue is handed over as post state rather than captured.
                while (u is Queue<DataModel.BlockSection.SectionUpdate> q && q.Count > 0)
                {
                    var item = q.Dequeue();
                    item.Target.ProcessUpdate(item);
                }
            }, updates);
        }

        /// <summary>
        /// Builds a channel state model from the counters and, if port monitor data arrived, parses
        /// it entry by entry. The model is only published when there is port monitor data.
        /// </summary>
        private void ProcessChannelStatistics(ChannelWrapper wrapper, ChannelStatistics statistics)
        {
            var stateModel = new ChannelStateModel(Controller)
            {
                ChannelName = statistics.ChannelName,
                PacketSent = statistics.PacketSent,
                PacketReceived = statistics.PacketReceived,
                PacketWrong = statistics.PacketWrong,
                BytesSent = statistics.BytesSent,
                BytesReceived = statistics.BytesReceived
            };

            // A parse exception drops the rest of the buffer; entries already queued and published
            // remain.
            try
            {
                if (statistics.PortMonitorData != null)
                {
                    var protocol = ChannelProperties.CommunicationProtocol.Get(wrapper.Channel);
                    var outputFormat = ChannelProperties_Communication.PortMonitorFormatProperty.Get(wrapper.Channel);

                    int offset = 0;
                    // Each entry is queued on the same model and a publish is posted per entry, so
                    // subscribers may receive the model several times as entries accumulate.
                    while (offset < statistics.PortMonitorData.Length)
                    {
                        var pme = ProcessPortMonitorEntry(wrapper, protocol, statistics.PortMonitorData, ref offset, outputFormat);
                        stateModel.PortMonitorEntries.Enqueue(pme);
                        GlobalContext.UIContext.Post((_)=> { EventExtensions.Publish<object>(PortMonitorEvents.PortMonitorNewData, stateModel); }, null);
                    }
                }
            }
            catch (Exception)
            {
                // just discard the parse - and wait for the next iteration
            }
        }

        /// <summary>
        /// Parses one entry starting at offset and leaves offset after what it consumed. A
        /// top-level numeric 0x8001 or 0x8002 yields a bare entry with Tag 1 or 2. An opening tag
        /// starts a nested record whose level-1 numerics set the time or Tag, whose level-2 opening
        /// 0x0004 holds the value, and which ends at a closing tag with id 0 back at level zero.
        /// </summary>
        private PortMonitorEntry ProcessPortMonitorEntry(ChannelWrapper wrapper, Protocol protocol, byte[] data, ref int offset, PortMonitorOutputFormat format)
        {
            var entry = new PortMonitorEntry(0);

            bool retCode = true;
            int id = 0;
            int size = 0;
            TagType type = default;

            while (offset < data.Length && retCode)
            {
                offset += PortMonitorEntry.ProcessTag(data, offset, out id, out size, out type);
                switch (type)
                {
                    case TagType.IntegralNumeric:
                        switch (id)
                        {
                            case 0x8001:    // SC_ID
                                // This form reads a single byte regardless of the tag's size.
                                byte scId = data[offset++];
                                entry.Tag = 1;
                                entry.ValueBase = new PMValueNumeric() { Value = scId };
                                return entry;
                            case 0x8002:    // SC_Time
                                int time = (int)PortMonitorEntry.ReadNumericValue(2, size, data, ref offset);
                                entry.Tag = 2;
                                entry.ValueBase = new PMValueNumeric() { Value = time };
                                return entry;
                            default:
                                break;
                        }
                        break;
                    case TagType.Opening:
                        bool valid = true;
                        int nestedLevel = 1;
                        while (offset < data.Length && valid)
                        {
                            offset += PortMonitorEntry.ProcessTag(data, offset, out id, out size, out type);
                            switch (type)
                            {
                                case TagType.IntegralNumeric:
                                    bool isProcessed = false;
                                    switch (id)
                                    {
                                        case 0x8001: // SC_ID
                                            if (nestedLevel == 1)
                                            {
                                                var s = PortMonitorEntry.ReadNumericValue(2, size, data, ref offset);
                                                // The absolute timestamp is read as DateTime ticks
                                                // and stored as the channel's running time.
                                                entry.Time = wrapper.LastEntryTime = new DateTime(s);
                                                isProcessed = true;
                                            }
                                            break;
                                        case 0x8002: // SC_Time
                                            if (nestedLevel == 1)
                                            {
                                                var t = (int)PortMonitorEntry.ReadNumericValue(2, size, data, ref offset);
                                                // Delta form: adds milliseconds to the channel's
                                                // running time and stores it back, so running time T
                                                // and 250 give T + 250 ms, the base for the next
                                                // entry.
                                                entry.Time = wrapper.LastEntryTime += TimeSpan.FromMilliseconds(t);
                                                isProcessed = true;
                                            }
                                            break;
                                        case 0x8003: // SC_DATAID
                                            if (nestedLevel == 1)
                                            {
                                                entry.Tag = (int)PortMonitorEntry.ReadNumericValue(2, size, data, ref offset);
                                                isProcessed = true;
                                            }
                                            break;
                                        default:
                                            break;

                                    }
                                    if (!isProcessed)
                                    {
                                        // skip unrecognized or non Info/SCData tags
                                        offset += size;
                                    }
                                    break;
                                case TagType.Opening:
                                    // step deeper into nested tag 
                                    nestedLevel++;
                                    if (nestedLevel == 2)
                                    {
                                        // at this point SYSP_(Snd|Rcv)ValueInfo start and we know the DataType
                                        if (id == 0x0004)
                                        {
                                            // The value parser consumes through its matching
                                            // closing tag, so the level is dropped back here.
                                            ProcessPortMonitorValue(protocol, data, entry, ref offset, format);
                                            nestedLevel--;
                                        }
                                    }
                                    break;
                                case TagType.Closing:
                                    // step outside given the current nesting level
                                    nestedLevel--;
                                    if (id == 0 && nestedLevel == 0)
                                    {
                                        // Ends both loops and returns the finished entry.
                                        valid = retCode = false;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    // A top-level closing tag with id 0 keeps scanning; any other id stops and
                    // returns the entry as built.
                    case TagType.Closing:
                        // step outside given the current nesting level
                        retCode = (id == 0);
                        break;
                    default:
                        break;
                }
            }
            return entry;
        }

        /// <summary>
        /// Reads the value section of an entry: numeric id 0x0002 becomes a numeric value, 0x0006
        /// octet data with the channel's output format. A nested opening at level 2 is offered to
        /// the handler registered for the protocol and entry tag; the loop ends at the closing
        /// 0x0004 back at level zero.
        /// </summary>
        private void ProcessPortMonitorValue(Protocol protocol, byte[] data, PortMonitorEntry entry, ref int offset, PortMonitorOutputFormat format)
        {
            bool valid = true;
            int nestedLevel = 1;
            int id = 0;
            int size = 0;
            TagType type = default;

            while (offset < data.Length && valid)
            {
                offset += PortMonitorEntry.ProcessTag(data, offset, out id, out size, out type);
                switch (type)
                {
                    case TagType.IntegralNumeric:
                        switch (id)
                        {
                            case 0x0002:
                                entry.ValueBase = new PMValueNumeric();
                                entry.ValueBase.LoadValue(data, ref offset, size);
                                break;
                            case 0x0006:
                                entry.ValueBase = new PMValueOctetData();
                                entry.ValueBase.LoadValue(data, ref offset, size);
                                entry.ValueBase.Format = format;
                                break;
                        }
                        break;
                    case TagType.Opening:
                        nestedLevel++;
                        if (nestedLevel == 2)
                        {
                            var ptmh = PortMonitorHandlers.Current.GetHandler(protocol, entry.Tag);
                            // When no handler exists or it declines, the nested tags are walked by
                            // this loop instead.
                            if (ptmh != null && ptmh.ParseTagData(id, data, ref offset, size, entry))
                            {
                                // we've processed the entry: set the previous layer for return
                                nestedLevel--;
                            }
                        }
                        break;
                    case TagType.Closing:
                        nestedLevel--;
                        if (nestedLevel == 0 && id == 0x0004)
                        {
                            valid = false;
                        }
                        break;
                    default:
                        break;
                }

            }
        }

        #endregion Communication

        #region Session Management
        /// <summary>
        /// Throws if already Connected. Otherwise marks the session Connected and creates a
        /// one-shot timer that fires at once; on a new session that first tick connects because
        /// m_ConnectionAttempted is still false.
        /// </summary>
        public void Open()
        {
            if (CommunicationState == CommunicationState.Connected)
                throw new InvalidOperationException();

            CommunicationState = CommunicationState.Connected;

            Timer sessionTimer = null;
            // The lambda captures sessionTimer as a variable, so each callback receives the timer
            // that fired it, which is later compared with m_Timer.
            sessionTimer = new System.Threading.Timer(c => TimerCallback(c, sessionTimer), null, TimeSpan.FromSeconds(0.0), TimeSpan.FromMilliseconds(-1));
            m_Timer = sessionTimer;
        }

        /// <summary>
        /// Switches state under m_CommSync and throws when the session is already Disconnected.
        /// Leaving Connected or Reconnecting disposes the current timer; a change to Connected goes
        /// through Open, which creates a fresh timer.
        /// </summary>
        public void ChangeState(CommunicationState newState)
        {
            lock (m_CommSync)
            {
                switch (CommunicationState)
                {
                    case CommunicationState.Disconnected:
                        throw new InvalidOperationException();
                    case CommunicationState.Connected:
                    case CommunicationState.Reconnecting:
                        // A poll already running keeps going; its continuation re-arms only in
                        // Connected or Reconnecting and ignores ObjectDisposedException from this
                        // timer.
                        m_Timer.Dispose();
                        break;
                }
                if (newState == CommunicationState.Connected)
                {
                    Open();
                }
                else
                {
                    CommunicationState = newState;
                }
            }
            m_Trace.TraceInformation("Communication with controller {0} has been {1}", Controller.GetName(), newState.ToString());
        }

        /// <summary>
        /// Stops polling, drops the connection ignoring errors, and clears the controller's session
        /// slot so a new session can be built. A second call does nothing.
        /// </summary>
        public void Close()
        {
            if (CommunicationState != CommunicationState.Disconnected)
            {
                ChangeState(CommunicationState.Disconnected);

                try
                {
                    m_Access.Disconnect();
                }
                catch
                {
                }
                lock (m_CommSync)
                {
                    ControllerPropertiesHwBase.AddressViewSession.Set(Controller, null);
                }
            }
        }

        /// <summary>
        /// Releases the editor subscription and each channel's token source, after which every
        /// wrapper reports cancellation.
        /// </summary>
        public void Dispose()
        {
            m_EditorSubscription?.Dispose();
            lock (m_ChannelSync)
            {
                foreach (var ch in m_Channels)
                    ch.Dispose();
            }
        }

        #endregion

        #region Channel Session Management

        /// <summary>
        /// Lazy query over open address view editors whose document is a channel under this
        /// controller; Cast throws if such an editor's document is not an Item.
        /// </summary>
        private IEnumerable<ChannelWrapper> CollectActiveChannels()
        {
            var candidates = GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>()
                .Where(ed => ed.ViewKey == "ADDRESSVIEW_EDITOR")
                .Select(editor => editor.Document)   // throws if document is already disposed -> call on the GUI Thread
                .Cast<Item>()
                .Where(ch => ch.ParentsFirstOrDefault("controller") == Controller);

            return candidates.Select(channel => new ChannelWrapper(channel));
        }

        /// <summary>
        /// Keeps the channel list in step with address view editors. Opening one inserts its
        /// channel right after the cursor, or at the head, so it is serviced next: with the cursor
        /// on B in A,B,C, reopening A gives B,A,C. Closing one deactivates and cancels its wrapper
        /// without removing it.
        /// </summary>
        private void OnEditorOpenClose(IEnumerable<Editor> editors, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                if (args.NewItems != null && args.NewItems.Count > 0)
                {
                    foreach (var item in args.NewItems)
                    {
                        if (item is Editor editor && editor.ViewKey == "ADDRESSVIEW_EDITOR" &&
                            TryGetChannel(editor, out var channel))
                        {
                            m_Trace.TraceInformation("Activating channel {0} for controller {1}.", channel.GetName(), Controller.GetName());

                            lock (m_ChannelSync)
                            {
                                // An existing wrapper keeps its channel id and port monitor time;
                                // it is moved rather than duplicated.
                                var node = m_Channels.FirstOrDefault(w => w.Channel == channel);
                                if (node == null)
                                {
                                    node = new ChannelWrapper(channel);
                                }
                                else
                                {
                                    m_Channels.Remove(node);
                                    // A cancelled token is replaced so the polling loop services
                                    // the channel again.
                                    if (node.IsCancellationRequested)
                                    {
                                        node.ResetToken();
                                    }
                                    node.IsActive = true;
                                }
                                if (m_ActiveChannel != null)
                                {
                                    m_Channels.AddAfter(m_ActiveChannel, node);
                                }
                                else
                                {
                                    m_Channels.AddFirst(node);
                                }
                            }
                        }
                    }
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                if (args.OldItems != null && args.OldItems.Count > 0)
                {
                    foreach (var item in args.OldItems)
                    {
                        // Closed editors may already be disposed, so the channel lookup is allowed
                        // on them here.
                        if (item is Editor editor && editor.ViewKey == "ADDRESSVIEW_EDITOR" &&
                            TryGetChannel(editor, out var channel, true))
                        {
                            m_Trace.TraceInformation("Removed channel {0} for controller {1} from session.", channel.GetName(), Controller.GetName());

                            lock (m_ChannelSync)
                            {
                                ChannelWrapper wrapper;
                                // If the closing channel is under the cursor, the cursor moves to
                                // the first active channel at or after its successor;
                                // CommunicateData notices the change and continues there.
                                if (m_ActiveChannel != null && m_ActiveChannel.Value.Channel == channel)
                                {
                                    wrapper = m_ActiveChannel.Value;
                                    m_ActiveChannel = FindFirstActiveOrNull(m_ActiveChannel.Next);
                                }
                                else
                                {
                                    wrapper = m_Channels.FirstOrDefault(w => w.Channel == channel);
                                }

                                // we do not destroy or re-create the wrapper - application freeze could occur
                                wrapper.IsActive = false;
                                // Cancel stops the block loop for this channel at its next check;
                                // IsActive false keeps it out of later polls.
                                wrapper.Cancel();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns node itself if active, else the first active node after it, or null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private LinkedListNode<ChannelWrapper> FindFirstActiveOrNull(LinkedListNode<ChannelWrapper> node)
        {
            if (node == null)
                return null;
            if (node.Value.IsActive)
                return node;

            var cur = node.Next;
            for (; cur != null && !cur.Value.IsActive; cur = cur.Next) ;
            return cur;
        }

        /// <summary>
        /// Like FindFirstActiveOrNull but never returns node itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private LinkedListNode<ChannelWrapper> FindNextActiveOrNull(LinkedListNode<ChannelWrapper> node)
        {
            if (node == null)
                return null;

            var cur = node.Next;
            for (; cur != null && !cur.Value.IsActive; cur = cur.Next) ;
            return cur;
        }

        #endregion Channel Session Management

        #region helpers
        /// <summary>
        /// Accepts only address view editors whose document is a channel item under this
        /// controller. Disposed editors are refused unless canBeDisposed is set.
        /// </summary>
        private bool TryGetChannel(Editor editor, out Item channel, bool canBeDisposed = false)
        {
            if (canBeDisposed || !editor.IsDisposed)
            {
                if (editor.ViewKey == "ADDRESSVIEW_EDITOR")
                {
                    channel = editor.Document as Item;
                    if (channel != null && channel.IsItem("channel") && // non-null and proper item kind
                        channel.ParentsFirstOrDefault("controller") == Controller)
                    {
                        return true;
                    }
                }
            }
            channel = null;
            return false;
        }
        #endregion
    }
}
