/*
 * Declares the enums for value kinds, date kinds and intervals, aggregations and comparisons, and
 * ColumnValue, which pairs an optional timestamp with a value.
 */
namespace RALROVO.Cymerex.Analytics.Expressions
{
  // Types Expressions.cs uses and nobody declares, written from their callers there.

  public enum MaValueType
  {
    /// <summary>
    /// Because Null comes first, it is what a default MaValueType holds.
    /// </summary>
    Null,
    Double,
    DateTime
  }

  public enum MaDateKind
  {
    Discrete,
    Continuous
  }

  public enum MaDateInterval
  {
    ExactTimestamp,
    Minute,
    Hour,
    DayOfWeek,
    DayOfYear,
    WeekOfYear,
    Year
  }

  public enum AggregationType
  {
    Avg,
    Min,
    Max,
    Sum
  }

  public enum ComparisonOperation
  {
    Less
  }

  public class ColumnValue
  {
    public MaDateTime? Timestamp { get; set; }
    public MaValue Value { get; set; }
  }
}
