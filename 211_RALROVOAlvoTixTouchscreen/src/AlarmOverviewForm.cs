/*
 * A full-screen touchscreen dialog that lists the currently raised alarms in an upper list and the
 * alarm history in a lower list. The constructor stores the alarms controller, the history helper
 * and a value-setting delegate, then fills both lists. A one-second timer rebuilds both lists
 * whenever the controller's Changed flag is set. The Acknowledge and Reset buttons write 1 or 2
 * for the selected alarm through the delegate. FillAlarms reads the controller's alarm table under
 * its SyncRoot lock and clears Changed, so a later tick rebuilds the lists only after the
 * controller sets the flag again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.AlarmsRepository.Runtime;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class AlarmOverviewForm : System.Windows.Forms.Form
	{
		#region Member variables
		//--------------------------------------------------------------------------
		
		private System.Windows.Forms.Timer tmRefresh;
		private System.Windows.Forms.GroupBox gbCurrentAlarms;
		private System.Windows.Forms.Button btClose;
		private System.Windows.Forms.Button btReset;
		private System.Windows.Forms.ListView lvCurrentAlarms;
		private System.Windows.Forms.Button btAcknowledge;
		private System.Windows.Forms.ColumnHeader colDescription;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListView lvAlarmHistory;
		private System.Windows.Forms.ColumnHeader colHistDescription;
		private System.Windows.Forms.ColumnHeader colHistoryAction;
		private System.Windows.Forms.ColumnHeader colHistoryTime;
		private System.Windows.Forms.Panel pnAlarms;
		private System.Windows.Forms.Panel pnAlarmsHistory;
		private System.Windows.Forms.Panel pnAllAlarms;
		private System.Windows.Forms.ColumnHeader colTime;
		private System.Windows.Forms.ColumnHeader colAckTime;
		private System.Windows.Forms.ColumnHeader colState;
		private System.Windows.Forms.Button btUp;
		private System.Windows.Forms.Button btDown;
		private System.Windows.Forms.CheckBox cbMemoryAlarms;
		private System.Windows.Forms.CheckBox cbAcknowledgedAlarms;
		private System.Windows.Forms.CheckBox cbActiveAlarms;
		private System.Windows.Forms.ImageList ilAlarmStates;
		private System.Windows.Forms.Label lbAlarmsOverview;
		private System.Windows.Forms.GroupBox gbAlarmHistory;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The controller may be null, and FillAlarms and the timer check for that; the history
		/// helper is used without a null check; a null delegate makes Acknowledge and Reset do
		/// nothing.
		/// </summary>
		AlarmsController m_alarms_controller;
		AlarmsHistoryManipulation m_alarms_manipulation;
		SetValueDelegate m_set_value_delegate;
		//--------------------------------------------------------------------------
		#endregion

		#region Constructor and Destructor
		//--------------------------------------------------------------------------
		
		public AlarmOverviewForm(AlarmsController alarms_controller,  AlarmsHistoryManipulation alarms_manipulation, SetValueDelegate set_value_delegate, bool allow_ack_and_null)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_set_value_delegate = set_value_delegate;

			m_alarms_controller = alarms_controller;
			m_alarms_manipulation = alarms_manipulation;

			// One flag enables or disables both the Acknowledge and the Reset button.
			btAcknowledge.Enabled = btReset.Enabled = allow_ack_and_null;

			// Sorts the current alarms by sub-item 2, the Time column (Description 0, State 1,
			// Time 2, Acknowledge time 3), comparing the text, so the order follows the string
			// format returned by GetAlarmActionTimeString.
			lvCurrentAlarms.ListViewItemSorter = new AlarmListViewItemComparer(2);

			//fill in alarms
			FillAlarms(true);

			//fill in alarm history
			m_alarms_manipulation.FillAlarmsHistory(lvAlarmHistory);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlarmOverviewForm));
			this.tmRefresh = new System.Windows.Forms.Timer(this.components);
			this.pnAllAlarms = new System.Windows.Forms.Panel();
			this.pnAlarmsHistory = new System.Windows.Forms.Panel();
			this.gbAlarmHistory = new System.Windows.Forms.GroupBox();
			this.lvAlarmHistory = new System.Windows.Forms.ListView();
			this.colHistoryTime = new System.Windows.Forms.ColumnHeader();
			this.colHistoryAction = new System.Windows.Forms.ColumnHeader();
			this.colHistDescription = new System.Windows.Forms.ColumnHeader();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pnAlarms = new System.Windows.Forms.Panel();
			this.gbCurrentAlarms = new System.Windows.Forms.GroupBox();
			this.cbMemoryAlarms = new System.Windows.Forms.CheckBox();
			this.cbAcknowledgedAlarms = new System.Windows.Forms.CheckBox();
			this.cbActiveAlarms = new System.Windows.Forms.CheckBox();
			this.btDown = new System.Windows.Forms.Button();
			this.btUp = new System.Windows.Forms.Button();
			this.btClose = new System.Windows.Forms.Button();
			this.btReset = new System.Windows.Forms.Button();
			this.lvCurrentAlarms = new System.Windows.Forms.ListView();
			this.colDescription = new System.Windows.Forms.ColumnHeader();
			this.colState = new System.Windows.Forms.ColumnHeader();
			this.colTime = new System.Windows.Forms.ColumnHeader();
			this.colAckTime = new System.Windows.Forms.ColumnHeader();
			this.ilAlarmStates = new System.Windows.Forms.ImageList(this.components);
			this.btAcknowledge = new System.Windows.Forms.Button();
			this.lbAlarmsOverview = new System.Windows.Forms.Label();
			this.pnAllAlarms.SuspendLayout();
			this.pnAlarmsHistory.SuspendLayout();
			this.gbAlarmHistory.SuspendLayout();
			this.pnAlarms.SuspendLayout();
			this.gbCurrentAlarms.SuspendLayout();
			this.SuspendLayout();
			// 
			// tmRefresh
			// 
			this.tmRefresh.Enabled = true;
			this.tmRefresh.Interval = 1000;
			this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
			// 
			// pnAllAlarms
			// 
			this.pnAllAlarms.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.pnAllAlarms.Controls.Add(this.pnAlarmsHistory);
			this.pnAllAlarms.Controls.Add(this.splitter1);
			this.pnAllAlarms.Controls.Add(this.pnAlarms);
			this.pnAllAlarms.Location = new System.Drawing.Point(8, 24);
			this.pnAllAlarms.Name = "pnAllAlarms";
			this.pnAllAlarms.Size = new System.Drawing.Size(744, 448);
			this.pnAllAlarms.TabIndex = 2;
			// 
			// pnAlarmsHistory
			// 
			this.pnAlarmsHistory.Controls.Add(this.gbAlarmHistory);
			this.pnAlarmsHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnAlarmsHistory.Location = new System.Drawing.Point(0, 270);
			this.pnAlarmsHistory.Name = "pnAlarmsHistory";
			this.pnAlarmsHistory.Size = new System.Drawing.Size(744, 178);
			this.pnAlarmsHistory.TabIndex = 7;
			// 
			// gbAlarmHistory
			// 
			this.gbAlarmHistory.Controls.Add(this.lvAlarmHistory);
			this.gbAlarmHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbAlarmHistory.Location = new System.Drawing.Point(0, 0);
			this.gbAlarmHistory.Name = "gbAlarmHistory";
			this.gbAlarmHistory.Size = new System.Drawing.Size(744, 178);
			this.gbAlarmHistory.TabIndex = 3;
			this.gbAlarmHistory.TabStop = false;
			this.gbAlarmHistory.Tag = "AlarmHistory";
			this.gbAlarmHistory.Text = "Alarm history";
			// 
			// lvAlarmHistory
			// 
			this.lvAlarmHistory.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvAlarmHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.colHistoryTime,
																							  this.colHistoryAction,
																							  this.colHistDescription});
			this.lvAlarmHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvAlarmHistory.FullRowSelect = true;
			this.lvAlarmHistory.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvAlarmHistory.Location = new System.Drawing.Point(3, 16);
			this.lvAlarmHistory.MultiSelect = false;
			this.lvAlarmHistory.Name = "lvAlarmHistory";
			this.lvAlarmHistory.Size = new System.Drawing.Size(738, 159);
			this.lvAlarmHistory.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.lvAlarmHistory.TabIndex = 0;
			this.lvAlarmHistory.View = System.Windows.Forms.View.Details;
			// 
			// colHistoryTime
			// 
			this.colHistoryTime.Text = "Time";
			this.colHistoryTime.Width = 163;
			// 
			// colHistoryAction
			// 
			this.colHistoryAction.Text = "Action";
			this.colHistoryAction.Width = 73;
			// 
			// colHistDescription
			// 
			this.colHistDescription.Text = "Description";
			this.colHistDescription.Width = 201;
			// 
			// splitter1
			// 
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 264);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(744, 6);
			this.splitter1.TabIndex = 6;
			this.splitter1.TabStop = false;
			// 
			// pnAlarms
			// 
			this.pnAlarms.Controls.Add(this.gbCurrentAlarms);
			this.pnAlarms.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnAlarms.Location = new System.Drawing.Point(0, 0);
			this.pnAlarms.Name = "pnAlarms";
			this.pnAlarms.Size = new System.Drawing.Size(744, 264);
			this.pnAlarms.TabIndex = 5;
			// 
			// gbCurrentAlarms
			// 
			this.gbCurrentAlarms.Controls.Add(this.cbMemoryAlarms);
			this.gbCurrentAlarms.Controls.Add(this.cbAcknowledgedAlarms);
			this.gbCurrentAlarms.Controls.Add(this.cbActiveAlarms);
			this.gbCurrentAlarms.Controls.Add(this.btDown);
			this.gbCurrentAlarms.Controls.Add(this.btUp);
			this.gbCurrentAlarms.Controls.Add(this.btClose);
			this.gbCurrentAlarms.Controls.Add(this.btReset);
			this.gbCurrentAlarms.Controls.Add(this.lvCurrentAlarms);
			this.gbCurrentAlarms.Controls.Add(this.btAcknowledge);
			this.gbCurrentAlarms.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbCurrentAlarms.Location = new System.Drawing.Point(0, 0);
			this.gbCurrentAlarms.Name = "gbCurrentAlarms";
			this.gbCurrentAlarms.Size = new System.Drawing.Size(744, 264);
			this.gbCurrentAlarms.TabIndex = 4;
			this.gbCurrentAlarms.TabStop = false;
			this.gbCurrentAlarms.Tag = "CurrentAlarms";
			this.gbCurrentAlarms.Text = "Current alarms";
			// 
			// cbMemoryAlarms
			// 
			this.cbMemoryAlarms.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbMemoryAlarms.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbMemoryAlarms.BackColor = System.Drawing.Color.Blue;
			this.cbMemoryAlarms.Checked = true;
			this.cbMemoryAlarms.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbMemoryAlarms.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.cbMemoryAlarms.Location = new System.Drawing.Point(560, 224);
			this.cbMemoryAlarms.Name = "cbMemoryAlarms";
			this.cbMemoryAlarms.Size = new System.Drawing.Size(72, 32);
			this.cbMemoryAlarms.TabIndex = 15;
			this.cbMemoryAlarms.Text = "MEMORY";
			this.cbMemoryAlarms.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbMemoryAlarms.Visible = false;
			this.cbMemoryAlarms.CheckedChanged += new System.EventHandler(this.cbMemoryAlarms_CheckedChanged);
			// 
			// cbAcknowledgedAlarms
			// 
			this.cbAcknowledgedAlarms.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbAcknowledgedAlarms.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbAcknowledgedAlarms.BackColor = System.Drawing.Color.Magenta;
			this.cbAcknowledgedAlarms.Checked = true;
			this.cbAcknowledgedAlarms.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAcknowledgedAlarms.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.cbAcknowledgedAlarms.Location = new System.Drawing.Point(488, 224);
			this.cbAcknowledgedAlarms.Name = "cbAcknowledgedAlarms";
			this.cbAcknowledgedAlarms.Size = new System.Drawing.Size(64, 32);
			this.cbAcknowledgedAlarms.TabIndex = 14;
			this.cbAcknowledgedAlarms.Text = "ACK";
			this.cbAcknowledgedAlarms.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbAcknowledgedAlarms.Visible = false;
			this.cbAcknowledgedAlarms.CheckedChanged += new System.EventHandler(this.cbAcknowledgedAlarms_CheckedChanged);
			// 
			// cbActiveAlarms
			// 
			this.cbActiveAlarms.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cbActiveAlarms.Appearance = System.Windows.Forms.Appearance.Button;
			this.cbActiveAlarms.BackColor = System.Drawing.Color.Red;
			this.cbActiveAlarms.Checked = true;
			this.cbActiveAlarms.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbActiveAlarms.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.cbActiveAlarms.Location = new System.Drawing.Point(416, 224);
			this.cbActiveAlarms.Name = "cbActiveAlarms";
			this.cbActiveAlarms.Size = new System.Drawing.Size(64, 32);
			this.cbActiveAlarms.TabIndex = 13;
			this.cbActiveAlarms.Text = "ACTIVE";
			this.cbActiveAlarms.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbActiveAlarms.Visible = false;
			this.cbActiveAlarms.CheckedChanged += new System.EventHandler(this.cbActiveAlarms_CheckedChanged);
			// 
			// btDown
			// 
			this.btDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btDown.Image = ((System.Drawing.Image)(resources.GetObject("btDown.Image")));
			this.btDown.Location = new System.Drawing.Point(320, 224);
			this.btDown.Name = "btDown";
			this.btDown.Size = new System.Drawing.Size(75, 32);
			this.btDown.TabIndex = 6;
			this.btDown.Click += new System.EventHandler(this.btDown_Click);
			// 
			// btUp
			// 
			this.btUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btUp.Image = ((System.Drawing.Image)(resources.GetObject("btUp.Image")));
			this.btUp.Location = new System.Drawing.Point(240, 224);
			this.btUp.Name = "btUp";
			this.btUp.Size = new System.Drawing.Size(75, 32);
			this.btUp.TabIndex = 5;
			this.btUp.Click += new System.EventHandler(this.btUp_Click);
			// 
			// btClose
			// 
			this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btClose.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Image")));
			this.btClose.Location = new System.Drawing.Point(656, 224);
			this.btClose.Name = "btClose";
			this.btClose.Size = new System.Drawing.Size(75, 32);
			this.btClose.TabIndex = 4;
			this.btClose.Click += new System.EventHandler(this.btClose_Click);
			// 
			// btReset
			// 
			this.btReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btReset.Image = ((System.Drawing.Image)(resources.GetObject("btReset.Image")));
			this.btReset.Location = new System.Drawing.Point(120, 224);
			this.btReset.Name = "btReset";
			this.btReset.Size = new System.Drawing.Size(104, 32);
			this.btReset.TabIndex = 3;
			this.btReset.Click += new System.EventHandler(this.btReset_Click);
			// 
			// lvCurrentAlarms
			// 
			this.lvCurrentAlarms.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvCurrentAlarms.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvCurrentAlarms.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.colDescription,
																							  this.colState,
																							  this.colTime,
																							  this.colAckTime});
			this.lvCurrentAlarms.FullRowSelect = true;
			this.lvCurrentAlarms.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvCurrentAlarms.HideSelection = false;
			this.lvCurrentAlarms.Location = new System.Drawing.Point(3, 16);
			this.lvCurrentAlarms.MultiSelect = false;
			this.lvCurrentAlarms.Name = "lvCurrentAlarms";
			this.lvCurrentAlarms.Size = new System.Drawing.Size(738, 200);
			this.lvCurrentAlarms.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.lvCurrentAlarms.StateImageList = this.ilAlarmStates;
			this.lvCurrentAlarms.TabIndex = 1;
			this.lvCurrentAlarms.View = System.Windows.Forms.View.Details;
			// 
			// colDescription
			// 
			this.colDescription.Text = "Description";
			this.colDescription.Width = 254;
			// 
			// colState
			// 
			this.colState.Text = "State";
			// 
			// colTime
			// 
			this.colTime.Text = "Time";
			this.colTime.Width = 156;
			// 
			// colAckTime
			// 
			this.colAckTime.Text = "Acknowledge time";
			this.colAckTime.Width = 181;
			// 
			// ilAlarmStates
			// 
			this.ilAlarmStates.ImageSize = new System.Drawing.Size(16, 16);
			this.ilAlarmStates.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilAlarmStates.ImageStream")));
			this.ilAlarmStates.TransparentColor = System.Drawing.Color.Fuchsia;
			// 
			// btAcknowledge
			// 
			this.btAcknowledge.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btAcknowledge.Image = ((System.Drawing.Image)(resources.GetObject("btAcknowledge.Image")));
			this.btAcknowledge.Location = new System.Drawing.Point(8, 224);
			this.btAcknowledge.Name = "btAcknowledge";
			this.btAcknowledge.Size = new System.Drawing.Size(104, 32);
			this.btAcknowledge.TabIndex = 2;
			this.btAcknowledge.Click += new System.EventHandler(this.btAcknowledge_Click);
			// 
			// lbAlarmsOverview
			// 
			this.lbAlarmsOverview.Dock = System.Windows.Forms.DockStyle.Top;
			this.lbAlarmsOverview.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lbAlarmsOverview.Location = new System.Drawing.Point(0, 0);
			this.lbAlarmsOverview.Name = "lbAlarmsOverview";
			this.lbAlarmsOverview.Size = new System.Drawing.Size(760, 22);
			this.lbAlarmsOverview.TabIndex = 3;
			this.lbAlarmsOverview.Tag = "AlarmsOverview";
			this.lbAlarmsOverview.Text = "Alarms overview";
			this.lbAlarmsOverview.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// AlarmOverviewForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 485);
			this.ControlBox = false;
			this.Controls.Add(this.lbAlarmsOverview);
			this.Controls.Add(this.pnAllAlarms);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AlarmOverviewForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Alarms overview";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Activated += new System.EventHandler(this.AlarmOverviewForm_Activated);
			this.pnAllAlarms.ResumeLayout(false);
			this.pnAlarmsHistory.ResumeLayout(false);
			this.gbAlarmHistory.ResumeLayout(false);
			this.pnAlarms.ResumeLayout(false);
			this.gbCurrentAlarms.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		//--------------------------------------------------------------------------
		#endregion

		#region Form methods
		//--------------------------------------------------------------------------
		internal void TranslateForm(LocalizationDictionary localizationDictionary)
		{
			// Each Tag serves as the translation key, and the current text is passed as the
			// fallback.
			lbAlarmsOverview.Text = localizationDictionary.GetTranslatedText(lbAlarmsOverview.Tag as string, lbAlarmsOverview.Text);
			gbCurrentAlarms.Text = localizationDictionary.GetTranslatedText(gbCurrentAlarms.Tag as string, gbCurrentAlarms.Text);
			gbAlarmHistory.Text = localizationDictionary.GetTranslatedText(gbAlarmHistory.Tag as string, gbAlarmHistory.Text);

			// Column headers have no Tag, so fixed keys are used; "Time" and "Description" are
			// shared with the history columns.
			colDescription.Text = localizationDictionary.GetTranslatedText("Description", colDescription.Text);
			colState.Text = localizationDictionary.GetTranslatedText("State", colState.Text);
			colTime.Text = localizationDictionary.GetTranslatedText("Time", colTime.Text);
			colAckTime.Text = localizationDictionary.GetTranslatedText("AcknowledgeTime", colAckTime.Text);

			colHistoryTime.Text = localizationDictionary.GetTranslatedText("Time", colHistoryTime.Text);
			colHistoryAction.Text = localizationDictionary.GetTranslatedText("Action", colHistoryAction.Text);
			colHistDescription.Text = localizationDictionary.GetTranslatedText("Description", colHistDescription.Text);
		}

		//refresh alarms display
		private void FillAlarms(bool force_fill)
		{
			if(m_alarms_controller != null)
			{
				lock(m_alarms_controller.SyncRoot)
				{
					// force_fill bypasses the Changed check; the constructor passes true so the
					// list is filled even when nothing has changed.
					if(m_alarms_controller.Changed || force_fill)
					{
						// The selection is remembered by row position, not by alarm, so after a
						// rebuild whichever alarm now occupies that row is selected.
						int prevSelectedIndex = -1;
						if(lvCurrentAlarms.SelectedIndices.Count > 0) prevSelectedIndex = (int)lvCurrentAlarms.SelectedIndices[0];
						
						lvCurrentAlarms.Items.Clear();

						foreach(DictionaryEntry de in m_alarms_controller.AlarmsToCheck)
						{							
							AlarmItem alarmItem = de.Value as AlarmItem;

							if(alarmItem != null)
							{
								// A status of zero keeps the alarm out of the list. Bits 256, 512
								// and 1024 add the letters A, K and M to the State column.
								long alarm_status = alarmItem.Variable.GetInt64Value();
								// Listed alarms are labelled with UserDescription, or with the
								// variable name when that is empty.
								if(alarm_status != 0)
								{
									//create a listview item for the alarm
									ListViewItem li = new ListViewItem(alarmItem.UserDescription != "" ? alarmItem.UserDescription : alarmItem.Variable.Name);

                                    string alarmState = "";
                                    // The image index starts at -1; A adds 1, K adds 2 and M adds
                                    // 1. For example, A alone gives 0, K alone gives 1, A+K gives
                                    // 2 and A+K+M gives 3. A nonzero status with none of these
                                    // bits gives -1 and an empty State column.
                                    int alarmStateImageIndex = -1;

                                    if ((alarm_status & 256) > 0) { alarmState = "A"; alarmStateImageIndex++; }
                                    if ((alarm_status & 512) > 0) { alarmState += "K"; alarmStateImageIndex+=2; }
                                    if ((alarm_status & 1024) > 0) { alarmState += "M"; alarmStateImageIndex++; }


                                    li.SubItems.Add(alarmState);
                                    // Raised and acknowledged times come from the history helper
                                    // rather than from the alarm itself.
                                    li.SubItems.Add(m_alarms_manipulation.GetAlarmActionTimeString(alarmItem, AlarmsHistoryManipulation.AlarmHistoryRecord.AlarmActionKind.Raised));
                                    li.SubItems.Add(m_alarms_manipulation.GetAlarmActionTimeString(alarmItem, AlarmsHistoryManipulation.AlarmHistoryRecord.AlarmActionKind.Acknowledged));
                                    // The Tag carries the AlarmItem so that
                                    // GetSelectedCurrentAlarm can return it to the button
                                    // handlers.
                                    li.Tag = alarmItem;
									
									li.StateImageIndex = alarmStateImageIndex;

									lvCurrentAlarms.Items.Add(li);
								}
							}

							// Runs once for each table entry, so the earlier row is reselected as
							// soon as enough rows exist.
							if(prevSelectedIndex != -1 && prevSelectedIndex < lvCurrentAlarms.Items.Count) lvCurrentAlarms.Items[prevSelectedIndex].Selected = true;
							
							// Also runs inside the loop, so an empty AlarmsToCheck leaves Changed
							// as it was.
							m_alarms_controller.Changed = false;
						}
					}
				}
			}
		}

		//get selected current alarm
		private AlarmItem GetSelectedCurrentAlarm()
		{
			// MultiSelect is off, so at most one item is selected.
			if(lvCurrentAlarms.SelectedItems.Count > 0) return lvCurrentAlarms.SelectedItems[0].Tag as AlarmItem;
			else return null;
		}

		//acknowledge an alarm
		private void btAcknowledge_Click(object sender, System.EventArgs e)
		{
			AlarmItem alarmItem = GetSelectedCurrentAlarm();

			// Acknowledge writes 1, together with the alarm's variable id and GUID.
			if(alarmItem != null && m_set_value_delegate != null)
				m_set_value_delegate(alarmItem.VariableId, alarmItem.Variable.GUID, 1);
		}

		//reset an alarm
		private void btReset_Click(object sender, System.EventArgs e)
		{
			AlarmItem alarmItem = GetSelectedCurrentAlarm();

			// Reset writes 2 through the same delegate.
			if(alarmItem != null && m_set_value_delegate != null)
                m_set_value_delegate(alarmItem.VariableId, alarmItem.Variable.GUID, 2);
		}

		//refresh alarms at each pass
		private void tmRefresh_Tick(object sender, System.EventArgs e)
		{
			// Changed is tested here before FillAlarms clears it; the history list is then
			// refilled without a second check.
			if(m_alarms_controller != null && m_alarms_controller.Changed)
			{
				FillAlarms(false);
				m_alarms_manipulation.FillAlarmsHistory(lvAlarmHistory);
			}
		}

		//close alarms window
		private void btClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		//split panes to half height and size the columns
		private void AlarmOverviewForm_Activated(object sender, System.EventArgs e)
		{
			// Runs on every activation, so any splitter move is undone and the top pane returns to
			// half height.
			pnAlarms.Height = pnAllAlarms.Height / 2;

			// The columns are sized as fractions of the list width. For a list 738 pixels wide,
			// the history columns become 221, 147 and 369, and the current-alarm columns become
			// 369, 73, 147 and 147.
			colHistoryTime.Width = (int)(lvAlarmHistory.Width * 0.3);
			colHistoryAction.Width = (int)(lvAlarmHistory.Width * 0.2);
			colHistDescription.Width = (int)(lvAlarmHistory.Width * 0.5);

			colDescription.Width = (int)(lvCurrentAlarms.Width * 0.5);
			colState.Width = (int)(lvCurrentAlarms.Width * 0.1);
			colTime.Width = (int)(lvCurrentAlarms.Width * 0.2);
			colAckTime.Width = (int)(lvCurrentAlarms.Width * 0.2);

			// With MultiSelect off, selecting row 0 replaces any earlier selection.
			if(lvCurrentAlarms.Items.Count > 0) lvCurrentAlarms.Items[0].Selected = true;			
		}

		//--------------------------------------------------------------------------

		//sorting for listview, will delegate to the Compare of the appropriate listview column
		private class AlarmListViewItemComparer : IComparer
		{
			/// <summary>
			/// The index of the sub-item to compare; it must be below four, the number of sub-items
			/// FillAlarms gives every row.
			/// </summary>
			private int col;
			public AlarmListViewItemComparer()
			{
				col=0;
			}
			public AlarmListViewItemComparer(int column)
			{
				col=column;
			}
			public int Compare(object x, object y)
			{
				// Casts both arguments to ListViewItem, so the comparer only works inside a
				// ListView.
				return String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
			}
		}
		//event handlers

		//alarms moving
		private void btUp_Click(object sender, System.EventArgs e)
		{
			MoveAlarmCursor(true);
		}

		private void btDown_Click(object sender, System.EventArgs e)
		{
			MoveAlarmCursor(false);
		}

		/// <summary>
		/// Moves the single selection by one row in display order. Going up from row 0 or down from
		/// the last row changes nothing; with no selection, the first row is selected.
		/// </summary>
		private void MoveAlarmCursor(bool up)
		{
			if(lvCurrentAlarms.SelectedIndices.Count > 0)
			{
				int selIndex = (int)lvCurrentAlarms.SelectedIndices[0];

				if(lvCurrentAlarms.SelectedIndices.Count > 0 && (up && selIndex > 0 || !up && selIndex < lvCurrentAlarms.Items.Count - 1))
				{
					lvCurrentAlarms.Items[selIndex].Selected = false;
					// The old row is deselected first so that only the new row ends up selected.
					lvCurrentAlarms.Items[selIndex + (up ? -1 : 1)].Selected = true;
				}
			}
			else
			{
				if(lvCurrentAlarms.Items.Count > 0) lvCurrentAlarms.Items[0].Selected = true;
			}			
		}

		//filter events
		private void cbActiveAlarms_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only changes the button colour. FillAlarms does not read these check boxes, and the
			// designer leaves all three hidden.
			cbActiveAlarms.BackColor = cbActiveAlarms.Checked ? Color.Red : Color.FromKnownColor(KnownColor.Control);
		}

		private void cbAcknowledgedAlarms_CheckedChanged(object sender, System.EventArgs e)
		{
			cbAcknowledgedAlarms.BackColor = cbAcknowledgedAlarms.Checked ? Color.Magenta : Color.FromKnownColor(KnownColor.Control);
		}

		private void cbMemoryAlarms_CheckedChanged(object sender, System.EventArgs e)
		{
			cbMemoryAlarms.BackColor = cbMemoryAlarms.Checked ? Color.Blue : Color.FromKnownColor(KnownColor.Control);
		}
		//--------------------------------------------------------------------------
		#endregion
	}
}
