using System;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Immutable slider range for ordered domains that do not map linearly to offsets.
    /// </summary>
    public sealed class IndexedSliderRange<T> : ISliderRange<T> where T : struct, IComparable<T>
    {
        /// <summary>
        /// Initializes an indexed range from explicit domain/slider converters. The converters must be
        /// ordered, integer-step bijections with a zero-offset minimum.
        /// </summary>
        public IndexedSliderRange(T minimum,
                                  T maximum,
                                  T step,
                                  Func<T, double> toSliderOffset,
                                  Func<double, T> fromSliderOffset)
        {
            // Both converters are stored before any validation because the checks below call them.
            m_ToSliderOffset = toSliderOffset ?? throw new ArgumentNullException(nameof(toSliderOffset));
            m_FromSliderOffset = fromSliderOffset ?? throw new ArgumentNullException(nameof(fromSliderOffset));

            Minimum = minimum;
            Maximum = maximum;
            Step = step;

            // The minimum has to map to exactly 0. Otherwise index 0 would not be the domain
            // minimum, and SnapOffset could never return the offset that stands for it.
            double sliderMinimum = m_ToSliderOffset(minimum);
            if (double.IsNaN(sliderMinimum) || double.IsInfinity(sliderMinimum) || sliderMinimum != 0.0d)
            {
                throw new ArgumentException("Minimum must map to offset 0.", nameof(toSliderOffset));
            }

            double sliderMaximum = m_ToSliderOffset(maximum);
            if (double.IsNaN(sliderMaximum) || double.IsInfinity(sliderMaximum) || sliderMaximum < 0.0d)
            {
                throw new ArgumentException("Maximum must map to a non-negative slider offset",
                                            nameof(toSliderOffset));
            }

            // The maximum offset must be a whole number so that every integer from 0 to the
            // maximum is a reachable position. For example, 10.5 is rejected, while 10.0 gives 11
            // positions.
            double roundedMaximum = Math.Round(sliderMaximum, MidpointRounding.AwayFromZero);
            if (roundedMaximum != sliderMaximum)
            {
                throw new ArgumentException("Maximum must map to an integer offset", nameof(toSliderOffset));
            }

            // Above 2^53 a double can no longer tell neighbouring integers apart, so distinct
            // indices would merge.
            if (roundedMaximum > SliderRanges.MaxSupportedSteps)
            {
                throw new NotSupportedException("The indexed range contains more exact position than are supported.");
            }

            SliderMinimum = sliderMinimum;
            SliderMaximum = roundedMaximum;
            // Each integer offset is one domain value, so the slider moves one index per step.
            SliderStep = 1.0d;
        }

        /// <inheritdoc/>
        public double SliderMinimum { get; }

        /// <inheritdoc/>
        public double SliderMaximum { get; }

        /// <inheritdoc/>
        public double SliderStep { get; }

        /// <summary>
        /// Gets the domain minimum.
        /// </summary>
        public T Minimum { get; }

        /// <summary>
        /// Gets the domain maximum.
        /// </summary>
        public T Maximum { get; }

        /// <summary>
        /// Gets the application-defined source of tick spacing.
        /// </summary>
        public T Step { get; }

        /// <inheritdoc/>
        public T FromSlider(double sliderValue)
        {
            // Snapping first means the converter only ever receives an integer within
            // [SliderMinimum, SliderMaximum].
            double normalized = SnapOffset(sliderValue);
            return m_FromSliderOffset(normalized);
        }

        /// <inheritdoc/>
        public double ToSlider(T domainValue)
        {
            double offset = m_ToSliderOffset(domainValue);
            return SnapOffset(offset);
        }

        /// <inheritdoc/>
        double ISliderRange.ToSlider(object domainValue)
        {
            return ToSlider((T)domainValue);
        }

        /// <inheritdoc/>
        object ISliderRange.FromSlider(double sliderValue)
        {
            return FromSlider(sliderValue);
        }

        /// <summary>
        /// Normalizes invalid values/out-of-range values into a safe index and rounds to the nearest valid index.
        /// </summary>
        private double SnapOffset(double offset)
        {
            double normalized = NormalizeOffset(offset);
            return Math.Round(normalized, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Converts non-finite or out-of-range input values into valid interval boundaries.
        /// </summary>
        private double NormalizeOffset(double offset)
        {
            // NaN and negative infinity go to the lowest position. The ulong and long converters
            // return infinities for values outside the domain, and this clamps those values to the
            // nearest end.
            if (double.IsNaN(offset) || double.IsNegativeInfinity(offset))
            {
                return SliderMinimum;
            }
            if (double.IsPositiveInfinity(offset))
            {
                return SliderMaximum;
            }

            // Finite values outside the interval are clamped to the nearer boundary before
            // rounding.
            return Math.Min(Math.Max(offset, SliderMinimum), SliderMaximum);
        }

        /// <summary>
        /// Calculates indexed tick candidates from the already-known finite index interval.
        /// </summary>
        public SliderTickInfo CalculateTicks()
        {
            // Epsilon is 0 because index offsets are exact integers with step 1.
            return SliderTickGenerator.Calculate(SliderMinimum, SliderMaximum, SliderStep, 0.0d);
        }

        private readonly Func<T, double> m_ToSliderOffset;
        private readonly Func<double, T> m_FromSliderOffset;
    }
}
