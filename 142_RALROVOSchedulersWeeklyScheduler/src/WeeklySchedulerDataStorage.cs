/*
 * Keeps a week's events in one list of second offsets and edits it under one of three addition
 * styles: overlapping, where events of the same ID merge; exclusive, where a new event also cuts
 * away other IDs in its range; and state switching, where events tile the week and each runs until
 * the next begins. Every path that adds through the addition style sorts the list by Begin
 * afterwards. The lookup methods (before, after, running state, duplicate removal) read neighbours
 * by index, so they rely on that order. Selection, tag lookup, free ID search and conversion
 * between continuous and per-day layouts work on the same list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;

namespace RALROVO.Schedulers.WeeklyScheduler
{
    public class WeeklySchedulerDataStorage
    {
        /// <summary>
        /// Holds WeeklySchedulerEvent objects whose Begin and End are seconds from the start of the
        /// week. The lookups below read it by index and expect it sorted by Begin.
        /// </summary>
        private ArrayList m_events;
        private SchedulerAdditionStyle m_addition_style;
        /// <summary>
        /// Added to GetUsedIDs even when no event carries this ID yet.
        /// </summary>
        int m_active_selection_ID;

        /// <summary>
        /// Used only by GetTagEvent, as a second test for matching tags after reference equality.
        /// </summary>
        IComparer m_comparer;
        Object m_default_tag;

        public Object DefaultTag
        {
            get { return m_default_tag; }
            set { m_default_tag = value; }
        }

        public int ActiveSelectionID
        {
            get { return m_active_selection_ID; }
            set { m_active_selection_ID = value; }
        }

        public SchedulerAdditionStyle AdditionStyle
        {
            get { return m_addition_style; }
            set { m_addition_style = value; }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers who add to it must keep it sorted
        /// themselves.
        /// </summary>
        public ArrayList Events
        {
            get { return m_events; }
        }

        public IComparer Comparer
        {
            get { return m_comparer; }
            set { m_comparer = value; }
        }

        public WeeklySchedulerDataStorage()
        {
            m_events = new ArrayList();
            m_default_tag = null;
        }

        public WeeklySchedulerEvent AddEvent(int begin, int end, int ID)
        {
            return AddEvent(begin, end, ID, null, "unknown event", Color.Green);
        }

        public WeeklySchedulerEvent AddEvent(int begin, int end, int ID,Object tag)
        {
            return AddEvent(begin, end, ID, tag, "unknown event", Color.Green);
        }

        public WeeklySchedulerEvent AddEvent(int begin, int end, int ID, Object tag, String name)
        {
            return AddEvent(begin, end, ID, tag, name, Color.Green);
        }

        /// <summary>
        /// All shorter AddEvent overloads end here with the name "unknown event" and green. A
        /// reversed or empty range (begin &gt;= end) returns null and adds nothing.
        /// </summary>
        public WeeklySchedulerEvent AddEvent(int begin, int end, int ID, Object tag, String name, Color color)
        {
            if (begin >= end)
                return null;

            WeeklySchedulerEvent wte = new WeeklySchedulerEvent(begin, end, ID);
            wte.Name = name;
            wte.Color = color;
            wte.Tag = tag;

            return AddEventAccordingToAditionStyle(wte);
        }

        /// <summary>
        /// Unlike the other overloads, this one does not check that Begin is before End.
        /// </summary>
        public WeeklySchedulerEvent AddEvent(WeeklySchedulerEvent wse)
        {
            return AddEventAccordingToAditionStyle(wse);
        }

        private WeeklySchedulerEvent AddEventAccordingToAditionStyle(WeeklySchedulerEvent wse)
        {
            switch (m_addition_style)
            {
                case SchedulerAdditionStyle.Exclusive:
                    SolveExclusiveness(wse);
                    AddNewEventIntoScheduler(wse);
                    break;
                case SchedulerAdditionStyle.Overlaping:
                    AddNewEventIntoScheduler(wse);
                    break;
                case SchedulerAdditionStyle.StateSwitching:
                    AddSwitchEvent(wse);
                    break;
            }
            // The sort uses WeeklySchedulerEvent.CompareTo, which orders by Begin alone.
            m_events.Sort();
            return wse;
        }

        public Boolean RemoveEvent(WeeklySchedulerEvent wse)
        {
            if (m_events.Contains(wse))
            {
                switch (m_addition_style)
                {
                    case SchedulerAdditionStyle.Overlaping:
                    case SchedulerAdditionStyle.Exclusive:
                        m_events.Remove(wse);
                        break;
                    case SchedulerAdditionStyle.StateSwitching:
                        RemoveSwitchEvent(wse);
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// In state-switching mode the removed event's span is handed to the event before it. That
        /// span is re-added through AddEvent, so it goes through AddSwitchEvent again. The first
        /// event in the list is removed only if at least one other event remains.
        /// </summary>
        private void RemoveSwitchEvent(WeeklySchedulerEvent wse)
        {
            int idx = m_events.IndexOf(wse);
            if (idx > 0)
            {
                m_events.Remove(wse);
                // idx is the removed event's old position, so idx - 1 is still its predecessor
                // after the Remove.
                WeeklySchedulerEvent prev_evt = m_events[idx - 1] as WeeklySchedulerEvent;
                if (prev_evt != null)
                {
                    //the event before is switchable one,connect switching
                    m_events.Remove(prev_evt);
                    AddEvent(prev_evt.Begin, wse.End, prev_evt.ID, prev_evt.Tag, prev_evt.Name, prev_evt.Color);
                }
            }
            else if (m_events.Count > 1)
            {
                m_events.Remove(wse);
            }


        }

        /// <summary>
        /// Returns true only if at least one event had the ID. Matches are gathered first because
        /// an ArrayList cannot be changed while it is being enumerated.
        /// </summary>
        public Boolean RemoveEvents(int ID)
        {
            ArrayList events2remove = new ArrayList();
            foreach (WeeklySchedulerEvent wse in m_events)
            {
                if (wse.ID == ID)
                {
                    events2remove.Add(wse);
                }
            }

            if (events2remove.Count > 0)
            {
                foreach (WeeklySchedulerEvent wse in events2remove)
                {
                    m_events.Remove(wse);
                }
                return true;
            }
            return false;
        }

        public void RemoveSelected()
        {
            ArrayList events2remove = new ArrayList();
            foreach (WeeklySchedulerEvent wse in m_events)
            {
                if (wse.State == EventState.Selected)
                {
                    events2remove.Add(wse);
                }
            }

            foreach (WeeklySchedulerEvent wse in events2remove)
            {
                m_events.Remove(wse);
            }            
        }

        public Boolean RemoveAllEvents()
        {
            m_events.Clear();
            return true;
        }

        public void CancelMouseOver()
        {
            foreach (WeeklySchedulerEvent wse in m_events)
            {
                if (wse.State == EventState.MouseOver)
                    wse.State = EventState.Normal;
            }
        }

        public void CancelSelection()
        {
            foreach (WeeklySchedulerEvent wse in m_events)
            {
                if (wse.State == EventState.Selected)
                    wse.State = EventState.Normal;
            }
        }

        /// <summary>
        /// Returns each distinct ID once, plus the active selection ID, sorted ascending.
        /// </summary>
        public ArrayList GetUsedIDs()
        {
            ArrayList ids = new ArrayList();
            foreach (WeeklySchedulerEvent wse in m_events)
            {
                if (!ids.Contains(wse.ID))
                    ids.Add(wse.ID);
            }
            if (!ids.Contains(m_active_selection_ID))
                ids.Add(m_active_selection_ID);

            ids.Sort();
            return ids;

        }

        /// <summary>
        /// Falls back to GetSmallestFreeID when no event carries the tag, so a new tag gets an
        /// unused ID.
        /// </summary>
        public int GetTagID(object event_tag)
        {
            WeeklySchedulerEvent wse = GetTagEvent(event_tag);

            if (wse != null)
                return wse.ID;

            return GetSmallestFreeID();
        }

        public WeeklySchedulerEvent GetTagEvent(Object tag)
        {
            if (tag == null)
                return null;

            foreach (WeeklySchedulerEvent wse in m_events)
            {
                // Returns the first match in list order. A null tag never matches, even against
                // events whose Tag is null.
                if (wse.Tag == tag || (m_comparer != null && m_comparer.Compare(wse.Tag, tag) == 0))
                {
                    return wse;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false exactly when AddNewEventIntoScheduler would enlarge an existing event
        /// instead of adding this one. That happens when a same-ID event overlaps the range but is
        /// not wholly inside it.
        /// </summary>
        public Boolean NewEventNeeded(WeeklySchedulerEvent wse)
        {
            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.IsPartiallyContainedIn(wse.Begin, wse.End)
                    && !evt.IsWholeContainedIn(wse.Begin, wse.End)
                    && evt.IsSameType(wse))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Works only on events with a different ID. Those wholly inside the new range are dropped,
        /// and those overlapping an edge are replaced by their parts outside it. Removal and
        /// addition are deferred until after the loop so the list is not changed while it is
        /// enumerated.
        /// </summary>
        private void SolveExclusiveness(WeeklySchedulerEvent wse)
        {
            ArrayList w2c = new ArrayList();
            ArrayList w2a = new ArrayList();

            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (!evt.IsSameType(wse))
                {
                    if (evt.IsWholeContainedIn(wse.Begin, wse.End))
                    {
                        w2c.Add(evt);
                    }
                    else if (evt.IsPartiallyContainedIn(wse.Begin, wse.End))
                    {
                        SplitEvent(evt, wse.Begin, wse.End, w2a);
                        w2c.Add(evt);
                    }
                }
            }

            foreach (WeeklySchedulerEvent evt in w2c)
                m_events.Remove(evt);

            foreach (WeeklySchedulerEvent evt in w2a)
                m_events.Add(evt);
        }

        /// <summary>
        /// Merges the new event with same-ID events. Example: existing 100..200 and new 150..300
        /// leave a single event 100..300, and the new event object is not added.
        /// </summary>
        private void AddNewEventIntoScheduler(WeeklySchedulerEvent wse)
        {
            Boolean addneeded = true;
            ArrayList w2c = new ArrayList();
            WeeklySchedulerEvent enlarged_event = null;

            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.IsSameType(wse))
                {
                    if (evt.IsWholeContainedIn(wse.Begin, wse.End))
                    {
                        //mark to be removed, is contained by wse
                        w2c.Add(evt);
                    }
                    else if (evt.IsPartiallyContainedIn(wse.Begin, wse.End))
                    {
                        //need to be enlarged
                        if (enlarged_event == null)
                        {
                            // The first overlapping event grows to cover the new range and becomes
                            // the survivor.
                            EnlargeEvent(evt, wse);
                            enlarged_event = evt;
                        }
                        else
                        {
                            // Each further overlap is folded into the survivor and removed. Two
                            // events bridged by the new range thus become one.
                            EnlargeEvent(enlarged_event, evt);
                            w2c.Add(evt);
                        }
                        addneeded = false;
                    }
                }
            }

            foreach (WeeklySchedulerEvent evt in w2c)
                m_events.Remove(evt);

            // Only events wholly inside the new range were found, or none at all, so the new event
            // itself is stored.
            if (addneeded)
                m_events.Add(wse);

        }

        /// <summary>
        /// Ignores the incoming End. The new event runs from its Begin until the next event with
        /// another ID begins, or until the week's last second. Example: A(ID1, 0..999) and B(ID2,
        /// 1000..604799), adding ID3 at 500, give A 0..499 and the new event 500..999.
        /// </summary>
        private void AddSwitchEvent(WeeklySchedulerEvent wse)
        {

            WeeklySchedulerEvent previous_event = GetFirstEventBeforeTime(wse.Begin);
            WeeklySchedulerEvent next_event = GetFirstEventAfterTime(wse.Begin);

            if (m_events.Count == 0 || (previous_event == null && next_event == null))
            {
                // With nothing to switch from, the event covers the whole week, 0 to 604799
                // seconds.
                wse.Begin = 0;
                wse.End = 7 * 24 * 3600 - 1;
                m_events.Add(wse);
                return;
            }

            if (previous_event == null)//no event exists before
            {
                // Fills 0 up to the new Begin with a copy of the state running at that time.
                // Because of GetRunningState's wrap rule, that is the last event of the week,
                // including its ID.
                previous_event = new WeeklySchedulerEvent(0, wse.Begin - 1, wse.ID);
                previous_event.CopyParamsFrom(GetRunningState(wse.Begin));
                m_events.Add(previous_event);

            }

            if (next_event == null)	//no event exists after, add till end of week
            {
                wse.End = 7 * 24 * 3600 - 1;
            }
            else if (next_event.ID == wse.ID)
            {
                wse.End = next_event.End;
                m_events.Remove(next_event);
            }
            else
            {
                wse.End = next_event.Begin - 1;
            }

            // When the previous event has the same ID it simply extends to the new End, and the
            // new event object is never stored.
            if (previous_event.ID == wse.ID)		//previous is our color
            {
                previous_event.End = wse.End;
            }
            else
            {
                previous_event.End = wse.Begin - 1;
                m_events.Add(wse);
            }
        }

        /// <summary>
        /// Walks the list in order. When consecutive events share a Begin, the earlier one is
        /// dropped, so the last of each run survives. This needs the list to be sorted.
        /// </summary>
        public void RemoveDuplicateEvents()
        {
            ArrayList to_remove = new ArrayList();
            WeeklySchedulerEvent last_evt = null;
            foreach (WeeklySchedulerEvent evt in this.Events)
            {
                if (last_evt != null && evt.Begin == last_evt.Begin)
                    to_remove.Add(last_evt);
                last_evt = evt;
            }

            foreach (WeeklySchedulerEvent evt in to_remove)
                this.Events.Remove(evt);            
        }

        /// <summary>
        /// Clears a range for every ID: events inside it are removed and events crossing its edges
        /// keep only the parts outside.
        /// </summary>
        public void EraseEvents(int beg, int end)
        {
            ArrayList to_remove = new ArrayList();
            ArrayList to_add = new ArrayList();

            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.IsWholeContainedIn(beg, end))
                {
                    to_remove.Add(evt);
                }
                else if (evt.IsPartiallyContainedIn(beg, end))
                {
                    //remove old
                    to_remove.Add(evt);
                    //add new become old minus selection
                    SplitEvent(evt, beg, end, to_add);
                }
            }

            foreach (WeeklySchedulerEvent evt in to_remove)
                m_events.Remove(evt);

            foreach (WeeklySchedulerEvent evt in to_add)
                m_events.Add(evt);
        }

        private void EnlargeEvent(WeeklySchedulerEvent base_event,WeeklySchedulerEvent new_event)
        {
            base_event.Begin = Math.Min(base_event.Begin, new_event.Begin);
            base_event.End = Math.Max(base_event.End, new_event.End);
        }

        /// <summary>
        /// Pieces end at cut_begin and start at cut_end, so they share those boundary seconds with
        /// the cut range. Example: base 0..1000 cut by 300..600 gives 0..300 and 600..1000.
        /// </summary>
        private void SplitEvent(WeeklySchedulerEvent base_event, int cut_begin, int cut_end, ArrayList events2add)
        {
            WeeklySchedulerEvent new_event = null;

            // No left piece is made when the cut starts exactly at the event's Begin. The same
            // applies on the right when it ends at End.
            if (base_event.Contains(cut_begin) && base_event.Begin != cut_begin)
            {
                new_event = new WeeklySchedulerEvent(base_event.Begin, cut_begin, base_event.ID);
                new_event.CopyParamsFrom(base_event);
                events2add.Add(new_event);
            }

            if (base_event.Contains(cut_end) && cut_end != base_event.End)
            {
                new_event = new WeeklySchedulerEvent(cut_end, base_event.End, base_event.ID);
                new_event.CopyParamsFrom(base_event);
                events2add.Add(new_event);
            }
        }		

        //Expedients
        public ArrayList GetSelectedEvents()
        {
            ArrayList selected = new ArrayList();
            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.IsSelected)
                    selected.Add(evt);
            }
            return selected;
        }

        public ArrayList GetAllEventsAtTime(int sec)
        {
            ArrayList results = new ArrayList();
            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.Contains(sec))
                    results.Add(evt);
            }
            return results;
        }

        public ArrayList GetAllEventsInDay(int day)
        {
            ArrayList selected = new ArrayList();
            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.IsPartiallyContainedInDay(day))
                    selected.Add(evt);
            }
            return selected;
        }

        /// <summary>
        /// Returns the state in force at a second. Before the first event's Begin, the last event
        /// of the week is treated as still running. Example: with events beginning at 100 and 5000,
        /// second 50 gives the 5000 event and second 3000 gives the 100 event.
        /// </summary>
        public WeeklySchedulerEvent GetRunningState(int sec)
        {
            if (m_events.Count > 0)
            {
                WeeklySchedulerEvent exam = m_events[0] as WeeklySchedulerEvent;
                if (exam.Begin >= sec)
                    return m_events[m_events.Count - 1] as WeeklySchedulerEvent;


                return GetFirstEventBeforeTime(sec);
            }

            return null;
        }

        /// <summary>
        /// Returns the event with the largest Begin strictly below sec, or null if none exists. The
        /// early exit in the loop is correct only on a list sorted by Begin.
        /// </summary>
        public WeeklySchedulerEvent GetFirstEventBeforeTime(int sec)
        {
            if (m_events.Count >0)
            {
                WeeklySchedulerEvent exam = m_events[0] as WeeklySchedulerEvent;
                if (sec <= exam.Begin)
                    return null;

                for (int i = 1; i < m_events.Count; i++)
                {
                    exam = m_events[i] as WeeklySchedulerEvent;
                    if (exam.Begin >= sec)
                        return (m_events[i - 1] as WeeklySchedulerEvent);                    
                }
                return (m_events[m_events.Count - 1] as WeeklySchedulerEvent);                
            }

            return null;
        }

        /// <summary>
        /// Returns the event after the last one whose Begin is at or before sec. Example: with
        /// Begins 100 and 5000, sec 3000 gives the 5000 event and sec 6000 gives null.
        /// </summary>
        public WeeklySchedulerEvent GetFirstEventAfterTime(int sec)
        {
            if (m_events.Count > 0)
            {
                if (m_events.Count == 1)
                {
                    WeeklySchedulerEvent onlyone = (m_events[0] as WeeklySchedulerEvent);

                    if (onlyone.Begin > sec)
                        return onlyone;

                    return null;
                }

                for (int i = m_events.Count - 1; i >= 0; i--)
                {
                    WeeklySchedulerEvent exam = (m_events[i] as WeeklySchedulerEvent);
                    if (exam.Begin <= sec)
                    {
                        if (i <= m_events.Count - 2)
                            return (m_events[i + 1] as WeeklySchedulerEvent);
                        else
                            return null;
                    }
                }

                // Reached only when every event begins after sec, so the first one is the answer.
                WeeklySchedulerEvent exam2 = (m_events[0] as WeeklySchedulerEvent);
                if (exam2.Begin > sec)
                    return exam2;		
            }
            return null;
        }

        /// <summary>
        /// Distance is measured to the nearer endpoint.
        /// </summary>
        public WeeklySchedulerEvent GetNearestEvent(int sec)
        {
            
            int min_distance = int.MaxValue;
            int act_diff;

            WeeklySchedulerEvent result = null;
            foreach (WeeklySchedulerEvent wse in m_events)
            {
                act_diff = Math.Min(Math.Abs(wse.Begin - sec), Math.Abs(wse.End - sec));

                // An event that contains sec replaces the current result even when it is not
                // closer, so the last containing event in list order wins. An empty list gives
                // null.
                if (act_diff < min_distance || wse.Contains(sec))
                {
                    min_distance = act_diff;
                    result = wse;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks IDs 0 to 127 in order and returns 128 when all of them are taken.
        /// </summary>
        public int GetSmallestFreeID()
        {
            int max_id = 128;

            for (int i = 0; i < max_id; i++)
            {
                bool free = true;
                foreach (WeeklySchedulerEvent evt in m_events)
                {
                    if (evt.ID == i)
                    {
                        free = false;
                        break;
                    }
                }

                if (free)
                {
                    return i;
                }
            }

            return max_id; //ID_MAX
        }

        /// <summary>
        /// Returns int.MaxValue when nothing is selected. GetLastSelectedEventEnd returns
        /// int.MinValue in that case.
        /// </summary>
        public int GetFirstSelectedEventBegin()
        {
            int mintime = int.MaxValue;
            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.State == EventState.Selected)
                {
                    mintime = Math.Min(mintime, evt.Begin);
                }
            }
            return mintime;
        }

        public int GetLastSelectedEventEnd()
        {
            int maxtime = int.MinValue;
            foreach (WeeklySchedulerEvent evt in m_events)
            {
                if (evt.State == EventState.Selected)
                {
                    maxtime = Math.Max(maxtime, evt.End);
                }
            }
            return maxtime;
        }

        /// <summary>
        /// Converts to state-switching layout. Neighbours with the same ID that touch end-to-begin
        /// are joined.
        /// </summary>
        public void MergeEventsToTimeContinousMode()
        {
            if (m_events.Count > 1)
            {
                for (int i = 0; i < m_events.Count - 1; i++)
                {
                    WeeklySchedulerEvent evt_actual = m_events[i] as WeeklySchedulerEvent;
                    WeeklySchedulerEvent evt_next = m_events[i + 1] as WeeklySchedulerEvent;

                    if (evt_actual != null && evt_next != null && evt_actual.ID == evt_next.ID && evt_actual.End == evt_next.Begin - 1)
                    {
                        evt_actual.End = evt_next.End;
                        m_events.Remove(evt_next);
                        // Stays on the same index so the grown event is compared with its new
                        // neighbour.
                        i--;
                    }
                }
            }

            // When the first and last events share an ID, the first is dropped. GetRunningState
            // then lets the last event cover the time before the new first Begin. Example: A(ID1,
            // 0..99), B(ID2, 100..199), C(ID1, 200..604799) leaves B and C.
            if (m_events.Count > 1)
            {
                if (m_events[0] != null && m_events[m_events.Count - 1] != null &&
                    (m_events[0] as WeeklySchedulerEvent).ID == (m_events[m_events.Count - 1] as WeeklySchedulerEvent).ID)
                {
                    m_events.RemoveAt(0);
                }
            }

        }

        /// <summary>
        /// Breaks any event that crosses midnight into one piece per day it touches. Example:
        /// 80000..180000 becomes 80000..86399, 86400..172799 and 172800..180000.
        /// </summary>
        public void SplitTimeContinousEventsIntoDays()
        {
            WeeklySchedulerEvent evt_actual = null;

            for (int i = 0; i < m_events.Count; i++)
            {
                evt_actual = m_events[i] as WeeklySchedulerEvent;
                if (evt_actual != null && (evt_actual.Begin / (24 * 3600)) < evt_actual.End / (24 * 3600))
                {
                    int start_time = evt_actual.Begin;
                    for (int j = evt_actual.Begin / (24 * 3600); j <= evt_actual.End / (24 * 3600); j++)
                    {
                        // Each piece ends at its day's last second (for day j, (j + 1) * 86400 -
                        // 1) or at the original End, whichever comes first. The next piece starts
                        // one second later.
                        WeeklySchedulerEvent evt = new WeeklySchedulerEvent(start_time, Math.Min(((j + 1) * 24 * 3600) - 1, evt_actual.End), evt_actual.ID);
                        start_time = evt.End + 1;
                        evt.CopyParamsFrom(evt_actual);
                        m_events.Add(evt);
                        i++;
                    }
                    m_events.Remove(evt_actual);
                    i--;
                    m_events.Sort();
                }
            }
        }

        /// <summary>
        /// Events are copied through WeeklySchedulerEvent.Clone, so their states come back as
        /// Normal. The Comparer, DefaultTag and the events' Tag objects are shared references.
        /// </summary>
        public WeeklySchedulerDataStorage Clone()
        {
            WeeklySchedulerDataStorage clone = new WeeklySchedulerDataStorage();

            clone.ActiveSelectionID = this.ActiveSelectionID;
            clone.AdditionStyle = this.AdditionStyle;
            clone.Comparer = this.Comparer;
            clone.DefaultTag = this.DefaultTag;

            foreach (WeeklySchedulerEvent evt in this.Events)
            {
                clone.Events.Add(evt.Clone());
            }
            return clone;
        }
       
    }
}
