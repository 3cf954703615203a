/*
 * Edits a weekly time program (TPGValue) and its list of special events, using a SchedulerControl
 * grid and a TPGValueSelector for picking values. The constructor wires the grid and selector
 * callbacks and then calls InitializeControl, which configures the selector from an XML setup
 * string or from defaults. It then calls InitializeTPGEvents, which loads the program items into
 * the grid as events split into days. CreateTPGValue goes the other way: it merges the grid events
 * into time-continuous mode and copies them, with the special events, into a new TPGValue. The
 * Text mode and Special Events dialogs round-trip through CreateTPGValue/FillTPG and through
 * m_SpecialEvents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using static RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGSetupToXMLStringConversions;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// User control for editing weekly time programs.
	/// </summary>
	public class WeeklySchedulerUserControl : UserControl
	{
		//string of parameters for XML
		string m_parameters = "";

		//TPGControl
		private SchedulerControl schTPGValue;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;

		/// <summary>
		/// Backing delegate for EnterDoubleValue; when nothing is subscribed,
		/// tpgValueSelector_EnterDoubleValue returns NaN to the selector instead of calling it.
		/// </summary>
		private TPGValueSelector.OnEnterDoubleValue _OnEnterDoubleValue;
		/// <summary>
		/// Occurs when loale value of double type is entered.
		/// </summary>
		public event TPGValueSelector.OnEnterDoubleValue EnterDoubleValue
		{
			add{_OnEnterDoubleValue += value;}
			remove{_OnEnterDoubleValue -= value;}
		}

		private TPGValueSelector tpgValueSelector;
		private System.Windows.Forms.Button btEdit;
		private System.Windows.Forms.Button btText;
		private System.Windows.Forms.Button btErase;
		private System.Windows.Forms.Label lbSpecialEvs;
		private System.Windows.Forms.Button btSpecialEvents;
		/// <summary>
		/// Replaced rather than edited, by FillSpecialEvents and by the calendar dialog;
		/// UpdateSpecialEventsLabel sorts it in place, and CreateTPGValue copies it into the
		/// result.
		/// </summary>
		private List<TPGItem> m_SpecialEvents;

		/// <summary>
		/// Set only in SetUpTPGControl, so it stays Universal when InitializeControl gets an empty
		/// string, and CanClose then skips its range checks.
		/// </summary>
		private TPGSetup.TPGType tpgType = TPGSetup.TPGType.Universal;

		/// <summary>
		/// Backing delegate; the grid's notice is re-raised with this control as the sender, not
		/// the inner grid.
		/// </summary>
		private SchedulerControl.EditingWhenReadonlyDelegate _OnEditingWhenReadonly;
		/// <summary>
		/// Occurs when user tries to edit events while control is in read-only mode.
		/// </summary>
		public event SchedulerControl.EditingWhenReadonlyDelegate OnEditingWhenReadonly
		{
			add{_OnEditingWhenReadonly += value;}
			remove{_OnEditingWhenReadonly -= value;}
		}

		/// <summary>
		/// Gets or sets whether control is readonly.
		/// </summary>
		public bool ReadOnly
		{
			// The Text mode dialog also receives this flag, so it applies beyond the grid.
			get{return schTPGValue.ReadOnly;}
			set{schTPGValue.ReadOnly = value;}
		}

		/// <summary>
		/// Gets or sets grid time steps in drawing of graph (no matter what is time stamp resolution!).
		/// </summary>
		/// <remarks>
		/// E.g. you may wont to draw minimally events with resolution of 10 minutes.
		/// </remarks>
		public System.TimeSpan GridTimeStep
		{
			get{return schTPGValue.GridTimeStep;}
			set{schTPGValue.GridTimeStep = value;}
		}

		/// <summary>
		/// Gets or sets names of the days in graph.
		/// </summary>
		/// <remarks>
		/// Names are in order that is used in drawing graph; left to right (regardless of what DayOfWeek property of events defines).
		/// </remarks>
		public System.Collections.ArrayList DaysNames
		{
			get{return schTPGValue.DaysNames;}
			set
			{
				// The setter silently ignores null, empty or wrongly sized lists; for example,
				// with DaysCount 7 a list of 6 names leaves the old names in place.
				if(value == null || value.Count != schTPGValue.DaysCount || schTPGValue.DaysCount == 0 || value.Count == 0) return;
				schTPGValue.DaysNames = value;
			}
		}

		/// <summary>
		/// An empty XML string makes InitializeControl use the selector's default general setup.
		/// </summary>
		public WeeklySchedulerUserControl():this("", TPGValue.CreateMinimalWellDefined())
		{
		}

		public WeeklySchedulerUserControl(string xml_doc, TPGValue tpg_val)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The designer leaves the storage Comparer null, so it is set here, before
			// InitializeTPGEvents adds any events.
			schTPGValue.SchedulerEvents.Comparer = new TPGComparer();
			schTPGValue.OnEditingWhenReadonly += new SchedulerControl.EditingWhenReadonlyDelegate(schTPGValue_OnEditingWhenReadonly);
			this.tpgValueSelector.EnterDoubleValue += new TPGValueSelector.OnEnterDoubleValue(tpgValueSelector_EnterDoubleValue);

			// The setup must be loaded before events, because FillTPG asks the selector for event
			// text and GenerateTPGItemID reads the setup type.
			InitializeControl(xml_doc);

			InitializeTPGEvents(tpg_val);
		}

		private void schTPGValue_OnEditingWhenReadonly(object sender)
		{
			if(_OnEditingWhenReadonly != null)
				_OnEditingWhenReadonly(this);
		}

		private double tpgValueSelector_EnterDoubleValue(double old_value)
		{
			if(_OnEnterDoubleValue != null)
				return _OnEnterDoubleValue(old_value);
			return double.NaN;
		}

		public void InitializeControl(string xml_doc)
		{
			m_parameters = xml_doc;

			// Only the empty string selects the defaults; any other value, null included, goes to
			// SetUpTPGControl.
			if(xml_doc == "")
			{
				//fill setting combobox with default types of setting
				tpgValueSelector.CreateDefaultGeneralTPG();
			}
			else
			{
				SetUpTPGControl(m_parameters);
			}

			tpgValueSelector.ReadNewActiveTPGItemValues();
		}

		/// <summary>
		/// Converts tpg_val to collection of TPGEvents that is then used in graphic part
		/// </summary>
		/// <param name="tpg_val"></param>
		public void InitializeTPGEvents(TPGValue tpg_val)
		{
			this.FillTPG(tpg_val);
			// FillTPG adds events with their full start-end range; splitting happens afterwards,
			// and the deselect call disables Edit and Erase for the fresh content.
			schTPGValue.SchedulerEvents.SplitTimeContinousEventsIntoDays();
			this.schTPGValue_OnEventsDeSelected(this);

			schTPGValue.Redraw();

			FillSpecialEvents(tpg_val.SpecialEvents);
		}

		private void FillSpecialEvents(TPGItem[] specialEvents)
		{
			if (specialEvents != null)
			{
				m_SpecialEvents = new List<TPGItem>(specialEvents);
			}
			else
			{
				m_SpecialEvents = new List<TPGItem>();
			}

			UpdateSpecialEventsLabel();
		}

		private string TPGItemTimeTostring(TPGItem ti)
		{
			// Start and End are TimeSpans, converted to DateTimes by ticks, so they are shown as
			// dates counted from year 1; the result looks like "05.03.2024 08:00 - 05.03.2024
			// 12:00".
			DateTime s = new DateTime(ti.Start.Ticks);
			DateTime e = new DateTime(ti.End.Ticks);

			
			return string.Format("{0:dd.MM.yyyy HH:mm} - {1:dd.MM.yyyy HH:mm}", s, e);
		}

		private void UpdateSpecialEventsLabel()
		{
			int i;

			//check, if there is running event
			int runIndex = -1;

			// Walks backward and stops at the first event, counted from the end, whose End has
			// passed; for example, ends [past, future, future] give runIndex 2, then 1, then a
			// break at 0, leaving 1.
			for (i = (m_SpecialEvents.Count - 1); i >= 0; i--)
			{
				TimeSpan t = m_SpecialEvents[i].End;
				if (t.Ticks <= DateTime.Now.Ticks)
				{
					break;
				}

				runIndex = i;
			}

			m_SpecialEvents.Sort();
			// The color is reset on every call so that the red from an earlier running event does
			// not stay.
			lbSpecialEvs.BackColor = Color.Transparent;
			if (runIndex != -1)
			{
				TimeSpan ts = m_SpecialEvents[runIndex].Start;
				// An event that has started and not yet ended is shown as in progress in red; an
				// event that has not started is shown as the next one.
				if (ts.Ticks < DateTime.Now.Ticks)
				{
					lbSpecialEvs.Text = string.Format("special event in progress: {0}"
						+ "\n{1}", m_SpecialEvents[runIndex].StringValue,
						TPGItemTimeTostring(m_SpecialEvents[runIndex]));
					lbSpecialEvs.BackColor = Color.Red;
				}
				else
				{
					lbSpecialEvs.Text = string.Format("next special event: {0}"
						+ "\n{1}", m_SpecialEvents[runIndex].StringValue,
						TPGItemTimeTostring(m_SpecialEvents[runIndex]));
				}
			}
			else
			{
				lbSpecialEvs.Text = "There are no special events defined.";
			}
		}

		
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer-owned components are released only on an explicit dispose, not from a
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeeklySchedulerUserControl));
			RALROVO.Schedulers.WeeklyScheduler.WeeklySchedulerDataStorage weeklySchedulerDataStorage1 = new RALROVO.Schedulers.WeeklyScheduler.WeeklySchedulerDataStorage();
			this.btErase = new System.Windows.Forms.Button();
			this.btEdit = new System.Windows.Forms.Button();
			this.btText = new System.Windows.Forms.Button();
			this.lbSpecialEvs = new System.Windows.Forms.Label();
			this.btSpecialEvents = new System.Windows.Forms.Button();
			this.tpgValueSelector = new TPGValueSelector();
			this.schTPGValue = new SchedulerControl();
			this.SuspendLayout();
			// 
			// btErase
			// 
			this.btErase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.btErase.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btErase.Location = new System.Drawing.Point(421, 296);
			this.btErase.Name = "btErase";
			this.btErase.Size = new System.Drawing.Size(86, 24);
			this.btErase.TabIndex = 3;
			this.btErase.Text = "Erase";
			this.btErase.Visible = false;
			this.btErase.Click += new System.EventHandler(this.btErase_Click);
			// 
			// btEdit
			// 
			this.btEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.btEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btEdit.Location = new System.Drawing.Point(329, 296);
			this.btEdit.Name = "btEdit";
			this.btEdit.Size = new System.Drawing.Size(86, 24);
			this.btEdit.TabIndex = 3;
			this.btEdit.Text = "Edit";
			this.btEdit.Visible = false;
			this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
			// 
			// btText
			// 
			this.btText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btText.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btText.Location = new System.Drawing.Point(635, 296);
			this.btText.Name = "btText";
			this.btText.Size = new System.Drawing.Size(86, 24);
			this.btText.TabIndex = 2;
			this.btText.Text = "Text  mode";
			this.btText.Click += new System.EventHandler(this.btText_Click_1);
			// 
			// lbSpecialEvs
			// 
			this.lbSpecialEvs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lbSpecialEvs.AutoSize = true;
			this.lbSpecialEvs.Location = new System.Drawing.Point(510, 323);
			this.lbSpecialEvs.Name = "lbSpecialEvs";
			this.lbSpecialEvs.Size = new System.Drawing.Size(35, 13);
			this.lbSpecialEvs.TabIndex = 4;
			this.lbSpecialEvs.Text = "label1";
			// 
			// btSpecialEvents
			// 
			this.btSpecialEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btSpecialEvents.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btSpecialEvents.Location = new System.Drawing.Point(513, 296);
			this.btSpecialEvents.Name = "btSpecialEvents";
			this.btSpecialEvents.Size = new System.Drawing.Size(116, 24);
			this.btSpecialEvents.TabIndex = 5;
			this.btSpecialEvents.Text = "Special Events";
			this.btSpecialEvents.Click += new System.EventHandler(this.btSpecialEvents_Click);
			// 
			// tpgValueSelector
			// 
			this.tpgValueSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.tpgValueSelector.BackColor = System.Drawing.SystemColors.Control;
			this.tpgValueSelector.Location = new System.Drawing.Point(0, 296);
			this.tpgValueSelector.Name = "tpgValueSelector";
			this.tpgValueSelector.Size = new System.Drawing.Size(115, 60);
			this.tpgValueSelector.TabIndex = 0;
			this.tpgValueSelector.ActualValueChanged += new TPGValueSelector.OnActualValueChanged(this.tpgValueSelector_ActualValueChanged);
			// 
			// schTPGValue
			// 
			this.schTPGValue.ActiveSelectionID = 0;
			this.schTPGValue.ActiveSelectionTag = null;
			this.schTPGValue.ActiveSelectionText = "unknown event";
			this.schTPGValue.AdditionStyle = RALROVO.Schedulers.WeeklyScheduler.SchedulerAdditionStyle.Exclusive;
			this.schTPGValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))));
			this.schTPGValue.DaysCount = 7;
			this.schTPGValue.DaysNames = ((System.Collections.ArrayList)(resources.GetObject("schTPGValue.DaysNames")));
			this.schTPGValue.Editable = true;
			this.schTPGValue.GridTimeStep = System.TimeSpan.Parse("00:10:00");
			this.schTPGValue.LegendBackColor = System.Drawing.Color.Wheat;
			this.schTPGValue.Location = new System.Drawing.Point(0, 0);
			this.schTPGValue.LockRowHeight = true;
			this.schTPGValue.Name = "schTPGValue";
			this.schTPGValue.ReadOnly = false;
			weeklySchedulerDataStorage1.ActiveSelectionID = 0;
			weeklySchedulerDataStorage1.AdditionStyle = RALROVO.Schedulers.WeeklyScheduler.SchedulerAdditionStyle.Exclusive;
			weeklySchedulerDataStorage1.Comparer = null;
			weeklySchedulerDataStorage1.DefaultTag = null;
			this.schTPGValue.SchedulerEvents = weeklySchedulerDataStorage1;
			this.schTPGValue.SelectionType = RALROVO.Schedulers.WeeklyScheduler.SchedulerSelectionType.Rectangle;
			this.schTPGValue.Size = new System.Drawing.Size(721, 290);
			this.schTPGValue.TabIndex = 1;
			this.schTPGValue.OnEventsDeSelected += new RALROVO.Schedulers.WeeklyScheduler.SchedulerControl.EventsDeSelectedHandle(this.schTPGValue_OnEventsDeSelected);
			this.schTPGValue.OnEventDoubleClick += new RALROVO.Schedulers.WeeklyScheduler.SchedulerControl.EventDoubleClickHandle(this.schTPGValue_OnEventDoubleClick);
			this.schTPGValue.OnEventsSelected += new RALROVO.Schedulers.WeeklyScheduler.SchedulerControl.EventsSelectedHandle(this.schTPGValue_OnEventsSelected);
			// 
			// WeeklySchedulerUserControl
			// 
			this.Controls.Add(this.btSpecialEvents);
			this.Controls.Add(this.btEdit);
			this.Controls.Add(this.btErase);
			this.Controls.Add(this.tpgValueSelector);
			this.Controls.Add(this.btText);
			this.Controls.Add(this.schTPGValue);
			this.Controls.Add(this.lbSpecialEvs);
			this.Name = "WeeklySchedulerUserControl";
			this.Size = new System.Drawing.Size(721, 359);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Removes all events first, so each call replaces the grid content instead of adding to
		/// it.
		/// </summary>
		public void FillTPG(TPGValue tpg_val)
		{
			//clean events
			schTPGValue.SchedulerEvents.RemoveAllEvents();

			string eventText;
			int id;
			System.Drawing.Color color;

			foreach(TPGItem item in tpg_val.CreateArrayWithBackwardCompatibility())
			{
				eventText = tpgValueSelector.GenerateEventString(item);
				// The ID picks both the grid color and the grouping of equal values; see
				// GenerateTPGItemID.
				id = GenerateTPGItemID(item);
				
				color = schTPGValue.GetColorByID(id);

				TPGItem tpgItem = item;
				tpgItem.ID = id;
				tpgItem.StringValue = eventText;

				// Ticks are divided into whole seconds, dropping any fraction; for example, 1 day
				// 02:00 becomes 93600.
				schTPGValue.SchedulerEvents.AddEvent((int)(item.Start.Ticks/TimeSpan.TicksPerSecond), (int)(item.End.Ticks/TimeSpan.TicksPerSecond), id, tpgItem, eventText, color);
			}
		}

		/// <summary>
		/// Creates TPGValue from events stored in SchedulerControl.
		/// </summary>
		/// <returns></returns>
		public TPGValue CreateTPGValue()
		{
			//time continous events are used for easier conversion
			schTPGValue.SchedulerEvents.MergeEventsToTimeContinousMode();

			int i = 0;
			TPGItem[] tpgItems = new TPGItem[schTPGValue.SchedulerEvents.Events.Count];
			TPGItem tpg_item = new TPGItem();
			foreach(WeeklySchedulerEvent wse in schTPGValue.SchedulerEvents.Events)
			{
				//start and end as timestamps
				if(wse.Tag != null && wse.Tag.GetType() == typeof(TPGItem))
				{
					TPGItem taggedItem = (TPGItem)wse.Tag;
					// Multiplies seconds back to ticks, undoing the division in FillTPG.
					tpg_item.Start = new System.TimeSpan(wse.Begin * TimeSpan.TicksPerSecond);
					tpg_item.End = new System.TimeSpan(wse.End * TimeSpan.TicksPerSecond);
					tpg_item.BoolValue = taggedItem.BoolValue;
					tpg_item.DoubleValue = taggedItem.DoubleValue;
					tpg_item.Int64Value = taggedItem.Int64Value;
					tpg_item.StringValue = taggedItem.StringValue;
					tpg_item.ID = wse.ID;
				}
				tpgItems[i] =  tpg_item;
				i++;
			}

			TPGValue tpgValue = TPGValue.CreateWellDefined(tpgItems);
			// The special events are copied into a new array on the returned value, and the list
			// keeps being used by this control.
			tpgValue.SpecialEvents = new TPGItem[m_SpecialEvents.Count];
			m_SpecialEvents.CopyTo(tpgValue.SpecialEvents);

			return tpgValue;
		}

		private int GetItemID(TPGItem actual_item)
		{
			//item that has the best state will be selected
			return schTPGValue.SchedulerEvents.GetTagID(actual_item);
		}

		/// <summary>
		/// Sets what is selected in tpgCBTPGValue and tpgMaskedTBDoubleValue to those selected events in events collection
		/// </summary>
		private void SetActualItemSettings2SelectedEvents()
		{
			// Gives every selected event the active selector value's ID, tag, text and color.
			System.Collections.ArrayList selectedEvents = schTPGValue.SchedulerEvents.GetSelectedEvents();
			if(selectedEvents != null && selectedEvents.Count > 0)
			{
				foreach(WeeklySchedulerEvent wse in selectedEvents)
				{
					//this will automatically select schedule text of event
					wse.ID = schTPGValue.ActiveSelectionID;
					wse.Tag = schTPGValue.ActiveSelectionTag;
					wse.Name = schTPGValue.ActiveSelectionText;
					wse.Color = schTPGValue.GetActualColor(true);
				}
				schTPGValue.Redraw();
			}
		}

		private string GenerateTPGText(TPGItem item)
		{
			string tpgText = item.DoubleValue.ToString() + ", " + item.BoolValue.ToString();
			return tpgText;
		}

		private void schTPGValue_OnEventsSelected(object sender, System.Collections.ArrayList selected_events)
		{
			// Edit and Erase are enabled only when the first selected item really is a
			// WeeklySchedulerEvent.
			if(selected_events == null || selected_events.Count == 0 || selected_events[0] == null || selected_events[0].GetType() != typeof(WeeklySchedulerEvent)) return;

			btEdit.Enabled = true;
			btErase.Enabled = true;
		}

		private void btErase_Click(object sender, System.EventArgs e)
		{
			schTPGValue.SchedulerEvents.RemoveSelected();

			System.Windows.Forms.MessageBox.Show("InitializeUndefinedStates(schTPGValue.Events, tpgValueSelector.ActualItem); \n SplitEventsIntoDays(schTPGValue.Events)");

			schTPGValue.Refresh();
		}

		private void schTPGValue_OnEventsDeSelected(object sender)
		{
			btEdit.Enabled = false;
			btErase.Enabled = false;
		}

		public void SetUpTPGControl(string xml_doc)
		{
			// The setup type is kept for CanClose; the full setup stays in
			// tpgValueSelector.TPG_setup.
			tpgType = tpgValueSelector.SetUpTPGControl(xml_doc).Type;

			// Changing colors of event
			foreach (TPGSetup.SelectorItem item in tpgValueSelector.TPG_setup.SelectorItems)
			{
				if (item.Value.GetType() == Type.GetType("System.Int32"))
				{
					// Int selector values index DefaultColors directly, matching the Int IDs from
					// GenerateTPGItemID; for example, value 3 colors ID 3.
					schTPGValue.DefaultColors[(int)item.Value] = Color.FromArgb(item.ColorARGB);
				}
				else if (item.Value.GetType() == Type.GetType("System.Boolean"))
				{
					// Bool values map true to 1 and false to 0, the same IDs that
					// GenerateTPGItemID gives Bool items.
					schTPGValue.DefaultColors[((bool)item.Value) ? 1 : 0] = Color.FromArgb(item.ColorARGB);
				}
			}
		}

		private void tpgValueSelector_ActualValueChanged(TPGItem actual_value)
		{
			SetActiveSelectionValue(actual_value);
		}

		private void SetActiveSelectionValue(TPGItem actual_value)
		{
			schTPGValue.ActiveSelectionTag = actual_value;
			schTPGValue.ActiveSelectionText = actual_value.StringValue;
			// The ID is generated last so that the grid color lookup matches FillTPG for the same
			// value.
			schTPGValue.ActiveSelectionID = GenerateTPGItemID(actual_value);
		}

		private int GenerateTPGItemID(TPGItem actual_value)
		{
			// Bool gives 0 or 1, Double asks the storage for the ID of an equal tag, Int casts
			// Int64Value to int, and any other type uses the backward compatibility ID.
			switch (tpgValueSelector.TPG_setup.Type)
			{
				case TPGSetup.TPGType.Bool:
					return (actual_value.BoolValue) ? 1 : 0;
				case TPGSetup.TPGType.Double:
					return schTPGValue.SchedulerEvents.GetTagID(actual_value);
				case TPGSetup.TPGType.Int:
					return (int) actual_value.Int64Value;
				default:
					return TPGItem.GetBackwardCompatibilityID(actual_value);
			}
		}

		private void schTPGValue_OnEventDoubleClick(object sender, WeeklySchedulerEvent wse)
		{
			TextEditEvent(wse);
		}

		private void TextEditEvent(WeeklySchedulerEvent wse)
		{
		}

		private void btEdit_Click(object sender, System.EventArgs e)
		{
			System.Collections.ArrayList selectedEvents = schTPGValue.SelectedEvents;
			if(selectedEvents != null && selectedEvents.Count > 0 && selectedEvents[0] is WeeklySchedulerEvent)
			{
				TextEditEvent((WeeklySchedulerEvent)selectedEvents[0]);
			}
		}

		private void btText_Click_1(object sender, System.EventArgs e)
		{
			//store data of schTPGValue in case of Cancel
			WeeklySchedulerDataStorage storage = schTPGValue.SchedulerEvents.Clone();

			WeeklySchedulerTextEdit tpgWin = new WeeklySchedulerTextEdit(CreateTPGValue(), schTPGValue.DaysNames, tpgValueSelector.TPG_setup, ReadOnly);
			
			if(tpgWin.ShowDialog() == DialogResult.OK)
			{
				// On OK, FillTPG rebuilds the events, which are then split into days as in
				// InitializeTPGEvents.
				FillTPG(tpgWin.TPGValueAttribute);
				schTPGValue.SchedulerEvents.SplitTimeContinousEventsIntoDays();
			}
			else
			{
				schTPGValue.SchedulerEvents = storage;
			}

			schTPGValue.Redraw();
		}

		public bool CanClose()
		{
			// Only Double programs are range-checked; the maximum is tested before the minimum,
			// and the first offending event shows a message and returns false.
			if (tpgType == TPGSetup.TPGType.Double)
			{
				if (tpgValueSelector.TPG_setup.MaxApplied)
				{
					foreach (WeeklySchedulerEvent wse in this.schTPGValue.SchedulerEvents.Events)
					{
						if (wse.Tag is TPGItem)
						{
							// The comparison is strict, so with Max 50 an event of 50 passes and
							// 60 is rejected.
							if (((TPGItem)wse.Tag).DoubleValue > tpgValueSelector.TPG_setup.Max)
							{
								System.Windows.Forms.MessageBox.Show(String.Format("All values has to be smaller than maximal value {0}.\nThere is event with value {1}. "
									+ "Change this value before closing.", tpgValueSelector.TPG_setup.Max, ((TPGItem)wse.Tag).DoubleValue));
								return false;
							}
						}
					}
				}

				if (tpgValueSelector.TPG_setup.MinApplied)
				{
					foreach (WeeklySchedulerEvent wse in this.schTPGValue.SchedulerEvents.Events)
					{
						if (wse.Tag is TPGItem)
						{
							if (((TPGItem)wse.Tag).DoubleValue < tpgValueSelector.TPG_setup.Min)
							{
								System.Windows.Forms.MessageBox.Show(String.Format("All values has to be bigger than minimal value {0}.\nThere is event with value {1}. "
									+ "Change this value before closing.", tpgValueSelector.TPG_setup.Min, ((TPGItem)wse.Tag).DoubleValue));
								return false;
							}
						}
					}
				}
			}

			return true;
		}

		private void btSpecialEvents_Click(object sender, EventArgs e)
		{
			CalendarForm cfrm = new CalendarForm(m_SpecialEvents, tpgValueSelector.TPG_setup);

			// The list is replaced and the label refreshed only on OK; otherwise m_SpecialEvents
			// is left unchanged.
			if (cfrm.ShowDialog() == DialogResult.OK)
			{
				m_SpecialEvents = cfrm.SpecialEvents;
				UpdateSpecialEventsLabel();
			}
		}

		public WeeklySchedulerDataStorage GetEventsStorage()
		{
			// After a cancelled Text mode edit the grid holds a different storage object, so
			// callers should fetch it again rather than keep an old reference.
			return schTPGValue.SchedulerEvents;
		}
	}
}
