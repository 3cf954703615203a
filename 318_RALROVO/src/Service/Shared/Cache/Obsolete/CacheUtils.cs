/*
 * Static helpers for the versioned cache: a guard for write paths, and a search over lists of
 * version entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RALROVO.Service.Shared.Cache.Obsolete
{
    public static class CacheUtils
    {
        /// <summary>
        /// Throws whenever a version is given, so write paths may run only with a null version.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ThrowReadOnlyOperation(int? version)
        {
            if (version.HasValue)
                throw new Exception($"Cannot write to cache in readonly operation!");
        }

        /// <summary>
        /// Find index of greatest version int the list that is lower or equal to specified version.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int VersionBinarySearch<T>(List<CacheSingleObjectVersion<T>> list, int version)
        {
            // Expects the list sorted by ascending Version, and steps back after the loop because
            // vc can end one past the answer. Example: for versions [1,3,5], searching 4 ends at
            // index 2 (version 5) and steps back to 1 (version 3); searching 0 steps back to -1.
            int lo = 0;
            int count = list.Count;
            if (count == 0) return -1;
            int hi = count;

            int vc = 0;
            while (lo < hi)
            {
                vc = (hi + lo) >> 1;
                if (list[vc].Version == version) return vc;
                if (list[vc].Version > version)
                    hi = vc;
                else
                    lo = vc + 1;
            }

            while (vc > -1 && list[vc].Version > version)
                --vc;

            return vc;
        }
    }
}
