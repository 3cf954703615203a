/*
 * A month-browsing control that wraps a CalendarBase under a month label. Each navigation button
 * reassigns ShownMonth, and its setter updates both the calendar and the label, so the two stay in
 * step. TPGSetup and SpecialEvents pass straight through to the inner calendar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using static RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions;

namespace RALROVO.Schedulers.WeeklyScheduler
{
    public partial class CalendarControl : UserControl
    {

        public TPGSetup TPGSetup
        {
            get { return cbCalendar.TPGSetup; }
            set { cbCalendar.TPGSetup = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime ShownMonth
        {
            get { return cbCalendar.ShownMonth; }
            set
            {
                cbCalendar.ShownMonth = value;
                // Shows the current culture's month name over the year, e.g. "June\n2008" for 11
                // June 2008.
                lbMonth.Text = String.Format("{0}\n{1}", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(value.Month), value.Year);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGItem> SpecialEvents
        {
            get { return cbCalendar.SpecialEvents; }
            set { cbCalendar.SpecialEvents = value; }
        }    

        public CalendarControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so cbCalendar and lbMonth already exist. It replaces
            // the designer's fixed month and sets the label text.
            ShownMonth = DateTime.Now;
        }

        private void btFw_Click(object sender, EventArgs e)
        {
            // AddYears keeps the month, but 29 February becomes 28 February in a non-leap year.
            ShownMonth = ShownMonth.AddYears(1);
        }

        private void btRew_Click(object sender, EventArgs e)
        {
            ShownMonth = ShownMonth.AddYears(-1);
        }

        private void btRewSlow_Click(object sender, EventArgs e)
        {
            // AddMonths clamps the day, so 31 March minus one month gives 28 or 29 February.
            ShownMonth = ShownMonth.AddMonths(-1);
        }

        private void btFwSlow_Click(object sender, EventArgs e)
        {
            ShownMonth = ShownMonth.AddMonths(1);
        }

    }
}
