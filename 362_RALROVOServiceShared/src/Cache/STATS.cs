/*
 * Collects process-wide cache counters in static fields and logs a summary at trace level through
 * CacheStatic.Logger when that logger is set.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.Service.Shared.Cache
{
    public static class STATS
    {
        public static int GetCount = 0;
        public static int SetCount = 0;
        public static int CommitCount = 0;
        public static int CommitPass = 0;
        public static int CommitSkips = 0;
        public static int Signals = 0;
        public static Dictionary<CacheNode, int> CommitNodesCnts = new Dictionary<CacheNode, int>();

        /// <summary>
        /// Resets every counter except Signals, and empties the per-node map; Signals is reset by
        /// Done.
        /// </summary>
        public static void Clear()
        {
            GetCount = 0;
            SetCount = 0;
            CommitCount = 0;
            CommitPass = 0;
            CommitSkips = 0;
            CommitNodesCnts.Clear();
        }

        public static void IncCommitByNodeType(CacheNode node)
        {
            CommitPass++;
        }

        public static void Done()
        {
            // Logs CommitPass, CommitSkips and Signals, then resets only Signals, so the other
            // counters keep adding up until Clear.
            CacheStatic.Logger?.LogTrace("STATS: Commits({0}), CommitSkips({1}), Signals({2})", CommitPass, CommitSkips, Signals);
            Signals = 0;
        }
    }
}
