/*
 * Gathers updater items and runs an UpdaterEngine over them, while keeping one-time set-up shared
 * by every instance. StartUpdating first initialises the driver with a null argument, then builds
 * a new engine over the item list, driver, storage and write limit, and starts it. The static
 * flag, its lock and the arbiter are shared by all ClientUpdater objects. BeforeStartUpdating sets
 * the flag and empties the arbiter, and AllUpdatersStarted later builds the arbiter's handle array
 * a single time. StopUpdating and SetHwPriorityUpdate act only once StartUpdating has created the
 * engine.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.ClientUpdater
{
	using System;

	using RALROVO.EvaluationEngine.FBD.Variables;
	using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
	using eVariableAccess = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ValueAccess;

	public class ClientUpdater : IClientUpdater
	{
		VariablesStorage		  m_var_storage;
		UpdaterEngine             m_updater_engine;
		UpdaterItemsList          m_items;
		IClientUpdatesDriver      m_update_driver;
		int                       m_MaxWriteVariables;

		/// <summary>
		/// Static, so shared by every instance: BeforeStartUpdating sets it and the first
		/// AllUpdatersStarted clears it.
		/// </summary>
		static private bool										mCreateArray = false;
		static private object									mCreateArrayLock = new Object();
		
		/// <summary>
		/// One arbiter for every ClientUpdater in the process; it is internal so other types in
		/// this assembly can reach it.
		/// </summary>
		static internal FillingThreadArbiter					mFillingThreadArbiter = new FillingThreadArbiter();
		

		public ClientUpdater(IClientUpdatesDriver driver, VariablesStorage var_storage
			, int maxWriteVariables)
		{
			m_update_driver = driver;
			m_var_storage = var_storage;
			m_items = new UpdaterItemsList();
			m_MaxWriteVariables = maxWriteVariables;
		}

		public IClientUpdatesDriver Driver
		{
			get { return m_update_driver; }
		}

		public UpdaterItemsList RegisteredItems
		{
			get { return m_items; }
		}

		#region IDataUpdater implementaion
		
		public void StartUpdating()
		{
			m_update_driver.InitDriver(null);
			m_updater_engine = new UpdaterEngine(m_items
                , m_update_driver, m_var_storage, m_MaxWriteVariables);
			m_updater_engine.StartUpdating();
		}

		public void AllUpdatersStarted()
		{
			lock(mCreateArrayLock)  //Need to be done once
			{
				// Only the first caller after BeforeStartUpdating sees true. Later callers skip,
				// so CreateHandlesArray runs once however many updaters finish starting.
				if(mCreateArray)
				{
					mCreateArray = false;
					mFillingThreadArbiter.CreateHandlesArray();
				}
			}
		}

		public void BeforeStartUpdating()
		{
			lock(mCreateArrayLock)  //Need to be done once
				mCreateArray = true;
    
			// Emptying the arbiter here means engines that register during the following start
			// round form a fresh set.
			mFillingThreadArbiter.Reset();
		}
		
		public void StopUpdating()
		{
			// The engine is null until StartUpdating runs, so stopping an updater that never
			// started does nothing.
			if (m_updater_engine != null)
				m_updater_engine.StopUpdating();
		}

		public void AllUpdatersStopped()
		{
			mFillingThreadArbiter.Reset();
		}

		public void Reset()
		{
			m_items.Clear();
		}

		#endregion

		#region IClientUpdater implementation
		
		public void RegisterItem(UpdaterItem updater_item)
		{
			// An item is kept only if it has communication parameters and the eTagRead bit is set
			// in its Access mask; access values that combine eTagRead with other flags still pass.
			// Any other item is dropped without notice.
			if(updater_item.CommVariable.CommunicationParameters != null
				&& (updater_item.CommVariable.Access & eVariableAccess.eTagRead)
					== eVariableAccess.eTagRead)
				m_items.Add(updater_item);
		}
		#endregion

        public void SetHwPriorityUpdate(Guid[] variableGuids, TimeSpan priorityUpdatePeriod)
        {
            // Priority requests made before StartUpdating are ignored.
            if (m_updater_engine != null)
                m_updater_engine.SetHwPriorityUpdate(variableGuids, priorityUpdatePeriod);
        }
	}
}
