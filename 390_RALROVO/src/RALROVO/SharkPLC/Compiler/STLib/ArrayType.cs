/*
 * Models an array type as an element type plus inclusive low and high index bounds for each
 * dimension. OverallElementCount multiplies the dimension lengths. GetItemIndexes reverses that
 * flattening and turns a zero-based flat position into per-dimension indexes, with the last
 * dimension varying fastest. The two therefore agree on a single ordering of the elements.
 */
using System;
using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.Compiler.STLib
{
    /// <summary>
    /// Array semantic representation
    /// </summary>
    [DebuggerDisplay("fqn = {" + nameof(FullNameIdentifier) + "." + nameof(CasePreservingIdentifier.OptEscapedValue) + "}, type = ARR, elem = {" + nameof(ElementType) + "}")]
    public class ArrayType : Type
    {
        #region Implementation

        #region State

        private Type m_ElementType;
        private Dimension[] m_Dimensions;

        #endregion

        /// <summary>
        /// Per-thread scratch buffer that GetItemIndexes reuses. It only grows, to the largest
        /// dimension count seen on that thread.
        /// </summary>
        [ThreadStatic] private static int[] m_ArrayIndexesBuffer;

        #endregion

        #region API

        public Type ElementType { get => m_ElementType; set => m_ElementType = value; }

        public Dimension[] Dimensions { get => m_Dimensions; set => m_Dimensions = value; }

        /// <summary>
        /// Each dimension contributes High - Low + 1 items, so bounds [1..2, 0..2] give 2 * 3 = 6.
        /// With no dimensions the result is 1.
        /// </summary>
        public int OverallElementCount
        {
            get
            {
                int c = 1;
                for (int i = 0; i < Dimensions.Length; i++)
                    c *= Dimensions[i].HighIndex - Dimensions[i].LowIndex + 1;
                return c;
            }
        }

        #region Child Editing

        #endregion

        protected override bool CanHoldChildren => false;

        /// <summary>
        /// The returned span views the thread's shared buffer, so the next call on the same thread
        /// overwrites it; copy it if you need to keep it. For bounds [1..2, 0..2] and index 4, the
        /// last dimension gives 4 % 3 + 0 = 1 and leaves 4 / 3 = 1. The first dimension then gives
        /// 1 % 2 + 1 = 2, so the result is (2, 1). The index is not checked against the bounds.
        /// </summary>
        public static ReadOnlySpan<int> GetItemIndexes(Dimension[] dimensions, int index)
        {
            if (dimensions == null)
                ThrowNullDimensions();

            var indexes = m_ArrayIndexesBuffer ?? (m_ArrayIndexesBuffer = new int[dimensions.Length]);

            if (dimensions.Length > 1)
            {
                if (indexes.Length < dimensions.Length)
                {
                    Array.Resize(ref indexes, dimensions.Length);
                    m_ArrayIndexesBuffer = indexes;
                }
                for (int i = dimensions.Length - 1; i >= 0; i--)
                {
                    var itemCount = dimensions[i].HighIndex - dimensions[i].LowIndex + 1;
                    indexes[i] = index % itemCount + dimensions[i].LowIndex;
                    index /= itemCount;
                }
            }
            else
                indexes[0] = dimensions[0].LowIndex + index;

            return indexes.AsSpan(0, dimensions.Length);
        }

        private static void ThrowNullDimensions()
        {
            throw new ArgumentNullException("dimensions");
        }

        #endregion

        #region Construction

        public struct Dimension
        {
            public int LowIndex;
            public int HighIndex;
        }

        #endregion
    }
}
