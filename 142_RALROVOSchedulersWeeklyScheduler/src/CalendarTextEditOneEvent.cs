using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// Edits one special event: its begin, end and value, and whether it repeats (written from
	/// CalendarTextEditOverview, its caller). A repeated event is added once a year for the given
	/// number of years; the caller links the copies by one series ID, a single event gets
	/// m_NoRepeatID.
	/// </summary>
	public class CalendarTextEditOneEvent : Form
	{
		public const int m_NoRepeatID = -1;

		private TPGItem m_original;
		private DateTimePicker dtStart = new DateTimePicker();
		private DateTimePicker dtEnd = new DateTimePicker();
		private TPGValueSelector tpgValueSelector = new TPGValueSelector();
		private CheckBox cbRepeat = new CheckBox();
		private NumericUpDown nudYears = new NumericUpDown();

		public CalendarTextEditOneEvent(TPGItem item, TPGSetupToXMLStringConversions.TPGSetup tpg_setup)
		{
			m_original = item;
			Text = "Event";
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			DateTime start = item.Start.Ticks > 0 ? new DateTime(item.Start.Ticks) : DateTime.Today;
			DateTime end = item.End.Ticks > item.Start.Ticks ? new DateTime(item.End.Ticks) : start.AddDays(1).AddSeconds(-1);
			foreach (DateTimePicker dt in new DateTimePicker[] { dtStart, dtEnd })
			{
				dt.Format = DateTimePickerFormat.Custom;
				dt.CustomFormat = "dd.MM.yyyy HH:mm";
				dt.Width = 150;
			}
			dtStart.Value = start;
			dtEnd.Value = end;
			dtStart.Location = new Point(10, 10);
			dtEnd.Location = new Point(170, 10);
			tpgValueSelector.Location = new Point(10, 40);
			tpgValueSelector.TPG_setup = tpg_setup;
			tpgValueSelector.SetActiveItem(item);
			cbRepeat.Text = "Repeat every year, years:";
			cbRepeat.AutoSize = true;
			cbRepeat.Checked = item.ID != m_NoRepeatID;
			nudYears.Minimum = 1;
			nudYears.Maximum = 100;
			nudYears.Width = 50;
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { dtStart, dtEnd, tpgValueSelector, cbRepeat, nudYears, ok, cancel });
			int y = tpgValueSelector.Bottom + 10;
			cbRepeat.Location = new Point(10, y + 3);
			nudYears.Location = new Point(200, y);
			ok.Location = new Point(170, y + 35);
			cancel.Location = new Point(250, y + 35);
			ClientSize = new Size(Math.Max(335, tpgValueSelector.Right + 10), y + 70);
		}

		public bool RepeatEventChecked
		{
			get { return cbRepeat.Checked; }
		}

		/// <summary>
		/// The event as edited, keeping the original's ID.
		/// </summary>
		public TPGItem EditedEvent
		{
			get
			{
				TPGItem item = tpgValueSelector.ActualItem;
				item.Start = new TimeSpan(dtStart.Value.Ticks);
				item.End = new TimeSpan(dtEnd.Value.Ticks);
				item.ID = m_original.ID;
				return item;
			}
		}

		public bool Changed
		{
			get
			{
				TPGItem item = EditedEvent;
				return item != m_original || item.End != m_original.End || RepeatEventChecked != (m_original.ID != m_NoRepeatID);
			}
		}

		/// <summary>
		/// The edited event, and when repeated, its copies in the following years.
		/// </summary>
		public List<TPGItem> NewEvents
		{
			get
			{
				TPGItem item = EditedEvent;
				List<TPGItem> list = new List<TPGItem>();
				int years = RepeatEventChecked ? (int)nudYears.Value : 1;
				for (int i = 0; i < years; i++)
				{
					item.Start = new TimeSpan(dtStart.Value.AddYears(i).Ticks);
					item.End = new TimeSpan(dtEnd.Value.AddYears(i).Ticks);
					list.Add(item);
				}
				return list;
			}
		}
	}
}
