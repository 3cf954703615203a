using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NUnit.Framework;
using System.Globalization;
using System.IO;

namespace RALROVO.Cymerex.Analytics.Expressions.UnitTests
{
    /// <summary>
    /// Summary description for BasicStructuresTests
    /// </summary>
    [TestFixture]
    public class BasicStructuresTests
    {
        /// <summary>
        /// Test CSV source (source with times is now the standard in CYMEREX)
        /// </summary>
        [Test]
        public void ParseTableTest1()
        {
            // The range is 01:00 to 06:00 UTC, and both ends are kept: the expected table starts
            // at 01:00 and ends at 06:00, half-hourly, giving 11 rows.
            var dataSrc = new MaCsvDataSourceExpression(@".\TestData\sample0.csv", new DateTime(2016, 1, 1, 1, 0, 0, DateTimeKind.Utc),
                new DateTime(2016, 1, 1, 6, 0, 0, DateTimeKind.Utc));        // hours from 1 to 6 utc

            // The expected timestamps are built from context.Calendar, so they share the calendar
            // of the evaluated result.
            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            // triggers the full evaluation process
            dataSrc.Evaluate(context);

            // 11 rows, one per half hour from 01:00 to 06:00 inclusive; column 0 holds the
            // timestamp and column 1 the reading.
            var intendedMatrix = new MaMatrix(11, 2);
            intendedMatrix[0, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 1, 0, 0, DateTimeKind.Utc)));
            intendedMatrix[0, 1] = new MaValue(39742.0);
            intendedMatrix[1, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 1, 30, 0, DateTimeKind.Utc)));
            intendedMatrix[1, 1] = new MaValue(39757.0);
            intendedMatrix[2, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 2, 0, 0, DateTimeKind.Utc)));
            intendedMatrix[2, 1] = new MaValue(39773.0);
            intendedMatrix[3, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 2, 30, 0, DateTimeKind.Utc)));
            intendedMatrix[3, 1] = new MaValue(39788.0);
            intendedMatrix[4, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 3, 0, 0, DateTimeKind.Utc)));
            intendedMatrix[4, 1] = new MaValue(39804.0);
            intendedMatrix[5, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 3, 30, 0, DateTimeKind.Utc)));
            intendedMatrix[5, 1] = new MaValue(39820.0);
            intendedMatrix[6, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 4, 0, 0, DateTimeKind.Utc)));
            intendedMatrix[6, 1] = new MaValue(39839.0);
            intendedMatrix[7, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 4, 30, 0, DateTimeKind.Utc)));
            intendedMatrix[7, 1] = new MaValue(39857.0);
            intendedMatrix[8, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 5, 0, 0, DateTimeKind.Utc)));
            intendedMatrix[8, 1] = new MaValue(39873.0);
            intendedMatrix[9, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 5, 30, 0, DateTimeKind.Utc)));
            intendedMatrix[9, 1] = new MaValue(39889.0);
            intendedMatrix[10, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 6, 0, 0, DateTimeKind.Utc)));
            intendedMatrix[10, 1] = new MaValue(39905.0);

            // Matrix equality must compare cell contents, since the expected and actual matrices
            // are separate instances.
            Assert.AreEqual(intendedMatrix, dataSrc.Matrix);
            // small change, shouldn't match
            intendedMatrix[6, 1] = new MaValue(39838.0);
            // A change of 1.0 in a single reading must break equality, so values are compared
            // exactly and not within a tolerance.
            Assert.AreNotEqual(intendedMatrix, dataSrc.Matrix);
            intendedMatrix[6, 1] = new MaValue(39839.0);
            Assert.AreEqual(intendedMatrix, dataSrc.Matrix);
            // small change, shouldn't match
            intendedMatrix[6, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 4, 0, 1, DateTimeKind.Utc)));
            // A one-second shift in a timestamp must also break equality, so time cells are
            // compared to the second.
            Assert.AreNotEqual(intendedMatrix, dataSrc.Matrix);
            intendedMatrix[6, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.ExactTimestamp, new DateTime(2016, 1, 1, 4, 0, 0, DateTimeKind.Utc)));
            Assert.AreEqual(intendedMatrix, dataSrc.Matrix);
        }

        [Test]
        public void ComplexAggregationTest1()
        {
            // The range from DateTime.MinValue to DateTime.MaxValue lets every row of the file
            // through.
            var dataSrc = new MaCsvDataSourceExpression(@".\TestData\sample1.csv", new DateTime(DateTime.MinValue.Ticks), new DateTime(DateTime.MaxValue.Ticks));

            var expr = new MaComplexAggregationExpression(dataSrc, 
                new BucketDefinition[] 
                { 
                    // takes days of week from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     // day of week
                                new MaExtractDateIntervalExpression(MaDateInterval.DayOfWeek, MaDateKind.Discrete)),
                    // require this complex bucket to be non-empty
                }, 0, new int[] { 1 },
                new AggregationDefinition[] 
                { 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Avg), // on second column calculate avg 
                });

            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            expr.Evaluate(context);
            expr.Matrix.DebugPrint(Console.Out);
            // Rounding to 9 places lets the expected means below, written with 9 decimals, compare
            // exactly.
            expr.Matrix.RoundDoubles(9);

            var aggregatedMatrix = new MaMatrix(7, 2);

            // With a Monday week start, row 0 is Monday, so (i + 1) % 7 maps rows 0..6 to
            // DayOfWeek values 1..6 and then 0 (Sunday last).
            for (int i = 0; i != 7; ++i)
            {
                aggregatedMatrix[i, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.DayOfWeek, (i + 1) % 7));
            }

            aggregatedMatrix[0, 1] = new MaValue(204430.008884804);
            aggregatedMatrix[1, 1] = new MaValue(205198.280637255);
            aggregatedMatrix[2, 1] = new MaValue(205987.487745098);
            aggregatedMatrix[3, 1] = new MaValue(206759.694546569);
            aggregatedMatrix[4, 1] = new MaValue(204313.484379739);
            aggregatedMatrix[5, 1] = new MaValue(203260.046568627);
            aggregatedMatrix[6, 1] = new MaValue(203749.048436542);

            Assert.AreEqual(aggregatedMatrix, expr.Matrix);
        }

        [Ignore("432 has no discrete DayOfYear bucket: MaExtractDateIntervalExpression throws NotImplementedException (see README)")]
        [Test]
        public void ComplexAggregationTest2()
        {
            var dataSrc = new MaCsvDataSourceExpression(@".\TestData\sample1.csv", new DateTime(DateTime.MinValue.Ticks), new DateTime(DateTime.MaxValue.Ticks));

            var expr = new MaComplexAggregationExpression(dataSrc,
                new BucketDefinition[] 
                { 
                    // takes days of week from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     // day of week
                                new MaExtractDateIntervalExpression(MaDateInterval.DayOfWeek, MaDateKind.Discrete)),
                    // takes days of year from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     // day of year
                                new MaExtractDateIntervalExpression(MaDateInterval.DayOfYear, MaDateKind.Discrete)),
                    
                    // require this complex bucket to be non-empty
                }, 0, new int[] { 1 },
                new AggregationDefinition[] 
                { 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Avg), // on second column calculate avg 
                });

            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            expr.Evaluate(context);
            // No assertion follows; the test passes as long as evaluating two nested buckets and
            // rounding raise no exception.
            expr.Matrix.RoundDoubles(9);
        }

