using RALROVO.Core.Persistence.Storage;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Threading;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Options for FindDomainFiles.
    /// </summary>
    public struct FindDomainFilesOptions
    {
        /// <summary>
        /// Optional overriding default timeout.
        /// </summary>
        public TimeSpan? Timeout;
    }

    /// <summary>
    /// Has the same shape as FindDomainFilesOptions. A default instance leaves Timeout null.
    /// </summary>
    public struct GetFileChangesOption
    {
        public TimeSpan? Timeout;
    }

    /// <summary>
    /// Options for read history.
    /// </summary>
    public struct ReadFileHistoryOptions
    {
        /// <summary>
        /// Filter for change time (from).
        /// </summary>
        public DateTime? DateTimeFrom;

        /// <summary>
        /// Filter for change time (to).
        /// </summary>
        public DateTime? DateTimeTo;

        /// <summary>
        /// Filter for author.
        /// </summary>
        public string AuthorFilter;

        /// <summary>
        /// Optional returning dataX files for scada.
        /// </summary>
        public bool ReturnDataxByScada;

        /// <summary>
        /// Optional overriding default timeout.
        /// </summary>
        public TimeSpan? Timeout;
    }

    /// <summary>
    /// Options for UpdateProjectTargetState.
    /// </summary>
    public struct UpdateProjectTargetStateOptions
    {
        /// <summary>
        /// The name of the user performing the update.
        /// </summary>
        public string Author;
    }
}
