using System;
using System.Linq;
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
    }
}
