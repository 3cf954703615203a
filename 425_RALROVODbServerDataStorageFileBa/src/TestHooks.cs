using System;

namespace RALROVO.Db.Server.DataStorage.FileBackend.TestHelpers
{
    /// <summary>
    /// Hooks a test can set to steer the storage; unset (as in the server) they change nothing:
    /// a merge keeps every time line.
    /// </summary>
    public static class TestHooks
    {
        /// <summary>Chooses the time lines a permanent file merge keeps; null keeps all.</summary>
        public static Func<string, bool> PreserveTimeLineDuringTest_ThreadSafe;
    }
}
