using System;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Options for loading the project list; all fields are optional and null means no restriction.
    /// </summary>
    public struct LoadProjectsOptions
    {
        /// <summary>
        /// Null loads every project; a value restricts the result to that one project.
        /// </summary>
        public Guid? ProjectIdFilter;
        /// <summary>
        /// If not null, only changes to the persisted data occured after this time are returned.
        /// If persisted data has not been changed since this time, null is returned.
        /// If GetOnlyChangesSince is set, <see cref="ProjectListMessage"/>.ProjectBehaviors is always null.
        /// </summary>
        public DateTime? GetOnlyChangesSince;
        /// <summary>
        /// Null leaves the wait limit to the storage implementation.
        /// </summary>
        public TimeSpan? Timeout;
    }
}
