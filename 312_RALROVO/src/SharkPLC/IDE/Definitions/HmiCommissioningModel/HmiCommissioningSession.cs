/*
 * Runs a background polling session for HMI commissioning against one controller. A loop connects
 * and logs in, then repeatedly reads PLC statistics, writes pending values and reads due values,
 * and it reconnects with growing delays after failures. Sources attach and detach from outside the
 * loop, and their root value nodes are merged into a sorted array that the loop picks up at the
 * start of each pass. Each pass collects its results in a batch, merges that batch with any batch
 * not yet applied, and applies it to the nodes on the UI context. A semaphore lets Pause, Resume,
 * Rebuild and CloseAsyncSafe cut the loop's idle wait short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Controls.Wpf;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;

public sealed class HmiCommissioningSession : PropertyChangedNotifierBase
{
    /// <summary>
    /// Read interval for each node; PeriodOf returns it for every node, so a node that keeps
    /// succeeding is read about every 100 ms.
    /// </summary>
    private static readonly TimeSpan DefaultPeriod = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Bounds on the pump's sleep between passes: the time until the next due read is clamped into
    /// this range, so a pass runs at least once per second and the sleep is never zero.
    /// </summary>
    private static readonly TimeSpan MaxIdle = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan MinIdle = TimeSpan.FromMilliseconds(1);

    /// <summary>
    /// Sleep between passes while paused; statistics are still read at this rate, which keeps
    /// failure detection and the overlay icon current.
    /// </summary>
    private static readonly TimeSpan PausedIdle = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Upper limit both for the reconnect delay and for the extra delay added to a failing node's
    /// reads.
    /// </summary>
    private static readonly TimeSpan MaxBackoff = TimeSpan.FromSeconds(30);

    private static readonly TimeSpan RebuildDelay = TimeSpan.FromMilliseconds(50);

    /// <summary>
    /// Null while disconnected; RunAsync creates it and DisconnectAndCloseClientSafe clears it, and
    /// a null value is what makes the next loop iteration reconnect.
    /// </summary>
    private SharkClient<byte>? m_Client;

    private byte m_SlaveAddress;

    /// <summary>
    /// One driver per platform key, created lazily by ResolveDriver and kept across reconnects;
    /// RunAsync re-attaches each one to the new client after login.
    /// </summary>
    private readonly Dictionary<string, ICommissioningDriver> m_Drivers =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Read schedule for each node, used only by the loop; it is cleared on every connect and
    /// trimmed by PruneStates.
    /// </summary>
    private readonly Dictionary<ICommissioningValueNode, NodeState> m_States = [];

    /// <summary>
    /// Tick time of the earliest pending read, set by ReadPassAsync and MarkAllDue; PumpAsync turns
    /// it into the next sleep.
    /// </summary>
    private long m_NextWakeTicks;

    /// <summary>
    /// Initial count 0 and maximum 1, so any number of Wake calls made before the loop waits
    /// collapse into a single early wake-up.
    /// </summary>
    private readonly SemaphoreSlim m_Wake = new(0, 1);

    /// <summary>
    /// Written by the loop through SetState and read from other threads, hence volatile; it holds
    /// what the loop has done, while m_PauseRequested holds what callers asked for.
    /// </summary>
    private volatile CommunicationState m_CommunicationState = CommunicationState.Paused;

    public CommunicationState CommunicationState
    {
        get => m_CommunicationState;
        // Setting only forwards a request, and the state changes when the loop reaches its next
        // pass. Disconnected cannot be set and throws, as any unknown value does.
        set
        {
            switch (value)
            {
                case CommunicationState.Active:
                    Resume();
                    break;
                case CommunicationState.Paused:
                    Pause();
                    break;
                default:
                    throw Exceptions.UnhandledEnumValue("CommunicationState", value, "Unhandled enum value");
            }
        }
    }

    /// <summary>
    /// Last statistics read, or null after a failed read or a login-type error.
    /// </summary>
    private volatile PlcStatistics? m_Statistics;

    /// <summary>
    /// Request flag that the loop checks at the start of each pass.
    /// </summary>
    private volatile bool m_PauseRequested;

    private CancellationTokenSource? m_Cts;

    private Task? m_Loop;

    /// <summary>
    /// Either 0 or 1; Open flips it atomically so a second Open throws, and CloseAsyncSafe resets
    /// it.
    /// </summary>
    private int m_Opened;

    private readonly object m_PendingSync = new();

    /// <summary>
    /// Batch waiting for the UI context; while it is non-null an ApplyPending post is already
    /// queued, so Publish merges into it instead of posting again.
    /// </summary>
    private UpdateBatch? m_Pending;

    public void Open()
    {
        if (Interlocked.CompareExchange(ref m_Opened, 1, 0) != 0)
            throw new InvalidOperationException("Session is already open");

        m_Cts = new CancellationTokenSource();
        // The loop runs on the thread pool with the session's token; CloseAsyncSafe cancels and
        // awaits this task.
        m_Loop = Task.Run(() => RunAsync(m_Cts.Token));
    }

    public void Pause()
    {
        // Wake makes the loop notice the flag now instead of after its current idle period.
        m_PauseRequested = true;
        Wake();
    }

    public void Resume()
    {
        m_PauseRequested = false;
        Wake();
    }

    public async Task CloseAsyncSafe()
    {
        // Does nothing when the session was never opened or has already been closed.
        var loop = m_Loop;

        if (loop is null)
            return;

        // Cancel first and then wake, so an idle wait ends and the loop sees the token instead of
        // sleeping out its period.
        m_Cts!.Cancel();
        Wake();

        try
        {
            // Awaiting lets the loop finish its current pass before the client is closed below.
            await loop.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }

        DisconnectAndCloseClientSafe();
        DisposeHelpers.Cleanup(ref m_Cts);
        m_Loop = null;
        // Clearing the flag lets Open be called again, and the next line removes the session from
        // the controller so the static Open accepts a new one.
        Volatile.Write(ref m_Opened, 0);
        ControllerPropertiesHmiCommissioning.HmiCommissioningSession.Set(Controller, null);
    }

    /// <summary>
    /// Doubling delay for reconnect attempts. With an initial 1 s and a maximum of 30 s, attempts
    /// give 1, 2, 4, 8 and 16 s, then 32 s is capped to 30 s; the exponent stops growing after the
    /// eleventh attempt.
    /// </summary>
    internal sealed class ConnectBackoff(TimeSpan initial, TimeSpan max)
    {
        private int m_Attempts;

        public void Reset() => m_Attempts = 0;

        public TimeSpan Next()
        {
            m_Attempts++;
            var delay = TimeSpan.FromSeconds(initial.TotalSeconds *
                                             Math.Pow(2, Math.Min(m_Attempts - 1, 10)));
            return delay > max ? max : delay;
        }
    }

    /// <summary>
    /// Schedule for one node: when its next read is due and how many reads in a row have failed.
    /// </summary>
    private sealed class NodeState
    {
        public long NextDueTicks;
        public int Failures;
    }

    /// <summary>
    /// Orders nodes by platform key (ordinal), then by target item id, so nodes whose owners share
    /// both sit next to each other; ReadPassAsync resolves a driver again only when the owner
    /// reference changes, so this grouping keeps those lookups few.
    /// </summary>
    private sealed class NodeOrder : IComparer<ICommissioningValueNode>
    {
        public static readonly NodeOrder Instance = new NodeOrder();

        public int Compare(ICommissioningValueNode? x, ICommissioningValueNode? y)
        {
            var platformCompare = string.CompareOrdinal(x.Owner.Platform.Key, y.Owner.Platform.Key);
            if (platformCompare != 0)
                return platformCompare;

            return x.Owner.Target.ItemId.CompareTo(y.Owner.Target.ItemId);
        }
    }

    /// <summary>
    /// Outer connection loop: each iteration either connects and runs PumpAsync until it throws, or
    /// waits out a backoff delay. The loop ends only on cancellation.
    /// </summary>
    private async Task RunAsync(CancellationToken token)
    {
        var backoff = new ConnectBackoff(TimeSpan.FromSeconds(1), MaxBackoff);

        while (!token.IsCancellationRequested)
        {
            try
            {
                if (m_Client is null)
                {
                    (m_Client, m_SlaveAddress) = await ClientHelpers
                                                       .CreateClientAndLoginAsync(Controller, token)
                                                       .ConfigureAwait(false);

                    // Drivers created under an earlier client still hold that client's transport,
                    // so each is pointed at the new one.
                    foreach (var driver in m_Drivers.Values)
                        driver.AttachTransport(m_Client, m_SlaveAddress);
                }

                // A new connection starts with an empty schedule, so every node is read on the
                // first pass.
                m_States.Clear();
                m_NextWakeTicks = 0;

                SetState(m_PauseRequested ? CommunicationState.Paused : CommunicationState.Active);
                // The backoff resets only after a successful login, so repeated connect failures
                // keep doubling the delay.
                backoff.Reset();

                await PumpAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                // Login, slave address and password errors clear the statistics, so the overlay
                // falls back to the default icon; other errors post whatever statistics are still
                // held.
                if (ex is SscpErrorException
                         {
                             ErrorCode:
                             ErrorCodes.InvalidLogin
                             or ErrorCodes.InvalidSlaveAddress
                             or ErrorCodes.InvalidPassword
                         })
                {
                    m_Statistics = null;
                }
                SetState(CommunicationState.Disconnected);
                // The overlay is updated on the UI context, not on this pool thread.
                GlobalContext.UIContext.Post(obj => UpdateSessionStatus(obj as PlcStatistics), m_Statistics);

                try
                {
                    // Start connecting fresh from scratch.
                    DisconnectAndCloseClientSafe();

                    // Cancellation during this wait ends the loop through the catch below.
                    await Task.Delay(backoff.Next(), token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Each iteration is one pass: statistics, then writes, then reads, then publish, then a sleep
    /// until the next read is due or a Wake arrives. Any exception that is not recorded as a
    /// per-node failure leaves this method and makes RunAsync reconnect.
    /// </summary>
    private async Task PumpAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            token.ThrowIfCancellationRequested();

            // When paused.
            if (m_PauseRequested)
            {
                SetState(CommunicationState.Paused);
                ReadPlcStatistics(token);

                await IdleAsync(PausedIdle, token).ConfigureAwait(false);
                continue;
            }

            // On return from pause every node is made due at once and its failure count reset, so
            // values refresh at once instead of following old schedules.
            if (m_CommunicationState != CommunicationState.Active)
            {
                MarkAllDue();
                SetState(CommunicationState.Active);
            }

            ReadPlcStatistics(token);

            // Snapshot of the array published by Rebuild; Attach or Detach calls made during the
            // pass take effect on the next pass.
            var nodes = Volatile.Read(ref m_Active);
            var batch = new UpdateBatch();

            try
            {
                // Writes go first, so an SscpErrorException from a write skips the read pass
                // entirely.
                await WritePassAsync(nodes, batch, token).ConfigureAwait(false);
                await ReadPassAsync(nodes, batch, token).ConfigureAwait(false);
            }
            finally
            {
                // Partial results are published even when a pass throws, so failures recorded
                // before the exception still reach the nodes; on cancellation nothing is
                // published.
                if (!token.IsCancellationRequested)
                    Publish(batch);
            }

            // Sleep equals the next due time minus now, clamped to 1 ms through 1 s. For example,
            // due in 40 ms gives 40 ms, due 5 ms ago gives 1 ms, and nothing due for 3 s gives 1
            // s.
            var wait = TimeSpan.FromTicks(Math.Min(Math.Max(m_NextWakeTicks - DateTime.UtcNow.Ticks,
                    MinIdle.Ticks),
                MaxIdle.Ticks));

            await IdleAsync(wait, token).ConfigureAwait(false);
        }
    }

    private Task IdleAsync(TimeSpan span, CancellationToken token)
    {
        // A Wake release ends the wait early; the bool result is dropped, so a timeout and a wake
        // both just start the next pass.
        return span > TimeSpan.Zero ? m_Wake.WaitAsync(span, token) : Task.CompletedTask;
    }

    private void SetState(CommunicationState state)
    {
        if (m_CommunicationState == state)
            return;

        m_CommunicationState = state;
    }

    private void MarkAllDue()
    {
        var now = DateTime.UtcNow.Ticks;
        foreach (var state in m_States.Values)
        {
            state.NextDueTicks = now;
            state.Failures = 0;
        }

        // Makes the next computed sleep the minimum.
        m_NextWakeTicks = now;
    }

    private void ReadPlcStatistics(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();

        try
        {
            // A synchronous call on the loop thread; m_Client is set here because PumpAsync runs
            // only after a connect.
            m_Client.GetPlcStatistics(m_SlaveAddress, out PlcStatistics statistics);

            // Update session statistics and overlay icon.
            m_Statistics = statistics;

            GlobalContext.UIContext.Post(obj =>
            {
                var statistics = (PlcStatistics)obj;

                UpdateSessionStatus(statistics);
            }, statistics);
        }
        catch (Exception)
        {
            m_Statistics = null;
            throw; // Breaks down connection
        }
    }

    /// <summary>
    /// None means no read was attempted for the node in that batch, which lets MergeFrom keep an
    /// older outcome.
    /// </summary>
    internal enum ReadOutcome : byte
    {
        None,
        Ok,
        Failed
    }

    /// <summary>
    /// A written segment paired with the ValueToWrite it held when the write began; ApplyPending
    /// compares the snapshot with the current value to detect edits made in between.
    /// </summary>
    internal struct WrittenSegment
    {
        public ICommunicationValueSegment Segment;
        public Value? ValueSnapshot;
    }

    /// <summary>
    /// Result for one node across one or more passes: the latest read value, the read and write
    /// outcomes, and the written segments.
    /// </summary>
    internal sealed class UpdateEntry
    {
        public ICommissioningValueNode Node = null!;
        public bool HasValue;
        public Value Value;
        public ReadOutcome Read;
        public Exception? ReadError;
        public bool WriteFailed;
        public Exception? WriteError;
        public List<WrittenSegment>? Written;

        /// <summary>
        /// A failure in either direction sets the node's comm-error flag in ApplyPending.
        /// </summary>
        public bool Failed => WriteFailed || Read == ReadOutcome.Failed;

        /// <summary>
        /// Folds a later entry into this one: a new value replaces the old one, a write failure
        /// stays once set, and a read outcome replaces the old one only if the newer entry
        /// attempted a read.
        /// </summary>
        public void MergeFrom(UpdateEntry newer)
        {
            if (newer.HasValue)
            {
                HasValue = true;
                Value = newer.Value;
            }

            MergeWritten(newer.Written);

            if (newer.WriteFailed)
            {
                WriteFailed = true;
                WriteError = newer.WriteError;
            }

            if (newer.Read != ReadOutcome.None)
            {
                Read = newer.Read;
                ReadError = newer.ReadError;
            }
        }

        /// <summary>
        /// The newer list is adopted as it is when none exists yet; otherwise segments are matched
        /// by reference, a match takes the newer snapshot, and the rest are appended.
        /// </summary>
        public void MergeWritten(List<WrittenSegment>? newer)
        {
            if (newer is null || newer.Count == 0)
                return;

            if (Written is null)
            {
                Written = newer;
                return;
            }

            foreach (var write in newer)
            {
                int index = IndexOfSegment(write.Segment);

                if (index >= 0)
                {
                    Written[index] = write;
                }
                else
                {
                    Written.Add(write);
                }
            }
        }

        private int IndexOfSegment(ICommunicationValueSegment segment)
        {
            for (int i = 0; i < Written!.Count; i++)
            {
                if (ReferenceEquals(Written[i].Segment, segment))
                    return i;
            }

            return -1;
        }
    }

    /// <summary>
    /// Collects the results of a pass keyed by node, with one entry per node however many writes
    /// and reads touch it.
    /// </summary>
    internal sealed class UpdateBatch
    {
        private readonly Dictionary<ICommissioningValueNode, UpdateEntry> m_Entries = [];

        public bool IsEmpty => m_Entries.Count == 0;

        public IEnumerable<UpdateEntry> Entries => m_Entries.Values;

        public UpdateEntry GetOrAdd(ICommissioningValueNode node)
        {
            if (!m_Entries.TryGetValue(node, out var entry))
            {
                entry = new UpdateEntry { Node = node };
                m_Entries[node] = entry;
            }

            return entry;
        }

        public void AddRead(ICommissioningValueNode node, Value value)
        {
            var entry = GetOrAdd(node);
            entry.HasValue = true;
            entry.Value = value;
            entry.Read = ReadOutcome.Ok;
            entry.ReadError = null;
        }

        public void AddReadFailure(ICommissioningValueNode node, Exception error)
        {
            var entry = GetOrAdd(node);
            entry.Read = ReadOutcome.Failed;
            entry.ReadError = error;
            entry.HasValue = false;
        }

        public void AddWritten(ICommissioningValueNode node, List<WrittenSegment> written)
        {
            GetOrAdd(node).MergeWritten(written);
        }

        public void AddWriteFailure(ICommissioningValueNode node, Exception error)
        {
            var entry = GetOrAdd(node);
            entry.WriteFailed = true;
            entry.WriteError = error;
        }

        /// <summary>
        /// Entries for nodes not yet present are taken over as objects, not copied, so later merges
        /// into this batch modify them.
        /// </summary>
        public void MergeFrom(UpdateBatch newer)
        {
            foreach (var pair in newer.m_Entries)
            {
                if (m_Entries.TryGetValue(pair.Key, out var existing))
                    existing.MergeFrom(pair.Value);
                else
                    m_Entries[pair.Key] = pair.Value;
            }
        }

        public void Clear()
        {
            m_Entries.Clear();
        }
    }

    /// <summary>
    /// Merges with the batch waiting for the UI: if one is pending, this batch is merged into it
    /// and no second post is made; otherwise it becomes the pending batch and a single ApplyPending
    /// is posted, outside the lock.
    /// </summary>
    private void Publish(UpdateBatch batch)
    {
        if (batch.IsEmpty)
            return;

        lock (m_PendingSync)
        {
            if (m_Pending is not null)
            {
                m_Pending.MergeFrom(batch);
                return;
            }

            m_Pending = batch;
        }

        // The static lambda gets the session as state instead of capturing it.
        GlobalContext.UIContext.Post(static _ => ((HmiCommissioningSession)_).ApplyPending(), this);
    }

    /// <summary>
    /// Runs on the UI context. Taking and clearing m_Pending under the lock means batches published
    /// after this start a new pending batch and a new post.
    /// </summary>
    private void ApplyPending()
    {
        UpdateBatch? batch;
        lock (m_PendingSync)
        {
            batch = m_Pending;
            m_Pending = null;
        }

        if (batch is null)
            return;

        foreach (var entry in batch.Entries)
        {
            if (entry.HasValue)
                entry.Node.RootSegment.SetValue(entry.Value);

            if (entry.Written is not null)
            {
                foreach (var write in entry.Written)
                {
                    var segment = write.Segment;

                    var valueSnapshot = write.ValueSnapshot;
                    // A segment is cleared only if its ValueToWrite still equals the value that
                    // was written, or if the snapshot was null; a value entered during the write
                    // differs from the snapshot and stays queued for the next pass.
                    if (valueSnapshot is null || valueSnapshot.Equals(segment.ValueToWrite))
                    {
                        // No new value: remove.
                        segment.ValueToWrite = null;
                    }
                }
            }

            // Only a successful read clears the comm-error flag; an entry with only a successful
            // write leaves the flag as it was.
            if (entry.Failed)
                entry.Node.Status |= StatusFlags.IsCommError;
            else if (entry.Read == ReadOutcome.Ok)
                entry.Node.Status &= ~StatusFlags.IsCommError;
        }
    }

    private void UpdateSessionStatus(PlcStatistics? statistics = null)
    {
        // Nothing changes unless HMI commissioning is the current editing mode. Null statistics,
        // from a failed read or a disconnect, select the default icon, and Idle shares an icon
        // with CommunicationOnly.
        if (!EditingModes.HmiCommissioning.IsCurrent())
            return;

        switch (statistics?.RunMode)
        {
            case RunMode.FullRun:
                ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate(
                    "pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Running_16_Enabled.png"));
                break;
            case RunMode.EvaluationOnly:
                ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate(
                    "pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Evaluation_16_Enabled.png"));
                break;
            case RunMode.CommunicationOnly:
            case RunMode.Idle:
                ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate(
                    "pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_CommunicationOnly_16_Enabled.png"));
                break;
            case RunMode.Commissioning:
                ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate(
                    "pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Commissioning_16_Enabled.png"));
                break;
            default:
                ItemProperties.OverlayIconProperty.Set(Controller, BitmapCache.GetCreate(
                    "pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Unknown_16_Enabled.png"));
                break;
        }
    }

    /// <summary>
    /// For each node with values pending, takes snapshots of the queued segments, writes through
    /// the node's driver and records the outcome. An SscpErrorException is recorded and rethrown,
    /// ending the pass and the connection; other errors are recorded and the loop moves on to the
    /// next node.
    /// </summary>
    private async Task WritePassAsync(ICommissioningValueNode[] nodes,
        UpdateBatch batch,
        CancellationToken token)
    {
        foreach (var node in nodes)
        {
            token.ThrowIfCancellationRequested();

            Value? value = null;
            var written = new List<ICommunicationValueSegment>();
            // Nodes with nothing queued are skipped; written receives the segments the value came
            // from.
            if (!node.TryGetValueToWrite(out value, written))
                continue;

            var taken = new List<WrittenSegment>(written.Count);
            // Snapshots are taken before the awaited write, so ApplyPending can tell apart edits
            // made while the write runs.
            foreach (var segment in written)
                taken.Add(new WrittenSegment { Segment = segment, ValueSnapshot = segment.ValueToWrite });

            try
            {
                await ResolveDriver(node).WriteAsync(node, value, token).ConfigureAwait(false);
                batch.AddWritten(node, taken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (SscpErrorException error)
            {
                batch.AddWriteFailure(node, error);

                // A rejected write is fatal.
                throw;
            }
            catch (Exception error)
            {
                batch.AddWriteFailure(node, error);
            }
        }
    }

    /// <summary>
    /// Reads only nodes whose schedule is due, reschedules each node it reads, and records the
    /// earliest next due time for the pump's sleep.
    /// </summary>
    private async Task ReadPassAsync(ICommissioningValueNode[] nodes,
        UpdateBatch batch,
        CancellationToken token)
    {
        var now = DateTime.UtcNow.Ticks;
        var earliestDue = long.MaxValue;

        ICommissioningValueStore? store = null;
        ICommissioningDriver driver = null!;

        foreach (var node in nodes)
        {
            token.ThrowIfCancellationRequested();

            // A node seen for the first time is due now.
            var state = m_States.GetCreate(node, () => new NodeState
            {
                NextDueTicks = now
            });

            if (state.NextDueTicks > now)
            {
                if (state.NextDueTicks < earliestDue)
                    earliestDue = state.NextDueTicks;
                continue;
            }

            bool succeeded;
            try
            {
                // Nodes arrive sorted (see NodeOrder), so the driver is looked up again only when
                // the owner changes between consecutive nodes.
                if (!ReferenceEquals(node.Owner, store))
                {
                    driver = ResolveDriver(node);
                    store = node.Owner;
                }

                // Real read.
                var value = await driver.ReadAsync(node, token).ConfigureAwait(false);
                batch.AddRead(node, value);
                succeeded = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (SscpErrorException error)
            {
                batch.AddReadFailure(node, error);
                throw;
            }
            catch (Exception error)
            {
                batch.AddReadFailure(node, error);
                succeeded = false;
            }

            state.Failures = succeeded ? 0 : state.Failures + 1;

            // The next due time is the previous due time plus the period, plus backoff after
            // failures. A node due at t that succeeds is next due at t + 100 ms; after its third
            // failure in a row it waits 100 ms + 8 s. If the previous due time is so old that the
            // sum is not after now, the node is set to one tick after now, so it is read on the
            // next pass.
            var due = PeriodOf(node).Ticks + (succeeded ? 0 : BackoffTicks(state.Failures));
            state.NextDueTicks = Math.Max(now + 1, state.NextDueTicks + due);

            if (state.NextDueTicks < earliestDue)
                earliestDue = state.NextDueTicks;
        }

        // With no nodes at all, the pump sleeps for the maximum idle time.
        m_NextWakeTicks = earliestDue == long.MaxValue ? now + MaxIdle.Ticks : earliestDue;

        PruneStates(nodes);
    }

    /// <summary>
    /// One driver per platform key; a driver is attached to the current client when it is first
    /// created. This method is only called from the write and read passes, which run while
    /// connected.
    /// </summary>
    private ICommissioningDriver ResolveDriver(ICommissioningValueNode node)
    {
        var key = node.Owner.Platform.Key;

        return m_Drivers.GetCreate(key, () =>
        {
            var driver = HmiCommissioningManager.Instance.CreateDriver(node.Owner.Platform);
            driver.AttachTransport(m_Client!, m_SlaveAddress);

            return driver;
        });
    }

    /// <summary>
    /// Returns 2^failures seconds, capped at 30 s: 1 gives 2 s, 2 gives 4 s, 4 gives 16 s, and 5 or
    /// more give 30 s. Zero or negative input gives no delay.
    /// </summary>
    private static long BackoffTicks(int failures)
    {
        if (failures <= 0)
            return 0;

        var d = TimeSpan.FromSeconds(Math.Pow(2, Math.Min(failures, 10)));
        return (d > MaxBackoff ? MaxBackoff : d).Ticks;
    }

    private static TimeSpan PeriodOf(ICommissioningValueNode node)
    {
        return DefaultPeriod;
    }

    /// <summary>
    /// Removes schedules of nodes that are no longer active, but only once the table exceeds
    /// max(16, twice the node count). For example, with 20 active nodes pruning starts above 40
    /// entries, so the usual case returns without building a set.
    /// </summary>
    private void PruneStates(ICommissioningValueNode[] nodes)
    {
        if (m_States.Count <= Math.Max(16, nodes.Length * 2))
            return;

        var live = new HashSet<ICommissioningValueNode>(nodes);
        var stale = new List<ICommissioningValueNode>();
        foreach (var key in m_States.Keys)
        {
            if (!live.Contains(key))
                stale.Add(key);
        }

        foreach (var node in stale)
            m_States.Remove(node);
    }

    private void DisconnectAndCloseClientSafe()
    {
        // The field is cleared before closing, so the loop sees no client and reconnects even if
        // Disconnect or Close throws.
        var client = m_Client;
        m_Client = null;
        if (client is null)
            return;

        try
        {
            client.Disconnect();
            client.Close();
        }
        catch (Exception)
        {
            // Swallow exceptions just in case.
        }
    }

    /// <summary>
    /// Registers the session on the controller before starting it and rejects a controller that
    /// already has one. restore is only stored, as ModeToRestore.
    /// </summary>
    public static void Open(Item controller, RunMode? restore = null)
    {
        if (ControllerPropertiesHmiCommissioning.HmiCommissioningSession.Get(controller) != null)
            throw new ApplicationException(controller.GetName() + " already has a session.");

        var session = new HmiCommissioningSession(controller, restore);
        ControllerPropertiesHmiCommissioning.HmiCommissioningSession.Set(controller, session);
        session.Open();
    }

    private HmiCommissioningSession(Item controller, RunMode? toRestore = null)
    {
        Controller = controller;
        ModeToRestore = toRestore;

        m_CommunicationState = CommunicationState.Paused;
    }

    public Item Controller { get; }

    public RunMode? ModeToRestore { get; }

    private readonly Dictionary<ICommissioningSessionSource, HashSet<ICommissioningValueNode>>
        m_NodesBySource = new();

    // The session's merged root node list, recomputed on every attach/detach/define-change.
    private ICommissioningValueNode[] m_Active = [];

    /// <summary>
    /// Replaces the source's node set with the root nodes of the models it references now, then
    /// republishes the merged list. Models for which the store yields no node are left out.
    /// </summary>
    public void Attach(ICommissioningSessionSource source)
    {
        if (source is null)
            throw new ArgumentNullException(nameof(source));

        var owned = new HashSet<ICommissioningValueNode>();
        var context = source.GetSourceContext();
        var store = HmiCommissioningManager.Instance.GetValueStore(context.Target, context.Platform);

        foreach (var model in context.ReferencedModels)
        {
            if (store.TryGetCreateRootValueNode(model, out var node))
                owned.Add(node);
        }

        m_NodesBySource[source] = owned;
        Rebuild();
    }

    public void Detach(ICommissioningSessionSource source)
    {
        // A null or unknown source is ignored.
        if (source is null)
            return;

        if (m_NodesBySource.Remove(source))
            Rebuild();
    }

    /// <summary>
    /// Reloads the nodes of an attached source; a source that is not attached is not attached by
    /// this call.
    /// </summary>
    public void Invalidate(ICommissioningSessionSource source)
    {
        if (source is not null && m_NodesBySource.ContainsKey(source))
            Attach(source);
    }

    /// <summary>
    /// The union keeps a node shared by several sources only once, so it is polled once per pass.
    /// </summary>
    private void Rebuild()
    {
        var merged = new HashSet<ICommissioningValueNode>();
        foreach (var nodes in m_NodesBySource.Values)
            merged.UnionWith(nodes);

        var active = merged.ToArray();
        Array.Sort(active, NodeOrder.Instance);

        // Publish the snapshot for the pump. 
        Volatile.Write(ref m_Active, active);
        Wake();
    }

    /// <summary>
    /// Ends the loop's current idle wait, or the next one if the loop is not waiting.
    /// </summary>
    public void Wake()
    {
        try
        {
            m_Wake.Release();
        }
        catch (SemaphoreFullException)
        {
            // Already notified the pump, which takes the flag on its next pass.
        }
        catch (ObjectDisposedException)
        {
            // The session has closed; there is no pump left to notify.
        }
    }
}
