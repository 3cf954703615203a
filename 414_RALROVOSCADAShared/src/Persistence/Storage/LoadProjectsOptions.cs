/*
 * Optional project filter, change time and timeout for LoadProjectsAsync; every field is nullable.
 */
using System;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    public struct LoadProjectsOptions
    {
        public Guid? ProjectIdFilter;
        public DateTime? GetOnlyChangesSince;
        public TimeSpan? Timeout;//general option
    }
}