#if CYMEREX_MONTH_AND_DAY_OF_MONTH // left out: MonthOfYear, DayOfMonth and MaDateKind.Original are not in 432 (see README)
        [Test]
        public void ComplexAggregationTest3()
        {
            string resultPath = @".\TestData\RESULT\AGT3_result.csv"; 
            string outputPath = @".\TestData\agt3.csv";

            var dataSrc = new MaCsvDataSourceExpression(@".\TestData\sample1.csv", new DateTime(DateTime.MinValue.Ticks), new DateTime(DateTime.MaxValue.Ticks));

            var expr = new MaComplexAggregationExpression(dataSrc,
                new BucketDefinition[] 
                { 
                    // takes month from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     
                                new MaExtractDateIntervalExpression(MaDateInterval.MonthOfYear, MaDateKind.Original)),
                    
                    // require this complex bucket to be non-empty
                }, 0, new int[] { 1 },
                new AggregationDefinition[] 
                { 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Mean), // on second column calculate avg 
                });

            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            expr.Evaluate(context);
            expr.Matrix.DebugPrint(Console.Out);

            // The result is written to resultPath, and outputPath is the file it is compared with.
            SaveData(resultPath, expr);

            // IsDifferent compares line by line, so the written file must match the other file's
            // row order and text formatting exactly.
            Assert.AreEqual(false, IsDifferent(resultPath, outputPath));
        }
