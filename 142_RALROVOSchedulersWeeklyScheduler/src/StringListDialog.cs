using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// Shows a message above a list of events, one line each in the overview's time format
	/// (written from CalendarTextEditOverview, its caller).
	/// </summary>
	public class StringListDialog : Form
	{
		public StringListDialog(string title, string text, List<TPGItem> items)
		{
			Text = title;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			ClientSize = new Size(320, 240);
			Label lb = new Label();
			lb.Text = text;
			lb.Location = new Point(5, 5);
			lb.Size = new Size(310, 40);
			ListBox list = new ListBox();
			list.Font = new Font("Courier New", 9F);
			list.Location = new Point(5, 50);
			list.Size = new Size(310, 150);
			foreach (TPGItem item in items)
				list.Items.Add(new CalendarTextEditOverview.TextEditEvent(item, 1) + "  " + item.StringValue);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Location = new Point(240, 210);
			AcceptButton = ok;
			Controls.AddRange(new Control[] { lb, list, ok });
		}
	}
}
