/*
 * Supplies test text: the Lorem Ipsum resource split on spaces, newlines and tabs, repeated
 * endlessly, with a shared enumerator that gives out the next word on each call.
 */
using RALROVO.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Test
{
    public static class Texts
    {
        public static readonly string LoremIpsum = Tests.LoremIpsum;
        public static readonly IEnumerable<string> LoremIpsumSplit = LoremIpsum.Split(' ', '\n', '\t').AsEnumerable();

        public static readonly IEnumerable<string> LoremIpsumInfinite = GetNewInfiniteLorem();
        /// <summary>
        /// Static initializers run in textual order, so this must stay below LoremIpsumInfinite.
        /// </summary>
        static readonly IEnumerator<string> m_LoremIpsumInfiniteEnr = LoremIpsumInfinite.GetEnumerator();

        public static IEnumerable<string> GetNewInfiniteLorem()
        {
            while (true)
            {
                foreach (var t in LoremIpsumSplit)
                    yield return t;
            }
        }

        public static string GetLoremItem()
        {
            // Shared by all callers, so calls continue through the words and wrap around.
            if (m_LoremIpsumInfiniteEnr.MoveNext())
                return m_LoremIpsumInfiniteEnr.Current;
            else
                throw new InvalidOperationException();
        }
    }
}
