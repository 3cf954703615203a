/*
 * Wraps the list of found file keys with variations; the log text shows how many were found, or
 * "null" when no list was set.
 */
using System.Collections.Generic;
using RALROVO.SCADA.ProjectStorage.Shared;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct FindFilesResult
    {
        public IList<FileKeyAndVariation> FoundFiles;

        public string ToStringLog()
        {
            return $"FoundCount: {(FoundFiles == null ? "null" : FoundFiles.Count.ToString())}";
        }
    }
}
