/*
 * Compares controller hardware capability sets by name and value, ignoring name case and duplicate
 * names, so two sets with the same capabilities in any order compare equal. Equals takes a
 * snapshot of each set and keeps the first entry for each lowercased name. It then sorts the
 * entries by name and walks the two arrays side by side, comparing list values item by item.
 * GetHashCode hashes only the deduplicated lowercased names, so it agrees with Equals whatever the
 * values are.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class ControllerHwCapabilitiesComparer : IEqualityComparer<ControllerHwCapabilities>
    {
        public bool Equals(ControllerHwCapabilities x, ControllerHwCapabilities y)
        {
            if (ReferenceEquals(x, y)) return true;
            // Exactly one side is null at this point, so this yields false.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return x == null && y == null;

            // DistinctBy keeps the first entry for each lowercased name, so "Uart" and "UART"
            // count once; sorting lets the two sides be paired by index.
            var firstItems = x.Snapshot().DistinctBy(cap => cap.Name.ToLowerInvariant()).OrderBy(c => c.Name).ToArray();
            var secondItems = y.Snapshot().DistinctBy(cap => cap.Name.ToLowerInvariant()).OrderBy(c => c.Name).ToArray();

            if (firstItems.Length != secondItems.Length)
                return false;

            for (int i = 0; i < firstItems.Length; ++i)
            {
                if (!string.Equals(firstItems[i].Name, secondItems[i].Name, StringComparison.InvariantCultureIgnoreCase))
                    return false;

                var firstValue = firstItems[i].Value;
                var secondValue = secondItems[i].Value;

                if (!Equals(firstValue, secondValue))
                {
                    // Values that are not equal still match when both are lists of the same length
                    // whose items are pairwise equal, for example two separate arrays both holding
                    // 1 and 2.
                    if ((firstValue is IList) && (secondValue is IList))
                    {
                        var firstList = (IList)firstValue;
                        var secondList = (IList)secondValue;

                        if (firstList.Count != secondList.Count)
                            return false;

                        for (int j = 0; j < firstList.Count; ++j)
                        {
                            if (!Equals(firstList[j], secondList[j]))
                                return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public int GetHashCode(ControllerHwCapabilities obj)
        {
            var seen = new HashSet<string>();

            var hashCode = 0;

            foreach (var item in obj.Snapshot())
            {
                var name = item.Name.ToLowerInvariant();
                if (seen.Add(name))
                {
                    // XOR makes the result independent of snapshot order: names "a", "A" and "b"
                    // give hash("a") ^ hash("b"), the same as "b" and "a".
                    hashCode = hashCode ^ name.GetHashCode();
                }
            }

            return hashCode;
        }

        public static readonly IEqualityComparer<ControllerHwCapabilities> Instance = new ControllerHwCapabilitiesComparer();
    }
}
