using System;

namespace RALROVO.Core.ServerMonitor.Core
{
    /// <summary>
    /// Weighted average with every value given weight 1, which makes it a plain mean. Example:
    /// values 2, 4 and 9 give 15 / 3 = 5.
    /// </summary>
    public class ValueItemRateAverage : ValueItemRateWeightedAverage
    {
        /// <summary>
        /// Average measurement
        /// </summary>
        /// <param name="id">Identifier</param>
        /// <param name="value">Value</param>
        /// <param name="unit">Unit of measurement</param>
        public ValueItemRateAverage(string id, TimeSpan rateInterval, string unit) : base(id, rateInterval, unit)
        {
        }

        /// <summary>
        /// Rating set value, which will contribute to the final average
        /// </summary>
        public void RateIt(double value)
        {
            RateIt(value, 1);
        }
    }
}