#endif

        [Test]
        public void CompareTest1()
        {
            // The full range of sample0.csv is read; the assertion below shows 9 rows at or above
            // 39820 and 7 rows below it.
            var dataSrc = new MaCsvDataSourceExpression(@".\TestData\sample0.csv", new DateTime(DateTime.MinValue.Ticks), new DateTime(DateTime.MaxValue.Ticks));

            MaMatrix resultMatrix = new MaMatrix(2, 5);

            // Row 0 is the bucket where the comparison is 0 and row 1 the one where it is 1.
            // Columns are bucket, average, minimum, maximum and sum; for example 358997 / 9 = 39888.556.
            MaValue[,] values = {
                                     { new MaValue(0.0), new MaValue(39888.556), new MaValue(39820.0), new MaValue(39955.0), new MaValue(358997.0) },
                                     { new MaValue(1.0), new MaValue(39757.286), new MaValue(39711.0), new MaValue(39804.0), new MaValue(278301.0) }
                                 };

            var expr = new MaComplexAggregationExpression(dataSrc,
                new BucketDefinition[] 
                { 
                    new MaValueInputFromMatrixColumnBucketDefinition(1,
                        new MaBinaryComparisonExpression(new MaConstExpression(new MaValue(39820.0)), ComparisonOperation.Less))
                }, 0, new int[] { 1 },
                new AggregationDefinition[] 
                { 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Avg), // on second column calculate avg 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Min), // on second column calculate minimum 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Max), // on second column calculate maximum 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Sum), // on second column calculate sum 
                });

            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            
            for(int i=0;i<values.GetLength(0);i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    resultMatrix[i, j] = values[i, j];
                }
            }

            expr.Evaluate(context);
            // Rounding to 3 decimals matches the 3-place means written in the expected values.
            expr.Matrix.RoundDoubles(3);
            Assert.AreEqual(resultMatrix, expr.Matrix);

        }

        [Ignore("432 has no discrete DayOfYear bucket: MaExtractDateIntervalExpression throws NotImplementedException (see README)")]
        [Test]
        public void ModuloCarpetTest()
        {
            string dataPath = @".\TestData\sample_mc_sp.csv";
            string resultPath = @".\TestData\modulo.csv"; 
            // Unlike the earlier test, the output goes to RESULT here and is compared against
            // modulo.csv.
            string outputPath = @".\TestData\RESULT\MC_result.csv"; 

            var dataSrc = new MaCsvDataSourceExpression(dataPath, new DateTime(DateTime.MinValue.Ticks), new DateTime(DateTime.MaxValue.Ticks));

            var expr = new MaComplexAggregationExpression(dataSrc,
               new BucketDefinition[] 
                { 
                    // takes days of week from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     // day of week
                        new MaExtractDateIntervalExpression(MaDateInterval.DayOfWeek, MaDateKind.Discrete)),
                    // takes days of year from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     // day of year
                        new MaExtractDateIntervalExpression(MaDateInterval.DayOfYear, MaDateKind.Discrete)),
                    
                    // require this complex bucket to be non-empty
                }, 0, new int[] { 3 },
               new AggregationDefinition[] 
                { 
                    new MatrixColumnAggregationDefinition(3, AggregationType.Avg), // on fourth column calculate avg 
                });

            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            expr.Evaluate(context);
            expr.Matrix.RoundDoubles(3);

            SaveData(outputPath, expr);

            Assert.AreEqual(false, IsDifferent(resultPath, outputPath));
        }

