using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Determines tick marks for slider. Uses heuristic rules for some ranges - see
    /// <see cref="Calculate"/>.
    /// </summary>
    internal static class SliderTickGenerator
    {
        /// <summary>
        /// This is the tolerance used when deciding whether a quotient counts as a whole number.
        /// </summary>
        private const double k_DefaultEpsilon = 1e-9;
        private const int k_MaxInteriorTicks = 9;

        /// <summary>
        /// Calculates the interior tick marks and their spacing for the given range.
        /// </summary>
        /// <param name="epsilon">due to rounding errors in float point arithmetic non-zero epsilon is
        /// used to decide. Defaults to an assumed relative error 1e-9.</param>
        public static SliderTickInfo Calculate(double minimum, double maximum, double step,
                                               double epsilon = k_DefaultEpsilon)
        {
            // Ranges that are not finite, are empty, or have a non-positive step produce no ticks.
            if (IsNotFinite(minimum) || IsNotFinite(maximum) || IsNotFinite(step))
            {
                return SliderTickInfo.Empty;
            }

            if (step <= 0 || maximum <= minimum)
            {
                return SliderTickInfo.Empty;
            }

            double range = maximum - minimum;
            double rangeInSteps = range / step;
            // Range divided by step can still overflow to infinity even when all three inputs are
            // finite.
            if (IsNotFinite(rangeInSteps) || rangeInSteps <= 0)
            {
                return SliderTickInfo.Empty;
            }

            bool isIntegerNumberSteps = IsCloseToInteger(rangeInSteps, epsilon);

            var ticks = new List<double>();

            // Determines placement based on step size heuristically. If range is divisible by 10,
            // then ticks every 10% are always preferred.
            if (IsCloseToInteger(rangeInSteps / 10, epsilon))
            {
                for (int i = 10; i <= 90; i += 10)
                {
                    double currentValue = minimum + range * i / 100;
                    // Percentage points that are not a whole number of steps from the minimum are
                    // skipped.
                    if (IsOnStepGrid(minimum, step, currentValue, epsilon))
                    {
                        double value = ClampToStep(minimum, step, currentValue);
                        ticks.Add(value);
                    }
                }
            }
            else
            {
                // Counts the whole steps strictly inside the range; the maximum itself is no interior tick.
                double passedTicks = Math.Floor(rangeInSteps + epsilon);
                // When the range is a whole number of steps, the last step lands on the maximum,
                // so it is dropped. For 0..7 with step 1 this leaves 6 candidates.
                double maximumTicks = isIntegerNumberSteps
                                          ? passedTicks - 1
                                          : passedTicks;

                // Allow only at maximum 9 interior ticks for reasons of readability.
                double allowedTicks = Math.Max(0, maximumTicks);
                double limitInteriorTicks = Math.Min(k_MaxInteriorTicks, allowedTicks);

                // If number of interior ticks is greater than 0. Otherwise only lowest and highest tick.
                if (limitInteriorTicks > 0)
                {
                    // For 0..25 with step 1 there are 24 candidates and at most 9 ticks, so a tick
                    // is placed every 3 steps, at 3, 6, and so on up to 24.
                    double everyTick = Math.Max(1, Math.Ceiling(maximumTicks / (limitInteriorTicks + 1)));

                    for (double tick = everyTick; tick <= maximumTicks; tick += everyTick)
                    {
                        double value = minimum + step * tick;
                        // Only ticks strictly inside the range are kept. The minimum and maximum
                        // are excluded.
                        if (value > minimum && value < maximum)
                        {
                            double currentValue = ClampToStep(minimum, step, value);
                            ticks.Add(currentValue);
                        }
                    }
                }
            }

            // Cleans the ticks by ordering and removing duplicates (e.g. 3.9999999999 and 4.0000000000001).
            ticks.Sort();
            // Distinct only merges values that are exactly equal, which works because each tick
            // has already been rounded to the precision of the step and the minimum.
            ticks = ticks.Distinct().ToList();

            double? uiStep = null;
            if (ticks.Count >= 2)
            {
                // The step reported to the UI is the spacing of the first two ticks. It stays null
                // when there are fewer than two.
                uiStep = RoundToStepPrecision(ticks[1] - ticks[0], step);
            }

            return new SliderTickInfo(new DoubleCollection(ticks), uiStep);
        }

        private static bool IsOnStepGrid(double minimum, double step, double value, double epsilon)
        {
            var stepMultiples = (value - minimum) / step;
            return IsCloseToInteger(stepMultiples, epsilon);
        }

        private static double ClampToStep(double minimum, double step, double value)
        {
            var multiple = Math.Round((value - minimum) / step, MidpointRounding.AwayFromZero);
            double tick = minimum + multiple * step;
            int decimals = Math.Min(15, Math.Max(GetStepDecimals(step), GetStepDecimals(minimum)));
            return Math.Round(tick, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// To prevent floating point errors, round values to precision of the `step`.
        /// </summary>
        private static double RoundToStepPrecision(double value, double step)
        {
            // Math.Round accepts at most 15 decimal digits.
            int stepDecimals = Math.Min(15, GetStepDecimals(step));
            return Math.Round(value, stepDecimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Returns number of decimal digits present in its current string representation.
        /// </summary>
        private static int GetStepDecimals(double step)
        {
            // The "R" format keeps the shortest round-trip text. For example, 0.25 gives 2
            // decimals and 1E-05 gives 5.
            string text = step.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            int exponentIndex = text.IndexOf("E-", StringComparison.OrdinalIgnoreCase);
            if (exponentIndex >= 0)
            {
                return int.Parse(text.Substring(exponentIndex + 2),
                                 System.Globalization.CultureInfo.InvariantCulture);
            }

            int decimalPoint = text.IndexOf('.');
            return decimalPoint >= 0 ? text.Length - decimalPoint - 1 : 0;
        }

        public static bool IsNotFinite(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value);
        }

        public static bool IsCloseToInteger(double value, double epsilon = k_DefaultEpsilon)
        {
            // The value is compared with its nearest integer, so 3.9999999999 counts as an integer
            // under the default epsilon.
            return Math.Abs(value - Math.Round(value)) <= epsilon;
        }

        public static bool AreClose(double x, double y, double epsilon = k_DefaultEpsilon)
        {
            return Math.Abs(x - y) <= epsilon;
        }

    }
}
