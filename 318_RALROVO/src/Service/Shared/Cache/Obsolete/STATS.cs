/*
 * Process-wide counters for cache activity, which the cache classes bump directly as plain static
 * fields without synchronization. Done writes commit passes, skips and signals to the trace log
 * and resets Signals; Clear resets the other counters and the per-node map.
 */
using RALROVO.Service.Shared.Cache;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.Json.Serialization;

namespace RALROVO.Service.Shared.Cache.Obsolete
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

        public static void Clear()
        {
            GetCount = 0;
            SetCount = 0;
            CommitCount = 0;
            CommitPass = 0;
            CommitSkips= 0;            
            CommitNodesCnts.Clear();
        }

        public static void IncCommitByNodeType(CacheNode node)
        {
            CommitPass++;
        }

        public static void Done()
        {
            // Logger is optional: with none set nothing is written, but Signals is still reset.
            CacheStatic.Logger?.LogTrace("STATS: Commits({0}), CommitSkips({1}), Signals({2})", CommitPass, CommitSkips, Signals);
            Signals= 0;
        }
    }
}
