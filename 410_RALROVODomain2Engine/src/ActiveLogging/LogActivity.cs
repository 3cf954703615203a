using System;

namespace RALROVO.ASPNetCore.ActiveLogging
{
    /// <summary>
    /// Written from its callers (Domain2ApiImpl.Permissions.cs, which start every role setting operation in
    /// one with LOGGING_ENABLED = false and Level.DisableAll): an activity scope that logs nothing at that level.
    /// </summary>
    public static class LogActivity
    {
        public static IDisposable ForceStart(bool enabled, Helper.Level level, string name) => new Activity();

        private sealed class Activity : IDisposable
        {
            public void Dispose() { }
        }
    }

    public static class Helper
    {
        public enum Level
        {
            DisableAll,
        }
    }
}
