/*
 * One node of a name-keyed tree over a flat ordered sequence. It holds the sequence index where
 * its subtree starts and its child nodes keyed by path segment.
 */
namespace RALROVO.Core.Collections.Groups
{
    using System.Collections.Generic;

    internal class TaggableGroupTreeAccelerator<T>
    {
        internal Dictionary<string, TaggableGroupTreeAccelerator<T>> NextLevelAccelerator;
        internal int Offset;

        public TaggableGroupTreeAccelerator(int offset)
        {
            this.NextLevelAccelerator = new Dictionary<string, TaggableGroupTreeAccelerator<T>>();
            this.Offset = offset;
        }
    }
}
