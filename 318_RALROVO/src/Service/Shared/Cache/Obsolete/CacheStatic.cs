/*
 * Shared static logger slot that may be null, so callers must check it.
 */
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Shared.Cache.Obsolete;

public static class CacheStatic
{
  public static ILogger? Logger;
}
