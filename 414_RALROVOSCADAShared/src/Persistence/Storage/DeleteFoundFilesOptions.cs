using RALROVO.SCADA.ProjectStorage.Shared;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// FileRecordIds names the records to remove; the other fields match DeleteFilesOptions.
    /// </summary>
    public struct DeleteFoundFilesOptions
    {
        public List<string> FileRecordIds;
        public string Author;
        /// <summary>
        /// A null Timeout means no explicit timeout is given.
        /// </summary>
        public TimeSpan? Timeout;//general option

        //for file-based storage (xml or zip):
        public VacuumParams VacuumParams;
    }
}
