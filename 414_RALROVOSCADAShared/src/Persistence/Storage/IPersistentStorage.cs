/*
 * File storage contract for data keyed by ScadaDataId: save, load, find and delete files, and load
 * the project list. Each call takes an options struct with a default, and every one of these
 * structs carries an optional Timeout. The Found variants act on keys of files that were already
 * located instead of on a ScadaDataId filter.
 */
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public interface IPersistentStorage
    {

        bool IsThreadSafe { get; }//if safe: other tasks may execute any methods of this interface in parallel
        bool HasVersioning { get; }

        Task<CheckStorageResult> CheckStorageAsync();

        /// <summary>
        /// options is a struct, so omitting it passes all-default fields: null nullables, false
        /// flags and zero enum values.
        /// </summary>
        Task<SaveFileResult> SaveFileAsync(ScadaDataId id, Stream data, SaveFileOptions options = default(SaveFileOptions));

        Task<LoadFileResult> LoadFileAsync(ScadaDataId id, LoadFileOptions options = default(LoadFileOptions));

        Task<LoadFileResult> LoadFoundFileAsync(FileKeyAndVariation foundFile, LoadFoundFileOptions options = default(LoadFoundFileOptions));

        Task<FindFilesResult> FindFilesAsync(ScadaDataId filter, FindFilesOptions options = default(FindFilesOptions));

        Task<DeleteFilesResult> DeleteFilesAsync(ScadaDataId filter, DeleteFilesOptions options = default(DeleteFilesOptions));

        Task<DeleteFoundFilesResult> DeleteFoundFilesAsync(List<FileKey> foundFiles, DeleteFoundFilesOptions options = default(DeleteFoundFilesOptions));

        Task<ProjectListMessage> LoadProjectsAsync(LoadProjectsOptions options = default(LoadProjectsOptions));

        //only special usage (preload project tiles for MasterDataProvider)
        Task<string> GetProjectStorageId(Guid projectId);

    }

}
