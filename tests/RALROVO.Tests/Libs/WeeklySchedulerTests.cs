using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.Schedulers.WeeklyScheduler;
using Xunit;

namespace RALROVO.Tests.Libs
{
    public class WeeklySchedulerTests
    {
        static TPGItem At(TimeSpan start, bool on) => new TPGItem(start, TimeSpan.Zero, on, on ? 1 : 0, on ? 1 : 0, null, 0);

        // Wired as 181's TPGEditor does: setup XML, then the week program, then read it back.
        [Fact]
        public void AWeekProgramCrossingMidnightComesBackAsTheSameChangePoints()
        {
            var control = new WeeklySchedulerUserControl();
            control.InitializeControl("<X><TP>BOOL</TP><T><N>Off</N><V>false</V></T><T><N>On</N><V>true</V></T></X>");
            var monday22 = TimeSpan.FromHours(22);
            var tuesday02 = TimeSpan.FromHours(26);
            control.InitializeTPGEvents(TPGValue.CreateWellDefined(new[] { At(TimeSpan.Zero, false), At(monday22, true), At(tuesday02, false) }));

            // Split at each midnight for the grid (off Mon, on Mon+Tue, off Tue..Sun: 1 + 2 + 6),
            // merged back on export; the Monday-morning "off" is carried by the last item
            // wrapping round the week.
            Assert.Equal(9, control.GetEventsStorage().Events.Count);
            var items = control.CreateTPGValue().GetItemsCopy();
            Assert.Equal(new[] { monday22, tuesday02 }, items.Select(i => i.Start));
            Assert.Equal(new[] { true, false }, items.Select(i => i.BoolValue));
        }

        // A selector setup as 181's TPG dialogs save and load it: a label with an ampersand and a
        // fractional value come back as saved.
        [Fact]
        public void ASelectorSetupComesBackAsSaved()
        {
            var setup = new TPGSetupToXMLStringConversions.TPGSetup(TPGSetupToXMLStringConversions.TPGSetup.TPGType.Double);
            setup.SelectorItems.Add(new TPGSetupToXMLStringConversions.TPGSetup.SelectorItem(2.5, "Heat & cool"));
            var item = (TPGSetupToXMLStringConversions.TPGSetup.SelectorItem)TPGSetupToXMLStringConversions.LoadTPGSetupItems(TPGSetupToXMLStringConversions.SaveTPGSetupItems(setup)).SelectorItems[0];
            Assert.Equal("Heat & cool", item.Label);
            Assert.Equal(2.5, item.Value);
        }

        // The special-days calendar (CalendarForm's CalendarControl): January 2021, whose 1st lies in week 53 of 2020,
        // and August 2021, which spans six weeks, are drawn with each day in its week row (cell = row, column).
        [Fact]
        public void AMonthIsDrawnWithEachDayInItsWeekRow()
        {
            var control = new CalendarControl { Size = new Size(700, 660) };
            var grid = control.Controls.OfType<CalendarBase>().Single();
            int Cell(DateTime month, int row, int column)
            {
                control.ShownMonth = month;
                var drawn = (Bitmap)typeof(CalendarBase).GetField("m_Bitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
                return drawn.GetPixel((int)((column + 0.7) * grid.Width / 7), (int)((row + 0.6) * grid.Height / 6)).ToArgb();
            }
            var weekday = Color.AliceBlue.ToArgb();
            Assert.Equal(weekday, Cell(new DateTime(2021, 1, 1), 1, 0));     // Monday 4 January
            Assert.Equal(weekday, Cell(new DateTime(2021, 8, 1), 5, 1));     // Tuesday 31 August
            Assert.NotEqual(weekday, Cell(new DateTime(2021, 8, 1), 5, 3));  // Thursday 2 September
        }
    }
}
