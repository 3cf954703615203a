/*
 * Snaps a coordinate to the nearest grid line, but rounds down when rounding up would push the
 * element past a limit.
 */
using System;

namespace RALROVO.Core.Utility
{
    internal static class PageGridHelpers
    {
        public static int SnapEdgeToGrid(int start, int length, int gridSize, int limit)
        {
            if (start % gridSize != 0)
            {
                var lineStart = start / gridSize * gridSize;

                // With grid 10, start 14 gives 10; start 16 gives 20 unless 20 + length exceeds
                // limit, then 10.
                start = ((start - lineStart) * 2 <= gridSize) || ((lineStart + gridSize + length) > limit)
                            ? lineStart
                            : lineStart + gridSize;
            }

            return Math.Max(0, start);
        }
    }
}
