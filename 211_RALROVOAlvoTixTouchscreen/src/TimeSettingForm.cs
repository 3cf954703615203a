/*
 * A dialog for setting a date and time, in which each of six read-only boxes (year to second) is
 * stepped by its own plus and minus buttons through ChangeValue, which wraps the value within that
 * field's limits. DateTimeValue fills the boxes from the caller's value and builds a DateTime back
 * from them. When Set is pressed the input is checked; if it is invalid, the cannot_close flag
 * makes the Closing handler cancel the close that the button's OK DialogResult starts.
 * TranslateForm swaps captions using each control's Tag as the lookup key.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class TimeSettingForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btSet;
		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.TextBox tbSecond;
		private System.Windows.Forms.TextBox tbMinute;
		private System.Windows.Forms.TextBox tbHour;
		private System.Windows.Forms.TextBox tbDay;
		private System.Windows.Forms.TextBox tbMonth;
		private System.Windows.Forms.TextBox tbYear;
		private System.Windows.Forms.Button btSecondDown;
		private System.Windows.Forms.Button btSecondUp;
		private System.Windows.Forms.Button btMinuteDown;
		private System.Windows.Forms.Button btMinuteUp;
		private System.Windows.Forms.Button btHourDown;
		private System.Windows.Forms.Button btHourUp;
		private System.Windows.Forms.Button btDayDown;
		private System.Windows.Forms.Button btDayUp;
		private System.Windows.Forms.Button btMonthDown;
		private System.Windows.Forms.Button btMonthUp;
		private System.Windows.Forms.Button btYearDown;
		private System.Windows.Forms.Button btYearUp;
		private System.Windows.Forms.GroupBox gbDateTime;
		private System.Windows.Forms.Label lbSecond;
		private System.Windows.Forms.Label lbMinute;
		private System.Windows.Forms.Label lbHour;
		private System.Windows.Forms.Label lbDay;
		private System.Windows.Forms.Label lbMonth;
		private System.Windows.Forms.Label lbYear;

		/// <summary>
		/// Upper limits that ChangeValue wraps around. The day limit is 31 for every month, so a
		/// combination such as month 2, day 31 can only be caught by CheckCorrectInput.
		/// </summary>
		private const int YEAR_MAX = 2345;
		private const int MONTH_MAX = 12;
		private const int DAY_MAX = 31;
		private const int HOUR_MAX = 23;
		private const int MINUTE_MAX = 59;
		private const int SECOND_MAX = 59;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by btSet_Click when the input is invalid, then read and cleared by
		/// TimeSettingForm_Closing, so it vetoes only one close attempt.
		/// </summary>
		private bool cannot_close = false;

		public DateTime DateTimeValue
		{
			get
			{
				// Any parse failure or out-of-range combination falls back to the current time
				// instead of throwing; for example, month 2 with day 30 returns DateTime.Now.
				try
				{
					return new DateTime(int.Parse(tbYear.Text), int.Parse(tbMonth.Text), int.Parse(tbDay.Text), int.Parse(tbHour.Text), int.Parse(tbMinute.Text), int.Parse(tbSecond.Text));
				}
				catch (Exception)
				{
					return (DateTime.Now);
				}
			}
			set
			{
				// Values are written without zero padding, so minute 5 shows as "5", which
				// int.Parse reads back unchanged.
				tbYear.Text = value.Year.ToString();
				tbMonth.Text = value.Month.ToString();
				tbDay.Text = value.Day.ToString();
				tbHour.Text = value.Hour.ToString();
				tbMinute.Text = value.Minute.ToString();
				tbSecond.Text = value.Second.ToString();
			}
		}

		public TimeSettingForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TimeSettingForm));
			this.btSet = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.gbDateTime = new System.Windows.Forms.GroupBox();
			this.lbSecond = new System.Windows.Forms.Label();
			this.lbMinute = new System.Windows.Forms.Label();
			this.lbHour = new System.Windows.Forms.Label();
			this.lbDay = new System.Windows.Forms.Label();
			this.lbMonth = new System.Windows.Forms.Label();
			this.lbYear = new System.Windows.Forms.Label();
			this.tbSecond = new System.Windows.Forms.TextBox();
			this.btSecondDown = new System.Windows.Forms.Button();
			this.btSecondUp = new System.Windows.Forms.Button();
			this.tbMinute = new System.Windows.Forms.TextBox();
			this.btMinuteDown = new System.Windows.Forms.Button();
			this.btMinuteUp = new System.Windows.Forms.Button();
			this.tbHour = new System.Windows.Forms.TextBox();
			this.btHourDown = new System.Windows.Forms.Button();
			this.btHourUp = new System.Windows.Forms.Button();
			this.tbDay = new System.Windows.Forms.TextBox();
			this.btDayDown = new System.Windows.Forms.Button();
			this.btDayUp = new System.Windows.Forms.Button();
			this.tbMonth = new System.Windows.Forms.TextBox();
			this.btMonthDown = new System.Windows.Forms.Button();
			this.btMonthUp = new System.Windows.Forms.Button();
			this.tbYear = new System.Windows.Forms.TextBox();
			this.btYearDown = new System.Windows.Forms.Button();
			this.btYearUp = new System.Windows.Forms.Button();
			this.gbDateTime.SuspendLayout();
			this.SuspendLayout();
			// 
			// btSet
			// 
			this.btSet.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btSet.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btSet.Location = new System.Drawing.Point(386, 226);
			this.btSet.Name = "btSet";
			this.btSet.Size = new System.Drawing.Size(75, 48);
			this.btSet.TabIndex = 0;
			this.btSet.Tag = "Set";
			this.btSet.Text = "SET";
			this.btSet.Click += new System.EventHandler(this.btSet_Click);
			// 
			// btCancel
			// 
			this.btCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(474, 226);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(75, 48);
			this.btCancel.TabIndex = 1;
			this.btCancel.Tag = "Cancel";
			this.btCancel.Text = "Cancel";
			// 
			// gbDateTime
			// 
			this.gbDateTime.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.gbDateTime.Controls.Add(this.lbSecond);
			this.gbDateTime.Controls.Add(this.lbMinute);
			this.gbDateTime.Controls.Add(this.lbHour);
			this.gbDateTime.Controls.Add(this.lbDay);
			this.gbDateTime.Controls.Add(this.lbMonth);
			this.gbDateTime.Controls.Add(this.lbYear);
			this.gbDateTime.Controls.Add(this.tbSecond);
			this.gbDateTime.Controls.Add(this.btSecondDown);
			this.gbDateTime.Controls.Add(this.btSecondUp);
			this.gbDateTime.Controls.Add(this.tbMinute);
			this.gbDateTime.Controls.Add(this.btMinuteDown);
			this.gbDateTime.Controls.Add(this.btMinuteUp);
			this.gbDateTime.Controls.Add(this.tbHour);
			this.gbDateTime.Controls.Add(this.btHourDown);
			this.gbDateTime.Controls.Add(this.btHourUp);
			this.gbDateTime.Controls.Add(this.tbDay);
			this.gbDateTime.Controls.Add(this.btDayDown);
			this.gbDateTime.Controls.Add(this.btDayUp);
			this.gbDateTime.Controls.Add(this.tbMonth);
			this.gbDateTime.Controls.Add(this.btMonthDown);
			this.gbDateTime.Controls.Add(this.btMonthUp);
			this.gbDateTime.Controls.Add(this.tbYear);
			this.gbDateTime.Controls.Add(this.btYearDown);
			this.gbDateTime.Controls.Add(this.btYearUp);
			this.gbDateTime.Location = new System.Drawing.Point(0, 0);
			this.gbDateTime.Name = "gbDateTime";
			this.gbDateTime.Size = new System.Drawing.Size(554, 216);
			this.gbDateTime.TabIndex = 2;
			this.gbDateTime.TabStop = false;
			this.gbDateTime.Tag = "CurrentDateTime";
			this.gbDateTime.Text = "Current date & time";
			// 
			// lbSecond
			// 
			this.lbSecond.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbSecond.Location = new System.Drawing.Point(461, 24);
			this.lbSecond.Name = "lbSecond";
			this.lbSecond.Size = new System.Drawing.Size(80, 22);
			this.lbSecond.TabIndex = 49;
			this.lbSecond.Tag = "Second";
			this.lbSecond.Text = "Second";
			this.lbSecond.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbMinute
			// 
			this.lbMinute.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbMinute.Location = new System.Drawing.Point(373, 24);
			this.lbMinute.Name = "lbMinute";
			this.lbMinute.Size = new System.Drawing.Size(80, 22);
			this.lbMinute.TabIndex = 48;
			this.lbMinute.Tag = "Minute";
			this.lbMinute.Text = "Minute";
			this.lbMinute.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbHour
			// 
			this.lbHour.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbHour.Location = new System.Drawing.Point(285, 24);
			this.lbHour.Name = "lbHour";
			this.lbHour.Size = new System.Drawing.Size(80, 22);
			this.lbHour.TabIndex = 47;
			this.lbHour.Tag = "Hour";
			this.lbHour.Text = "Hour";
			this.lbHour.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbDay
			// 
			this.lbDay.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbDay.Location = new System.Drawing.Point(189, 24);
			this.lbDay.Name = "lbDay";
			this.lbDay.Size = new System.Drawing.Size(80, 22);
			this.lbDay.TabIndex = 46;
			this.lbDay.Tag = "Day";
			this.lbDay.Text = "Day";
			this.lbDay.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbMonth
			// 
			this.lbMonth.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbMonth.Location = new System.Drawing.Point(101, 24);
			this.lbMonth.Name = "lbMonth";
			this.lbMonth.Size = new System.Drawing.Size(80, 22);
			this.lbMonth.TabIndex = 45;
			this.lbMonth.Tag = "Month";
			this.lbMonth.Text = "Month";
			this.lbMonth.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbYear
			// 
			this.lbYear.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbYear.Location = new System.Drawing.Point(13, 24);
			this.lbYear.Name = "lbYear";
			this.lbYear.Size = new System.Drawing.Size(80, 22);
			this.lbYear.TabIndex = 44;
			this.lbYear.Tag = "Year";
			this.lbYear.Text = "Year";
			this.lbYear.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tbSecond
			// 
			this.tbSecond.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbSecond.Location = new System.Drawing.Point(464, 104);
			this.tbSecond.Name = "tbSecond";
			this.tbSecond.ReadOnly = true;
			this.tbSecond.Size = new System.Drawing.Size(75, 38);
			this.tbSecond.TabIndex = 43;
			this.tbSecond.Text = "0";
			this.tbSecond.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// btSecondDown
			// 
			this.btSecondDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btSecondDown.Location = new System.Drawing.Point(464, 152);
			this.btSecondDown.Name = "btSecondDown";
			this.btSecondDown.Size = new System.Drawing.Size(75, 48);
			this.btSecondDown.TabIndex = 42;
			this.btSecondDown.Text = "-";
			this.btSecondDown.Click += new System.EventHandler(this.btSecondDown_Click);
			// 
			// btSecondUp
			// 
			this.btSecondUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btSecondUp.Location = new System.Drawing.Point(464, 48);
			this.btSecondUp.Name = "btSecondUp";
			this.btSecondUp.Size = new System.Drawing.Size(75, 48);
			this.btSecondUp.TabIndex = 41;
			this.btSecondUp.Text = "+";
			this.btSecondUp.Click += new System.EventHandler(this.btSecondUp_Click);
			// 
			// tbMinute
			// 
			this.tbMinute.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbMinute.Location = new System.Drawing.Point(376, 104);
			this.tbMinute.Name = "tbMinute";
			this.tbMinute.ReadOnly = true;
			this.tbMinute.Size = new System.Drawing.Size(75, 38);
			this.tbMinute.TabIndex = 40;
			this.tbMinute.Text = "0";
			this.tbMinute.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// btMinuteDown
			// 
			this.btMinuteDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btMinuteDown.Location = new System.Drawing.Point(376, 152);
			this.btMinuteDown.Name = "btMinuteDown";
			this.btMinuteDown.Size = new System.Drawing.Size(75, 48);
			this.btMinuteDown.TabIndex = 39;
			this.btMinuteDown.Text = "-";
			this.btMinuteDown.Click += new System.EventHandler(this.btMinuteDown_Click);
			// 
			// btMinuteUp
			// 
			this.btMinuteUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btMinuteUp.Location = new System.Drawing.Point(376, 48);
			this.btMinuteUp.Name = "btMinuteUp";
			this.btMinuteUp.Size = new System.Drawing.Size(75, 48);
			this.btMinuteUp.TabIndex = 38;
			this.btMinuteUp.Text = "+";
			this.btMinuteUp.Click += new System.EventHandler(this.btMinuteUp_Click);
			// 
			// tbHour
			// 
			this.tbHour.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbHour.Location = new System.Drawing.Point(288, 104);
			this.tbHour.Name = "tbHour";
			this.tbHour.ReadOnly = true;
			this.tbHour.Size = new System.Drawing.Size(75, 38);
			this.tbHour.TabIndex = 37;
			this.tbHour.Text = "0";
			this.tbHour.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// btHourDown
			// 
			this.btHourDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btHourDown.Location = new System.Drawing.Point(288, 152);
			this.btHourDown.Name = "btHourDown";
			this.btHourDown.Size = new System.Drawing.Size(75, 48);
			this.btHourDown.TabIndex = 36;
			this.btHourDown.Text = "-";
			this.btHourDown.Click += new System.EventHandler(this.btHourDown_Click);
			// 
			// btHourUp
			// 
			this.btHourUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btHourUp.Location = new System.Drawing.Point(288, 48);
			this.btHourUp.Name = "btHourUp";
			this.btHourUp.Size = new System.Drawing.Size(75, 48);
			this.btHourUp.TabIndex = 35;
			this.btHourUp.Text = "+";
			this.btHourUp.Click += new System.EventHandler(this.btHourUp_Click);
			// 
			// tbDay
			// 
			this.tbDay.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbDay.Location = new System.Drawing.Point(192, 104);
			this.tbDay.Name = "tbDay";
			this.tbDay.ReadOnly = true;
			this.tbDay.Size = new System.Drawing.Size(75, 38);
			this.tbDay.TabIndex = 34;
			this.tbDay.Text = "0";
			this.tbDay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// btDayDown
			// 
			this.btDayDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btDayDown.Location = new System.Drawing.Point(192, 152);
			this.btDayDown.Name = "btDayDown";
			this.btDayDown.Size = new System.Drawing.Size(75, 48);
			this.btDayDown.TabIndex = 33;
			this.btDayDown.Text = "-";
			this.btDayDown.Click += new System.EventHandler(this.btDayDown_Click);
			// 
			// btDayUp
			// 
			this.btDayUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btDayUp.Location = new System.Drawing.Point(192, 48);
			this.btDayUp.Name = "btDayUp";
			this.btDayUp.Size = new System.Drawing.Size(75, 48);
			this.btDayUp.TabIndex = 32;
			this.btDayUp.Text = "+";
			this.btDayUp.Click += new System.EventHandler(this.btDayUp_Click);
			// 
			// tbMonth
			// 
			this.tbMonth.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbMonth.Location = new System.Drawing.Point(104, 104);
			this.tbMonth.Name = "tbMonth";
			this.tbMonth.ReadOnly = true;
			this.tbMonth.Size = new System.Drawing.Size(75, 38);
			this.tbMonth.TabIndex = 31;
			this.tbMonth.Text = "0";
			this.tbMonth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// btMonthDown
			// 
			this.btMonthDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btMonthDown.Location = new System.Drawing.Point(104, 152);
			this.btMonthDown.Name = "btMonthDown";
			this.btMonthDown.Size = new System.Drawing.Size(75, 48);
			this.btMonthDown.TabIndex = 30;
			this.btMonthDown.Text = "-";
			this.btMonthDown.Click += new System.EventHandler(this.btMonthDown_Click);
			// 
			// btMonthUp
			// 
			this.btMonthUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btMonthUp.Location = new System.Drawing.Point(104, 48);
			this.btMonthUp.Name = "btMonthUp";
			this.btMonthUp.Size = new System.Drawing.Size(75, 48);
			this.btMonthUp.TabIndex = 29;
			this.btMonthUp.Text = "+";
			this.btMonthUp.Click += new System.EventHandler(this.btMonthUp_Click);
			// 
			// tbYear
			// 
			this.tbYear.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbYear.Location = new System.Drawing.Point(16, 104);
			this.tbYear.Name = "tbYear";
			this.tbYear.ReadOnly = true;
			this.tbYear.Size = new System.Drawing.Size(75, 38);
			this.tbYear.TabIndex = 28;
			this.tbYear.Text = "0";
			this.tbYear.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// btYearDown
			// 
			this.btYearDown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btYearDown.Location = new System.Drawing.Point(16, 152);
			this.btYearDown.Name = "btYearDown";
			this.btYearDown.Size = new System.Drawing.Size(75, 48);
			this.btYearDown.TabIndex = 27;
			this.btYearDown.Text = "-";
			this.btYearDown.Click += new System.EventHandler(this.btYearDown_Click);
			// 
			// btYearUp
			// 
			this.btYearUp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.btYearUp.Location = new System.Drawing.Point(16, 48);
			this.btYearUp.Name = "btYearUp";
			this.btYearUp.Size = new System.Drawing.Size(75, 48);
			this.btYearUp.TabIndex = 26;
			this.btYearUp.Text = "+";
			this.btYearUp.Click += new System.EventHandler(this.btYearUp_Click);
			// 
			// TimeSettingForm
			// 
			this.AcceptButton = this.btSet;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btCancel;
			this.ClientSize = new System.Drawing.Size(554, 279);
			this.ControlBox = false;
			this.Controls.Add(this.gbDateTime);
			this.Controls.Add(this.btCancel);
			this.Controls.Add(this.btSet);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TimeSettingForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Project/PC time set";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TimeSettingForm_Closing);
			this.gbDateTime.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		internal void TranslateForm(LocalizationDictionary localizationDictionary)
		{
			// A null dictionary leaves the designer's English captions in place.
			if (localizationDictionary != null)
			{
				// The form title uses a fixed key because its Tag is not set; the other controls
				// use their Tag strings as keys, with the current text as the fallback.
				Text = localizationDictionary.GetTranslatedText("ProjectPCTimeSet", this.Text);
				gbDateTime.Text = localizationDictionary.GetTranslatedText(gbDateTime.Tag as string, gbDateTime.Text);
				btSet.Text = localizationDictionary.GetTranslatedText(btSet.Tag as string, btSet.Text);
				btCancel.Text = localizationDictionary.GetTranslatedText(btCancel.Tag as string, btCancel.Text);
				lbYear.Text = localizationDictionary.GetTranslatedText(lbYear.Tag as string, lbYear.Text);
				lbMonth.Text = localizationDictionary.GetTranslatedText(lbMonth.Tag as string, lbMonth.Text);
				lbDay.Text = localizationDictionary.GetTranslatedText(lbDay.Tag as string, lbDay.Text);
				lbHour.Text = localizationDictionary.GetTranslatedText(lbHour.Tag as string, lbHour.Text);
				lbMinute.Text = localizationDictionary.GetTranslatedText(lbMinute.Tag as string, lbMinute.Text);
				lbSecond.Text = localizationDictionary.GetTranslatedText(lbSecond.Tag as string, lbSecond.Text);
			}
		}

		/// <summary>
		/// Validity is whatever the DateTime constructor accepts, so month lengths and leap years
		/// are checked here rather than by the step buttons. Passing false allows a silent check.
		/// </summary>
		private bool CheckCorrectInput(bool show_message)
		{
			try
			{
				DateTime dt = new DateTime(int.Parse(tbYear.Text), int.Parse(tbMonth.Text), int.Parse(tbDay.Text), int.Parse(tbHour.Text), int.Parse(tbMinute.Text), int.Parse(tbSecond.Text));
			}
			catch (Exception)
			{
				if (show_message) MessageBox.Show("Entered date/time is no valid.", "Date/time input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return (false);
			}
			return (true);
		}

		private void ChangeValue(TextBox input_box, bool up, int max_value, bool accept_zero)
		{
			if (input_box != null)
			{
				try
				{
					// If the text is not a number, the exception is swallowed and the box is left
					// unchanged.
					int value = int.Parse(input_box.Text);
					value += (up) ? 1 : -1;
					// This wraps at both ends; the lower bound is 0 when accept_zero is set and 1
					// otherwise. For example, hour 23 up gives 24, which is above 23, so it
					// becomes 0; month 1 down gives 0, which is below 1, so it becomes 12.
					if (value > max_value) value = (accept_zero) ? 0 : 1;
					if (value < ((accept_zero) ? 0 : 1)) value = max_value;
					input_box.Text = value.ToString();
				}
				catch (Exception)
				{
				}
			}
		}

		private void btSet_Click(object sender, System.EventArgs e)
		{
			// On invalid input the flag is set so that the close started by the button's OK
			// DialogResult is cancelled and the user can correct the values.
			if (CheckCorrectInput(true)) Close();
			else cannot_close = true;
		}

		private void btYearUp_Click(object sender, System.EventArgs e)
		{
			// The year steps from 0 to YEAR_MAX, and a wrap to 0 is only rejected later by
			// CheckCorrectInput.
			ChangeValue(tbYear, true, YEAR_MAX, true);
		}

		private void btYearDown_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbYear, false, YEAR_MAX, true);
		}

		private void btMonthUp_Click(object sender, System.EventArgs e)
		{
			// Months and days use a lower bound of 1, while hours, minutes and seconds start at 0.
			ChangeValue(tbMonth, true, MONTH_MAX, false);
		}

		private void btMonthDown_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbMonth, false, MONTH_MAX, false);
		}

		private void btDayUp_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbDay, true, DAY_MAX, false);
		}

		private void btDayDown_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbDay, false, DAY_MAX, false);
		}

		private void btHourUp_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbHour, true, HOUR_MAX, true);
		}

		private void btHourDown_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbHour, false, HOUR_MAX, true);
		}

		private void btMinuteUp_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbMinute, true, MINUTE_MAX, true);
		}

		private void btMinuteDown_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbMinute, false, MINUTE_MAX, true);
		}

		private void btSecondUp_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbSecond, true, SECOND_MAX, true);
		}

		private void btSecondDown_Click(object sender, System.EventArgs e)
		{
			ChangeValue(tbSecond, false, SECOND_MAX, true);
		}

		private void TimeSettingForm_Closing(object sender, CancelEventArgs e)
		{
			if (cannot_close)
			{
				// The flag is cleared before cancelling, so the next attempt, whether Cancel or a
				// valid Set, closes normally.
				cannot_close = false;
				e.Cancel = true;
			}
		}

	}
}
