using System;
using Abt.Controls.SciChart.Visuals.Axes;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// Label provider for SciChart axes, that shows a numeric value as a string "False" or
    /// "True".
    /// </summary>
    public class BoolLabelProvider : NumericLabelProvider
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
        public override string FormatLabel(IComparable dataValue)
        {
            // Any value that is not strictly greater than zero, including negatives and NaN, shows
            // as "False". A value whose text double.Parse cannot read throws.
            if (!(double.Parse(dataValue.ToString()) > 0))
                return "False";
            return "True";
        }
    }
}
