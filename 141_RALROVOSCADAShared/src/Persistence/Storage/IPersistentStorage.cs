using RALROVO.Core.DomainWrapper.Client;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.StatServer.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;


namespace RALROVO.SCADA.Shared.Persistence.Storage
{
	/// <summary>
	/// Provides a connection between the permanent data storage and the RALROVO System.
	/// </summary>
	public interface IPersistentStorage
	{
		/// <summary>
		/// Are thread-safe invocations required and implemented - yes or not?
		/// </summary>
		bool IsThreadSafe
		{ get; }

		/// <summary>
		/// If the client requires versioning, the provider supposedly shall detect this in the first place.
		/// </summary>
		bool HasVersioning
		{ get; }

		/// <summary>
		/// Passed the collection of essential statistical items to be included into the computation data sent
		/// to the client server (SCADA).
		/// </summary>
		void InitStatistics(StatServerClient statServerClient, string statServerName, ContextData[] statContextData);

		/// <summary>
		/// Performs all possible check - including any data structure, listing, and data reading/writing test to be performed since there can be net rules over which NetServer.PersistentStorage.Accessor runs. However, up to now, the operations do not clean up the data, so the potential traces of stored data shall be deleted somehow.
		/// </summary>
		/// <remarks>
		/// This method is called on project load (synchronously) - all SCADA guarantees that a plugin with an IPersistentStorage is able to respond to a synchronous (non-async) method call.
		/// </remarks>
		/// <returns>Result of the check - true: operations work right now; false - otherwise.</returns>
		Task<CheckStorageResult> CheckStorageAsync();

		/// <summary>
		/// The meaning of the "author", "timestamp", "timeout" options is clear.
		/// </summary>
		/// <remarks>
		/// The meaning of the "append" option depends on the data scheme used:
		/// - The mode "append = false" (a.k.a. incremental) stores the data in the following way: diff ("this = other") request to the front one is being sent; "this" client instance's data that differ from the other instance's data - i.e. new data - are stored only. The current information that has already been stored is *not* discem10d.
		/// - The mode "append = true" (a.k.a. non-incremental) stores the data in the following way: the whole "this" instance client's data are stored regardless of the current real-time data stored in the permanent storage.
		/// </remarks>
		/// <param name="id">ID of the item to save.</param>
		/// <param name="data">Stream with the data to save.</param>
		Task<SaveFileResult> SaveFileAsync(
			ScadaDataId id,
			Stream data,
			SaveFileOptions options = new SaveFileOptions());

		/// <summary>
		/// Loads the required file.
		/// </summary>
		/// <param name="id">The ID to load, consisting of a 'DataType', a 'DataSubtype', the origin (scope ID) and the 'ObjectId'. Wild card '*' is not supported!</param>
		/// <param name="options">The author and terminology (deletion or not deletion, vacuum, ...) if versioniong is used.</param>
		Task<LoadFileResult> LoadFileAsync(
			ScadaDataId id,
			LoadFileOptions options = new LoadFileOptions());

		/// <summary>
		/// Loads the found file using the unique file keys.
		/// </summary>
		/// <param name="foundFile">The file to load, consisting of a unique ID of the record of the file and a variation of the file.</param>
		/// <param name="options">The author and terminology (deletion or not deletion, vacuum, ...) if versioniong is used.</param>
		Task<LoadFileResult> LoadFoundFileAsync(
			FileKeyAndVariation foundFile,
			LoadFoundFileOptions options = new LoadFoundFileOptions());

		/// <summary>
		/// Performs the search among all file records for meeting the specified filter.
		/// </summary>
		/// <param name="filter">The ID to search for - any fields can be empty (null) or replaced by wildcard. On the other hand, if a whole <see cref="ScadaDataId"/> component is missing (for example <c>Tags_{incremental}_{b8bed540-ba7c-4271-8795-ab83fa46c532}_*</c>), such criteria are ignored.</param>
		/// <returns>A list of unique IDs of the corresponding items found, consisting of file ID and its version.</returns>
		Task<FindFilesResult> FindFilesAsync(
			ScadaDataId filter,
			FindFilesOptions options = new FindFilesOptions());

		/// <summary>
		/// Deletes provided file(s).
		/// </summary>
		/// <param name="filter">ID of the item to delete.</param>
		/// <param name="options">The author and terminology (deletion or not deletion, vacuum, ...) if versioniong is used.</param>
		Task<DeleteFilesResult> DeleteFilesAsync(
			ScadaDataId filter,
			DeleteFilesOptions options = new DeleteFilesOptions());

		/// <summary>
		/// Deletes provided found file(s).
		/// </summary>
		/// <param name="foundFiles">Keys of the files to delete.</param>
		/// <param name="options">The author and terminology (deletion or not deletion, vacuum, ...) if versioniong is used.</param>
		Task<DeleteFoundFilesResult> DeleteFoundFilesAsync(
			List<FileKey> foundFiles,
			DeleteFoundFilesOptions options = new DeleteFoundFilesOptions());

		/// <summary>
		/// Return files (<see cref="SCADA.Shared.Data.Project"/>) with the related information. Does *not* load the <see cref="SCADA.Shared.Data.Project"/> itself.
		/// </summary>
		/// <returns>An enumeration of the projects obtained from the app. storage.</returns>
		Task<ProjectListMessage> LoadProjectsAsync(
			LoadProjectsOptions options = new LoadProjectsOptions());

		/// <summary>
		/// Return project storage id.
		/// </summary>
		Task<string> GetProjectStorageId(Guid projectId);
	}
}
