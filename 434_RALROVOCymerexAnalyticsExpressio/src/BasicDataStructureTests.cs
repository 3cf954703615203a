/*
 * Checks how MaCalendar.CompareDayOfWeek orders days relative to the calendar's week start.
 * TestEquality builds one calendar per week start and checks that each day compares as 0 with
 * itself. DayOfWeekEqualityTest runs that check once for every entry in its day list. The
 * Sunday-start and Monday-start tests check that each day gives -1 against the day after it, and
 * that the week's last day gives 1 against its first.
 */
using System;
using NUnit.Framework;

namespace RALROVO.Cymerex.Analytics.Expressions.UnitTests
{
    /// <summary>
    /// Summary description for BasicDataStructureTests
    /// </summary>
    [TestFixture]
    public class BasicDataStructureTests
    {
        /// <summary>
        /// Tests some values that should be equal.
        /// </summary>
        void TestEquality(DayOfWeek weekStart)
        {
            var cal = new MaCalendar(weekStart, System.Globalization.CalendarWeekRule.FirstDay);
            foreach (var value in new DayOfWeek[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday })
            {
                // Comparing a day with itself must give 0 whatever week start the calendar was
                // built with.
                Assert.AreEqual(0, cal.CompareDayOfWeek(value, value));
            }
        }

        [Test]
        public void DayOfWeekEqualityTest()
        {
            foreach (var value in new DayOfWeek[] { DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday })
            {
                TestEquality(value);
            }
        }


        /// <summary>
        /// We begin with Sunday in this case
        /// </summary>
        [Test]
        public void SundayStartComparison()
        {
            var cal = new MaCalendar(DayOfWeek.Sunday, System.Globalization.CalendarWeekRule.FirstDay);

            Assert.AreEqual(0, cal.CompareDayOfWeek(DayOfWeek.Sunday, DayOfWeek.Sunday));

            // -1 means the first argument comes earlier in the calendar's week.
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Sunday, DayOfWeek.Monday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Monday, DayOfWeek.Tuesday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Tuesday, DayOfWeek.Wednesday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Wednesday, DayOfWeek.Thursday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Thursday, DayOfWeek.Friday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Friday, DayOfWeek.Saturday));

            // Saturday ends a Sunday-start week, so it ranks after Sunday and gives 1.
            Assert.AreEqual(1, cal.CompareDayOfWeek(DayOfWeek.Saturday, DayOfWeek.Sunday));
        }

        [Test]
        public void MondayStartComparison()
        {
            var cal = new MaCalendar(DayOfWeek.Monday, System.Globalization.CalendarWeekRule.FirstDay);

            Assert.AreEqual(0, cal.CompareDayOfWeek(DayOfWeek.Monday, DayOfWeek.Monday));

            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Monday, DayOfWeek.Tuesday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Tuesday, DayOfWeek.Wednesday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Wednesday, DayOfWeek.Thursday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Thursday, DayOfWeek.Friday));
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Friday, DayOfWeek.Saturday));
            // With a Monday start, Sunday is the last day, so Saturday comes before it. This is
            // the opposite of the Sunday-start case.
            Assert.AreEqual(-1, cal.CompareDayOfWeek(DayOfWeek.Saturday, DayOfWeek.Sunday));

            // This gives 1 even though Sunday's DayOfWeek value (0) is below Monday's (1), so the
            // order comes from the week start and not from the raw enum values.
            Assert.AreEqual(1, cal.CompareDayOfWeek(DayOfWeek.Sunday, DayOfWeek.Monday));
        }
    }
}