#if CYMEREX_MONTH_AND_DAY_OF_MONTH // left out: MonthOfYear, DayOfMonth and MaDateKind.Original are not in 432 (see README)
        [Test]
        public void ScatterPlotTest()
        {
            string dataPath = @".\TestData\sample_mc_sp.csv";
            string resultPath = @".\TestData\scatter.csv";// intended matrix 
            string outputPath = @".\TestData\RESULT\SP_result.csv";

            var dataSrc = new MaCsvDataSourceExpression(dataPath, new DateTime(DateTime.MinValue.Ticks), new DateTime(DateTime.MaxValue.Ticks));

            var expr = new MaComplexAggregationExpression(dataSrc,
                new BucketDefinition[] 
                { 
                    // takes days of month from first source column
                    new MaValueInputFromMatrixColumnBucketDefinition(0,     // day of month
                        new MaExtractDateIntervalExpression(MaDateInterval.DayOfMonth, MaDateKind.Original)),
                    
                    // require this complex bucket to be non-empty
                }, 0, new int[] { 1, 3 },
               new AggregationDefinition[] 
                { 
                    new MatrixColumnAggregationDefinition(1, AggregationType.Mean), 
                    new MatrixColumnAggregationDefinition(3, AggregationType.MaximumValue), 
                });

            EvaluationContext context = new EvaluationContext(DayOfWeek.Monday, CalendarWeekRule.FirstFourDayWeek);
            expr.Evaluate(context);
            expr.Matrix.RoundDoubles(3);

            expr.Matrix.DebugPrint(Console.Out);

            SaveData(outputPath, expr);

            Assert.AreEqual(false, IsDifferent(resultPath, outputPath));
        }
#endif

        #region Auxiliar methods and classes
        /// <summary>
        /// Saves aggregated data
        /// </summary>
        void SaveData(string outputPath, MaComplexAggregationExpression complexExpr)
        {
            // Only matrices of 2 or 3 columns can be written; any other width throws instead of
            // writing a partial file.
            StringBuilder sb = new StringBuilder();
            String line;
            for (int row = 0; row < complexExpr.Matrix.RowCount; row++)
            {
                switch (complexExpr.Matrix.ColumnCount)
                {
                    case 2:
                        // The invariant culture keeps the format free of locale settings, and ';'
                        // separates the fields.
                        line = String.Format(CultureInfo.InvariantCulture, "{0};{1}",
                                complexExpr.Matrix[row, 0].TextValue,
                                complexExpr.Matrix[row, 1].TextValue);
                        break;
                    case 3:
                        line = String.Format(CultureInfo.InvariantCulture, "{0};{1};{2}",
                                complexExpr.Matrix[row, 0].TextValue,
                                complexExpr.Matrix[row, 1].TextValue,
                                complexExpr.Matrix[row, 2].TextValue);
                        break;
                    default:
                        throw new NotImplementedException("Should not be here. Contact developer");
                }

                sb.AppendLine(line);
            }

            // Any existing file at outputPath is overwritten.
            File.WriteAllText(outputPath, sb.ToString());
        }

        /// <summary>
        /// Checks if given files are different, sorted
        /// </summary>
        bool IsDifferent(string resultPath, string outputPath)
        {
            // The differences are collected only so they can be counted; the text is never printed
            // or returned.
            List<string> aux = new List<string>();
            using (StreamReader s1 = new StreamReader(resultPath))
            {
                using (StreamReader s2 = new StreamReader(outputPath))
                {
                    int count = 0;
                    while (!s1.EndOfStream)
                    {
                        // If the second file runs out first, the method returns true at once and
                        // skips the rest of the comparison.
                        if (s2.EndOfStream)
                        {
                            aux.Add("Differing number of lines - f2 has less.");
                            return true;
                        }

                        ++count;
                        string val = s1.ReadLine();
                        string s = s2.ReadLine();
                        // Lines are compared as exact text, so a difference in whitespace or
                        // number formatting counts as a difference.
                        if(val != s)
                        {
                            aux.Add(String.Format("Line {0} differs. File 1: {1}, File 2: {2}", count, val, s));
                        }
                    }

                    // If the second file still has lines after the first ends, that counts as a
                    // difference.
                    if(!s2.EndOfStream)
                    {
                        aux.Add("Differing number of lines - f1 has less.");
                    }
                }
            }
            return aux.Count > 0;
        }
        #endregion
    }
}
