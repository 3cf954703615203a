/*
 * Models a weekly schedule of values and saves it through IRalrovoSerializable. BasicTpgValue
 * holds WeekItems, which are BasicTpgValueItem entries whose StartTime is an offset from Monday
 * midnight. It also holds SpecialEvents, each with its own BasicTpgSpecialEventItem entries that
 * have a start and an end time, and an optional CurrentValue. FindItem finds the item in force at
 * a DateTime by turning that time into a week offset with GetTimeFromMondayMidnight. Equals
 * compares schedules item by item, while EqualStates compares only the points where Float32Value
 * changes.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// One timed entry of a schedule. Equality compares all four fields exactly, so an item whose
    /// Float32Value is NaN never equals itself. The hash uses StartTime alone, which stays
    /// consistent because equal items always share StartTime.
    /// </summary>
    [SerializationGuid("43A00272-75C4-4FD4-846E-D356B9B71511")]
    public struct BasicTpgValueItem : IRalrovoSerializable
    {
        /// <summary>
        /// Matches default(BasicTpgValueItem). FindItem treats a CurrentValue equal to this as
        /// unset, and returns this item when WeekItems is empty.
        /// </summary>
        public static readonly BasicTpgValueItem Zero = new BasicTpgValueItem() { StartTime = TimeSpan.Zero, BoolValue = false, Int16Value = 0, Float32Value = 0f };

        public TimeSpan StartTime;
        public bool BoolValue;
        public Int16 Int16Value;
        public float Float32Value;

        public override bool Equals(object obj)
        {
            if (obj is BasicTpgValueItem)
                return this == ((BasicTpgValueItem)obj);
            return false;
        }
        public override int GetHashCode()
        {
            return StartTime.GetHashCode();
        }
        public static bool operator ==(BasicTpgValueItem x, BasicTpgValueItem y)
        {
            return x.StartTime == y.StartTime && x.BoolValue == y.BoolValue && x.Int16Value == y.Int16Value && x.Float32Value == y.Float32Value;
        }
        public static bool operator !=(BasicTpgValueItem x, BasicTpgValueItem y)
        {
            return !(x == y);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "btvi"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to these defaults. The defaults for bv, iv and fv
            // mirror the ones WriteTo passes, so changing one side means changing the other.
            StartTime = reader.ReadValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "s", TimeSpan.Zero);
            BoolValue = reader.ReadValueAsAttribute<bool>("http://dev.example/rt2com", "bv", false);
            Int16Value = reader.ReadValueAsAttribute<Int16>("http://dev.example/rt2com", "iv", 0);
            Float32Value = reader.ReadValueAsAttribute<float>("http://dev.example/rt2com", "fv", 0F);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "s", this.StartTime);
            writer.WriteValueAsAttribute<bool>("http://dev.example/rt2com", "bv", this.BoolValue, false);
            writer.WriteValueAsAttribute<Int16>("http://dev.example/rt2com", "iv", this.Int16Value, 0);
            writer.WriteValueAsAttribute<float>("http://dev.example/rt2com", "fv", this.Float32Value, 0F);
        }

        #endregion

        #region ToString()

        public override string ToString()
        {
            // Invariant culture keeps the float separator fixed, e.g. a 1.08:00:00 item with true,
            // 3 and 2.5 prints "1.08:00:00: b:True i:3 f:2.5".
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}: b:{1} i:{2} f:{3}", StartTime, BoolValue, Int16Value, Float32Value);
        }

        #endregion
    }

    /// <summary>
    /// Same layout as BasicTpgValueItem plus EndTime. Equality includes EndTime, while the hash
    /// still depends on StartTime alone.
    /// </summary>
    [SerializationGuid("1E990342-EB6C-44CB-8FBD-2AB967C41204")]
    public struct BasicTpgSpecialEventItem : IRalrovoSerializable
    {
        public static readonly BasicTpgSpecialEventItem Zero = new BasicTpgSpecialEventItem() { StartTime = TimeSpan.Zero, EndTime = TimeSpan.Zero, BoolValue = false, Int16Value = 0, Float32Value = 0f };

        public TimeSpan StartTime;
        public TimeSpan EndTime;
        public bool BoolValue;
        public Int16 Int16Value;
        public float Float32Value;

        public override bool Equals(object obj)
        {
            if (obj is BasicTpgSpecialEventItem)
                return this == ((BasicTpgSpecialEventItem)obj);
            return false;
        }
        public override int GetHashCode()
        {
            return StartTime.GetHashCode();
        }
        public static bool operator ==(BasicTpgSpecialEventItem x, BasicTpgSpecialEventItem y)
        {
            return x.StartTime == y.StartTime && x.EndTime == y.EndTime && x.BoolValue == y.BoolValue && x.Int16Value == y.Int16Value && x.Float32Value == y.Float32Value;
        }
        public static bool operator !=(BasicTpgSpecialEventItem x, BasicTpgSpecialEventItem y)
        {
            return !(x == y);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "btsvi"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            StartTime = reader.ReadValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "s", TimeSpan.Zero);
            EndTime = reader.ReadValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "e", TimeSpan.Zero);
            BoolValue = reader.ReadValueAsAttribute<bool>("http://dev.example/rt2com", "bv", false);
            Int16Value = reader.ReadValueAsAttribute<Int16>("http://dev.example/rt2com", "iv", 0);
            Float32Value = reader.ReadValueAsAttribute<float>("http://dev.example/rt2com", "fv", 0F);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "s", this.StartTime);
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.example/rt2com", "e", this.EndTime);
            writer.WriteValueAsAttribute<bool>("http://dev.example/rt2com", "bv", this.BoolValue, false);
            writer.WriteValueAsAttribute<Int16>("http://dev.example/rt2com", "iv", this.Int16Value, 0);
            writer.WriteValueAsAttribute<float>("http://dev.example/rt2com", "fv", this.Float32Value, 0F);
        }

        #endregion

        #region ToString()

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - {1}: b:{2} i:{3} f:{4}", StartTime, EndTime, BoolValue, Int16Value, Float32Value);
        }

        #endregion
    }

    /// <summary>
    /// Special event with optional start and end year and month, required days, week and day masks,
    /// a Kind, a CalendarId and its own TpgItems. Days, masks and CalendarId read back as 0 when
    /// their attributes are absent.
    /// </summary>
    [SerializationGuid("F011D3E3-738E-440C-A867-00E31173452E")]
    public struct BasicTpgSpecialEvent : IRalrovoSerializable
    {
        public enum SpecialEventKind : int { FixedDay = 0, DayAndWeekMask = 1 }

        public int? StartYear;
        public int? StartMonth;
        public int StartDay;
        public int? EndYear;
        public int? EndMonth;
        public int EndDay;
        public int WeekMask;
        public int DayMask;
        public SpecialEventKind Kind;
        public int CalendarId;
        public BasicTpgSpecialEventItem[] TpgItems;

        public override bool Equals(object obj)
        {
            if (obj is BasicTpgSpecialEvent)
                return this == ((BasicTpgSpecialEvent)obj);
            return false;
        }
        /// <summary>
        /// Absent years and months add 0, and item hashes are summed unchecked. Reordering TpgItems
        /// therefore keeps the hash, although operator == would then report the events unequal;
        /// equal events still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (StartYear.HasValue ? StartYear.GetHashCode() : 0) +
                (StartYear.HasValue ? StartYear.GetHashCode() : 0) +
                StartDay.GetHashCode() +
                (EndYear.HasValue ? EndYear.GetHashCode() : 0) +
                (EndMonth.HasValue ? EndMonth.GetHashCode() : 0) +
                EndDay.GetHashCode() +
                WeekMask.GetHashCode() + DayMask.GetHashCode() + (TpgItems != null ? TpgItems.Aggregate(0, (h, i) => unchecked(h + i.GetHashCode())) : 0)
                + Kind.GetHashCode()
                + CalendarId.GetHashCode();
        }
        public static bool operator ==(BasicTpgSpecialEvent x, BasicTpgSpecialEvent y)
        {
            if (x.StartYear == y.StartYear && x.StartMonth == y.StartMonth && x.StartDay == y.StartDay &&
                x.EndYear == y.EndYear && x.EndMonth == y.EndMonth && x.EndDay == y.EndDay &&
                x.WeekMask == y.WeekMask && x.DayMask == y.DayMask &&
                x.CalendarId == y.CalendarId && x.Kind == y.Kind)
            {
                // The scalar fields match, so now TpgItems must both be null, or both non-null
                // with equal items in the same order. A null array never equals an empty one, and
                // ReadFrom never leaves TpgItems null, so an event with null TpgItems no longer
                // compares equal after it is written and read back.
                if (x.TpgItems == null && y.TpgItems == null)
                    return true;
                if (x.TpgItems != null && y.TpgItems != null &&
                     x.TpgItems.Length == y.TpgItems.Length)
                {
                    for (int i = 0; i < x.TpgItems.Length; i++)
                    {
                        if (x.TpgItems[i] != y.TpgItems[i])
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }
        public static bool operator !=(BasicTpgSpecialEvent x, BasicTpgSpecialEvent y)
        {
            return !(x == y);
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "btse"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            StartYear = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "sy", (int?)null);
            StartMonth = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "sm", (int?)null);
            StartDay = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "sd", 0);
            EndYear = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "ey", (int?)null);
            EndMonth = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "em", (int?)null);
            EndDay = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "ed", 0);
            WeekMask = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "wm", 0);
            DayMask = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "dm", 0);
            // k must name a SpecialEventKind member, matched ignoring case. Enum.Parse throws
            // ArgumentException for anything else, including the empty-string default.
            Kind = (SpecialEventKind)Enum.Parse(typeof(SpecialEventKind), reader.ReadValueAsAttribute<string>("http://dev.example/rt2com", "k", ""), true);
            CalendarId = reader.ReadValueAsAttribute<int>("http://dev.example/rt2com", "cid", 0);

            IList<BasicTpgSpecialEventItem> list = reader.ReadListOfObjects<BasicTpgSpecialEventItem>("http://dev.example/rt2com", "items", "ti");

            // A missing items list yields an empty array, never null.
            if (list != null)
                TpgItems = list.ToArray();
            else
                TpgItems = new BasicTpgSpecialEventItem[0];
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int?>("http://dev.example/rt2com", "sy", this.StartYear, null);
            writer.WriteValueAsAttribute<int?>("http://dev.example/rt2com", "sm", this.StartMonth, null);
            writer.WriteValueAsAttribute<int>("http://dev.example/rt2com", "sd", this.StartDay);
            writer.WriteValueAsAttribute<int?>("http://dev.example/rt2com", "ey", this.EndYear, null);
            writer.WriteValueAsAttribute<int?>("http://dev.example/rt2com", "em", this.EndMonth, null);
            writer.WriteValueAsAttribute<int>("http://dev.example/rt2com", "ed", this.EndDay);
            writer.WriteValueAsAttribute<int>("http://dev.example/rt2com", "wm", this.WeekMask);
            writer.WriteValueAsAttribute<int>("http://dev.example/rt2com", "dm", this.DayMask);
            writer.WriteValueAsAttribute<SpecialEventKind>("http://dev.example/rt2com", "k", this.Kind);
            writer.WriteValueAsAttribute<int>("http://dev.example/rt2com", "cid", this.CalendarId);

            // Null TpgItems writes no items list, which ReadFrom turns into an empty array.
            if (TpgItems != null)
                writer.WriteListOfObjects("http://dev.example/rt2com", "items", "ti", TpgItems);
        }

        #endregion

        #region ToString()

        public override string ToString()
        {
            // Kind, CalendarId and TpgItems are left out, and null years or months print as
            // nothing. For example, no years, months 3 and 5, days 1 and 2 and both masks 0 give
            // ".3.1 -> .5.2 - 0 - 0".
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}.{2} -> {3}.{4}.{5} - {6} - {7}",
                StartYear, StartMonth, StartDay, EndYear, EndMonth, EndDay, WeekMask, DayMask);
        }

        #endregion
    }

    /// <summary>
    /// A weekly schedule with special events and an optional CurrentValue override; Empty leaves
    /// all three null. ReadFrom and WriteTo neither read nor write CurrentValue, so it does not
    /// survive serialization.
    /// </summary>
    [SerializationGuid("04CD1A5B-2E0F-4D16-983F-CB8794A6B703")]
    public struct BasicTpgValue : IRalrovoSerializable
    {
        /// <summary>
        /// Indexed by (int)DayOfWeek, where Sunday is 0, to give days since Monday: Monday maps to
        /// 0 days and Sunday to 6.
        /// </summary>
        private static readonly TimeSpan[] m_TimeFromMondayMidnight = new TimeSpan[] { TimeSpan.FromDays(6), TimeSpan.FromDays(0), TimeSpan.FromDays(1), 
        TimeSpan.FromDays(2), TimeSpan.FromDays(3), TimeSpan.FromDays(4), TimeSpan.FromDays(5) };

        public static readonly BasicTpgValue Empty = new BasicTpgValue();

        public BasicTpgValueItem[] WeekItems;
        public BasicTpgSpecialEvent[] SpecialEvents;
        public BasicTpgValueItem? CurrentValue;

        /// <summary>
        /// One all-zero item starting at week offset zero. With no CurrentValue set, FindItem
        /// returns this item for any time, because no week offset is below zero.
        /// </summary>
        public static BasicTpgValue CreateMinimalWellDefined()
        {
            return new BasicTpgValue
            {
                WeekItems = new BasicTpgValueItem[] { new BasicTpgValueItem() { StartTime = TimeSpan.Zero } },
            };
        }

        /// <summary>
        /// Sums item hashes, ignoring order and CurrentValue, and returns 0 whenever WeekItems is
        /// null. Values that Equals reports equal therefore always hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            if (WeekItems == null)
                return 0;

            int hashCode = 0;
            for (int x = 0; x < WeekItems.Length; x++)
            {
                hashCode += WeekItems[x].GetHashCode();
            }
            if (SpecialEvents != null)
            {
                for (int x = 0; x < SpecialEvents.Length; x++)
                {
                    hashCode += SpecialEvents[x].GetHashCode();
                }
            }
            return hashCode;
        }
        /// <summary>
        /// Unless all four arrays are null, equality needs WeekItems equal in order, CurrentValue
        /// equal, and both SpecialEvents null, or both non-null and equal in order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BasicTpgValue)
            {
                BasicTpgValue other = (BasicTpgValue)obj;

                // ok becomes true only inside the WeekItems loop. Unequal lengths, or WeekItems
                // null on either side while any SpecialEvents exist, therefore end in false.
                bool ok = false;

                if (WeekItems == null && other.WeekItems == null && SpecialEvents == null && other.SpecialEvents == null)
                    return true;
                else if (WeekItems != null && other.WeekItems != null && WeekItems.Length == other.WeekItems.Length)
                {
                    for (int x = 0; x < WeekItems.Length; x++)
                    {
                        if (WeekItems[x] != other.WeekItems[x])
                            return false;
                    }
                    ok = true;
                }

                // The lifted == on nullable structs treats two nulls as equal and one null as
                // unequal; when both have values it uses the item operator.
                ok = ok && (other.CurrentValue == CurrentValue || (CurrentValue.HasValue && other.CurrentValue.HasValue && (CurrentValue.Value == other.CurrentValue.Value)));

                if (SpecialEvents == null && other.SpecialEvents == null)
                    return ok;


                if (SpecialEvents != null && other.SpecialEvents != null &&
                     SpecialEvents.Length == other.SpecialEvents.Length)
                {
                    for (int x = 0; x < SpecialEvents.Length; x++)
                    {
                        if (SpecialEvents[x] != other.SpecialEvents[x])
                            return false;
                    }
                    return ok;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares schedules by the sequence of Float32Value changes rather than item by item.
        /// Items that repeat the current state are skipped, BoolValue, Int16Value and CurrentValue
        /// are ignored, and each change must happen at the same StartTime on both sides. For
        /// example, [0:00 1, 1.00:00 1, 2.00:00 0] matches [0:00 1, 2.00:00 0], since both start in
        /// state 1 and change to 0 at day 2.
        /// </summary>
        public bool EqualStates(object obj)//.Comparison Only changed states. i.e
        {
            if (obj is BasicTpgValue)
            {
                BasicTpgValue other = (BasicTpgValue)obj;

                bool ok = false;

                if (WeekItems == null && other.WeekItems == null && SpecialEvents == null && other.SpecialEvents == null)
                    return true;


                // Non-empty WeekItems on only one side makes the values unequal; an empty array
                // and null count as the same.
                if (WeekItems == null || WeekItems.Length == 0)
                    if (other.WeekItems != null && other.WeekItems.Length != 0)
                        return false;

                if (WeekItems != null && WeekItems.Length != 0)
                    if (other.WeekItems == null || other.WeekItems.Length == 0)
                        return false;

                if (WeekItems != null && other.WeekItems != null &&
                     WeekItems.Length != 0 && other.WeekItems.Length != 0)
                {

                    // The starting state is the first item's value when that item begins at offset
                    // zero. Otherwise it is the last item's value, which carries over from the end
                    // of the previous week.
                    float StateThis = WeekItems[0].Float32Value;
                    float StateThat = other.WeekItems[0].Float32Value;

                    if (WeekItems[0].StartTime.Ticks != 0)
                        StateThis = WeekItems[WeekItems.Length - 1].Float32Value;
                    if (other.WeekItems[0].StartTime.Ticks != 0)
                        StateThat = other.WeekItems[other.WeekItems.Length - 1].Float32Value;

                    if (StateThat != StateThis)
                        return false;

                    int i, j = 0;

                    // Walks this side's changes. For each one, j skips the other side's items that
                    // keep its current state, and the next change found there must have the same
                    // StartTime.
                    for (i = 0; i < WeekItems.Length; i++)
                    {
                        if (WeekItems[i].Float32Value != StateThis)
                        {
                            for (; j < other.WeekItems.Length && other.WeekItems[j].Float32Value == StateThat; j++)
                            {

                            }

                            if (j < other.WeekItems.Length)
                            {
                                if (WeekItems[i].StartTime != other.WeekItems[j].StartTime)
                                    return false;
                                StateThat = other.WeekItems[j].Float32Value;
                                StateThis = WeekItems[i].Float32Value;

                            }
                            else
                            {
                                // Reached only when this item's value already differs from
                                // StateThis, so this always returns false: the other side has no
                                // matching change.
                                if (WeekItems[i].Float32Value != StateThis)
                                    return false;
                                StateThis = WeekItems[i].Float32Value;
                            }
                        }
                    }
                    // Any change left on the other side after this side is used up makes the
                    // schedules unequal.
                    for (; j < other.WeekItems.Length; j++)
                    {
                        StateThat = other.WeekItems[j].Float32Value;
                        if (StateThat != StateThis)
                            return false;
                    }
                    ok = true;
                }
                else
                {
                    // Neither side has week items (null or empty), so the week part counts as
                    // equal.
                    ok = true;
                }

                // Special events are compared item by item, in order, only when both sides have
                // some. Differing lengths then give false, while null or empty on either side
                // leaves the result to the week comparison.
                if (SpecialEvents != null && other.SpecialEvents != null &&
                     SpecialEvents.Length != 0 && other.SpecialEvents.Length != 0)
                {
                    if (SpecialEvents.Length == other.SpecialEvents.Length)
                    {
                        for (int x = 0; x < SpecialEvents.Length; x++)
                        {
                            if (SpecialEvents[x] != other.SpecialEvents[x])
                                return false;
                        }
                        return ok;
                    }
                }
                else
                {
                    return ok;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the time of day to the day offset. For example, a Wednesday at 14:30 is DayOfWeek
        /// 3, which gives 2 days plus 14:30, i.e. 2.14:30:00. The Kind and time zone of base_time
        /// are not adjusted.
        /// </summary>
        public static TimeSpan GetTimeFromMondayMidnight(DateTime base_time)
        {
            return new TimeSpan(0, base_time.Hour, base_time.Minute, base_time.Second, base_time.Millisecond) + m_TimeFromMondayMidnight[(int)base_time.DayOfWeek];
        }
        /// <summary>
        /// A set CurrentValue that differs from BasicTpgValueItem.Zero overrides the schedule.
        /// WeekItems must be non-null, as after ReadFrom, Clone or CreateMinimalWellDefined. The
        /// scan finds the first item starting after the week time and returns the one before it,
        /// which is the item in force only when WeekItems are sorted by StartTime.
        /// </summary>
        public static BasicTpgValueItem FindItem(DateTime dateTime, BasicTpgValue tpg_value)
        {
            if (tpg_value.CurrentValue.HasValue && tpg_value.CurrentValue != BasicTpgValueItem.Zero)
                return tpg_value.CurrentValue.Value;

            if (tpg_value.WeekItems.Length == 0)
                return BasicTpgValueItem.Zero;

            TimeSpan WeekTime = GetTimeFromMondayMidnight(dateTime);

            int index = tpg_value.WeekItems.Length - 1;
            BasicTpgValueItem current_item;
            for (int i = 0; i < tpg_value.WeekItems.Length; i++)
            {
                current_item = tpg_value.WeekItems[i];
                if (WeekTime < current_item.StartTime)
                {
                    // If even the first item starts later, index stays at the last item, which
                    // carries over from the previous week. For example, items at 06:00 and 1.08:00
                    // with week time 02:00 return the 1.08:00 item. If no item starts later, the
                    // loop ends without break and also returns the last item.
                    if (i > 0)
                        index = i - 1;
                    break;
                }
            }
            return tpg_value.WeekItems[index];
        }
        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "basicTpgValue"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Missing week or special lists become empty arrays, so neither array is null after
            // ReadFrom; CurrentValue is left as it was.
            IList<BasicTpgValueItem> list = reader.ReadListOfObjects<BasicTpgValueItem>("http://dev.example/rt2com", "week", "wi");
            if (list != null)
                WeekItems = list.ToArray();
            else
                WeekItems = new BasicTpgValueItem[0];

            IList<BasicTpgSpecialEvent> er = reader.ReadListOfObjects<BasicTpgSpecialEvent>("http://dev.example/rt2com", "special", "se");

            if (er != null)
                SpecialEvents = er.ToArray();
            else
                SpecialEvents = new BasicTpgSpecialEvent[0];
        }

        public void WriteTo(IWriter writer)
        {
            // Null arrays write no list, and ReadFrom reads them back as empty arrays.
            if (WeekItems != null)
                writer.WriteListOfObjects("http://dev.example/rt2com", "week", "wi", WeekItems);

            if (SpecialEvents != null)
                writer.WriteListOfObjects("http://dev.example/rt2com", "special", "se", SpecialEvents);
        }

        #endregion

        /// <summary>
        /// WeekItems are rebuilt field by field and SpecialEvents are copied element by element,
        /// with null arrays becoming empty ones. A clone of a value with null arrays therefore does
        /// not compare equal to it under Equals.
        /// </summary>
        public BasicTpgValue Clone()
        {
            BasicTpgValue cloned = new BasicTpgValue();

            List<BasicTpgValueItem> wis = new List<BasicTpgValueItem>();
            if (WeekItems != null)
            {
                foreach (BasicTpgValueItem wi in WeekItems)
                {
                    wis.Add(new BasicTpgValueItem()
                    {
                        StartTime = wi.StartTime,
                        BoolValue = wi.BoolValue,
                        Float32Value = wi.Float32Value,
                        Int16Value = wi.Int16Value
                    });
                }
            }

            cloned.WeekItems = wis.ToArray();

            cloned.CurrentValue = CurrentValue;

            List<BasicTpgSpecialEvent> ses = new List<BasicTpgSpecialEvent>();
            if (SpecialEvents != null)
            {
                foreach (var se in SpecialEvents)
                {
                    // Copying the struct copies its TpgItems reference, so the clone shares each
                    // event's item array with the source.
                    ses.Add(se);
                }
            }
            cloned.SpecialEvents = ses.ToArray();

            return cloned;
        }
    }
}
