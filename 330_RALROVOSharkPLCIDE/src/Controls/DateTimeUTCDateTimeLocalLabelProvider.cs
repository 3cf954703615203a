using System;
using Abt.Controls.SciChart.Visuals.Axes;

namespace RALROVO.SharkPLC.IDE.Controls
{
    /// <summary>
    /// This custom label provider displays a UTC DateTime value in local time
    /// instead of UTC. This is only possible by manually creating the labels
    /// as the DateTimeAxis does not allow to specify a time kind.
    /// </summary>
    public class DateTimeUTCDateTimeLocalLabelProvider : DateTimeLabelProvider
    {
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
        /// <summary>
        /// Values that are not DateTime are formatted unchanged with the axis format string.
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            var value = dataValue;
            // Convert UTC to local time.
            if (dataValue is DateTime)
            {
                // The stored value is treated as UTC whatever its Kind, so an Unspecified value is
                // still shifted to local time.
                var utc = DateTime.SpecifyKind((DateTime)dataValue, DateTimeKind.Utc);
                value = utc.ToLocalTime();
            }
            // Format the string.
            var formatString = ParentAxis.TextFormatting;
            // A visible span shorter than one day switches to the sub-day format; for example, a 6
            // hour window uses SubDayTextFormatting.
            if (ParentAxis is DateTimeAxis && ((DateTimeAxis)ParentAxis).VisibleRange != null)
            {
                var axis = ParentAxis as DateTimeAxis;
                if ((DateTime)axis.VisibleRange.Max - (DateTime)axis.VisibleRange.Min < TimeSpan.FromDays(1))
                    formatString = axis.SubDayTextFormatting;
            }
            return string.Format("{0:" + formatString + "}", value);
        }
    }
}
