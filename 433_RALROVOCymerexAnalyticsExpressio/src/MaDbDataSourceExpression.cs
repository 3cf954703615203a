/*
 * Builds a one-day matrix with one row per minute, holding a timestamp, the minute-of-hour and the
 * hour for each row.
 */
using RALROVO.Cymerex.Analytics.Expressions;
using System;
using System.Linq;

namespace RALROVO.Cymerex.Analytics.Expressions.Db
{
    public class MaDbDataSourceExpression : MaDataSourceExpression
    {
        public MaDbDataSourceExpression(DateTime from, DateTime to) : base(from, to)
        { }

        public override void Evaluate(EvaluationContext context)
        {
            // 1440 rows, one per minute of a day (24 × 60).
            m_Matrix = new MaMatrix(1440, 3);

            DateTime fromUtc = new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            for (int i = 0; i < 1440; i++)
            {
                m_Matrix[i, 0] = new MaValue(new MaDateTime(context.Calendar, MaDateInterval.Minute, fromUtc.AddMinutes(i)));
                // For row 125: 125 % 60 = 5 here and 125 / 60 = 2 on the next line, so the row is
                // 02:05.
                m_Matrix[i, 1] = new MaValue(i % 60);
                m_Matrix[i, 2] = new MaValue(i / 60);
            }
        }
    }
}
