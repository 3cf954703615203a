/*
 * Holds one process-wide optional logger that cache code can share; it stays null until something
 * assigns it.
 */
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Shared.Cache
{
    public static class CacheStatic
    {
        public static ILogger? Logger;
    }
}
