using System;

namespace RALROVO.Core.Collections
{
    /// <summary>The non-generic helpers of ListBuffer&lt;TItem&gt;.</summary>
    public static class ListBuffer
    {
        public static void ThrowIndexOutOfRange()
        {
            throw new ArgumentOutOfRangeException("index");
        }

        public static void ThrowCountOutOfRange()
        {
            throw new ArgumentOutOfRangeException("count");
        }
    }
}

namespace RALROVO.Core.Nt.Collections
{
    public static class ArrayUtils
    {
        /// <summary>The next capacity: doubled (at least 4) until it holds min items.</summary>
        public static int GetNextArrayCapacity(int currentCapacity, int min)
        {
            long capacity = Math.Max(currentCapacity, 4);
            while (capacity < min) capacity *= 2;
            return (int)Math.Min(capacity, int.MaxValue);
        }
    }
}
