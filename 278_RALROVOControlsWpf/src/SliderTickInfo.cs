using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Describes ticks calculated from a finite slider interval.
    /// </summary>
    public readonly struct SliderTickInfo
    {
        /// <summary>
        /// This value has no interior ticks and a null step. It is returned for every degenerate
        /// range.
        /// </summary>
        public static readonly SliderTickInfo Empty = new SliderTickInfo(ticks: new DoubleCollection(), step: null);

        public SliderTickInfo(DoubleCollection ticks, double? step)
        {
            InteriorTicks = ticks;
            Step = step;
        }

        /// <summary>
        /// Gets the interior tick offsets, excluding minimum and maximum.
        /// </summary>
        public DoubleCollection InteriorTicks { get; }

        /// <summary>
        /// This is the spacing between the first two interior ticks, or null when there are fewer
        /// than two.
        /// </summary>
        public double? Step { get; }
    }
}
