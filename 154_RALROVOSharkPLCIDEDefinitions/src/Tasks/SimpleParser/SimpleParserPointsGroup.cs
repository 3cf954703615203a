/*
 * Describes a contiguous address range, given by StartAddress and ElementCount, and the points
 * placed in it. LastAddress is derived from these two values, and setting it changes ElementCount.
 * UsedElements sums the lengths of the points to show how much of the range they fill.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.SimpleParser
{
    class SimpleParserPointsGroup
    {
        public int ElementCount { get; set; }
        public int StartAddress { get; set; }
        public List<SimpleParserPoint> Points;

        public int LastAddress
        {
            get
            {
                return StartAddress + ElementCount - 1;
            }
            set
            {
                // Keeps StartAddress and changes only ElementCount, so set StartAddress first; for
                // example, start 100 and last 109 give 10 elements.
                ElementCount = value - StartAddress + 1;
            }
        }

        public int UsedElements
        {
            get
            {
                // Adds each point's HwAddress.Length, so Points and every point's HwAddress must
                // be set.
                int i = 0;
                for (int ii = 0; ii < Points.Count; ii++)
                {
                    i += Points[ii].HwAddress.Length;
                }
                return i;
            }
        }

        public override string ToString()
        {
            // Writes "null" in place of a count when Points is unset.
            return StartAddress + " - " + LastAddress + "(" + ElementCount + ") -> " + (Points != null ? Points.Count.ToString() : "null");
        }
    }
}
