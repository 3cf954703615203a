using RALROVO.SCADA.ProjectStorage.Shared;
using System;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// All fields have defaults, so default(DeleteFilesOptions) is a valid argument.
    /// </summary>
    public struct DeleteFilesOptions
    {
        public bool Recursive;
        public string Author;
        /// <summary>
        /// A null Timeout means no explicit timeout is given.
        /// </summary>
        public TimeSpan? Timeout;//general option

        //for file-based storage (xml or zip):
        public VacuumParams VacuumParams;
    }
}
