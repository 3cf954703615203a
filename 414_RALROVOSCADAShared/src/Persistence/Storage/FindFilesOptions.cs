using System;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Default values give a non-recursive search that skips deleted files.
    /// </summary>
    public struct FindFilesOptions
    {
        public bool Recursive;
        /// <summary>
        /// A null Timeout means no explicit timeout is given.
        /// </summary>
        public TimeSpan? Timeout;
        public bool FindAlsoDeletedFiles;//used when caller needs to find which files were changed and are no more in the storage
    }
}
