/*
 * Gives an unweighted average over the rate interval by passing every value to the
 * weighted-average base with weight 1, so each value counts equally.
 */
using System;

namespace RALROVO.Core.ServerMonitor.Core
{
    public class ValueItemRateAverage : ValueItemRateWeightedAverage
    {

      public ValueItemRateAverage(string id, TimeSpan rateInterval, string unit)
        : base(id, rateInterval, unit) { }

      public void RateIt(double value)
      {
        RateIt(value, 1);
      }
    }
}
