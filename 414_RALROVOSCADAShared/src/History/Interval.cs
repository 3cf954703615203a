/*
 * Holds aggregated history data: per-interval time bounds, a quality value and seven optional
 * statistic points, each with an origin char, an optional stamp and a value. A separate container
 * pairs a key tuple with an array of such intervals.
 */
using System;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.History
{
  public class TimePoint_CopiedFromDb
  {
    public char Origin;
    public DateTime? Stamp;
    public double Value;

    public TimePoint_CopiedFromDb(char origin, DateTime? stamp, double value)
    {
      Origin = origin;
      Stamp = stamp;
      Value = value;
    }
  }

  public class Interval_CopiedFromDb
  {
    #region Properties

    public int Flag { get; set; }

    public DateTime Begin { get; set; }

    public DateTime End { get; set; }

    public double DataQuality { get; set; }

    public TimePoint_CopiedFromDb Min { get; set; }

    public TimePoint_CopiedFromDb Max { get; set; }

    public TimePoint_CopiedFromDb Integral { get; set; }

    public TimePoint_CopiedFromDb WeightedAvg { get; set; }

    public TimePoint_CopiedFromDb Median { get; set; }

    public TimePoint_CopiedFromDb First { get; set; }

    public TimePoint_CopiedFromDb Last { get; set; }

    /// <summary>
    /// This is true only when all seven statistic points are null; an interval with only Median
    /// set, for example, is not empty. Flag, Begin, End and DataQuality are not consulted.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        if(Min != null || Max != null)
          return false;
        if(Integral != null || WeightedAvg != null)
          return false;
        if(First != null || Last != null)
          return false;
        if(Median != null)
          return false;

        return true;
      }
    }

    #endregion
  }

  public struct VariableAggregate_CopiedFromDb
  {
    public Tuple<bool, string, string> Keys { get; set; }

    public Interval_CopiedFromDb[] Data { get; set; }

  }
}
