/*
 * Represents one scheduled block as an inclusive range of seconds within the week, together with
 * an ID, a display name, a colour, a tag and a UI state. The storage class sorts these blocks with
 * CompareTo and calls the containment tests here whenever it merges, splits, crops or looks events
 * up.
 */
using System;
using System.Drawing;

namespace RALROVO.Schedulers.WeeklyScheduler
{
    public class WeeklySchedulerEvent : IComparable
    {
        int m_begin;
        int m_end;
        String m_name;
        Color m_color;
        int m_ID;
        Object m_tag;
        EventState m_state;
        float m_ditance_from_centre;

        public float DitanceFromCentre
        {
            get { return m_ditance_from_centre; }
            set { m_ditance_from_centre = value; }
        }

        public int Begin
        {
            get { return m_begin; }
            set
            {
                m_begin = value;
            }
        }

        public int End
        {
            get { return m_end; }
            set
            {
                m_end = value;
            }
        }

        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }        
        
        public Color Color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public Object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public bool IsSelected
        {
            get { return m_state == EventState.Selected; }
        }

        public EventState State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        //events with Object tag
        public WeeklySchedulerEvent(int begin, int end, int ID)
            : this(begin, end, ID, null)
        {
        }

        /// <summary>
        /// New events start with the name "unknown event", green colour, Normal state and
        /// DitanceFromCentre set to float.MaxValue.
        /// </summary>
        public WeeklySchedulerEvent(int begin, int end, int ID, Object tag)
        {
            m_begin = begin;
            m_end = end;
            m_name = "unknown event";
            m_color = Color.Green;
            m_ID = ID;
            m_tag = tag;
            m_ditance_from_centre = float.MaxValue;
            m_state = EventState.Normal;
        }

        public Boolean Contains(WeeklySchedulerEvent wse)
        {
            return Contains(wse.Begin,wse.End);
        }

        public Boolean Contains(int begin, int end)
        {
            return (Contains(begin) && Contains(end));
        }

        /// <summary>
        /// Both ends are inclusive.
        /// </summary>
        public Boolean Contains(int time)
        {
            return (m_begin <= time && m_end >= time);
        }

        //formating
        private String SecToStr(int sec)
        {
            // Formats a second as day, hour and minute with no zero padding. Example: 90061 gives
            // "1 1:1".
            return String.Format("{0} {1}:{2}", sec / 24 / 3600, (sec % (24 * 3600)) / 3600, (sec % 3600) / 60);
        }

        public override string ToString()
        {
            return String.Format("beg:{0}  end:{1}  val:{2}", SecToStr(m_begin), SecToStr(m_end), m_tag != null ? m_tag.ToString() : "");
        }

        /// <summary>
        /// Orders by Begin only, so events with equal Begin compare as equal whatever their ID.
        /// </summary>
        public int CompareTo(object obj)
        {
            if ((obj as WeeklySchedulerEvent).Begin < this.Begin)
                return 1;

            if ((obj as WeeklySchedulerEvent).Begin > this.Begin)
                return -1;
            return 0;
        }

        public Boolean IsWholeContainedIn(int begin, int end)
        {
            return (m_begin >= begin && m_end <= end);
        }

        public Boolean IsPartiallyContainedInDay(int day)
        {
            return IsPartiallyContainedIn(day * 24 * 3600, (day+1) * 24 * 3600 - 1);
        }

        /// <summary>
        /// True for any overlap. That includes the event lying inside the range, covering either
        /// endpoint, or spanning the whole range.
        /// </summary>
        public Boolean IsPartiallyContainedIn(int begin, int end)
        {
            return (IsWholeContainedIn(begin, end) || Contains(begin) || Contains(end));
        }

        public Boolean CropDay(int day, ref int begin, ref int end)
        {
            begin = day * 3600 * 24;
            end = (day + 1) * 3600 * 24 - 1;
            return CropTimeSegment(ref begin, ref end);
        }

        /// <summary>
        /// Narrows the range to its overlap with this event. With no overlap it returns false and
        /// sets both ends to -1. Example: event 80000..100000 cropped by day 1 gives 86400..100000.
        /// </summary>
        public Boolean CropTimeSegment(ref int begin,ref int end)
        {
            if (!IsPartiallyContainedIn(begin, end))
            {
                begin = -1;
                end = -1;
                return false;
            }
            begin = Math.Max(m_begin, begin);
            end = Math.Min(m_end, end);
            return true;
        }

        /// <summary>
        /// Copies colour, name, tag and ID but leaves Begin, End and State unchanged. A null source
        /// does nothing.
        /// </summary>
        public void CopyParamsFrom(WeeklySchedulerEvent wse)
        {
            if (wse == null)
                return;

            this.Color = wse.Color;
            this.Name = wse.Name;
            this.Tag = wse.Tag;
            this.ID = wse.ID;
        }

        /// <summary>
        /// The copy gets a Normal state, because CopyParamsFrom does not carry State across.
        /// </summary>
        public WeeklySchedulerEvent Clone()
        {
            WeeklySchedulerEvent ret = new WeeklySchedulerEvent(Begin, End, ID);
            ret.CopyParamsFrom(this);
            return ret;
        }

        /// <summary>
        /// Events count as the same type when their IDs match. Name, colour and tag are ignored.
        /// </summary>
        public Boolean IsSameType(WeeklySchedulerEvent wse)
        {
            return ID == wse.ID;
        }
    }
}
