/*
 * Shows a dialog that lists a working copy of TPGItem events and lets the user add, edit and
 * delete them. Each event appears as two list rows, its time range and its indented string value,
 * sorted by start and grouped under year separator rows. Add and edit open
 * CalendarTextEditOneEvent and then check the resulting items for any time overlap with the other
 * events; on a conflict a StringListDialog names the clashing events and the list stays as it was.
 * Events of one repeating series share the smallest unused ID, while single events carry
 * CalendarTextEditOneEvent.m_NoRepeatID. OK and Cancel only set DialogResult, so EditedEvents
 * holds every change made before the form closes, whichever button closed it.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Linq;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
    public class CalendarTextEditOverview : Form
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// List row for one TPGItem. Type 1 renders the start and end range, type 2 renders the
        /// string value, and any other type renders an empty string.
        /// </summary>
        public class TextEditEvent : IComparable
        { 
            TPGItem m_tpg_item;
            int m_Type;
            

            public TPGItem Event
            {
                get { return m_tpg_item; }
                set { m_tpg_item = value; }
            }
            public TextEditEvent(TPGItem tpgItem, int type)
            {
                m_tpg_item = tpgItem;
                m_Type = type;
            }

            /// <summary>
            /// Treats the tick count as a DateTime counted from 0001-01-01, so a span of 738000
            /// days plus 8 hours prints as a calendar date with time 08:00.
            /// </summary>
            String GetTimeString(long ticks)
            {
                DateTime dt = new DateTime(ticks);
                return dt.ToString("dd.MM.yy HH:mm");
            }

            public override string ToString()
            {
                switch (m_Type)
                {
                    case 1: return String.Format("{0} - {1}", GetTimeString(m_tpg_item.Start.Ticks), GetTimeString(m_tpg_item.End.Ticks));
                    case 2: return String.Format("   {0}", m_tpg_item.StringValue);
                    default: return "";
                }
            }

            /// <summary>
            /// Orders rows by event start, then by type, so an event's range row (1) always sorts
            /// just before its value row (2). Objects that are not TextEditEvent compare as
            /// smaller.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is TextEditEvent)
                {
                    int f = this.Event.Start.CompareTo((obj as TextEditEvent).Event.Start);
                    if (f != 0) return f;

                    return m_Type.CompareTo((obj as TextEditEvent).m_Type);
                }
                return -1;
            }
        }

        private ListBox lbEvents;
        private Button btOk;
        private Button btCancel;
        private Button btAdd;
        /// <summary>
        /// Passed unchanged to every CalendarTextEditOneEvent this form opens.
        /// </summary>
        private TPGSetupToXMLStringConversions.TPGSetup m_tpg_setup;
        private Button btDel;
        private Button btEdit;
        /// <summary>
        /// Working list that add, delete and edit change. DoEditSelectedEvent may replace it with a
        /// new list instance, and EditedEvents returns whichever instance is current.
        /// </summary>
        private List<TPGItem> m_Events;

        public List<TPGItem> EditedEvents { get { return m_Events; } }

        public CalendarTextEditOverview(List<TPGItem> events, TPGSetupToXMLStringConversions.TPGSetup tpg_setup)
        {
            InitializeComponent();

            m_tpg_setup = tpg_setup;

            // Copies the list so that adding and removing here does not change the caller's list.
            m_Events = new List<TPGItem>(events);

            ShowEvents();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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
            this.lbEvents = new System.Windows.Forms.ListBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.btDel = new System.Windows.Forms.Button();
            this.btEdit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbEvents
            // 
            this.lbEvents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbEvents.Font = new System.Drawing.Font("Courier New", 9F);
            this.lbEvents.ItemHeight = 15;
            this.lbEvents.Location = new System.Drawing.Point(5, 7);
            this.lbEvents.Name = "lbEvents";
            this.lbEvents.Size = new System.Drawing.Size(307, 259);
            this.lbEvents.TabIndex = 0;
            this.lbEvents.DoubleClick += new System.EventHandler(this.lbEvents_DoubleClick);
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btOk.Location = new System.Drawing.Point(148, 340);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 1;
            this.btOk.Text = "OK";
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(229, 340);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "Cancel";
            // 
            // btAdd
            // 
            this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btAdd.Location = new System.Drawing.Point(12, 280);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(75, 23);
            this.btAdd.TabIndex = 1;
            this.btAdd.Text = "Add";
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // btDel
            // 
            this.btDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDel.Location = new System.Drawing.Point(175, 280);
            this.btDel.Name = "btDel";
            this.btDel.Size = new System.Drawing.Size(75, 23);
            this.btDel.TabIndex = 1;
            this.btDel.Text = "Delete";
            this.btDel.Click += new System.EventHandler(this.btDel_Click);
            // 
            // btEdit
            // 
            this.btEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btEdit.Location = new System.Drawing.Point(94, 280);
            this.btEdit.Name = "btEdit";
            this.btEdit.Size = new System.Drawing.Size(75, 23);
            this.btEdit.TabIndex = 1;
            this.btEdit.Text = "Edit";
            this.btEdit.Click += new System.EventHandler(this.btEdit_Click);
            // 
            // CalendarTextEditOverview
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(316, 375);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btEdit);
            this.Controls.Add(this.btDel);
            this.Controls.Add(this.btAdd);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.lbEvents);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CalendarTextEditOverview";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Events text view";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Rebuilds every list row from m_Events. Header rows are plain strings rather than
        /// TextEditEvent, which is why the delete, edit and add handlers check the row type before
        /// using a selection.
        /// </summary>
        void ShowEvents()
        {
            List<TextEditEvent> events = new List<TextEditEvent>();
            foreach (TPGItem tpgItem in m_Events)
            {
                events.Add(new TextEditEvent(tpgItem, 1));
                events.Add(new TextEditEvent(tpgItem, 2));
            }
            events.Sort();
            lbEvents.Items.Clear();

            // Starting at 0 forces a header before the first row, because any tick-based year is
            // at least 1. For example, events in 2023 and 2024 give a blank row, the 2023 header
            // and its rows, then a blank row, the 2024 header and its rows.
            int year_old = 0;
            foreach (TextEditEvent evt in events)
            {
                int year = new DateTime(evt.Event.Start.Ticks).Year;
                if (year_old != year)
                {
                    lbEvents.Items.Add("");
                    lbEvents.Items.Add(String.Format("\n------------- {0} -------------", year));
                }
                lbEvents.Items.Add(evt);
                year_old = year;
            }
        }


        /// <summary>
        /// Returns each existing event that intersects any new item, listed once and in
        /// existingEvents order.
        /// </summary>
        public static List<TPGItem> GetOverlapingEvents(List<TPGItem> newItems, List<TPGItem> existingEvents)
        {
            List<TPGItem> overlaps = new List<TPGItem>();
            foreach (TPGItem existingEvt in existingEvents)
            {
                foreach (TPGItem newItem in newItems)
                {
                    if (IsThereIntersection(existingEvt, newItem) && !overlaps.Contains(existingEvt))
                    {
                        overlaps.Add(existingEvt);
                    }
                }
            }
            return overlaps;
        }


        static bool IsThereIntersection(TPGItem it1, TPGItem it2)
        {
            // Both bounds are inclusive, so an event ending at 10:00 and another starting at 10:00
            // count as overlapping.
            bool b = it1.End.Ticks >= it2.Start.Ticks && it1.Start.Ticks <= it2.End.Ticks;
            return b;
        }


        void AddEvent()
        {
            // With nothing selected, TPGItem.Zero serves as the template for the editor.
            AddEvent(TPGItem.Zero);
        }

        /// <summary>
        /// Opens the single-event editor prefilled from item_to_copy, then appends what it returns
        /// only if none of it overlaps an existing event.
        /// </summary>
        public void AddEvent(TPGItem item_to_copy)
        {
            CalendarTextEditOneEvent calText = new CalendarTextEditOneEvent(item_to_copy, m_tpg_setup);
            calText.Owner = this;
            if (calText != null && calText.ShowDialog() == DialogResult.OK)
            {
                List<TPGItem> newEvents = calText.NewEvents;

                List<TPGItem> overlaps = GetOverlapingEvents(newEvents, m_Events);
                if (overlaps.Count != 0)
                {
                    StringListDialog stringListDlg = new StringListDialog("Events conflict",
                        "There are overlaps with the following events.\nSolve the conflicts and try to add event again.", overlaps);
                    stringListDlg.Owner = this;
                    stringListDlg.ShowDialog();
                    return;
                }

                // A repeated entry gets a fresh series ID shared by all its generated items; a
                // single entry gets m_NoRepeatID.
                int id = 0;
                if (calText.RepeatEventChecked)
                {
                    id = FindSmallestFreeID(m_Events);
                }
                else
                {
                    id = CalendarTextEditOneEvent.m_NoRepeatID;
                }

                // Each new item is rebuilt with the chosen ID while keeping its times and values.
                foreach (TPGItem item in newEvents)
                {
                    m_Events.Add(new TPGItem(item.Start, item.End, item.BoolValue,
                        item.Int64Value, item.DoubleValue, item.StringValue, id));
                }
                m_Events.Sort();
                ShowEvents();
            }
        }

        /// <summary>
        /// Tries 0, 1, 2 and so on, returning the first value that no item uses as its ID. With IDs
        /// {0, 1, 3} it returns 2. An existing m_NoRepeatID counts as used like any other ID.
        /// </summary>
        private static int FindSmallestFreeID(List<TPGItem> items)
        {
            for (int i = 0; i < int.MaxValue; i++)
            {
                bool free = true;
                for (int j = 0; free && j < items.Count; j++)
                {
                    free &= i != items[j].ID;
                }
                if (free) return i;
            }
            return CalendarTextEditOneEvent.m_NoRepeatID;
        }

        /// <summary>
        /// Header rows and an empty selection are ignored. A single event is removed at once; a
        /// series member first asks whether to remove the whole series or only this one.
        /// </summary>
        void DeleteSelectedEvent()
        {
            if (lbEvents.SelectedItem != null && lbEvents.SelectedItem is TextEditEvent)
            {
                TPGItem selected_item = (lbEvents.SelectedItem as TextEditEvent).Event;
                if (selected_item.ID == CalendarTextEditOneEvent.m_NoRepeatID)
                {
                    m_Events.Remove(selected_item);
                    ShowEvents();
                }
                else
                {
                    QuestionDialog qd = new QuestionDialog("This is recurring event, do you want to",
                        new List<string>(new string[] { "delete all events in series", "delte only this instance", "cancel" }));
                    qd.Owner = this;
                    qd.ShowDialog();
                    // Answer 0 removes every event sharing the ID, answer 1 removes only the
                    // selected one, and answer 2 or any other value changes nothing.
                    switch (qd.Answer)
                    {
                        case 0:
                            m_Events.RemoveAll(ti_ => ti_.ID == selected_item.ID);
                            ShowEvents();
                            break;
                        case 1:
                            m_Events.Remove(selected_item);
                            ShowEvents();
                            break;
                        case 2:
                            break; 
                    }
                }
            }
        }

        /// <summary>
        /// Edits one event through the editor and returns the resulting list. It returns
        /// originalEvents itself when the list is null, the editor is cancelled or reports no
        /// change, the user cancels, or an overlap is found.
        /// </summary>
        public static List<TPGItem> EditSelectedEvent(TPGItem originalEvent2Edit, List<TPGItem> originalEvents, TPGSetupToXMLStringConversions.TPGSetup tpgSetup)
        { 
            if (originalEvents != null)
            {
                CalendarTextEditOneEvent calText = new CalendarTextEditOneEvent(originalEvent2Edit, tpgSetup);
                List<TPGItem> events2remove;

                if (calText != null && calText.ShowDialog() == DialogResult.OK && calText.Changed)
                {
                    if (calText.RepeatEventChecked)
                    {
                        // A single event switched to repeating becomes a new series: the generated
                        // items get a fresh ID and replace the original event.
                        if (originalEvent2Edit.ID == CalendarTextEditOneEvent.m_NoRepeatID)
                        {
                            List<TPGItem> newEvents = new List<TPGItem>(calText.NewEvents);
                            int id = FindSmallestFreeID(originalEvents);
                            for (int i = 0; i < newEvents.Count; i++)
                            {
                                newEvents[i] = CloneWithDifferentID(newEvents[i], id);
                            }
                            return TryToRemoveAndAddEvents(originalEvents, new List<TPGItem>(new TPGItem[] { originalEvent2Edit }), newEvents);
                        }

                        QuestionDialog qd = new QuestionDialog("This is recurring event, do you want to",
                            new List<string>(new string[] { "change all events in series", "change only this instance", "cancel changes" }));
                        qd.ShowDialog();
                        switch (qd.Answer)
                        {
                            // Shifts every series member by how far the edited instance moved. For
                            // example, if 08:00-09:00 became 09:30-10:00, start_diff is +1.5 h and
                            // end_diff is +1 h for every member. Values come from the edited
                            // event, and the series ID is kept.
                            case 0:
                                events2remove = originalEvents.FindAll(ti_ => ti_.ID == originalEvent2Edit.ID);
                                TPGItem editEvent = calText.EditedEvent;
                                long start_diff = editEvent.Start.Ticks - originalEvent2Edit.Start.Ticks;
                                long end_diff = editEvent.End.Ticks - originalEvent2Edit.End.Ticks;
                                for (int i = 0; i < events2remove.Count; i++ )
                                {
                                    events2remove[i] = new TPGItem(new TimeSpan(events2remove[i].Start.Ticks + start_diff), new TimeSpan(events2remove[i].End.Ticks + end_diff),
                                        editEvent.BoolValue, editEvent.Int64Value, editEvent.DoubleValue, editEvent.StringValue, originalEvent2Edit.ID);
                                }
                                return TryToRemoveAndAddEvents(originalEvents, 
                                    originalEvents.FindAll(ti_ => ti_.ID == originalEvent2Edit.ID), events2remove);
                            // Leaves the switch and falls through to the single-event path below,
                            // which detaches this instance from its series.
                            case 1:
                                break;
                            case 2: 
                                return originalEvents;
                        }
                    }
                    // Reached when repeat is unchecked, when only this instance is changed, or for
                    // an unlisted answer. The edited event replaces the original as a single event
                    // with m_NoRepeatID.
                    List<TPGItem> evts = new List<TPGItem>(new TPGItem[] 
                        { CloneWithDifferentID(calText.EditedEvent, CalendarTextEditOneEvent.m_NoRepeatID)});
                    return TryToRemoveAndAddEvents(originalEvents, new List<TPGItem>(new TPGItem[] { originalEvent2Edit }), evts);
                }
            }
            return originalEvents;
        }

        static TPGItem CloneWithDifferentID(TPGItem item, int id)
        {
            return new TPGItem(item.Start, item.End, item.BoolValue, item.Int64Value, item.DoubleValue, item.StringValue, id);
        }

        /// <summary>
        /// Works on a copy. The removed events are taken out before the overlap check, so an edited
        /// event is not reported as clashing with its own old version. On a conflict the untouched
        /// originalEvents instance is returned.
        /// </summary>
        private static List<TPGItem> TryToRemoveAndAddEvents(List<TPGItem> originalEvents, List<TPGItem> events2remove, List<TPGItem> events2add)
        {
            List<TPGItem> tmp = new List<TPGItem>(originalEvents);
            foreach (TPGItem evt2remove in events2remove)
            {
                tmp.Remove(evt2remove);
            }

            List<TPGItem> overlaps = GetOverlapingEvents(events2add, tmp);

            if (overlaps.Count != 0)
            {
                StringListDialog stringListDlg = new StringListDialog("Events conflict",
                    "There are overlaps with the following events.\nSolve the conflicts and try to edit again.", overlaps);
                stringListDlg.ShowDialog();
                return originalEvents;
            }
            tmp.AddRange(events2add);
            tmp.Sort();
            return tmp;
        }


        /// <summary>
        /// A selected event row serves as the template for the new event; otherwise an empty one is
        /// used.
        /// </summary>
        private void btAdd_Click(object sender, EventArgs e)
        {
            if (lbEvents.SelectedItem != null && lbEvents.SelectedItem is TextEditEvent)
            {
                AddEvent((lbEvents.SelectedItem as TextEditEvent).Event);
            }
            else
            {
                AddEvent();
            }
        }

        private void btDel_Click(object sender, EventArgs e)
        {
            int i = lbEvents.SelectedIndex;
            DeleteSelectedEvent();
            // Keeps the selection near where it was, clamped to the last row. On an empty list
            // Count - 1 is -1, which clears the selection.
            lbEvents.SelectedIndex = Math.Min(i, lbEvents.Items.Count - 1); 
        }
        void DoEditSelectedEvent()
        {
            if (lbEvents.SelectedItem != null && lbEvents.SelectedItem is TextEditEvent)
            {
                // Takes whatever list the static edit returns: a new one after a successful edit,
                // or the same instance when nothing changed.
                m_Events = EditSelectedEvent((lbEvents.SelectedItem as TextEditEvent).Event, m_Events, m_tpg_setup);
                m_Events.Sort();
                ShowEvents();
            }
        }

        private void btEdit_Click(object sender, EventArgs e)
        {
            DoEditSelectedEvent();
        }

        /// <summary>
        /// Double-clicking a row does the same as the Edit button.
        /// </summary>
        private void lbEvents_DoubleClick(object sender, EventArgs e)
        {
            DoEditSelectedEvent();
        }

    }
}
