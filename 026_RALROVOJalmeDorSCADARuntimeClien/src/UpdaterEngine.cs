/*
 * Runs the client-side update cycle for one channel's driver, using two background threads that
 * share a read queue, a write queue and a priority list. The update thread loops in Execute: it
 * first drains pending writes, then reads one item, and on every second pass that item can come
 * from the priority list. The filling thread loops in ExecuteFilling: it re-queues items whose
 * update period has elapsed and recomputes the channel's communication-error flag, then waits for
 * the next cycle either at a shared arbiter or on this engine's own pair of events. Value-set
 * notifications from the variables fill the write queue and drop items that were read elsewhere,
 * while driver communication errors back off the failing item and its topic siblings with growing
 * penalties. StartUpdating must run before StopUpdating, and channel traffic can be logged to a
 * rotating set of port-monitor files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using VariableAccess = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess;
using VariableQualityFlags = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueQuality;

namespace RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater
{
	/// <summary>
	/// This class constitutes the core of the driver updater engine.
	/// </summary>
	public class UpdaterEngine
	{
		/// <summary>
		/// Minimum spacing between two recomputations of the channel communication-error flag in
		/// ExecuteFilling.
		/// </summary>
		private readonly TimeSpan m_NextCommErrorCheckInterval = TimeSpan.FromSeconds(2);
		/// <summary>
		/// UTC time after which the filling thread recomputes the error flag; StartUpdating sets it
		/// to MinValue so the first pass always does it.
		/// </summary>
		private DateTime m_NextCommErrorCheck;

		/// <summary>
		/// Volatile because both worker threads read it, while StartUpdating and StopUpdating write
		/// it from the caller's thread.
		/// </summary>
		private volatile bool m_running;

        private VariablesStorage m_var_storage;
        /// <summary>
        /// Resolved in the constructor from the storage entry keyed by the channel's InstanceGUID;
        /// stays null when that entry is missing or is not a BoolVariable, and then no error flag
        /// is maintained.
        /// </summary>
        private BoolVariable m_channel_error_variable;

		private UpdaterItemsList m_items_to_update;
		private Thread m_update_thread;
        private Thread m_filling_thread;
        private IClientUpdatesDriver m_update_driver;
        /// <summary>
        /// Maps a CommVariable GUID to its UpdaterItem; filled in StartUpdating and used by the
        /// value-set handler and SetHwPriorityUpdate to find items by GUID.
        /// </summary>
        private Hashtable m_variable_guid_to_item_mapping;
        /// <summary>
        /// Read queue, consumed from its head by ReadItem and refilled by ExecuteFilling,
        /// WriteItems, SetHwPriorityUpdate and the value-set handler.
        /// </summary>
        private UpdateQueue m_update_queue;
        /// <summary>
        /// Filled by CommVariable_OnValueSet when a write is requested and drained by WriteItems on
        /// the update thread.
        /// </summary>
        private UpdateQueue m_write_queue;
        /// <summary>
        /// Cap on writes per WriteItems call; -1 removes the cap and 0 disables writing.
        /// </summary>
        private int m_MaxWriteVariables;
        /// <summary>
        /// Created only when the arbiter refuses registration; while it is null the filling thread
        /// synchronizes through the arbiter instead.
        /// </summary>
        internal AutoResetEvent mCycleExecutedEvent;
        /// <summary>
        /// The filling thread waits on this before its first pass, and after every pass when
        /// mCycleExecutedEvent exists; StopUpdating sets it so a waiting thread can leave.
        /// </summary>
        internal AutoResetEvent mReleaseToNextCycleEvent;
        /// <summary>
        /// Round-robin list of priority reads, each with an expiry time; guarded by
        /// m_PriorityListLock.
        /// </summary>
        private List<PriorityUpdateItem> m_PriorityList = new List<PriorityUpdateItem>();
        private object m_PriorityListLock = new object();

        // For port monitor log file handling
        private const Int32 m_LogPortMonitorFilesCount = 6;
        /// <summary>
        /// Timestamp prefix set in StartUpdating; OpenLogFile combines it with the channel name and
        /// the file index.
        /// </summary>
        private string m_LogPortMonitorFileName = "";
        private System.IO.StreamWriter m_Stream;
        /// <summary>
        /// Current log file index, rotating from 0 to m_LogPortMonitorFilesCount - 1.
        /// </summary>
        private Int32 m_StreamIndex;

        /// <summary>
        /// Drained ahead of each new record while logging is active.
        /// </summary>
        private Queue m_LogBuffer = new Queue();
        private object m_LogOutputLock = new object();

        /// <summary>
        /// Mirror of the LogPortMonitor variable, updated by logPortMonitor_OnVariableValueChanged;
        /// it gates file logging.
        /// </summary>
        private bool m_LogPortMonitorActive;


		private bool Running
		{
			get { return m_running; }
			set { m_running = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="items_to_update">List of variables awaiting update.</param>
        /// <param name="update_driver">Driver responsible for updating the variable items.</param>
		public UpdaterEngine(UpdaterItemsList items_to_update, 
							 IClientUpdatesDriver update_driver,
                             VariablesStorage var_storage,
                             Int32 maxWriteVariables)
		{
			// Stays false until StartUpdating, so neither loop runs before then.
			Running = false;

			m_items_to_update = items_to_update;
            m_update_driver = update_driver;
            m_var_storage = var_storage;
            if (update_driver != null)
            {
                // When a driver is given, its channel's InstanceGUID is looked up in the storage;
                // a BoolVariable found there becomes the channel error flag.
                VariableItem varItem = m_var_storage[update_driver.AssociatedChannel.InstanceGUID];

                if (varItem != null)
                {
                    m_channel_error_variable = varItem.EngineVariable as BoolVariable;
                }

            }
			mCycleExecutedEvent = null;
            mReleaseToNextCycleEvent = null;
			m_variable_guid_to_item_mapping = new Hashtable();
			// The read queue is sized to the item count because every item can be queued at once,
			// as StartUpdating does; the write queue starts at 16.
			m_update_queue  = new UpdateQueue(m_items_to_update.Count);
            m_write_queue = new UpdateQueue(16);
            m_MaxWriteVariables = maxWriteVariables;
		}

		/// <summary>
		/// Removing a freshly built delegate works because delegate equality compares target and
		/// method.
		/// </summary>
		private void UnregisterDelegates()
		{
			foreach (UpdaterItem item in m_items_to_update)
			{
				item.CommVariable.OnValueSet -= new ValueSetDelegate(CommVariable_OnValueSet);
			}
		}

		/// <summary>
		/// Writes the pending values, at most m_MaxWriteVariables per call
		/// (all of them when it is -1). Each write is synchronous and can
		/// take time, so limiting the writes per call keeps reads going.
		/// </summary>
		private void WriteItems()
		{
            // Example: with 3, the post-decrement lets writesToLaunch pass as 3, 2 and 1, then
            // fails at 0, so three writes are done; the decrement only happens once the queue is
            // non-empty and Running holds.
            Int32 writesToLaunch = m_MaxWriteVariables;
            Boolean infiniteWrites = (m_MaxWriteVariables == -1);

            while ((m_write_queue.Count > 0) && Running && ((writesToLaunch-- > 0 && !infiniteWrites) || infiniteWrites))
            {
                // The item is taken off the write queue before the write, so if WriteItem throws,
                // the pending write is dropped and Execute's catch resumes the loop.
                UpdaterItem item = m_write_queue[0];
                m_write_queue.RemoveFromPosition(0);

                // The driver's return value decides whether the item must be read back after the
                // write.
                Boolean readAfterWrite = m_update_driver.WriteItem(item);
                item.CommVariable.SetLastWrites();
                item.CommVariable.LaunchVariableWrittenEvent();

                if (readAfterWrite)
                {
                    // When reads are blocked for the item or globally, the last value is copied
                    // into the Read slot as good and now, and the item goes to the queue head, so
                    // the next ReadItem removes it as blocked and raises its read event.
                    if (
                        ((item.CommVariable.CommunicationBlock & CommunicationBlockStatus.Read) == 
                        CommunicationBlockStatus.Read) || 
                        ((GetGlobalCommunicationBlockStatus() & CommunicationBlockStatus.Read) == 
                        CommunicationBlockStatus.Read)
                       )
                    {
                        RuntimeValueAttributes attr;
                        Object value = item.CommVariable.GetValue(ValueSelection.Last, out attr, ValueTransformation.None);
                        if (value != null)
                        {
                            item.CommVariable.SetValue(ValueSelection.Read, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                        }
                        m_update_queue.InsertAtPosition(0, item);
                    }
                    else
                    {
                        // Without read blocking, the item is appended for a normal read-back at
                        // its turn.
                        m_update_queue.AddToEnd(item, false);
                    }

                }
                else
                {
                    m_update_queue.AddToEnd(item, false);
                }

            }
  		}

		/// <summary>
		/// Handles at most one item per call, and only when the read queue is non-empty, so the
		/// priority list is not served while that queue is empty; it sleeps 10 ms whether or not
		/// anything was read.
		/// </summary>
		private void ReadItem(Boolean readFromPriority)
		{
			if (m_update_queue.Count > 0 && Running)
			{
                // A successful UpdateItem does not dequeue the item here; it leaves the queue only
                // through RemoveItem in CommVariable_OnValueSet, SetPenalties or the blocked and
                // failure branches below.
                UpdaterItem item = m_update_queue[0];

                // These port-monitor traces go out only while the channel's PortMonitorActive is
                // set, and they are logged like channel traffic.
                if (m_update_driver.AssociatedChannel != null && m_update_driver.AssociatedChannel.PortMonitorActive)
                {
                    m_update_driver.AssociatedChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        "\n\n*** UpdaterEngine *** ReadItem(" + m_PriorityList.Count + "," + readFromPriority + ") ***\n"));
                }

                lock (m_PriorityListLock)
                {
                    // The priority list is consulted only on the alternate calls where
                    // readFromPriority is true, so priority reads take at most every second pass
                    // of Execute.
                    if (m_PriorityList.Count > 0)
                    {
                        if (readFromPriority)
                        {
                            item = m_PriorityList[0].Item;
                            if (m_update_driver.AssociatedChannel != null && m_update_driver.AssociatedChannel.PortMonitorActive)
                            {
                                m_update_driver.AssociatedChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                    "*** UpdaterEngine *** Priority '" + item.CommVariable.Name + "' ***\n"));
                            }
                            // Rotates the head to the tail: a list [A, B, C] reads A and becomes
                            // [B, C, A], so entries take turns.
                            m_PriorityList.Add(m_PriorityList[0]);
                            m_PriorityList.RemoveAt(0);

                            // expire old entries
                            for (Int32 i = 0; i < m_PriorityList.Count; )
                            {
                                // Entries past their expiry are removed; i advances only when
                                // nothing was removed, because RemoveAt shifts the following
                                // entries down. The comparison uses local time, as
                                // SetHwPriorityUpdate does when it sets ExpireTime.
                                if (m_PriorityList[i].ExpireTime < DateTime.Now)
                                {
                                    if (m_update_driver.AssociatedChannel != null && m_update_driver.AssociatedChannel.PortMonitorActive)
                                    {
                                        m_update_driver.AssociatedChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                            "*** UpdaterEngine *** Expired '" + m_PriorityList[i].Item.CommVariable.Name + "' ***\n"));
                                    }
                                    m_PriorityList.RemoveAt(i);
                                }
                                else
                                {
                                    ++i;
                                }
                            }
                        }
                    }
                }

				// The driver is asked to read only when the Read block bit is clear both on the
				// item and globally.
				if (((item.CommVariable.CommunicationBlock & CommunicationBlockStatus.Read) == 0) &&
					 ((GetGlobalCommunicationBlockStatus() & CommunicationBlockStatus.Read) == 0))
				{
                    try
                    {
                        m_update_driver.UpdateItem(item);
                    }
                    catch
                    {
                        // After a driver failure, the item is dropped from the read queue so it is
                        // not retried at once, and the exception is rethrown to Execute; the
                        // filling thread can queue the item again later.
                        m_update_queue.RemoveItem(item);
                        throw;
                    }
				}
				else
				{
					// Remove item from queue, because it is blocked
					m_update_queue.RemoveItem(item);

                    // The read event is raised even though no read happened.
                    item.CommVariable.LaunchVariableReadEvent();
				}
			}
            // The fixed 10 ms pause paces the loop even when the queue is empty, so Execute does
            // not spin.
            Thread.Sleep(10);
		}

		/// <summary>
		/// Main execution method, where communications takes places.
		/// Items are treated one by one, and not as a group, because
		/// data returned by each item has no direct relation with data
		/// returned by the others.
		/// </summary>
		private void Execute()
		{
            // The finally block stops the driver whenever the loop ends, whether Running was
            // cleared or an exception escaped.
            try
            {
                try
                {
                    // The flag flips after every pass (false, true, false...), so every second
                    // ReadItem call may pick from the priority list.
                    Boolean priorityBoolean = false;
                    while (Running)
                    {
                        try
                        {

                            WriteItems();

                            ReadItem(priorityBoolean);

                            // Forzar one in two..
                            priorityBoolean = !priorityBoolean;
                        }
                        catch (Exception)
                        {
                            // An exception from a single pass is swallowed, followed by a short
                            // pause, and the loop continues.
                            Thread.Sleep(10);
                            
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                m_update_driver.StopDriver();
            }

		}

		/// <summary>
		/// The queue counts as low at 10% of the items with a floor of 20; for example, 500 items
		/// give 50, and 100 items give max(10, 20) = 20.
		/// </summary>
		private void ExecuteFilling()
		{
			// En segundos
			TimeSpan periodicSleep = TimeSpan.FromSeconds(10);

			// Calcula cuando se considera cola baja.
			// El 10% del total, y al menos 20..
			Int32 minPct = Math.Max((m_items_to_update.Count/10), 20);

            // Only a false-to-true change of this PriorityRefresh variable forces a full re-queue;
            // a change back to false just updates varValue.
            BoolVariable prioryUpdateBoolVar = GetChannelPriorityUpdateVariable();
            Boolean varValue = false;

            // Wait the first time
            mReleaseToNextCycleEvent.WaitOne();

			while (Running)
			{


                try
                {
                        Boolean updateNowForced = false;
                        if ((prioryUpdateBoolVar != null) && (prioryUpdateBoolVar.GetBoolValue() != varValue))
                        {
                            varValue = prioryUpdateBoolVar.GetBoolValue();
                            updateNowForced = varValue;
                        }

                        // UTC is used here because valueData.Time and PenaltyRestart are compared
                        // with it, and SetPenalties builds PenaltyRestart from UtcNow.
                        DateTime executionTime = DateTime.UtcNow;

                        // Solo se reencola si la cola interna es baja, pero si
                        // esta vez se pregunta por todos los valores, se actualiza
                        // el error de comunicacion del interfaz
                        Boolean lowQueue = (m_update_queue.Count <= (minPct) || updateNowForced || m_PriorityList.Count > 0);

                        // Ver actualizar proximo error de comunicaciones en cliente
                        Boolean updateChannelError = (m_NextCommErrorCheck < executionTime);

                        // Actualizamos el next asi otro hilo no entra con el mismo valor
                        if (updateChannelError)
                            m_NextCommErrorCheck = executionTime + m_NextCommErrorCheckInterval;

                        // When only the error check is due, the scan still runs to compute
                        // chanErrSts but queues nothing.
                        if (lowQueue || updateChannelError)
                        {
                            Boolean chanErrSts = false;

                            for (Int32 i = 0; i < m_items_to_update.Count; i++)
                            {
                                // Sleeps 50 ms at i = 0, 200, 400 and so on, so a pass over 1000
                                // items includes 250 ms of pauses.
                                if (i % 200 == 0)
                                {
                                    // Ceder CPU en la playa cada tanto..
                                    Thread.Sleep(50);
                                }

                                UpdaterItem item = m_items_to_update[i];

                                CommunicationVariable comm_var = item.CommVariable;

                                if (comm_var == null)
                                    continue;
                                // Read-blocked items, on the variable or globally, count neither
                                // toward the error flag nor toward re-queuing.
                                if (((comm_var.CommunicationBlock & CommunicationBlockStatus.Read) != 0) ||
                                    ((GetGlobalCommunicationBlockStatus() & CommunicationBlockStatus.Read) != 0))
                                    continue;


                                // Para error de comunicaciones
                                RuntimeValueAttributes valueData = comm_var.GetValueData(ValueSelection.Read);
                                // chanErrSts becomes true as soon as any scanned item's Read
                                // quality has all the BAD bits set.
                                chanErrSts |= (((UInt32)valueData.Quality & (UInt32)VariableQualityFlags.BAD) == (UInt32)VariableQualityFlags.BAD); 

                                
                                if (lowQueue)
                                {
                                    // Ahora re-encola de donde quedo
                                    Boolean updateByPrio = false;
                                    lock (m_PriorityListLock)
                                    {
                                        // Checked under m_PriorityListLock because the update
                                        // thread and SetHwPriorityUpdate change the list.
                                        updateByPrio = GuidExistsInPrioQueue(comm_var.GUID, false, 0);
                                    }


                                    // An item is queued when its last read is at least
                                    // UpdatePeriod old and any penalty has expired, or when the
                                    // refresh is forced, or when it is in the priority list; for
                                    // example, a read at 10:00:00 with a 5 s period is due at
                                    // 10:00:06.
                                    if (((valueData.Time + comm_var.UpdatePeriod <= executionTime) && item.PenaltyRestart < executionTime) ||
                                        updateNowForced || 
                                        updateByPrio)
                                    {
                                        m_update_queue.AddToEnd(item, false);
                                    }
                                }
                            }
                            // The flag is written and committed only when its value changes, so
                            // repeated passes cause no commits.
                            if (m_channel_error_variable != null)
                            {
                                Boolean currentValue = m_channel_error_variable.GetBoolValue();
                                if (currentValue != chanErrSts)
                                {
                                    Trace.WriteLine(String.Format("1Changing channel comm error to: {0} [{1}]",
                                        chanErrSts.ToString(), m_update_driver.AssociatedChannel.Name),
                                        "UpdaterEngine"
                                    );
                                    m_channel_error_variable.SetBoolValue(chanErrSts, ValueAttributes.NowAndGood);
                                    m_channel_error_variable.CommitValue(false, true);
                                }
                            }
                        }
                        // After the pass, the thread pauses 50 ms and then waits for the next
                        // cycle.
                        Thread.Sleep(50);

                        if (mCycleExecutedEvent == null)
                        {
                            // Arbitrated mode: the thread meets the other engines at the shared
                            // barrier, passing the 10 s periodic interval.
                            ClientUpdater.mFillingThreadArbiter.WaitForAllToComeToBarrierAndReleaseThem(periodicSleep);
                        }
                        else
                        {
                            // Standalone mode: the thread signals that its cycle is done and
                            // blocks until it is released; StopUpdating sets the release event so
                            // this wait ends.
                            mCycleExecutedEvent.Set();
                            mReleaseToNextCycleEvent.WaitOne();
                        }

                }
                catch
                {
                }


			}
		}

		/// <summary>
		/// Resolves the channel-dependent GUID stored under "PriorityRefresh" to its storage
		/// variable. Any failure returns null: a driver that is not an IDataUpdatingDriver, a
		/// missing key, or a missing entry. An entry of the wrong type also gives null through the
		/// as cast.
		/// </summary>
		private BoolVariable GetChannelPriorityUpdateVariable()
		{
            IDataUpdatingDriver drv = (m_update_driver as IDataUpdatingDriver);
            try
            {
                Guid prioryUpdateBoolVarGuid = (Guid)(drv.AssociatedChannel.ChannelDependentGuids["PriorityRefresh"]);
                VariableItem varItem = m_var_storage[prioryUpdateBoolVarGuid];
                return varItem.EngineVariable as BoolVariable;
            }
            catch
            {
            }
            return null;
		}
		/// <summary>
		/// Same lookup as GetChannelPriorityUpdateVariable, using the "LogPortMonitor" key.
		/// </summary>
		private BoolVariable GetChannelLogPortMonitorVariable()
		{
			IDataUpdatingDriver drv = (m_update_driver as IDataUpdatingDriver);
			try
			{
				Guid logPortMonitorVarGuid = (Guid)(drv.AssociatedChannel.ChannelDependentGuids["LogPortMonitor"]);
                VariableItem varItem = m_var_storage[logPortMonitorVarGuid];
				return varItem.EngineVariable as BoolVariable;
			}
			catch
			{
			}
			return null;
		}
		/// <summary>
		/// Same lookup, using the "LogPortMonitor.Format" key; the value selects how bytes are
		/// rendered in ConvertDataDescToString.
		/// </summary>
		private Int64Variable GetChannelLogPortMonitorFormatVariable()
		{
			IDataUpdatingDriver drv = (m_update_driver as IDataUpdatingDriver);
			try
			{
				Guid logPortMonitorFormatVarGuid = (Guid)(drv.AssociatedChannel.ChannelDependentGuids["LogPortMonitor.Format"]);
                VariableItem varItem = m_var_storage[logPortMonitorFormatVarGuid];
				return varItem.EngineVariable as Int64Variable;
			}
			catch
			{
			}
			return null;
		}
		/// <summary>
		/// Same lookup, using the "LogPortMonitor.CircularSize" key;
		/// AssociatedChannel_OnDataTransmitted reads the value as kilobytes for all log files
		/// together.
		/// </summary>
		private Int64Variable GetChannelLogPortMonitorCircSizeVariable()
		{
			IDataUpdatingDriver drv = (m_update_driver as IDataUpdatingDriver);
			try
			{
				Guid logPortCircSizeVarGuid = (Guid)(drv.AssociatedChannel.ChannelDependentGuids["LogPortMonitor.CircularSize"]);
                VariableItem varItem = m_var_storage[logPortCircSizeVarGuid];
				return varItem.EngineVariable as Int64Variable;
			}
			catch
			{
			}
			return null;
		}
        /// <summary>
        /// Reads the global block flags from the integer variable at COMM_BLOCK_GUID; any failure
        /// returns None, meaning no global block. The loops call it once per item, so a change
        /// takes effect mid-pass.
        /// </summary>
        private CommunicationBlockStatus GetGlobalCommunicationBlockStatus()
        {
            try
            {
                Guid commBlockVarGuid = VariablesStorage.COMM_BLOCK_GUID;
                VariableItem varItem = m_var_storage[commBlockVarGuid];
                Int64Variable genericIntVariable = varItem.EngineVariable as Int64Variable;

                return (CommunicationBlockStatus)(genericIntVariable.GetInt64Value());
            }
            catch
            {
            }
            return CommunicationBlockStatus.None;
        }

        /// <summary>
        /// Order matters here: handlers and the GUID map are set up before Running becomes true,
        /// and both events exist before the threads start, because ExecuteFilling waits on
        /// mReleaseToNextCycleEvent at once. Hashtable.Add throws on a duplicate GUID, so a second
        /// call without StopUpdating fails here.
        /// </summary>
        public void StartUpdating()
        {
            m_NextCommErrorCheck = DateTime.MinValue;

            foreach (UpdaterItem item in m_items_to_update)
            {
                // Register delegates
                item.CommVariable.OnValueSet += new ValueSetDelegate(CommVariable_OnValueSet);

                // Populate item guid to data item hash table
                m_variable_guid_to_item_mapping.Add(item.CommVariable.GUID, item);

                // Add to update queue, if not blocked
                if (((item.CommVariable.CommunicationBlock & CommunicationBlockStatus.Read) == 0) &&
                    ((GetGlobalCommunicationBlockStatus() & CommunicationBlockStatus.Read) == 0))
                {
                    // Unblocked items are queued at startup so every item gets an initial read.
                    m_update_queue.AddToEnd(item, true);
                }
            }

            m_update_driver.OnCommunicationError += new CommunicationErrorDelegate(m_update_driver_OnCommunicationError);
            Running = true;

            m_update_driver.RegisterData(m_items_to_update);


            // When the arbiter does not accept this engine, it gets its own cycle-done event, and
            // ExecuteFilling switches to the standalone wait.
            if (ClientUpdater.mFillingThreadArbiter.RegisterForArbitration(this) == false)
            {
                mCycleExecutedEvent = new AutoResetEvent(false);
            }
            mReleaseToNextCycleEvent = new AutoResetEvent(false);

            m_update_thread = new Thread(new ThreadStart(Execute));
            m_filling_thread = new Thread(new ThreadStart(ExecuteFilling));

            m_update_thread.IsBackground = true;
            m_update_thread.Name = "Update thread. Driver: " + m_update_driver.DriverDescription;

            m_filling_thread.IsBackground = true;
            m_filling_thread.Name = "Update filling thread. Driver: " + m_update_driver.DriverDescription;

            m_update_thread.Start();
            m_filling_thread.Start();

			// Para logear lo que sale y entra por
			// el puerto serie..
			// El logico falla... pero el nombre igual queda..
            {
                // The log file name prefix is a four-digit year followed by two-digit month, day,
                // hour and minute, taken from local time at start.
                DateTime now = DateTime.Now;
                m_StreamIndex = 0;
                m_LogPortMonitorFileName = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}",
                        now.Year, now.Month, now.Day, now.Hour, now.Minute);
            }
            // Every transmission on the channel reaches the port-monitor logger; the handler
            // itself ignores it unless logging is active.
            m_update_driver.AssociatedChannel.OnDataTransmitted += new DataTransmittedDelegate(AssociatedChannel_OnDataTransmitted);
            
            IVariable logPortMonitorVariable = GetChannelLogPortMonitorVariable();
            if (logPortMonitorVariable != null)
            {                
                // Logging follows later changes of this variable; m_LogPortMonitorActive stays
                // false until the first change event.
                logPortMonitorVariable.OnVariableValueChanged += new VariableValueChangedDelegate(logPortMonitor_OnVariableValueChanged);
            }
        }

		/// <summary>
		/// The order matters: Running is cleared and the release event set before joining, so a
		/// filling thread blocked on that event can exit. The events are closed only after both
		/// threads end, so no thread is still waiting on them.
		/// </summary>
		public void StopUpdating()
		{
            //Force to close log file (flush it before to close it..)
            if (m_Stream != null)
            {
                m_Stream.Close();
            }

              m_update_driver.AssociatedChannel.OnDataTransmitted -= new DataTransmittedDelegate(AssociatedChannel_OnDataTransmitted);

            // Detaches the same handler that StartUpdating attached.
            IVariable logPortMonitorVariable = GetChannelLogPortMonitorVariable();
            if (logPortMonitorVariable != null)
            {
                logPortMonitorVariable.OnVariableValueChanged -= new VariableValueChangedDelegate(logPortMonitor_OnVariableValueChanged);
            }

			Running = false;
            mReleaseToNextCycleEvent.Set();
            m_filling_thread.Join();
			m_update_thread.Join();

			m_filling_thread = null;
			m_update_thread = null;

            if (mCycleExecutedEvent != null)
                mCycleExecutedEvent.Close();

            if (mReleaseToNextCycleEvent != null)
                mReleaseToNextCycleEvent.Close();

			UnregisterDelegates();

            // The driver error handler is removed last, after the threads have ended.
            m_update_driver.OnCommunicationError -= new CommunicationErrorDelegate(m_update_driver_OnCommunicationError);
        }

		// Capture variables being read outside the usual OnExecute routine.
        private void CommVariable_OnValueSet(CommunicationVariable comm_variable, ValueSelection value_type)
        {
            // A null variable is ignored.
            if (comm_variable == null)
                return;

            // A Write selection is a request to send a value; any other selection means a value
            // arrived, possibly from a read outside ReadItem.
            if (value_type == ValueSelection.Write)
            {
                // No hay bloqueo, y hay permiso de escritura.
                if (((comm_variable.CommunicationBlock & CommunicationBlockStatus.Write) == CommunicationBlockStatus.Write) ||
                     ((GetGlobalCommunicationBlockStatus() & CommunicationBlockStatus.Write) == CommunicationBlockStatus.Write) ||
                     ((comm_variable.Access & VariableAccess.Write) != VariableAccess.Write))
                    return; // no hay acceso o bloqueo

                    // Una cola de writes asi en el hilo de write
                    // no hace falta cachear nada.
                UpdaterItem item = m_variable_guid_to_item_mapping[comm_variable.GUID] as UpdaterItem;
                // Reads are treated as blocked when either the item's or the global Read flag is
                // set.
                Boolean blockRead = ((item.CommVariable.CommunicationBlock & CommunicationBlockStatus.Read) == CommunicationBlockStatus.Read);
                blockRead |= ((GetGlobalCommunicationBlockStatus() & CommunicationBlockStatus.Read) == CommunicationBlockStatus.Read);
                		
                if (item != null)
                {
                    // Ergo si no es GOOD, esta INVALID, y 
                    // la escritura fracasaria. No es asi con READ.
                    if ((((UInt32)item.CommVariable.GetValueData(ValueSelection.Read).Quality & (UInt32)VariableQualityFlags.BAD) != (UInt32)VariableQualityFlags.BAD) || blockRead)
                    {
                        // Writes are performed later on the update thread by WriteItems, so this
                        // handler does not block on the driver.
                        m_write_queue.AddToEnd(item, false);
                    }
                }
            }
            else
            {
                UpdaterItem item = m_variable_guid_to_item_mapping[comm_variable.GUID] as UpdaterItem;
                if (item != null)
                {
					// Se quita de la cola; solo vuelve
					// al final si esta en la cola de prioridad.
                    Boolean updateByPrio = GuidExistsInPrioQueue(item.CommVariable.GUID, false, 0);
                	
                    // The fresh value makes a pending read unnecessary, so the item leaves the
                    // read queue; only priority items go back to the end.
                    m_update_queue.RemoveItem(item);
                    if (updateByPrio)
                    {
                        m_update_queue.AddToEnd(item, false);
                    }
                    
                    // A successful value clears any communication back-off that SetPenalties
                    // applied.
                    item.ResetPenalties();
                    item.CommVariable.LaunchVariableReadEvent();
                }
            }

        }

		/// <summary>
		/// Backs off a failing item: with no penalty yet, it gets MIN_PENALTY; otherwise the
		/// penalty is multiplied by PENALTY_GROWTH_RATE and capped at MAX_PENALTY. With a rate of
		/// 2, for example, 4 s becomes 8 s and then 16 s. The item leaves the read queue and, until
		/// PenaltyRestart, ExecuteFilling does not re-queue it for being due.
		/// </summary>
		private void SetPenalties(IDataUpdatingDriver driver, UpdaterItem variable_item)
		{
			if ((driver == null) || (variable_item == null))
				return;

            TimeSpan newPenalty = variable_item.PenaltyBase;
            if (newPenalty == UpdaterItem.NO_PENALTY)
            {
                newPenalty = UpdaterItem.MIN_PENALTY;
            }
            else
            {
                newPenalty = TimeSpan.FromSeconds(UpdaterItem.PENALTY_GROWTH_RATE * newPenalty.TotalSeconds);
            }
            if (newPenalty > UpdaterItem.MAX_PENALTY)
            {
                newPenalty = UpdaterItem.MAX_PENALTY;
            }

            // UTC matches the executionTime comparison in ExecuteFilling.
            DateTime penaltyRestart = DateTime.UtcNow + newPenalty;
			variable_item.SetPenalties(newPenalty, penaltyRestart, true);
            m_update_queue.RemoveItem(variable_item);

			// Items in the same topic get the same penalty and restart time and are also dropped
			// from the read queue; the failing item itself is skipped because it was already
			// handled above.
			UpdaterItem[] related_items = driver.GetRelatedItems(variable_item, ItemRelation.SameTopic);


            if (related_items != null)
            {
                foreach (UpdaterItem temp_item in related_items)
                {
                    if (object.ReferenceEquals(temp_item, variable_item) == false)
                    {
                        temp_item.SetPenalties(newPenalty, penaltyRestart, true);
                        m_update_queue.RemoveItem(temp_item);
                    }
                }
            }
		}

		/// <summary>
		/// Raised by the driver on a communication failure; both arguments are required before the
		/// penalty is applied.
		/// </summary>
		private void m_update_driver_OnCommunicationError(IDataUpdatingDriver driver, UpdaterItem variable_item)
		{
            if ((variable_item != null) && (driver != null))
            {
                SetPenalties(driver, variable_item);
            }
		}

		/// <summary>
		/// Opens the file named prefix_channel_index.txt in a portmonitor folder, which is relative
		/// to the working directory on Unix and next to the executing assembly elsewhere.
		/// StreamWriter(path) overwrites an existing file, so a reused index starts empty. Errors
		/// are swallowed and leave m_Stream as it was.
		/// </summary>
		private void OpenLogFile(Int32 index)
		{
            try
            {
                string fileName =  this.m_LogPortMonitorFileName + "_" + m_update_driver.AssociatedChannel.Name + "_" +
                    index.ToString();

                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    string area = "./portmonitor";
                    if (!System.IO.Directory.Exists(area))
                    {
                        System.IO.Directory.CreateDirectory(area);
                    }
                    this.m_Stream = new System.IO.StreamWriter(area + "/" + fileName + ".txt");
                }
                else
                {
                    string area = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\portmonitor";
                    if (!System.IO.Directory.Exists(area))
                    {
                        System.IO.Directory.CreateDirectory(area);
                    }
                    this.m_Stream = new System.IO.StreamWriter(area + "\\" + fileName + ".txt");
                }
                // AutoFlush writes every line through, so BaseStream.Length stays current for the
                // size check in WriteOneRecordToLogFile.
                this.m_Stream.AutoFlush = true;
            }
            catch (Exception)
            {

            }
		}

		/// <summary>
		/// Prefixes a local day.month hour:minute:second.millisecond timestamp, except for Signal
		/// entries with an empty comment. Bytes are rendered according to dataFormat; byte 0xC1,
		/// for example, becomes 'A' with the parity bit stripped, "193 " as decimal, and "C1 " in
		/// the default hex.
		/// </summary>
		private string ConvertDataDescToString(TransmittedDataDescription dataDescription, Int64 dataFormat)
		{
			string record = "";
			DateTime now = DateTime.Now;
			string timeStamp =  String.Format("{0:D2}.{1:D2} {2:D2}:{3:D2}:{4:D2}.{5:D3} ",
				now.Day, now.Month, now.Hour, now.Minute, now.Second, now.Millisecond);
			// Only Signal entries with an empty comment are written without a timestamp.
			if ((dataDescription.Direction != TransmittedDataDirection.Signal) ||
				(dataDescription.Comment != ""))
			{
				record += timeStamp;
			}
			switch (dataDescription.Direction)
			{
				case TransmittedDataDirection.Signal:
					{
						record += "** "+dataDescription.Comment;
					}
					break;
				case TransmittedDataDirection.Read:
				case TransmittedDataDirection.Write:
					{
                        record += (dataDescription.Direction == TransmittedDataDirection.Write) ? "-> Write" : "<- Read";
						if (dataDescription.RawData != null)
						{
							string hexBuffer = "";
							for (int i = 0; i < dataDescription.RawDataLength; i++)
							{
								switch (dataFormat)
								{
									case ((Int64)TransmittedDataFormatType.ASCII): 
											hexBuffer += (char)(dataDescription.RawData[dataDescription.RawDataOffset+i]); 
											break;
									case ((Int64)TransmittedDataFormatType.ASCII_PARITY_BIT_STRIPPED): 
											hexBuffer +=  (char)(dataDescription.RawData[dataDescription.RawDataOffset+i] & 0x7F); 
											break;
									case ((Int64)TransmittedDataFormatType.DECIMAL_BYTE): 
											hexBuffer += String.Format("{0:D} ", dataDescription.RawData[dataDescription.RawDataOffset+i]); 
											break;
									default:
											hexBuffer += String.Format("{0:X2} ", dataDescription.RawData[dataDescription.RawDataOffset+i]); 
											break;
								}
							}
							record += " "+hexBuffer;
						}
						record += "\n";
					}
					break;
				default: break;
			}
			return record;
		}

		/// <summary>
		/// Serialized by m_LogOutputLock; it opens the current file when none is open and rotates
		/// to the next index when the file exceeds maxFileSize, so after index 5 it wraps back to
		/// 0. A maxFileSize of 0 or less disables rotation.
		/// </summary>
		private void WriteOneRecordToLogFile(string line, long maxFileSize)
		{
			lock (m_LogOutputLock)
			{
				if (this.m_Stream == null)
				{
					OpenLogFile(m_StreamIndex);
				}
				if ((maxFileSize > 0) && (this.m_Stream.BaseStream.Length > maxFileSize))
				{
                    if (this.m_Stream != null)
                    {
                        this.m_Stream.Close();
                    }
					m_StreamIndex = (m_StreamIndex + 1) % m_LogPortMonitorFilesCount;
					OpenLogFile(m_StreamIndex);
				}
				if (this.m_Stream != null)
				{
					this.m_Stream.WriteLine(line);
				}
			}
		}

		/// <summary>
		/// The size variable is in kilobytes, with 0 or a missing variable meaning 10 MB in total.
		/// The default gives 10*1024*1024 = 10,485,760 bytes, split over 6 files as 1,747,626 bytes
		/// each. On any logging error, the stream is closed and cleared so the next record reopens
		/// the same index.
		/// </summary>
		private void AssociatedChannel_OnDataTransmitted(TransmittedDataDescription dataDescription)
		{
			// Get parameters from dependent variables
			Int64Variable circSizeVar = GetChannelLogPortMonitorCircSizeVariable();
            long maxCircSize = circSizeVar != null ? circSizeVar.GetInt64Value() : 0;
			if (maxCircSize == 0)
                maxCircSize = 10*1024;
			maxCircSize *= 1024;
			long maxFileSize = maxCircSize / m_LogPortMonitorFilesCount;

			Int64Variable formatVar = GetChannelLogPortMonitorFormatVariable();
			// Without a format variable, bytes are logged as hexadecimal.
			long dataFormat = formatVar != null ? formatVar.GetInt64Value() : (long)TransmittedDataFormatType.HEXA;

			if (m_LogPortMonitorActive)
			{
				try 
				{
					while (m_LogBuffer.Count > 0)
					{
						string buffLine = (string)m_LogBuffer.Dequeue();
						WriteOneRecordToLogFile(buffLine, maxFileSize);
					}
					string line = ConvertDataDescToString(dataDescription, dataFormat);
					WriteOneRecordToLogFile(line, maxFileSize);
				}
				catch (Exception)
				{
					try
					{
						this.m_Stream.Close();
					}
					catch {}
					this.m_Stream = null;
				}
			}
		}


		private void logPortMonitor_OnVariableValueChanged(IVariable variable)
		{
			// The channel's PortMonitorActive follows the same value, and it also gates the debug
			// traces in ReadItem and SetHwPriorityUpdate.
			m_LogPortMonitorActive = variable.GetBoolValue();
			if (m_update_driver.AssociatedChannel != null)
			{
				m_update_driver.AssociatedChannel.PortMonitorActive = m_LogPortMonitorActive;
			}
		}

        /// <summary>
        /// Linear scan of m_PriorityList by GUID; when updateTtl is set, a match's expiry is reset
        /// to now plus addToTtl whole seconds.
        /// </summary>
        private Boolean GuidExistsInPrioQueue(Guid toFind, Boolean updateTtl, int addToTtl)
        {
            for (int i = 0; i < m_PriorityList.Count; ++i)
            {
                if (m_PriorityList[i].ItemGuid == toFind)
                {
                    if (updateTtl)
                        m_PriorityList[i].ExpireTime = DateTime.Now + TimeSpan.FromSeconds(addToTtl);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan of the channel's items for a CommVariable with the given GUID.
        /// </summary>
        private Boolean GuidExistsInChannel(Guid toFind)
        {
            for (int i = 0; i < m_items_to_update.Count; ++i)
            {
                if (m_items_to_update[i].CommVariable.GUID == toFind)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Adds variables to the priority list, up to max(5, 10% of the items) and at most 100
        /// entries; for example, 30 items give 5, 400 give 40, and 2000 give 100. A GUID already
        /// present only has its expiry refreshed with the period's whole seconds, even when the
        /// list is full. Unknown GUIDs are ignored. Each new entry is also appended to the read
        /// queue so it is read soon.
        /// </summary>
        public void SetHwPriorityUpdate(Guid[] variableGuids, TimeSpan priorityUpdatePeriod)
        {
            int maxPendingPrio;

            lock (m_PriorityListLock)
            {
                maxPendingPrio = (int)(Math.Max(5, m_items_to_update.Count * 0.1));
                maxPendingPrio = Math.Min(100, maxPendingPrio);

                int prioCount = m_PriorityList.Count;

                for (int i = 0; i < variableGuids.Length; ++i)
                {
                    if (
                            (!GuidExistsInPrioQueue(variableGuids[i], true, (int)priorityUpdatePeriod.TotalSeconds) == true) && 
                            m_variable_guid_to_item_mapping.ContainsKey(variableGuids[i]) && 
                            (m_PriorityList.Count < maxPendingPrio)
                        )
                    {
                        UpdaterItem orgCommVar = m_variable_guid_to_item_mapping[variableGuids[i]] as UpdaterItem;
                        if (orgCommVar != null)
                        {
                            m_update_queue.AddToEnd(orgCommVar, false);
                        }

                        // A new entry expires after the full priorityUpdatePeriod; ReadItem prunes
                        // it once that time has passed.
                        m_PriorityList.Add(new PriorityUpdateItem(variableGuids[i], DateTime.Now + priorityUpdatePeriod, orgCommVar));
                    }
                }
                
                // The before and after counts are traced only while the channel's port monitor is
                // active.
                if (m_update_driver.AssociatedChannel != null && m_update_driver.AssociatedChannel.PortMonitorActive)
                {
                    m_update_driver.AssociatedChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                        "\n\n*** UpdaterEngine *** Setting priority, before " + prioCount +
                        ", after " + m_PriorityList.Count + ", expire after " + priorityUpdatePeriod.ToString() + " ***\n"
                    ));
                }
            }
        }

	}
}
