using System;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Options for loading a single stored file; a default value loads the full content with no
    /// explicit timeout.
    /// </summary>
    public struct LoadFileOptions
    {
        /// <summary>
        /// If true and the file is packed, only metadata is loaded (without unpacking and hashing).
        /// </summary>
        public bool MetadataOnly;
        /// <summary>
        /// Null leaves the wait limit to the storage implementation.
        /// </summary>
        public TimeSpan? Timeout;
    }
}
