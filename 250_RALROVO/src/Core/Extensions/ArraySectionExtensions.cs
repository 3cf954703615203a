/*
 * Presents an array value whose nested internal arrays form one logical array as a flat list of
 * leaf elements. GetOverallElementCount multiplies counts down the internal nesting,
 * GetFlattenedSubdata turns them into per-level divisors, and the view maps a flat index through
 * nested SubData.
 */
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Extensions
{
    public static class ArraySectionExtensions
    {
        /// <summary>
        /// Multiplies only while the element type is an internal array: a count of 3 over an
        /// internal array of 4 gives 12.
        /// </summary>
        public static int GetOverallElementCount(this ArraySection section)
        {
            if (section.Type is ArraySection && (section.Type as ArraySection).IsInternal())
                return section.Count * GetOverallElementCount(section.Type as ArraySection);
            else
                return section.Count;
        }
        public static IReadOnlyList<Value> GetFlattenedSubdata(this Value value)
        {
            if (value.Type is ArraySection) {
                var elemCounts = new List<int>(3);

                //extract dopevector (using elemCount)
                var curSection = value.Type as ArraySection;
                // Steps inward before testing, so the outer count is skipped: for 3 x 4 x 5 the
                // divisors become 20, 5, then 1.
                while((curSection = curSection.Type as ArraySection) != null && curSection.IsInternal()) {
                   elemCounts.Add(GetOverallElementCount(curSection));
                }
                elemCounts.Add(1);

                return new FlattenedArrayView() { Parent = value, DopeVector = elemCounts };
            }
            else
                return value.SubData;
        }

        private sealed class FlattenedArrayView : IReadOnlyList<Value>
        {
            internal Value Parent;
            internal List<int> DopeVector;

            public Value this[int index]
            {
                get
                {
                    var cur = Parent;
                    for (int i = 0; i < DopeVector.Count; ++i) {
                        // Index 47 with divisors 20, 5, 1 selects SubData[2], then [1], then [2].
                        cur = cur.SubData[index / DopeVector[i]];
                        index %= DopeVector[i];
                    }
                    return cur;
                }
            }
            public int Count => ((ArraySection)Parent.Type).GetOverallElementCount();

            public IEnumerator<Value> GetEnumerator()
            {
                for (int i = 0; i < Count; ++i)
                    yield return this[i];
            }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }
    }
}
