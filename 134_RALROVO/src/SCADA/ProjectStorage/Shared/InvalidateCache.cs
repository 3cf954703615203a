/*
 * Cache invalidation request with a flag for the projects cache, and an empty result.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Rest.Validation;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class InvalidateCacheInput
    {
        public bool InvalidateProjectsCache { get; set; }
    }
    public class InvalidateCacheOutput
    {
    }
}
