/*
 * Hosts the scheduler in a scrolling panel beside controls that add a date from dtpAdd, delete
 * every date, or edit and delete the selected day. The scheduler's OnDaySelected event drives the
 * side controls. A real date enables the edit picker and the delete button and copies the date
 * into the picker, while DateTime.MinValue disables them. Edits and deletions change Dates at
 * ActiveDay, then refresh the row labels.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	public class WeeklyScheduler_AdditionalDaysControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button btAdd;
		private System.Windows.Forms.Panel panel1;
		private SchedulerControlExtendedDays schedulerControlExtendedDays;
		private System.Windows.Forms.DateTimePicker dtpAdd;
		private System.Windows.Forms.DateTimePicker dtpDel;
		private System.Windows.Forms.Button btDel;
		private System.Windows.Forms.Button btDelAll;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.Container components = null;

		public WeeklyScheduler_AdditionalDaysControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The designer container is disposed only on an explicit Dispose, not from a finalizer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btAdd = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.schedulerControlExtendedDays = new RALROVO.Schedulers.WeeklyScheduler.SchedulerControlExtendedDays();
			this.dtpAdd = new System.Windows.Forms.DateTimePicker();
			this.dtpDel = new System.Windows.Forms.DateTimePicker();
			this.btDel = new System.Windows.Forms.Button();
			this.btDelAll = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btAdd
			// 
			this.btAdd.Location = new System.Drawing.Point(680, 32);
			this.btAdd.Name = "btAdd";
			this.btAdd.TabIndex = 1;
			this.btAdd.Text = "Add day";
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.panel1.AutoScroll = true;
			this.panel1.Controls.Add(this.schedulerControlExtendedDays);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(584, 224);
			this.panel1.TabIndex = 2;
			// 
			// schedulerControlExtendedDays
			// 
			this.schedulerControlExtendedDays.ActiveSelectionID = 0;
			this.schedulerControlExtendedDays.ActiveSelectionTag = null;
			this.schedulerControlExtendedDays.ActiveSelectionText = "unknown event";
			this.schedulerControlExtendedDays.AdditionStyle = RALROVO.Schedulers.WeeklyScheduler.SchedulerAdditionStyle.Exclusive;
			this.schedulerControlExtendedDays.DaysCount = 0;
			this.schedulerControlExtendedDays.Editable = true;
			this.schedulerControlExtendedDays.GridTimeStep = System.TimeSpan.Parse("00:30:00");
			this.schedulerControlExtendedDays.LegendBackColor = System.Drawing.Color.Wheat;
			this.schedulerControlExtendedDays.Location = new System.Drawing.Point(0, 0);
			this.schedulerControlExtendedDays.LockRowHeight = true;
			this.schedulerControlExtendedDays.Name = "schedulerControlExtendedDays";
			this.schedulerControlExtendedDays.ReadOnly = false;
			this.schedulerControlExtendedDays.SelectionType = RALROVO.Schedulers.WeeklyScheduler.SchedulerSelectionType.Rectangle;
			this.schedulerControlExtendedDays.Size = new System.Drawing.Size(560, 24);
			this.schedulerControlExtendedDays.TabIndex = 0;
			this.schedulerControlExtendedDays.Text = "schedulerControlExtendedDays";
			this.schedulerControlExtendedDays.OnDaySelected += new RALROVO.Schedulers.WeeklyScheduler.SchedulerControlExtendedDays.DaySelectedHandle(this.schedulerControlExtendedDays_OnDaySelected);
			// 
			// dtpAdd
			// 
			this.dtpAdd.Location = new System.Drawing.Point(600, 8);
			this.dtpAdd.Name = "dtpAdd";
			this.dtpAdd.Size = new System.Drawing.Size(160, 20);
			this.dtpAdd.TabIndex = 3;
			// 
			// dtpDel
			// 
			this.dtpDel.Enabled = false;
			this.dtpDel.Location = new System.Drawing.Point(600, 152);
			this.dtpDel.Name = "dtpDel";
			this.dtpDel.Size = new System.Drawing.Size(160, 20);
			this.dtpDel.TabIndex = 5;
			this.dtpDel.ValueChanged += new System.EventHandler(this.dtpDel_ValueChanged);
			// 
			// btDel
			// 
			this.btDel.Enabled = false;
			this.btDel.Location = new System.Drawing.Point(680, 176);
			this.btDel.Name = "btDel";
			this.btDel.TabIndex = 4;
			this.btDel.Text = "Delete";
			this.btDel.Click += new System.EventHandler(this.btDel_Click);
			// 
			// btDelAll
			// 
			this.btDelAll.Location = new System.Drawing.Point(600, 176);
			this.btDelAll.Name = "btDelAll";
			this.btDelAll.Size = new System.Drawing.Size(72, 23);
			this.btDelAll.TabIndex = 6;
			this.btDelAll.Text = "Delete All";
			this.btDelAll.Click += new System.EventHandler(this.btDelAll_Click);
			// 
			// label1
			// 
			this.label1.Enabled = false;
			this.label1.Location = new System.Drawing.Point(600, 136);
			this.label1.Name = "label1";
			this.label1.TabIndex = 7;
			this.label1.Text = "Selected Day";
			// 
			// label2
			// 
			this.label2.Enabled = false;
			this.label2.Location = new System.Drawing.Point(600, 200);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 23);
			this.label2.TabIndex = 8;
			this.label2.Text = "Click on day date to select";
			// 
			// WeeklyScheduler_AdditionalDaysControl
			// 
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btDelAll);
			this.Controls.Add(this.dtpDel);
			this.Controls.Add(this.btDel);
			this.Controls.Add(this.dtpAdd);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btAdd);
			this.Controls.Add(this.label1);
			this.Name = "WeeklyScheduler_AdditionalDaysControl";
			this.Size = new System.Drawing.Size(768, 224);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btAdd_Click(object sender, System.EventArgs e)
		{
			schedulerControlExtendedDays.AddDay(dtpAdd.Value);
		}

		private void btDelAll_Click(object sender, System.EventArgs e)
		{
			schedulerControlExtendedDays.DeleteAll();
		}

		public SchedulerControlExtendedDays Scheduler { get { return schedulerControlExtendedDays; } }

		private void schedulerControlExtendedDays_OnDaySelected(System.Object sender, System.DateTime date)
		{
			// DateTime.MinValue is the scheduler's signal that no day is selected.
			bool en = (date != System.DateTime.MinValue);
			btDel.Enabled = en;
			dtpDel.Enabled = en;
			label1.Enabled = en;
			label2.Visible = !en;

			// If the date differs from the picker's value, this raises dtpDel_ValueChanged, which
			// writes the same date back into the already active row.
			if (en)
				dtpDel.Value = date;
		}	

		private void dtpDel_ValueChanged(object sender, System.EventArgs e)
		{
			// Writes the picked date into the active row and rebuilds the labels so that row shows
			// the new date.
			schedulerControlExtendedDays.Dates[schedulerControlExtendedDays.ActiveDay] = dtpDel.Value;
			schedulerControlExtendedDays.ActualizeDaysStrings();
			schedulerControlExtendedDays.Redraw();
		}

		private void btDel_Click(object sender, System.EventArgs e)
		{
			// Removes by index rather than by value, so other rows holding the same date stay.
			// CancelDaySelection then reports MinValue, which disables the delete controls.
			schedulerControlExtendedDays.Dates.RemoveAt(schedulerControlExtendedDays.ActiveDay);
			schedulerControlExtendedDays.ActualizeDaysStrings();
			schedulerControlExtendedDays.CancelDaySelection();
			schedulerControlExtendedDays.Redraw();
		}
	}
}
