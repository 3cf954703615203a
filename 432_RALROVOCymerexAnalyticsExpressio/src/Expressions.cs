/*
 * Builds and evaluates a tree of expressions over matrices of typed values: a data source such as
 * the semicolon-separated file reader fills a matrix whose column 0 holds timestamps. Parent
 * expressions then evaluate their children first and reshape the children's Matrix results. The
 * complex aggregation groups source rows through a chain of bucket definitions into a
 * BucketValuesHolder tree. It then flattens that tree into a result matrix: one column per bucket
 * level followed by one column per aggregation. MaValue and MaDateTime define the equality and
 * ordering that the dictionaries and sorting rely on. The EvaluationContext carries the MaCalendar
 * that controls week and weekday handling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RALROVO.Cymerex.Analytics.Expressions
{
  /// <summary>
  /// One node of the bucket tree: inner nodes hold only m_SubBuckets and leaf nodes hold only
  /// m_Values, keyed by the bucket value of that level. Dictionary lookups go through
  /// MaValue.Equals, which compares via MaValue.CompareTo.
  /// </summary>
  internal class BucketValuesHolder
  {
    private Dictionary<MaValue, ColumnBasedMaValueSet> m_Values;
    private Dictionary<MaValue, BucketValuesHolder> m_SubBuckets;

    public BucketValuesHolder()
    {
      m_Values = new Dictionary<MaValue, ColumnBasedMaValueSet>();
      m_SubBuckets = new Dictionary<MaValue, BucketValuesHolder>();
    }

    /// <summary>
    /// Returns the child node for a bucket value and creates it on first use, so repeated rows with
    /// the same value land in the same subtree.
    /// </summary>
    internal BucketValuesHolder GetHolder(MaValue bucketValue)
    {
      BucketValuesHolder res;
      if (!m_SubBuckets.TryGetValue(bucketValue, out res))
      {
        res = new BucketValuesHolder();
        m_SubBuckets[bucketValue] = res;
      }
      return res;
    }

    /// <summary>
    /// Called only on the leaf level; each bucket value gets one ColumnBasedMaValueSet that
    /// collects the raw values of every data column with their optional timestamps.
    /// </summary>
    internal void AddValue(MaValue bucketValue, MaDateTime? timestamp, int column,  MaValue value)
    {
      ColumnBasedMaValueSet subValues;
      if (!m_Values.TryGetValue(bucketValue, out subValues))
      {
        subValues = new ColumnBasedMaValueSet();
        m_Values[bucketValue] = subValues;
      }
      subValues.AddValue(column, new ColumnValue { Timestamp = timestamp, Value = value });
    }


    /// <summary>
    /// Writes this subtree into the matrix starting at the given row and column, and advances row
    /// by the number of rows it wrote. A leaf writes one row per key: the key in the given column
    /// and each aggregation in the columns that follow. An inner node recurses one column to the
    /// right and then copies its key into every row the child wrote. Example: keys 2019 with sub
    /// keys 1 and 2, and 2020 with sub key 5, give rows [2019,1,..], [2019,2,..], [2020,5,..].
    /// </summary>
    internal void FillMatrix(ref int row, int column, MaMatrix matrix, AggregationDefinition[] aggregationDefinition)
    {
      // A node holding both sub buckets and values would break the column layout; AssignData
      // always descends the same depth, so this should not occur.
      if (m_SubBuckets.Count > 0 && m_Values.Count > 0)
        throw new InvalidOperationException("Contact the developer, this should not be here. FillMatrix#1.");

      if (m_SubBuckets.Count == 0)
      {
        // Sorting by key uses MaValue's IComparable, so rows come out in bucket-value order and
        // not in insertion order.
        foreach (var keyval in m_Values.OrderBy(i => i.Key))
        {
          matrix[row, column] = keyval.Key;
          for (int aggCnt = 0; aggCnt < aggregationDefinition.Length; aggCnt++)
          {
            matrix[row, column + 1 + aggCnt] = aggregationDefinition[aggCnt].CalculateValue(keyval.Value);
          }
          row++;
        }
      }
      else
      {
        foreach (var keyval in m_SubBuckets.OrderBy(i => i.Key))
        {
          // Remember where the child starts so the key can be filled into exactly the rows it
          // produced.
          var currentRow = row;
          keyval.Value.FillMatrix(ref row, column + 1, matrix, aggregationDefinition);
          for (int a = currentRow; a < row; a++)
          {
            matrix[a, column] = keyval.Key;
          }
        }
      }
    }

    /// <summary>
    /// Counts leaf keys across the whole subtree, which equals the number of rows FillMatrix
    /// writes; an empty tree yields 0.
    /// </summary>
    internal int CalculateTotalRowCount()
    {
      if (m_SubBuckets.Count > 0)
      {
        var count = 0;
        foreach (var val in m_SubBuckets)
        {
          count += val.Value.CalculateTotalRowCount();
        }

        return count;
      }
      else if (m_Values.Count > 0)
        return m_Values.Count;

      return 0;
    }
  }
  /// <summary>
  /// Groups the rows of one source matrix by a chain of bucket definitions and later turns the
  /// groups into an aggregated result matrix.
  /// </summary>
  internal class AggregationBuckets
  {
    private MaMatrix m_SourceMatrix;
    private BucketDefinition[] m_BucketDefinition;
    private BucketValuesHolder m_BucketedValues;
    public AggregationBuckets(MaMatrix sourceMatrix, BucketDefinition[] bucketDefinition)
    {
      m_SourceMatrix = sourceMatrix;
      m_BucketDefinition = bucketDefinition;
      m_BucketedValues = new BucketValuesHolder();
    }

    /// <summary>
    /// Computes every bucket value for the row, descending one tree level for each definition
    /// except the last. The last bucket value becomes the leaf key under which the row's data
    /// columns are stored. With no bucket definitions, the key stays MaValue.Null on the root.
    /// </summary>
    public void AssignData(EvaluationContext context, int? timestampColumnIndex, int row, int[] dataColumnIndexes)
    {
      BucketValuesHolder subBucket = m_BucketedValues;
      MaValue bucketValue = MaValue.Null;
      for (int cnt = 0; cnt < m_BucketDefinition.Length; cnt++)
      {
        bucketValue = m_BucketDefinition[cnt].CalculateBucketValue(context, m_SourceMatrix, row);

        if (cnt < m_BucketDefinition.Length - 1)
        {
          subBucket = subBucket.GetHolder(bucketValue);
        }
      }
      // A null timestamp column is mapped to -1, which skips the timestamp lookup below.
      var timestampCol = timestampColumnIndex ?? -1;

      for (int cnt = 0; cnt < dataColumnIndexes.Length; cnt++)
      {
        var colIndex = dataColumnIndexes[cnt];
        MaDateTime? timestamp = null;
        if (timestampCol >= 0)
          timestamp = m_SourceMatrix[row, timestampCol].GetDateTime();

        // Values are stored under their source column index, so aggregation definitions must refer
        // to the same source indexes.
        subBucket.AddValue(bucketValue, timestamp, colIndex, m_SourceMatrix[row, colIndex]);
      }
    }

    /// <summary>
    /// Width is one column per bucket level plus one per aggregation, matching the column offsets
    /// used in FillMatrix.
    /// </summary>
    internal MaMatrix CreateResultMatrix(AggregationDefinition[] aggregationDefinition)
    {
      var resMatrix = new MaMatrix(m_BucketedValues.CalculateTotalRowCount(), m_BucketDefinition.Length + aggregationDefinition.Length);
      var row = 0;
      m_BucketedValues.FillMatrix(ref row, 0, resMatrix, aggregationDefinition);

      return resMatrix;
    }
  }
  /// <summary>
  /// Computes one result cell from all values collected for a bucket.
  /// </summary>
  public abstract class AggregationDefinition
  {
    public abstract MaValue CalculateValue(ColumnBasedMaValueSet sourceData);
  }
  /// <summary>
  /// Aggregates one source column of a bucket; m_Column is a source matrix column index and must be
  /// among the data column indexes, or GetColumnValues throws.
  /// </summary>
  public class MatrixColumnAggregationDefinition : AggregationDefinition
  {
    private int m_Column;
    private AggregationType m_AggregationType;

    public MatrixColumnAggregationDefinition(int column, AggregationType aggregationType)
    {
      m_Column = column;
      m_AggregationType = aggregationType;
    }

    public override MaValue CalculateValue(ColumnBasedMaValueSet sourceData)
    {
      switch (m_AggregationType)
      {
        case AggregationType.Avg: return CalculateAverage(sourceData);
        case AggregationType.Min: return CalculateMin(sourceData);
        case AggregationType.Max: return CalculateMax(sourceData);
        case AggregationType.Sum: return CalculateSum(sourceData);
        default:
          throw new NotImplementedException("Unsupported aggregation");
      }
    }

    /// <summary>
    /// Every value must be a Double, because GetDouble throws otherwise; an empty list gives Null
    /// instead of dividing by zero.
    /// </summary>
    private MaValue CalculateAverage(ColumnBasedMaValueSet sourceData)
    {
      double total = 0;
      int cnt = 0;
      foreach (var val in sourceData.GetColumnValues(m_Column))
      {
        total += val.Value.GetDouble();
        cnt++;
      }
      if (cnt == 0)
        return MaValue.Null;

      return new MaValue(total / cnt);
    }

    /// <summary>
    /// Starts at double.MaxValue so any value lowers it; if it is still MaxValue afterwards the
    /// result is Null, which covers an empty list.
    /// </summary>
    private MaValue CalculateMin(ColumnBasedMaValueSet sourceData)
    {
      double min = double.MaxValue;
      foreach (var val in sourceData.GetColumnValues(m_Column))
      {
        if (min > val.Value.GetDouble())
          min = val.Value.GetDouble();
      }

      if (min == double.MaxValue)
        return MaValue.Null;

      return new MaValue(min);
    }

    /// <summary>
    /// Mirror of CalculateMin, starting at double.MinValue and returning Null when it is unchanged.
    /// </summary>
    private MaValue CalculateMax(ColumnBasedMaValueSet sourceData)
    {
      double max = double.MinValue;
      foreach (var val in sourceData.GetColumnValues(m_Column))
      {
        if (max < val.Value.GetDouble())
          max = val.Value.GetDouble();
      }

      if (max == double.MinValue)
        return MaValue.Null;

      return new MaValue(max);
    }

    /// <summary>
    /// The counter only decides between Null for no values and the plain total; for example, 1, 2
    /// and 4 give 7.
    /// </summary>
    private MaValue CalculateSum(ColumnBasedMaValueSet sourceData)
    {
      double total = 0;
      int cnt = 0;
      foreach (var val in sourceData.GetColumnValues(m_Column))
      {
        total += val.Value.GetDouble();
        cnt++;
      }
      if (cnt == 0)
        return MaValue.Null;

      return new MaValue(total);
    }
  }
  /// <summary>
  /// Maps one source row to the key used at one level of the bucket tree.
  /// </summary>
  public abstract class BucketDefinition
  {
    public abstract MaValue CalculateBucketValue(EvaluationContext context, MaMatrix sourceMatrix, int row);
  }
  /// <summary>
  /// Derives a bucket key by running a single-input expression on one cell of the row.
  /// </summary>
  public class MaValueInputFromMatrixColumnBucketDefinition : BucketDefinition
  {
    private int m_Column;
    private MaValueResultWithValueInputExpression m_Expression;

    public MaValueInputFromMatrixColumnBucketDefinition(int column, MaValueResultWithValueInputExpression expression)
    {
      m_Column = column;
      m_Expression = expression;
    }

    public override MaValue CalculateBucketValue(EvaluationContext context, MaMatrix sourceMatrix, int row)
    {
      // The same expression instance is reused for every row, so Input and Result are overwritten
      // per call; MaValue is a struct, so the returned result stays valid.
      m_Expression.Input = sourceMatrix[row, m_Column];
      m_Expression.Evaluate(context);

      return m_Expression.Result;
    }
  }
  /// <summary>
  /// Holds, for one bucket, the list of collected values of each data column, keyed by source
  /// column index.
  /// </summary>
  public class ColumnBasedMaValueSet
  {
    private Dictionary<int, List<ColumnValue>> m_ColumnValues;
    public ColumnBasedMaValueSet()
    {
      m_ColumnValues = new Dictionary<int, List<ColumnValue>>();
    }

    public IEnumerable<ColumnValue> GetColumnValues(int columnIndex)
    {
      List<ColumnValue> res;
      m_ColumnValues.TryGetValue(columnIndex, out res);

      // Asking for a column that never received a value is treated as a wrong index rather than as
      // an empty sequence.
      if (res == null)
        throw new ArgumentException("Invalid column index");

      return res; 
    }

    internal void AddValue(int column, ColumnValue value)
    {
      List<ColumnValue> res;
      if (!m_ColumnValues.TryGetValue(column, out res))
      {
        // Lists are created lazily per column, so only columns that were actually added exist.
        res = new List<ColumnValue>(100);
        m_ColumnValues[column] = res;
      }

      res.Add(value);
    }
  }
  /// <summary>
  /// Shared evaluation settings passed down the whole expression tree; currently only the calendar
  /// used for weekday ordering and week starts.
  /// </summary>
  public class EvaluationContext
  {
    public MaCalendar Calendar { get; private set; }

    public EvaluationContext(DayOfWeek firstDayOfWeek, CalendarWeekRule weekOfYearRule)
    {
      Calendar = new MaCalendar(firstDayOfWeek, weekOfYearRule);
    }
  }
  /// <summary>
  /// Compares its Input against the evaluated other expression and yields 1 or 0 as a Double; only
  /// Less is handled and any other operation throws.
  /// </summary>
  public class MaBinaryComparisonExpression : MaValueResultWithValueInputExpression
  {
    private MaValueResultExpression m_Other;
    private ComparisonOperation m_Operation;

    public MaBinaryComparisonExpression(MaValueResultExpression other, ComparisonOperation operation)
    {
      m_Other = other;
      m_Operation = operation;
    }
    public override void Evaluate(EvaluationContext context)
    {
      // The other operand is evaluated on every call, and both sides must be Doubles or GetDouble
      // throws.
      m_Other.Evaluate(context);
      switch (m_Operation)
      {
        case ComparisonOperation.Less:
          m_Result = m_Input.GetDouble() < m_Other.Result.GetDouble() ? new MaValue(1) : new MaValue(0);
          break;
        default:
          throw new NotImplementedException("Unsupported operation " + m_Operation.ToString());
      }
    }
  }
  public class MaBinaryExpression
  {
  }
  /// <summary>
  /// Requires exactly one child before evaluating it through the multi-child base.
  /// </summary>
  public abstract class MaBitwiseOperationExpression : MaMultiChildMatrixResultExpression
  {
    public MaBitwiseOperationExpression() : base()
    { }

    public MaBitwiseOperationExpression(MaMatrixResultExpression[] children) : base(children)
    { }

    public override void Evaluate(EvaluationContext context)
    {
      if (m_Children == null)
        throw new ArgumentNullException("No child defined for a bitwise operation.");

      if (m_Children.Length != 1)
        throw new ArgumentOutOfRangeException("There must be exactly one child defined for a bitwise operation.");

      base.Evaluate(context);
    }
  }
  /// <summary>
  /// Produces a two-column matrix from its single child: column 0 is copied and column 1 is the sum
  /// of all remaining columns of that row. For example, [t, 1, 2, 3] becomes [t, 6].
  /// </summary>
  public class MaBitwiseSumOperationExpression : MaBitwiseOperationExpression
  {
    public MaBitwiseSumOperationExpression() : base()
    { }

    public MaBitwiseSumOperationExpression(MaMatrixResultExpression[] children) : base(children)
    { }

    public override void Evaluate(EvaluationContext context)
    {
      // The base call validates the child count and evaluates the child, so m_Children[0].Matrix
      // is filled before it is read.
      base.Evaluate(context);

      var evaluatedChild = m_Children[0].Matrix;
      m_Matrix = new MaMatrix(evaluatedChild.RowCount, 2);
      for (int row = 0; row < evaluatedChild.RowCount; row++)
      {
        var timestamp = evaluatedChild[row, 0];
        m_Matrix[row, 0] = timestamp;
        double sum = 0;
        for (int col = 1; col < evaluatedChild.ColumnCount; col++)
        {
          sum += evaluatedChild[row, col].GetDouble();
        }

        m_Matrix[row, 1] = new MaValue(sum);
      }
    }
  }
  /// <summary>
  /// Week arithmetic relative to a configurable first day of week, on the invariant culture's
  /// Gregorian calendar.
  /// </summary>
  public class MaCalendar
  {
    private DayOfWeek m_FirstDayOfWeek;
    private CalendarWeekRule m_WeekOfYearRule;
    private System.Globalization.Calendar m_Calendar;
    private int m_FirstDayOfWeekAsInt;

    public MaCalendar(DayOfWeek firstDayOfWeek, CalendarWeekRule weekOfYearRule)
    {
      m_Calendar = DateTimeFormatInfo.InvariantInfo.Calendar;
      m_FirstDayOfWeek = firstDayOfWeek;
      m_WeekOfYearRule = weekOfYearRule;

      m_FirstDayOfWeekAsInt = (int)m_FirstDayOfWeek;
    }
    /// <summary>
    /// Orders weekdays starting at the configured first day; with Monday first, Sunday sorts after
    /// Saturday.
    /// </summary>
    public int CompareDayOfWeek(DayOfWeek x, DayOfWeek y)
    {
      return GetDowAsIntForComparison(x).CompareTo(GetDowAsIntForComparison(y));
    }

    /// <summary>
    /// Weekdays numbered below the first day are shifted up by 7. With Monday (1) first, Sunday (0)
    /// becomes 7, so Monday through Sunday map to 1 to 7.
    /// </summary>
    private int GetDowAsIntForComparison(DayOfWeek x)
    {
      int res = (int)x;
      if (res < m_FirstDayOfWeekAsInt)
        res += 7;

      return res;
    }

    /// <summary>
    /// Week number within the year according to the week rule and first day given at construction.
    /// </summary>
    public int GetDiscreteWeekOfYear(DateTime dt)
    {
      return m_Calendar.GetWeekOfYear(dt, m_WeekOfYearRule, m_FirstDayOfWeek);
    }

    /// <summary>
    /// Returns the midnight of the first day of the week containing dt. With Monday first: for a
    /// Wednesday, val = 3 - 1 = 2 and the date moves back 2 days. For a Sunday, val = 0 - 1 = -1,
    /// becomes 6, and it moves back 6 days to Monday.
    /// </summary>
    public DateTime GetContinuousWeekOfYear(DateTime dt)
    {
      int val = (int)dt.DayOfWeek - (int)m_FirstDayOfWeek;
      if (val < 0)
        val += 7;

      return dt.AddDays(-1*val).Date;
    }
  }
  /// <summary>
  /// Groups the child's rows by the bucket definitions and aggregates the chosen data columns per
  /// group into a new matrix.
  /// </summary>
  public class MaComplexAggregationExpression : MaSingleChildMatrixResultExpression
  {
    private BucketDefinition[] m_BucketDefinition;
    private AggregationDefinition[] m_AggregationDefinition;
    private int[] m_DataColumnIndexes;
    private int? m_TimestampColumn;
    public MaComplexAggregationExpression(
      MaMatrixResultExpression child,
      BucketDefinition[] bucketDefinition,
      int? timestampColumn,
      int[] dataColumnIndexes,
      AggregationDefinition[] aggregationDefinition)
      : base(child)
    {
      m_BucketDefinition = bucketDefinition;
      m_AggregationDefinition = aggregationDefinition;
      m_DataColumnIndexes = dataColumnIndexes;
      m_TimestampColumn = timestampColumn;
    }

    public override void Evaluate(EvaluationContext context)
    {
      if (m_Child == null)
        throw new ArgumentNullException("child");

      // Evaluates the child so its Matrix is available as the source.
      base.Evaluate(context);

      var sourceMatrix = m_Child.Matrix;
      AggregationBuckets buckets = new AggregationBuckets(sourceMatrix, m_BucketDefinition);
      // Every source row is assigned to exactly one leaf bucket before the result matrix is built.
      for (int row = 0; row < sourceMatrix.RowCount; row++)
      {
        buckets.AssignData(context, m_TimestampColumn, row, m_DataColumnIndexes);
      }

      m_Matrix = buckets.CreateResultMatrix(m_AggregationDefinition);
    }
  }
  /// <summary>
  /// Reads a semicolon-separated file whose first field per line is a date and whose remaining
  /// fields are numbers, keeping rows whose date lies between m_From and m_To.
  /// </summary>
  public class MaCsvDataSourceExpression : MaDataSourceExpression
  {
    private static readonly char[] m_SplitChars = new char[] { ';' };
    private const String InvalidFormatExcText = "Invalid format";

    private string m_FileName;

    public MaCsvDataSourceExpression(string fileName, DateTime from, DateTime to)
      : base(from, to)
    {
      m_FileName = fileName;
    }

    public override void Evaluate(EvaluationContext context)
    {
      // Dates are parsed with German culture conventions regardless of the machine's culture.
      var culture = new CultureInfo("de-DE");


      List<Tuple<DateTime, double[]>> values = new List<Tuple<DateTime, double[]>>();
      var lines = File.ReadAllLines(m_FileName).Select(a => a.Split(m_SplitChars, StringSplitOptions.None)).ToList();
      // An empty file fails immediately; a header with fewer than two fields is rejected as not
      // being data.
      if (lines.Count() == 0)
        throw new Exception("No data found in file");

      if (lines[0].Length < 2)
        throw new Exception("No valid data");
      else
        lines.RemoveAt(0); //do not parse the first line with the column names

      DateTime dt = DateTime.Now; //init
      foreach (var line in lines)
      {
        // The first line with fewer than two fields, such as a blank line, ends reading; later
        // lines are ignored.
        if (line == null || line.Length < 2)
          break;

        try
        {
          // Any parse failure of the date field is rethrown as FormatException, so one bad date
          // aborts the whole read.
          dt = DateTime.Parse(line[0], culture);
        }
        catch
        {
          throw new FormatException("Invalid Data format");
        }

        // Rows before the range are skipped, but the first row after m_To stops reading, so rows
        // are expected in ascending date order.
        if (dt.CompareTo(m_From) < 0)
          continue;
        if (dt.CompareTo(m_To) > 0)
          break;

        var data = new double[line.Length - 1];

        // Numbers use the thread's current culture; a field that fails to parse leaves 0 in its
        // slot.
        for (int i = 1; i < line.Length; i++)
          double.TryParse(line[i], out data[i - 1]);

        // The parsed date is marked as UTC without any conversion of its value.
        values.Add(new Tuple<DateTime, double[]>(DateTime.SpecifyKind(dt, DateTimeKind.Utc), data));
      }

      FillMatrix(context, values);
    }

    /// <summary>
    /// The column count comes from the first row. With no rows in range the matrix is set to an
    /// empty matrix.
    /// </summary>
    private void FillMatrix(EvaluationContext context, List<Tuple<DateTime, double[]>> values)
    {
      // A null list is treated the same as an empty one.
      if (values == null || values.Count == 0)
      {
        m_Matrix = MaMatrix.Empty;
        return;
      }

      int rows = values.Count;
      int columns = 1 + values[0].Item2.Length;
      m_Matrix = new MaMatrix(rows, columns);
      for (int i = 0; i < rows; i++)
      {
        // Column 0 becomes a continuous ExactTimestamp date built with the context calendar; each
        // parsed number fills the columns from 1 on.
        m_Matrix[i, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, values[i].Item1));
        for (int j = 0; j < values[i].Item2.Length; j++)
        {
          m_Matrix[i, 1 + j] = new MaValue(values[i].Item2[j]);
        }
      }
    }
  }
  /// <summary>
  /// Base for expressions that produce a matrix from external data limited to an inclusive date
  /// range.
  /// </summary>
  public abstract class MaDataSourceExpression : MaMatrixResultExpression
  {
    protected DateTime m_From;
    protected DateTime m_To;
    public MaDataSourceExpression(DateTime from, DateTime to)
    {
      m_From = from;
      m_To = to;
    }
  }
  /// <summary>
  /// A date value that is either continuous, an actual point or interval start, or discrete, with
  /// only one component such as year, hour or weekday meaningful. Equality and ordering depend on
  /// that kind.
  /// </summary>
  public struct MaDateTime : IComparable<MaDateTime>
  {
    /// <summary>
    /// Indexed by (int)DayOfWeek; only the weekday of each entry is read back by TextValue and
    /// CompareTo, so each entry must fall on the weekday whose number is its index.
    /// </summary>
    static readonly DateTime[] WeekDays = new DateTime[]
      {
        new DateTime(2000, 1, 9, 0, 0, 0, DateTimeKind.Utc),
        new DateTime(2000, 1, 3, 0, 0, 0, DateTimeKind.Utc),
        new DateTime(2000, 1, 4, 0, 0, 0, DateTimeKind.Utc),
        new DateTime(2000, 1, 5, 0, 0, 0, DateTimeKind.Utc),
        new DateTime(2000, 1, 6, 0, 0, 0, DateTimeKind.Utc),
        new DateTime(2000, 1, 7, 0, 0, 0, DateTimeKind.Utc),
        new DateTime(2000, 1, 8, 0, 0, 0, DateTimeKind.Utc)
      };
    private MaDateInterval m_DateInterval;
    private MaDateKind m_DateKind;
    private DateTime m_DateTime;
    private MaCalendar m_Calendar;

    public MaDateInterval DateInterval
    {
      get { return m_DateInterval; }
    }
    public MaDateKind DateKind
    {
      get { return m_DateKind; }
    }
    public DateTime DateTime
    {
      get { return m_DateTime; }
    }

    /// <summary>
    /// A continuous value keeps the full DateTime, and ordering compares it completely.
    /// </summary>
    public MaDateTime(MaCalendar calendar, MaDateInterval interval, DateTime dt)
    {
      m_DateInterval = interval;
      m_DateKind = MaDateKind.Continuous;
      m_DateTime = dt;
      m_Calendar = calendar;
    }

    public MaDateTime(MaCalendar calendar, DayOfWeek dayOfWeek) //special constructor for discrete day of week.
    {
      m_DateInterval = MaDateInterval.DayOfWeek;
      m_DateKind = MaDateKind.Discrete;
      // The modulo keeps the index within the seven entries of WeekDays.
      m_DateTime = WeekDays[(int)dayOfWeek % 7];
      m_Calendar = calendar;
    }

    /// <summary>
    /// Builds a discrete value from a number: a weekday index, an hour of the day 0 to 23, or a
    /// year, stored as a placeholder date carrying only that component; other intervals throw.
    /// </summary>
    public MaDateTime(MaCalendar calendar, MaDateInterval interval, int number)
    {
      m_DateInterval = interval;
      m_DateKind = MaDateKind.Discrete;
      // note: handling of DayOfWeek is a bit ugly! If we want to change the first day of week, then we need to adopt the time for comparisons
      // therefore this is more than a hint: MUST be kept in sync with WeekDays array!
      switch (interval)
      {
        case MaDateInterval.DayOfWeek:
          m_DateTime = WeekDays[number % 7];
          break;
        case MaDateInterval.Hour:
          // DateTime's constructor throws for an hour outside 0 to 23.
          m_DateTime = new DateTime(2000, 1, 1, number, 0, 0);
          break;
        case MaDateInterval.Year:
          m_DateTime = new DateTime(number, 1, 1, 0, 0, 0);
          break;
        default:
          throw new NotImplementedException("Unsupported type: " + interval.ToString());
      }

      m_Calendar = calendar;
    }

    /// <summary>
    /// Discrete values print only their component, for example Year(2020); continuous ones print
    /// the date or week start in the current culture's short format.
    /// </summary>
    public string TextValue
    {
      get
      {
        if (m_DateKind == MaDateKind.Discrete)
        {
          switch (m_DateInterval)
          {
            case MaDateInterval.Year:
              return string.Format(CultureInfo.InvariantCulture, "Year({0})", m_DateTime.Year);
            case MaDateInterval.DayOfWeek:
              return string.Format(CultureInfo.InvariantCulture, "DayOfWeek({0})", m_DateTime.DayOfWeek);
            case MaDateInterval.Hour:
              return string.Format(CultureInfo.InvariantCulture, "Hour({0})", m_DateTime.Hour);
            default:
              return "NotImpl TextValue for discrete " + m_DateInterval.ToString();
          }
        }
        else
        {
          switch (m_DateInterval)
          {
            case MaDateInterval.ExactTimestamp:
              return m_DateTime.ToString();
            case MaDateInterval.WeekOfYear:
              return string.Format("WeekOfYear({0})", m_DateTime.Date.ToShortDateString());
            case MaDateInterval.DayOfYear:
              return string.Format("DayOfYear({0})", m_DateTime.Date.ToShortDateString());
            default:
              return "NotImpl TextValue for continuous " + m_DateInterval.ToString();
          }
        }
      }
    }

    public override string ToString()
    {
      return TextValue;
    }

    /// <summary>
    /// Equality is defined as CompareTo returning 0, so two discrete Years are equal whenever their
    /// year matches.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is MaDateTime)
        return CompareTo((MaDateTime)obj) == 0;

      return false;
    }

    public override int GetHashCode()
    {
      return (int)m_DateTime.Ticks; //just for now.
    }

    /// <summary>
    /// Values of different intervals order by the enum value of the interval. Discrete values
    /// compare only their component, with weekdays ordered by the calendar's first day. Continuous
    /// values compare the full DateTime.
    /// </summary>
    public int CompareTo(MaDateTime other)
    {
      if (m_DateInterval != other.m_DateInterval)
        return m_DateInterval.CompareTo(other.m_DateInterval);

      if (m_DateKind == MaDateKind.Discrete)
      {
        switch (m_DateInterval)
        {
          case MaDateInterval.Year:
            return m_DateTime.Year.CompareTo(other.m_DateTime.Year);
          case MaDateInterval.DayOfWeek:
            return m_Calendar.CompareDayOfWeek(m_DateTime.DayOfWeek, other.m_DateTime.DayOfWeek);
          case MaDateInterval.Hour:
            return m_DateTime.Hour.CompareTo(other.m_DateTime.Hour);
          default:
            throw new NotImplementedException("Unsupported discrete m_DateTimeInterval type for comparison " + m_DateInterval.ToString());
        }
      }
      else
        return m_DateTime.CompareTo(other.m_DateTime);
    }
  }
  /// <summary>
  /// Every expression is evaluated in place; its result is read afterwards through Result or
  /// Matrix.
  /// </summary>
  public abstract class MaExpression
  {
    public abstract void Evaluate(EvaluationContext context);
    public const string OnlyContinousSourceIsSupportedText = "Only continous source is supported.";
  }
  /// <summary>
  /// Result holds the value from the most recent Evaluate call.
  /// </summary>
  public abstract class MaValueResultExpression : MaExpression
  {
    protected MaValue m_Result;

    public MaValue Result
    {
      get { return m_Result; }
    }
  }
  /// <summary>
  /// Evaluate simply publishes the value fixed at construction.
  /// </summary>
  public class MaConstExpression : MaValueResultExpression
  {
    private MaValue m_Value;

    public MaConstExpression(MaValue value)
    {
      m_Value = value;
    }

    public override void Evaluate(EvaluationContext context)
    {
      m_Result = m_Value;
    }
  }

  /// <summary>
  /// Input is set by the caller before each Evaluate, as the bucket definition does per row.
  /// </summary>
  public abstract class MaValueResultWithValueInputExpression : MaValueResultExpression
  {
    protected MaValue m_Input;
    public MaValue Input
    {
      set { m_Input = value; }
    }
  }
  /// <summary>
  /// Matrix stays null until Evaluate has run.
  /// </summary>
  public abstract class MaMatrixResultExpression : MaExpression
  {
    protected MaMatrix m_Matrix;
    public MaMatrix Matrix { get { return m_Matrix; } }
  }
  /// <summary>
  /// Subclasses call this base Evaluate first so the child's Matrix exists before they read it.
  /// </summary>
  public abstract class MaSingleChildMatrixResultExpression : MaMatrixResultExpression
  {
    protected MaMatrixResultExpression m_Child;
    public MaSingleChildMatrixResultExpression(MaMatrixResultExpression child)
    {
      m_Child = child;
    }

    public override void Evaluate(EvaluationContext context)
    {
      m_Child.Evaluate(context);
    }
  }
  /// <summary>
  /// Children are evaluated in array order; a null array evaluates nothing.
  /// </summary>
  public abstract class MaMultiChildMatrixResultExpression : MaMatrixResultExpression
  {
    protected MaMatrixResultExpression[] m_Children;

    public MaMultiChildMatrixResultExpression()
    {
      m_Children = null;
    }

    public MaMultiChildMatrixResultExpression(MaMatrixResultExpression[] children)
    {
      m_Children = children;
    }

    public override void Evaluate(EvaluationContext context)
    {
      if (m_Children != null)
      {
        foreach (var child in m_Children)
        {
          child.Evaluate(context);
        }
      }
    }
  }
  /// <summary>
  /// Turns a DateTime input into a bucket key. Discrete kinds keep only weekday, hour or year, so
  /// different days can share a key; continuous kinds keep the week start or the date.
  /// </summary>
  public class MaExtractDateIntervalExpression : MaValueResultWithValueInputExpression
  {
    private MaDateInterval m_IntervalType;
    private MaDateKind m_Kind;
    public MaExtractDateIntervalExpression( MaDateInterval intervalType, MaDateKind kind)
    {
      m_IntervalType = intervalType; 
      m_Kind = kind;
    }

    public override void Evaluate(EvaluationContext context)
    {
      // The input must be a DateTime MaValue, otherwise GetDateTime throws.
      if (m_Kind == MaDateKind.Discrete)
      {
        switch (m_IntervalType)
        {
          case MaDateInterval.DayOfWeek:
            m_Result = new MaValue(new MaDateTime(context.Calendar, m_Input.GetDateTime().DateTime.DayOfWeek));
            break;
          case MaDateInterval.Hour:
            m_Result = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.Hour, m_Input.GetDateTime().DateTime.Hour));
            break;
          case MaDateInterval.Year:
            m_Result = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.Year, m_Input.GetDateTime().DateTime.Year));
            break;
          default:
            throw new NotImplementedException("Unsupported discrete interval type " + m_IntervalType);
        }
      }
      else
      {
        switch (m_IntervalType)
        {
          case MaDateInterval.WeekOfYear:
            // The week key is the date of the week's first day, so weeks spanning a year boundary
            // stay one bucket.
            m_Result = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.WeekOfYear, context.Calendar.GetContinuousWeekOfYear(m_Input.GetDateTime().DateTime)));
            break;
          case MaDateInterval.DayOfYear:
            m_Result = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.DayOfYear, m_Input.GetDateTime().DateTime.Date));
            break;
          default:
            throw new NotImplementedException("Unsupported continuous interval type " + m_IntervalType);
        }
      }
    }
  }
  /// <summary>
  /// Fixed-size two-dimensional grid of MaValue cells.
  /// </summary>
  public class MaMatrix
  {
    /// <summary>
    /// A single shared 0x0 instance used for empty results.
    /// </summary>
    public static readonly MaMatrix Empty = new MaMatrix(0, 0);

    private MaValue[,] m_Matrix;

    public int RowCount { get; private set; }
    public int ColumnCount { get; private set; }

    public MaMatrix(int rowCount, int columnCount)
    {
      // The assignment expressions set RowCount and ColumnCount and pass the same sizes to the
      // array.
      m_Matrix = new MaValue[RowCount = rowCount, ColumnCount = columnCount];
    }

    public MaValue this[int row, int column]
    {
      get { return m_Matrix[row, column]; }
      set { m_Matrix[row, column] = value; }
    }

    /// <summary>
    /// Writes one line per row with cells separated by tabs, using each cell's TextValue.
    /// </summary>
    public void DebugPrint(TextWriter tw)
    {
      for (int row = 0; row < RowCount; row++)
      {
        for (int col = 0; col < ColumnCount; col++)
        {
          if (col > 0)
            tw.Write("\t");

          tw.Write(m_Matrix[row, col].TextValue);
        }
        tw.WriteLine();
      }
    }

    /// <summary>
    /// Unittesting now uses the entire data. In this way I still have less precission in comparison.
    /// </summary>
    public void RoundDoubles(int decimalPlaces)
    {
      for (int row = 0; row < RowCount; row++)
      {
        for (int col = 0; col < ColumnCount; col++)
        {
          // The type check makes GetDoubleUnsafe return a real double here; cells of other types
          // are left unchanged.
          if (m_Matrix[row, col].Type == MaValueType.Double)
            m_Matrix[row, col] = new MaValue(Math.Round(m_Matrix[row, col].GetDoubleUnsafe(), decimalPlaces));
        }
      }
    }

    /// <summary>
    /// Equal when sizes match and each cell is equal by MaValue.Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
      var mtrx = obj as MaMatrix;
      if (mtrx != null)
      {
        if (mtrx.ColumnCount != ColumnCount || mtrx.RowCount != RowCount)
          return false;

        for (int r = 0; r < RowCount; r++)
        {
          for (int c = 0; c < ColumnCount; c++)
          {
            if (!mtrx[r, c].Equals(this[r, c]))
              return false;
          }
        }

        return true;
      }

      return false; //casting not possible
    }

    /// <summary>
    /// Depends only on the size, so matrices that are equal cell by cell share a hash.
    /// </summary>
    public override int GetHashCode()
    {
      return ColumnCount * RowCount;
    }
  }
  /// <summary>
  /// Tagged value that holds a Double, a DateTime or Null, with only the field matching m_Type
  /// meaningful.
  /// </summary>
  public struct MaValue : IComparable<MaValue>
  {
    public static readonly MaValue Null = new MaValue { m_Type = MaValueType.Null };

    private MaValueType m_Type;
    private double m_DoubleValue;
    private MaDateTime m_DateTime;

    public MaValueType Type
    {
      get { return m_Type; }
    }

    public MaValue(double value)
      : this()
    {
      m_Type = MaValueType.Double;
      m_DoubleValue = value;
    }
    public MaValue(MaDateTime dateTime)
      : this()
    {
      m_Type = MaValueType.DateTime;
      m_DateTime = dateTime;
    }

    /// <summary>
    /// Returns the stored double without checking the type; for non-Double values this is whatever
    /// the field holds.
    /// </summary>
    public double GetDoubleUnsafe()
    {
      return m_DoubleValue;
    }

    public double GetDouble()
    {
      if (m_Type != MaValueType.Double)
        throw new InvalidOperationException("Value is not a double.");

      return m_DoubleValue;
    }
    public MaDateTime GetDateTime()
    {
      if (m_Type != MaValueType.DateTime)
        throw new InvalidOperationException("Value is not a date time.");

      return m_DateTime;
    }

    /// <summary>
    /// Debug form showing all fields; TextValue is the display form.
    /// </summary>
    public override string ToString()
    {
      return string.Format("type: {0}, D:{1} DT:{2}", m_Type, m_DoubleValue, m_DateTime);
    }

    public string TextValue
    {
      get
      {
        switch (m_Type)
        {
          case MaValueType.Double:
            // Invariant culture keeps the decimal point independent of the machine's culture.
            return m_DoubleValue.ToString(CultureInfo.InvariantCulture);
          case MaValueType.DateTime:
            return m_DateTime.TextValue;
          case MaValueType.Null:
            return "<NULL>";
          default:
            return "NotImpl " + m_Type.ToString();
        }
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is MaValue)
        return CompareTo((MaValue)obj) == 0;

      return false;
    }

    /// <summary>
    /// Uses only the type, which stays consistent with Equals since equal values always share a
    /// type.
    /// </summary>
    public override int GetHashCode()
    {
      return (int)m_Type;
    }

    /// <summary>
    /// Values of different types order by the MaValueType enum value. Two values of the same type
    /// other than Double or DateTime, such as two Nulls, throw here.
    /// </summary>
    public int CompareTo(MaValue other)
    {
      if (m_Type != other.m_Type)
        return m_Type.CompareTo(other.m_Type);

      switch (m_Type)
      {
        case MaValueType.Double:
          return m_DoubleValue.CompareTo(other.m_DoubleValue);
        case MaValueType.DateTime:
          return m_DateTime.CompareTo(other.m_DateTime);
        default:
          throw new NotImplementedException("Unsupported MaValue type for comparison. " + m_Type.ToString());
      }
    }
  }
}
