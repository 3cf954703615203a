using System.Threading.Tasks;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating
{
	public interface IClientUpdatesDriver : IDataUpdatingDriver
	{
		/// <summary>
		/// Returns whether the write succeeded; callers may mark penalties or errors from this
		/// result.
		/// </summary>
		bool WriteItem(UpdaterItem item_to_write);

		/// <summary>
		/// The method is called within the Update thread and it is blocked while updating
		/// </summary>
		void UpdateItem(UpdaterItem item_to_update);
		
		/// <summary>
		/// Indicates whether the driver supports async operations.
		/// </summary>
		bool SupportsAsync { get; }
		
		/// <summary>
		/// Async version of WriteItem. Must be implemented by drivers that support async I/O.
		/// </summary>
		Task<bool> WriteItemAsync(UpdaterItem item_to_write);
		
		/// <summary>
		/// Async version of UpdateItem. Must be implemented by drivers that support async I/O.
		/// </summary>
		Task UpdateItemAsync(UpdaterItem item_to_update);
		
		
		/// <summary>
        /// Cancel all asynchronous communication operations.
        /// This will cancel any pending UpdateItemAsync() and WriteItemAsync() operations.
        /// </summary>
        void CancelAllAsyncOperations();
	}
}
