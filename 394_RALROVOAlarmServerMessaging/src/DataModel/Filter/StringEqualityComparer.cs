/*
 * Case-insensitive string matcher used by the filters: ComparisonKind selects containment, prefix
 * or full equality, or the negation of containment or equality. The first argument is the text
 * being tested and the second is the pattern, so argument order matters for Contains and
 * StartsWith. Hashing is not supported, so only direct Equals calls work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace RALROVO.AlarmServer.Messaging.DataModel.Filter
{
    public class StringEqualityComparer : IEqualityComparer<string>
    {
        private StringComparisonKind m_Kind; 
        public StringComparisonKind ComparisonKind
        { 
            get
            {
                return m_Kind;
            }
            set
            {
                m_Kind = value;
            }
        }
        /// <summary>
        /// Compares ids and return a bool. dependings on ComparisonKind
        /// </summary>
        public bool Equals(string id1, string id2)
        {
            // Example: Equals("Alarm12", "al") lowercases both strings and returns true with
            // StartsWith or Contains, and false with NotContains; id1 must not be null.
            bool result = false;
            switch (this.ComparisonKind)
            {
                case StringComparisonKind.Contains:
                    result = id1.ToLowerInvariant().Contains(id2.ToLowerInvariant());
                    break;
                case StringComparisonKind.NotContains:
                    result = !id1.ToLowerInvariant().Contains(id2.ToLowerInvariant());
                    break;
                case StringComparisonKind.StartsWith:
                    result = id1.ToLowerInvariant().StartsWith(id2.ToLowerInvariant());
                    break;
                case StringComparisonKind.Equals:
                    // Full equality ignores case through an invariant ignore-case comparison
                    // instead of lowercasing both strings.
                    result = id1.Equals(id2, StringComparison.InvariantCultureIgnoreCase);
                    break;
                case StringComparisonKind.NotEquals:
                    result = !id1.Equals(id2, StringComparison.InvariantCultureIgnoreCase);
                    break;
                default:
                    // An enum value outside the five handled kinds throws ApplicationException.
                    throw new ApplicationException();
            }
            return result;
        }

        public int GetHashCode(string obj)
        {
            // Always throws, so this comparer cannot back a Dictionary, HashSet or Distinct call.
            throw new NotSupportedException();
        }
    }
}
