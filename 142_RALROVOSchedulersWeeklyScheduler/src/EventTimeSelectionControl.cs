/*
 * Edits a moment within a week through three drop-down lists for day, hour and minute, and exposes
 * it as seconds from the start of the week. SetUpCombos must fill the lists first, because Time
 * maps each list's selected index straight to seconds.
 */
using System.Collections;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
    public partial class EventTimeSelectionControl : System.Windows.Forms.UserControl
    {
        public int Time
        {
            // Example: day index 2, hour 5 and minute 30 give 2*86400 + 5*3600 + 30*60 = 192600.
            get { return cbDay.SelectedIndex * 24 * 3600 + cbHour.SelectedIndex * 3600 + cbMinute.SelectedIndex * 60; }
            set 
            {
                // Values outside one seven-day week are ignored, and any leftover seconds below a
                // minute are dropped.
                if (value >= 0 && value < 7 * 24 * 3600)
                {
                    cbDay.SelectedIndex   = value / 24 / 3600;
                    cbHour.SelectedIndex  = (value % (24 * 3600) ) / 3600;
                    cbMinute.SelectedIndex= (value % 3600) / 60;
                }
            }
        }

        public EventTimeSelectionControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        public void SetUpCombos(ArrayList days_names)
        {
            cbDay.Items.Clear();
            cbHour.Items.Clear();
            cbMinute.Items.Clear();

            foreach (string s in days_names)
            {
                cbDay.Items.Add(s);
            }
            for (int i = 0; i < 24; i++)
            {
                cbHour.Items.Add(i);
            }
            for (int i = 0; i < 60; i++)
            {
                cbMinute.Items.Add(i);
            }
        }
    }
}
