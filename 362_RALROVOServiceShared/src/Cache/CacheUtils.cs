/*
 * Holds per-version snapshots and two helpers for the versioned cache types: a guard that rejects
 * writes when a version is given, and a search over a snapshot list sorted by version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RALROVO.Service.Shared.Cache
{
    public class CacheSingleObjectVersion<T>
    {
        public readonly int Version;
        /// <summary>
        /// HasData tells an entry with no data apart from one whose data is simply T's default.
        /// </summary>
        public readonly bool HasData;
        public readonly T Data;

        public CacheSingleObjectVersion(int version, bool hasData, T data)
        {
            this.Version = version;
            this.HasData = hasData;
            this.Data = data;
        }
    }

    public static class CacheUtils
    {
        /// <summary>
        /// Any non-null version counts as a read-only operation and throws; null lets the write go
        /// on.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ThrowReadOnlyOperation(int? version)
        {
            if (version.HasValue)
                throw new System.Exception("Cannot write to cache in readonly operation!");
        }

        /// <summary>
        /// Expects the list sorted by ascending Version. Returns the index of the exact version,
        /// else the index of the newest entry below it, or -1 when the list is empty or every entry
        /// is newer. Example: for versions [2,5,9], a search for 7 ends the loop at m=2, steps back
        /// past 9 and returns 1; a search for 1 steps back to -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int VersionBinarySearch<T>(List<CacheSingleObjectVersion<T>> list, int version)
        {
            int size = list.Count;
            if (size == 0)
                return -1;
            int lo = 0;
            int hi = size;
            int m = 0;
            while (lo < hi)
            {
                m = (hi + lo) >> 1;
                if (list[m].Version == version)
                    return m;
                if (list[m].Version > version)
                    hi = m;
                else
                    lo = m + 1;
            }
            // After a miss, m sits next to where the version would go, and stepping back past
            // newer entries gives the closest older one.
            while (m > -1 && list[m].Version > version)
                m--;

            return m;
        }
    }
}
