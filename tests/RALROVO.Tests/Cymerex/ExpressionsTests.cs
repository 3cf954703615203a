/*
 * Tests the matrix expressions: a CSV source copied beside the test assembly, a DB source, the
 * bitwise sum operation, and the complex aggregation that buckets rows by date intervals. Each
 * expression tree is built, evaluated with an EvaluationContext that fixes the first day of the
 * week and the week rule, and then its Matrix is read. Column 0 holds the row time and later
 * columns hold data, except in aggregation results, where the bucket keys come first.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALROVO.Cymerex.Analytics.Expressions;
using RALROVO.Cymerex.Analytics.Expressions.Db;
using Xunit;

namespace RALROVO.Tests.Cymerex
{
    public class ExpressionsTests
    {
        static readonly string Csv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cymerex", "cymerex.csv");
        /// <summary>
        /// Monday and FirstFourDayWeek decide where week buckets start and how week numbers are
        /// counted.
        /// </summary>
        static EvaluationContext Ctx() => new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
        /// <summary>
        /// The widest possible range, so every row of the CSV is read.
        /// </summary>
        static MaCsvDataSourceExpression All() => new MaCsvDataSourceExpression(Csv, DateTime.MinValue, DateTime.MaxValue);
        /// <summary>
        /// Collects column c of every row through f, so a whole column can be compared with an
        /// expected array.
        /// </summary>
        static IEnumerable<T> Col<T>(MaMatrix m, int c, Func<MaValue, T> f) => Enumerable.Range(0, m.RowCount).Select(r => f(m[r, c]));

        [Fact]
        public void DemoProgramPrintsKonecAfterSummingTheDbSource()
        {
            // Main is static and non-public in the demo assembly, so it is reached by reflection.
            // Console.Out is restored in finally so that a throwing Main cannot leave the console
            // redirected.
            var main = Type.GetType("RALROVO.Cymerex.Analytics.Expressions.Demo.Program, RALROVO.Cymerex.Analytics.Expressions.Demo")
                .GetMethod("Main", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var output = new StringWriter();
            var old = Console.Out;
            Console.SetOut(output);
            try { main.Invoke(null, new object[] { new string[0] }); }
            finally { Console.SetOut(old); }
            Assert.Equal("konec...", output.ToString().Trim());

            // The same job as Main wires it: each minute row sums minute-of-hour and hour.
            var f = new MaBitwiseSumOperationExpression(new MaMatrixResultExpression[] { new MaDbDataSourceExpression(DateTime.MinValue, DateTime.MaxValue) });
            f.Evaluate(Ctx());
            // 1440 rows means one row per minute of a day. Row 125 is minute 125 of the day, which
            // is hour 2, minute 5, so its sum is 5 + 2.
            Assert.Equal(1440, f.Matrix.RowCount);
            Assert.Equal(5.0 + 2.0, f.Matrix[125, 1].GetDouble());
        }

        [Fact]
        public void BitwiseSumAddsTheDataColumnsOfEachCsvRowInRange()
        {
            // The range keeps two CSV rows. Each output row keeps the source time in column 0 and
            // holds that row's data columns added in column 1.
            var src = new MaCsvDataSourceExpression(Csv, new DateTime(2016, 12, 30), new DateTime(2017, 1, 1, 12, 0, 0));
            var sum = new MaBitwiseSumOperationExpression(new MaMatrixResultExpression[] { src });
            sum.Evaluate(Ctx());
            Assert.Equal(2, sum.Matrix.RowCount);
            Assert.Equal(new DateTime(2016, 12, 30, 10, 30, 0), sum.Matrix[0, 0].GetDateTime().DateTime);
            Assert.Equal(7.0, sum.Matrix[0, 1].GetDouble());
            Assert.Equal(11.0, sum.Matrix[1, 1].GetDouble());

            // With two input matrices, Evaluate throws ArgumentOutOfRangeException.
            var twoChildren = new MaBitwiseSumOperationExpression(new MaMatrixResultExpression[] { All(), All() });
            Assert.Throws<ArgumentOutOfRangeException>(() => twoChildren.Evaluate(Ctx()));
        }

        [Fact]
        public void AnEmptyCsvCellKeepsItsColumnAndARangeWithoutRowsAggregatesToNoRows()
        {
            var csv = Path.Combine(Path.GetTempPath(), "cymerex-" + Guid.NewGuid().ToString("N") + ".csv");
            // A header plus one row whose column A is empty. Column 2 still reads 2.0, so the
            // empty cell kept its column instead of shifting B left.
            File.WriteAllLines(csv, new[] { "Time;A;B", "29.12.2016 10:00;;2" });
            var src = new MaCsvDataSourceExpression(csv, DateTime.MinValue, DateTime.MaxValue);
            src.Evaluate(Ctx());
            // The file is deleted before Matrix is read, which shows that Evaluate has already
            // loaded the data.
            File.Delete(csv);
            Assert.Equal(2.0, src.Matrix[0, 2].GetDouble());

            // The range starts after every CSV row. Grouping by the hour of column 0 and averaging
            // column 1 over no input yields zero rows rather than an error.
            var expr = new MaComplexAggregationExpression(new MaCsvDataSourceExpression(Csv, new DateTime(2018, 1, 1), DateTime.MaxValue),
                new BucketDefinition[] { new MaValueInputFromMatrixColumnBucketDefinition(0, new MaExtractDateIntervalExpression(MaDateInterval.Hour, MaDateKind.Discrete)) },
                0, new[] { 1 }, new AggregationDefinition[] { new MatrixColumnAggregationDefinition(1, AggregationType.Avg) });
            expr.Evaluate(Ctx());
            Assert.Equal(0, expr.Matrix.RowCount);
        }

        [Fact]
        public void WeekBucketsSpanTheYearEndAndNestHourBuckets()
        {
            // The week bucket (continuous) sits outside the hour bucket (discrete). Result columns
            // are the week's start date, the hour label text, and the average of column 1 for that
            // week and hour. The first week holds hours 10 and 11, and the next week holds hour
            // 10.
            var expr = new MaComplexAggregationExpression(All(),
                new BucketDefinition[] {
                    new MaValueInputFromMatrixColumnBucketDefinition(0, new MaExtractDateIntervalExpression(MaDateInterval.WeekOfYear, MaDateKind.Continuous)),
                    new MaValueInputFromMatrixColumnBucketDefinition(0, new MaExtractDateIntervalExpression(MaDateInterval.Hour, MaDateKind.Discrete)) },
                0, new[] { 1 },
                new AggregationDefinition[] { new MatrixColumnAggregationDefinition(1, AggregationType.Avg) });
            expr.Evaluate(Ctx());
            // Thu 29.12.2016 to Sun 01.01.2017 are the week of Monday 26.12.2016; Mon 02.01.2017 starts the next.
            var week = new DateTime(2016, 12, 26);
            Assert.Equal(new[] { week, week, week.AddDays(7) }, Col(expr.Matrix, 0, v => v.GetDateTime().DateTime));
            Assert.Equal(new[] { "Hour(10)", "Hour(11)", "Hour(10)" }, Col(expr.Matrix, 1, v => v.TextValue));
            Assert.Equal(new[] { 2.0, 5.0, 7.0 }, Col(expr.Matrix, 2, v => v.GetDouble()));
        }
    }
}
