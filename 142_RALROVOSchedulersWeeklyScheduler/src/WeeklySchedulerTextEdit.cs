/*
 * Edits a working list of a weekly program's items as change points and builds a new program from
 * that list when asked. The constructor lays out the list box, a time picker, a value selector and
 * the buttons, then fills the list. Add and Delete change only m_items and redraw through
 * ShowItems. TPGValueAttribute combines the list with the original program's special events, so
 * the caller reads it after the dialog closes with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// Text view of a weekly program (written from WeeklySchedulerUserControl, its caller): one
	/// line per change point, "day hh:mm value". A change point is added at the chosen time with
	/// the chosen value (replacing one at the same time) or deleted; read-only allows neither.
	/// </summary>
	public class WeeklySchedulerTextEdit : Form
	{
		private TPGValue m_original;
		private List<TPGItem> m_items;
		private ArrayList m_days_names;
		private ListBox lbItems = new ListBox();
		private EventTimeSelectionControl etTime = new EventTimeSelectionControl();
		private TPGValueSelector tpgValueSelector = new TPGValueSelector();

		public WeeklySchedulerTextEdit(TPGValue tpg_value, ArrayList days_names, TPGSetupToXMLStringConversions.TPGSetup tpg_setup, bool read_only)
		{
			m_original = tpg_value;
			m_items = new List<TPGItem>(tpg_value.GetItemsCopy());
			m_days_names = days_names;
			Text = "Events text view";
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			lbItems.Font = new Font("Courier New", 9F);
			lbItems.Location = new Point(5, 5);
			lbItems.Size = new Size(420, 200);
			etTime.SetUpCombos(days_names);
			etTime.Time = 0;
			etTime.Location = new Point(5, 210);
			tpgValueSelector.TPG_setup = tpg_setup;
			tpgValueSelector.Location = new Point(5, etTime.Bottom + 5);
			Button add = new Button();
			add.Text = "Add";
			add.Click += delegate { AddItem(); };
			Button del = new Button();
			del.Text = "Delete";
			// Delete does nothing without a selection. The list index lines up with m_items
			// because ShowItems adds exactly one line per item, in list order.
			del.Click += delegate { if (lbItems.SelectedIndex >= 0) { m_items.RemoveAt(lbItems.SelectedIndex); ShowItems(); } };
			add.Enabled = del.Enabled = !read_only;
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			AcceptButton = ok;
			CancelButton = cancel;
			// The buttons sit below the value selector, so the selector's height decides the
			// dialog height. ClientSize adds 60 to make room for the OK and Cancel row at y + 30.
			int y = tpgValueSelector.Bottom + 10;
			add.Location = new Point(5, y);
			del.Location = new Point(85, y);
			ok.Location = new Point(270, y + 30);
			cancel.Location = new Point(350, y + 30);
			Controls.AddRange(new Control[] { lbItems, etTime, tpgValueSelector, add, del, ok, cancel });
			ClientSize = new Size(430, y + 60);
			ShowItems();
		}

		public TPGValue TPGValueAttribute
		{
			get
			{
				// The special events are taken unchanged from the program passed to the
				// constructor, because this dialog has no way to edit them.
				TPGValue value = TPGValue.CreateWellDefined(m_items.ToArray());
				value.SpecialEvents = m_original.SpecialEvents;
				return value;
			}
		}

		private void AddItem()
		{
			TPGItem item = tpgValueSelector.ActualItem;
			item.Start = TimeSpan.FromSeconds(etTime.Time);
			item.StringValue = tpgValueSelector.GenerateEventString(item);
			// Any item already at the same start time is removed first, so each time holds at most
			// one change point. Sort then orders the list by TPGItem's own comparison for display.
			m_items.RemoveAll(i_ => i_.Start == item.Start);
			m_items.Add(item);
			m_items.Sort();
			ShowItems();
		}

		private void ShowItems()
		{
			lbItems.Items.Clear();
			foreach (TPGItem item in m_items)
			{
				int day = item.Start.Days;
				// A day index beyond the name list is shown as a number. For example, day 7 with
				// seven names shows "7".
				string day_name = day < m_days_names.Count ? m_days_names[day].ToString() : day.ToString();
				lbItems.Items.Add(String.Format("{0,-10} {1:00}:{2:00}  {3}", day_name, item.Start.Hours, item.Start.Minutes, item.StringValue));
			}
		}
	}
}
