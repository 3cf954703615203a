using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// Dialog holding a CalendarControl to edit the special events (written from
	/// WeeklySchedulerUserControl, its caller). The control edits a copy of the list, so Cancel
	/// leaves the caller's list as it was.
	/// </summary>
	public class CalendarForm : Form
	{
		private CalendarControl calendar;

		public List<TPGItem> SpecialEvents
		{
			get { return calendar.SpecialEvents; }
		}

		public CalendarForm(List<TPGItem> special_events, TPGSetupToXMLStringConversions.TPGSetup tpg_setup)
		{
			Text = "Special events";
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			ClientSize = new Size(420, 360);
			calendar = new CalendarControl();
			calendar.TPGSetup = tpg_setup;
			calendar.SpecialEvents = new List<TPGItem>(special_events);
			calendar.Location = new Point(5, 5);
			calendar.Size = new Size(410, 315);
			calendar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(255, 328);
			ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(337, 328);
			cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { calendar, ok, cancel });
		}
	}
}
