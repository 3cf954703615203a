using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	#region delegates declarations

	/// <summary>
	/// Raised by a driver when accessing the given item fails.
	/// </summary>
	public delegate void CommunicationErrorDelegate(IDataUpdatingDriver driver, UpdaterItem variable_item);
	public delegate void VariableUpdatedDelegate(CommunicationVariable comm_variable);
	#endregion

	/// <summary>
	/// Analog values update controller interface
	/// </summary>
	public interface IDataUpdater
	{
		UpdaterItemsList RegisteredItems
		{
			get;
		}
		
		/// <summary>
		/// Calls around start and stop let every updater run a step before and after all of them
		/// have changed state.
		/// </summary>
		void BeforeStartUpdating();
		
		/// <summary>
		/// Starts polling the communication channel for values updates
		/// </summary>
		void StartUpdating();
		
		void AllUpdatersStarted();

		/// <summary>
		/// Stops the process of polling of the channel
		/// </summary>
		void StopUpdating();
		void AllUpdatersStopped();

		/// <summary>
		/// Prepares the updater to be reutilized by another runtime server instance,
		/// by clearing the registered items
		/// </summary>
		void Reset();
		
		///<summary>
		///Registers item
		///</summary>
		void RegisterItem(UpdaterItem item);
		
		///<summary>
		///Sets HardwarePriorityUpdate
		///</summary>
		void SetHwPriorityUpdate(Guid[] variableGuids, TimeSpan priorityUpdatePeriod);

	}
}
