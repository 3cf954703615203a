/*
 * Decides whether a calendar exception applies at a given instant and, if so, which of its items
 * supplies the value. IsActive first turns the stored year, month and day parts into concrete from
 * and until dates. It then picks the first item whose offset from the start date has been reached,
 * and converts that item's start into a week offset through
 * BasicTpgValue.GetTimeFromMondayMidnight. Equality compares every field, plus the items element
 * by element. ReadFrom and WriteTo map each field to a short attribute in the RT2Com namespace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALROVO.Core.License;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// A calendar exception to the weekly program: a date range plus items that apply inside it.
    /// </summary>
    [SerializationGuid("F011D3E3-738E-440C-A867-00E31173452E")]
    public struct BasicTpgSpecialEvent : IRalrovoSerializable
    {
        /// <summary>
        /// When IsActive runs, a null year or month is filled from the current UTC clock, so an
        /// event without years recurs every year.
        /// </summary>
        public int? StartYear;
        public int? StartMonth;
        /// <summary>
        /// GetDayOfMonthInCorrectRange clamps day numbers into the month, so 31 in a 30-day month
        /// means the 30th and 0 means the 1st.
        /// </summary>
        public int StartDay;
        public int? EndYear;
        public int? EndMonth;
        public int EndDay;
        public int WeekMask;
        /// <summary>
        /// For DayAndWeekMask events, the lowest set bit picks the day of month for both ends of
        /// the range: bit 0 means day 1, and bit 4 means day 5.
        /// </summary>
        public int DayMask;
        public SpecialEventKind Kind;
        public int CalendarId;
        /// <summary>
        /// IsActive searches these in array order and returns the first item whose start offset has
        /// been reached, so the order of this array decides which item wins.
        /// </summary>
        public BasicTpgSpecialEventItem[] TpgItems;
        private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

        /// <summary>
        /// Selects which fields IsActive uses to build the start and end dates; any other value
        /// leaves both dates at DateTime.MaxValue.
        /// </summary>
        public enum SpecialEventKind
        {
            FixedDay,   //day and month are fix, year can be fix or can be in a range!
            DayAndWeekMask,     // day block
        }
        #region equals operators etc

        public override bool Equals(object obj)
        {
            return obj is BasicTpgSpecialEvent && this == (BasicTpgSpecialEvent)obj;
        }
          public override int GetHashCode()
          {
              // Nullable fields add 0 when they have no value, and TpgItems adds only its length,
              // so events whose items are equal get equal hashes.
              return (StartYear.HasValue ? StartYear.GetHashCode() : 0) +
                      (StartYear.HasValue ? StartYear.GetHashCode() : 0) +
                      StartDay.GetHashCode() +
                    (EndYear.HasValue ? EndYear.GetHashCode() : 0) +
                      (EndMonth.HasValue ? EndMonth.GetHashCode() : 0) +
                       EndDay.GetHashCode() +
                       WeekMask.GetHashCode() +
                       DayMask.GetHashCode() +
                       (TpgItems != null ? TpgItems.Length.GetHashCode() : 0) + 
                       Kind.GetHashCode() +
                       CalendarId.GetHashCode();
          }

        /// <summary>
        /// Compares the scalar fields first and returns at the first difference. TpgItems match
        /// when both are null, or when both have the same length and are equal by position. Null
        /// against any array, even an empty one, is unequal.
        /// </summary>
        public static bool operator ==(BasicTpgSpecialEvent x, BasicTpgSpecialEvent y)
         {
             if (x.StartYear != y.StartYear) return false;
             if (x.StartMonth != y.StartMonth) return false;
             if (x.StartDay != y.StartDay) return false;
             if (x.EndYear != y.EndYear) return false;
             if (x.EndMonth != y.EndMonth) return false;
             if (x.EndDay != y.EndDay) return false;
             if (x.WeekMask != y.WeekMask || x.DayMask != y.DayMask) return false;
             if (x.CalendarId != y.CalendarId) return false;
             if (x.Kind != y.Kind) return false;
             if (x.TpgItems == null && y.TpgItems == null) return true;
             if (x.TpgItems != null && y.TpgItems != null)
             {
                 if (x.TpgItems.Length != y.TpgItems.Length) return false;
                 else
                 {
                     for (int i = 0; i < x.TpgItems.Length; i++)
                     {
                         if (x.TpgItems[i] != y.TpgItems[i]) return false;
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
        #endregion
        #region specialEvent of what ever
        public bool IsActive(DateTime utcTime, out BasicTpgValueItem item)
        {
            // The default years and months come from the current UTC clock, not from utcTime;
            // utcTime is only compared against the resulting range.
            DateTime now = DateTime.UtcNow;
            DateTime from = DateTime.MaxValue;
            DateTime until = DateTime.MaxValue;
            int actual_start_year, actual_start_month, actual_end_year, actual_end_month;
            actual_start_year = StartYear.HasValue ? StartYear.Value : now.Year;
            actual_start_month = StartMonth.HasValue ? StartMonth.Value : now.Month;
            actual_end_year = EndYear.HasValue ? EndYear.Value : now.Year;
            actual_end_month = EndMonth.HasValue ? EndMonth.Value : now.Month;
            // Handles a range that wraps past the year end when no years are fixed. Take November
            // to February: in January (month 1 <= 2) the start moves back a year, giving last
            // November to this February; in June the end moves forward a year, giving this
            // November to next February.
            if (!StartYear.HasValue && !EndYear.HasValue && actual_end_month < actual_start_month)
            {
                if (now.Month <= actual_end_month) actual_start_year--;
                else actual_end_year++;
            }
            switch (Kind)
            {
                case SpecialEventKind.FixedDay:
                    // Both ends are built at midnight of their day, so until is the first instant
                    // of the end day, and the inclusive test below covers only that instant of it.
                    from = new DateTime(actual_start_year, actual_start_month, GetDayOfMonthInCorrectRange(actual_start_year, actual_start_month, StartDay));
                    until = new DateTime(actual_end_year, actual_end_month, GetDayOfMonthInCorrectRange(actual_end_year, actual_end_month, EndDay));
                    break;
                case SpecialEventKind.DayAndWeekMask:
                    // GetSetBitIndex(DayMask, 0) gives the lowest set bit as a day number. With
                    // DayMask 0 it returns 0, which the clamp turns into day 1.
                    from = new DateTime(actual_start_year, actual_start_month, GetDayOfMonthInCorrectRange(actual_start_year, actual_start_month, GetSetBitIndex(DayMask, 0)));
                    until = new DateTime(actual_end_year, actual_end_month, GetDayOfMonthInCorrectRange(actual_end_year, actual_end_month, GetSetBitIndex(DayMask, 0)));
                    break;
                default:
                    break;
            }
            // Outside the range, or with null or empty TpgItems, item is set to its default and
            // false is returned.
            if (utcTime >= from && utcTime <= until)
                if (TpgItems != null)
                {
                    // An item qualifies once utcTime is at or past from plus the item's StartTime;
                    // an item with StartTime 1 day 6 hours starts applying at 06:00 on the day
                    // after from.
                    for (int i = 0; i < TpgItems.Length; i++)       // walk items to find one which matches
                        if (utcTime >= from.AddSeconds(TpgItems[i].StartTime.TotalSeconds))
                        {
                            var w = new BasicTpgValueItem { BoolValue = TpgItems[i].BoolValue, Float32Value = TpgItems[i].Float32Value, Int16Value = TpgItems[i].Int16Value };
                            // Turns the item's start into a week offset. Whole days of StartTime
                            // are added to from and mapped to an offset from Monday midnight, then
                            // the remaining time of day is added. If from is a Wednesday midnight
                            // and StartTime is 1 day 6 hours, the Thursday gives 3 days, so the
                            // result is 3 days 6 hours.
                            var t = BasicTpgValue.GetTimeFromMondayMidnight(from.AddDays((int)TpgItems[i].StartTime.TotalDays));
                            w.StartTime = t.Add(TimeSpan.FromSeconds(TpgItems[i].StartTime.TotalSeconds % TimeSpan.FromDays(1).TotalSeconds));
                            item = w;
                            return true;        //item found in specialday
                        }
                }
            item = default(BasicTpgValueItem);
            return false;
        }
        private static int GetDayOfMonthInCorrectRange(int year, int month, int day)
        {
            // Clamps day into 1 to the number of days in that month; DateTime.DaysInMonth throws
            // for a month outside 1 to 12.
            return Math.Max(1, Math.Min(DateTime.DaysInMonth(year, month), day));
        }
        //return index of order setBitOrder set bit, starting with index 1
        private static int GetSetBitIndex(int n, int setBitOrder)                          
        {
            // Returns 0 when n has fewer than setBitOrder + 1 set bits. Example: for n = 0b10100,
            // setBitOrder 0 finds bit 2 and returns 3, and setBitOrder 1 returns 5.
            int index = 0;
            int setBit = 0;
            for (int i = 0; i < 32; i++)
            {
                if (((n >> i) & 1) == 1)
                {
                    if (setBit == setBitOrder)
                    {
                        return i + 1;
                    }
                    else
                        setBit++;
                }
            }
            return index;
        }
        #endregion
        public string DefaultName
        {
            get
            {
                return "btse";         // 4 chars
            }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // Year and month default to null when absent, which keeps the current-year and
            // current-month meaning after a round trip through WriteTo.
            this.StartYear = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "sy", default(int?));
            this.StartMonth = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "sm", default(int?));
            this.StartDay = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "sd");
            this.EndYear = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "ey", default(int?));
            this.EndMonth = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "em", default(int?));
            this.EndDay = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "ed");
            this.WeekMask = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "wm");
            this.DayMask = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "dm");
            // Kind is matched by name, ignoring case. A missing attribute gives an empty string,
            // which Enum.Parse rejects with an ArgumentException.
            this.Kind = (SpecialEventKind)Enum.Parse(typeof(SpecialEventKind), reader.ReadValueAsAttribute<string>(RT2ComNamespaces.Rt2ComNamespace, "k", ""), true);
            this.CalendarId = reader.ReadValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "cid");
            // A missing item list reads as an empty array, so TpgItems is never null after
            // ReadFrom.
            IList<BasicTpgSpecialEventItem> tmp = reader.ReadListOfObjects<BasicTpgSpecialEventItem>(RT2ComNamespaces.Rt2ComNamespace,"items", "ti");
            if (tmp != null)
                this.TpgItems = tmp.ToArray();
            else this.TpgItems = new BasicTpgSpecialEventItem[] { };
        }
        
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int?>(RT2ComNamespaces.Rt2ComNamespace, "sy", this.StartYear);
            writer.WriteValueAsAttribute<int?>(RT2ComNamespaces.Rt2ComNamespace, "sm", this.StartMonth);
            writer.WriteValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "sd", this.StartDay);
            writer.WriteValueAsAttribute<int?>(RT2ComNamespaces.Rt2ComNamespace, "ey", this.EndYear);
            writer.WriteValueAsAttribute<int?>(RT2ComNamespaces.Rt2ComNamespace, "em", this.EndMonth);
            writer.WriteValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "ed", this.EndDay);
            writer.WriteValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "wm", this.WeekMask);
            writer.WriteValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "dm", this.DayMask);
            writer.WriteValueAsAttribute<SpecialEventKind>(RT2ComNamespaces.Rt2ComNamespace, "k", this.Kind);
            writer.WriteValueAsAttribute<int>(RT2ComNamespaces.Rt2ComNamespace, "cid", this.CalendarId);
            // Null TpgItems writes no list, and ReadFrom turns that back into an empty array.
            if (this.TpgItems!=null)
                writer.WriteListOfObjects<BasicTpgSpecialEventItem>(RT2ComNamespaces.Rt2ComNamespace, "items", "ti", this.TpgItems);
        }

        public override string ToString()
        {
            // Null years and months format as empty text, so an event without years shows as, for
            // example, ".11.1 -> .2.28 - 0 - 0".
            return string.Format(CultureInfo.InvariantCulture,"{0}.{1}.{2} -> {3}.{4}.{5} - {6} - {7}", StartYear, StartMonth, StartDay, EndYear, EndMonth, EndDay, WeekMask, DayMask);

        }

    }
}
