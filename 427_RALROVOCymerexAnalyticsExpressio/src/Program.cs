/*
 * Builds a data-source expression over the widest DateTime range, passes it as the only operand of
 * a bitwise-sum expression, evaluates that, then reads its matrix.
 */
using System;
using RALROVO.Cymerex.Analytics.Expressions.Db;

namespace RALROVO.Cymerex.Analytics.Expressions.Demo
{
    class Program
    {
        static void Main(string[] args)
        {
            MaDbDataSourceExpression er = new MaDbDataSourceExpression(DateTime.MinValue, DateTime.MaxValue);
            MaBitwiseSumOperationExpression f = new MaBitwiseSumOperationExpression(new MaMatrixResultExpression[] { er });
            // Weeks start on Monday and follow the FirstFourDayWeek rule, as ISO 8601 week
            // numbering does.
            f.Evaluate(new EvaluationContext(DayOfWeek.Monday, System.Globalization.CalendarWeekRule.FirstFourDayWeek));

            MaMatrix m = f.Matrix;

            Console.WriteLine("konec...");
        }
    }
}
