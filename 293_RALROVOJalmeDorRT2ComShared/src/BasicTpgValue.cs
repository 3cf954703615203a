/*
 * Holds a weekly time program together with calendar exceptions and an optional override, and
 * resolves which item applies at a given instant. FindItem checks CurrentValue first, then each
 * special event's IsActive in array order, and only then searches WeekItems. WeekItems StartTime
 * values are offsets from Monday midnight, as produced by GetTimeFromMondayMidnight. Equals
 * compares items exactly, while EqualStates compares only the points where Float32Value changes
 * over the week. Serialization covers WeekItems and SpecialEvents, and Clone builds new arrays for
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    [SerializationGuid("04CD1A5B-2E0F-4D16-983F-CB8794A6B703")]
    public struct BasicTpgValue : IRalrovoSerializable
    {
        private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
        /// <summary>
        /// The default value, with WeekItems, SpecialEvents and CurrentValue all null; FindItem
        /// returns BasicTpgValueItem.Zero for it.
        /// </summary>
        public static readonly BasicTpgValue Empty = new BasicTpgValue();
        /// <summary>
        /// Expected in ascending StartTime order, because FindItem stops at the first item that
        /// starts after the time being looked up.
        /// </summary>
        public BasicTpgValueItem[] WeekItems;
        public BasicTpgSpecialEvent[] SpecialEvents;
        /// <summary>
        /// When it differs from BasicTpgValueItem.Zero, FindItem returns it before consulting any
        /// schedule. It is neither read nor written by serialization.
        /// </summary>
        public BasicTpgValueItem? CurrentValue;

        #region equals and hash test
        /// <summary>
        /// A single item starting at Monday midnight makes FindItem return that item for any time
        /// in the week when no special event is active; SpecialEvents and CurrentValue stay null.
        /// </summary>
        public static BasicTpgValue CreateMinimalWellDefined()
        {
            BasicTpgValue newValue = new BasicTpgValue();

            newValue.WeekItems = new BasicTpgValueItem[]{
                    new BasicTpgValueItem{
                        StartTime = TimeSpan.Zero,
                    },
            };

            return newValue;
        }

        /// <summary>
        /// Sums the item hashes, so item order does not affect the result. CurrentValue is not
        /// included, and a null WeekItems yields 0 whatever the special events are.
        /// </summary>
        public override int GetHashCode()
        {
            if (WeekItems == null) return 0;
            var hash = 0;
            for (int i = 0; i < WeekItems.Length; i++)
            {
                hash = hash + WeekItems[i].GetHashCode();
            }
            if (SpecialEvents != null)
            {
                for (int i = 0; i < SpecialEvents.Length; i++)
                {
                    hash = hash + SpecialEvents[i].GetHashCode();
                }
            }
            return hash;
        }

        /// <summary>
        /// Returns true when all four arrays are null. Otherwise it needs SpecialEvents null on both
        /// sides or of equal length and matching, matching WeekItems, and equal CurrentValue.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BasicTpgValue)
            {
                BasicTpgValue other = ((BasicTpgValue)obj);
                // b only becomes true when both WeekItems arrays are non-null, of equal length and
                // equal by position; one null array or a length mismatch leaves it false, so the
                // result is false.
                bool b = false;
                if (this.WeekItems == null && other.WeekItems == null && this.SpecialEvents == null && other.SpecialEvents == null) return true;

                if (this.WeekItems != null && other.WeekItems != null && this.WeekItems.Length == other.WeekItems.Length)
                {
                    for (int i = 0; i < this.WeekItems.Length; i++)
                    {
                        if (this.WeekItems[i] != other.WeekItems[i])
                        {
                            return false;
                        }
                    }
                    b = true;
                }
                b &= (this.CurrentValue == other.CurrentValue);
                // If exactly one SpecialEvents is null, or the lengths differ, control falls
                // through to return false.
                if (this.SpecialEvents == null && other.SpecialEvents == null) return b;
                if (this.SpecialEvents != null && other.SpecialEvents != null && this.SpecialEvents.Length == other.SpecialEvents.Length)
                {
                    for (int i = 0; i < this.SpecialEvents.Length; i++)
                    {
                        if (this.SpecialEvents[i] != other.SpecialEvents[i])
                        {
                            return false;
                        }
                    }
                    return b;
                }
            }
            return false;
        }

        /// <summary>
        /// Treats two programs as equal when their Float32Value follows the same course over the
        /// week. Items that repeat the running value are ignored, and so are BoolValue and
        /// Int16Value.
        /// </summary>
        public bool EqualStates(object obj)
        {
            if (obj is BasicTpgValue)
            {
                BasicTpgValue other = ((BasicTpgValue)obj);
                bool b = false;
                if (this.WeekItems == null && other.WeekItems == null && this.SpecialEvents == null && other.SpecialEvents == null) return true;

                if (this.WeekItems == null || this.WeekItems.Length == 0)
                    if (other.WeekItems != null && other.WeekItems.Length != 0) { return false; }
                if (this.WeekItems != null && this.WeekItems.Length != 0)
                    if (other.WeekItems == null || other.WeekItems.Length == 0) { return false; }
                if (this.WeekItems != null && other.WeekItems != null && this.WeekItems.Length != 0 && other.WeekItems.Length != 0)
                {
                    // The value at Monday midnight is the first item's when that item starts at
                    // zero. Otherwise it is the last item's value, carried over from the end of
                    // the previous week.
                    float first = this.WeekItems[0].Float32Value;
                    float compare = other.WeekItems[0].Float32Value;

                    if (this.WeekItems[0].StartTime.Ticks != 0)
                        first = this.WeekItems[this.WeekItems.Length - 1].Float32Value;
                    if (other.WeekItems[0].StartTime.Ticks != 0)
                        compare = other.WeekItems[other.WeekItems.Length - 1].Float32Value;
                    if (compare != first)
                        return false;

                    int j = 0;
                    // Each item whose value differs from the running value is a switch, and the
                    // other program must have its next switch at the same StartTime. Example:
                    // [0h:20, 8h:20, 18h:15] against [0h:20, 18h:15] starts at 20 on both sides,
                    // skips the 8h item, matches the switch to 15 at 18h on both, and returns
                    // true.
                    for (int i = 0; i < this.WeekItems.Length; i++)
                    {
                        if (this.WeekItems[i].Float32Value != first)  //look for next switch
                        {
                            for (; j < other.WeekItems.Length; j++)
                                if (other.WeekItems[j].Float32Value != compare) break;
                            if (j < other.WeekItems.Length)
                            {
                                if (this.WeekItems[i].StartTime != other.WeekItems[j].StartTime)
                                    return false;
                                else
                                {
                                    compare = other.WeekItems[j].Float32Value;
                                    first = this.WeekItems[i].Float32Value;
                                }
                            }
                            else
                            {
                                // A switch in this program with no switch left in the other one
                                // returns false here.
                                if (this.WeekItems[i].Float32Value != first)
                                    return false;
                                else
                                    first = this.WeekItems[i].Float32Value;
                            }
                        }
                    }
                    // Every item left in the other program must carry the final running value, so
                    // the other program cannot have extra switches.
                    for (; j < other.WeekItems.Length; j++)
                    {
                        compare = other.WeekItems[j].Float32Value;
                        if (compare != first)
                            return false;
                    }
                    b = true;
                }
                else
                    b = true;

                // Special events are compared only when both sides have at least one; if either
                // side has none, the week result alone decides. Equal counts must match by
                // position, and unequal counts return false.
                if (this.SpecialEvents != null && other.SpecialEvents != null &&
                    this.SpecialEvents.Length != 0 && other.SpecialEvents.Length != 0)
                {
                    if (this.SpecialEvents.Length == other.SpecialEvents.Length)
                    {
                        for (int i = 0; i < this.SpecialEvents.Length; i++)
                        {
                            if (this.SpecialEvents[i] != other.SpecialEvents[i])
                            {
                                return false;
                            }
                        }
                        return b;
                    }
                }
                else
                    return b;
            }
            return false;
        }
        #endregion
        #region time conversion 
        /// <summary>
        /// Indexed by DayOfWeek, which numbers Sunday as 0, so Sunday maps to 6 days and Monday to
        /// 0.
        /// </summary>
        private static readonly TimeSpan[] m_TimeFromMondayMidnight = 
            {
                    TimeSpan.FromDays(6),  // sun
                    TimeSpan.FromDays(0),  // mon
                    TimeSpan.FromDays(1),      
                    TimeSpan.FromDays(2),
                    TimeSpan.FromDays(3),
                    TimeSpan.FromDays(4),
                    TimeSpan.FromDays(5)
            };

        /// <summary>
        /// Example: a Wednesday at 14:30 has DayOfWeek 3, giving 2 days plus 14:30. The DateTime's
        /// Kind is not examined, so its fields are used exactly as the caller passes them.
        /// </summary>
        public static TimeSpan GetTimeFromMondayMidnight(DateTime base_time)
        {
            return new TimeSpan(0, base_time.Hour, base_time.Minute, base_time.Second, base_time.Millisecond)
              + m_TimeFromMondayMidnight[(int)base_time.DayOfWeek];
        }
        #endregion
        #region item lookup
        public static BasicTpgValueItem FindItem(DateTime dateTime, BasicTpgValue tpg_value)
        {
            // A CurrentValue equal to BasicTpgValueItem.Zero counts as unset.
            if (tpg_value.CurrentValue.HasValue && (tpg_value.CurrentValue != BasicTpgValueItem.Zero))
            {
                return tpg_value.CurrentValue.Value;
            }

            if (tpg_value.SpecialEvents != null)
            {
                // The first active event in array order wins.
                for (int j = 0; j < tpg_value.SpecialEvents.Length; j++)   //walk through all special events
                {
                    BasicTpgValueItem item;
                    if (tpg_value.SpecialEvents[j].IsActive(dateTime, out item))
                    {
                        return item;        //item of specialevents has been taken!
                    }
                }
            }

            if (tpg_value.WeekItems == null || tpg_value.WeekItems.Length == 0)
                return BasicTpgValueItem.Zero;

            TimeSpan Time = GetTimeFromMondayMidnight(dateTime);

            // If the time lies before the first item's start, the loop breaks at i = 0 without
            // changing result, so the last item applies, carried over from the end of the week. If
            // no item starts later than the time, the last item applies as well.
            int result = tpg_value.WeekItems.Length - 1;  //startvalue from end, if search should return nothing
            for (int i = 0; i < tpg_value.WeekItems.Length; i++)
            {
                BasicTpgValueItem w = tpg_value.WeekItems[i];
                // Example: with items at 0, 1 day 8 h and 1 day 18 h, and a time of Tuesday 10:00
                // (1 day 10 h), the item at index 2 is the first later one, so index 1 is
                // returned.
                if (Time < w.StartTime)
                {
                    if (i > 0)
                        result = i - 1;
                    break;
                }
            }
            return tpg_value.WeekItems[result];
        }

        #endregion
        public string DefaultName
        {
            get
            {
                return "basicTpgValue";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            IList<BasicTpgValueItem> tmp;
            // Missing lists read as empty arrays, so both arrays are non-null after ReadFrom.
            // CurrentValue keeps whatever value it had.
            tmp = reader.ReadListOfObjects<BasicTpgValueItem>(RT2ComNamespaces.Rt2ComNamespace, "week", "wi");
            if (tmp != null)
                this.WeekItems = tmp.ToArray();
            else this.WeekItems = new BasicTpgValueItem[] { };
            IList<BasicTpgSpecialEvent> tmp2;
            tmp2 = reader.ReadListOfObjects<BasicTpgSpecialEvent>(RT2ComNamespaces.Rt2ComNamespace, "special", "se");
            if (tmp2 != null)
                this.SpecialEvents = tmp2.ToArray();
            else this.SpecialEvents = new BasicTpgSpecialEvent[] { };
        }

        public void WriteTo(IWriter writer)
        {
            // Null arrays are omitted, and ReadFrom reads them back as empty arrays.
            if (this.WeekItems != null)
                writer.WriteListOfObjects<BasicTpgValueItem>(RT2ComNamespaces.Rt2ComNamespace, "week", "wi", this.WeekItems);
            if (this.SpecialEvents != null)
                writer.WriteListOfObjects<BasicTpgSpecialEvent>(RT2ComNamespaces.Rt2ComNamespace, "special", "se", this.SpecialEvents);
        }

        /// <summary>
        /// Week items are rebuilt field by field, and the events are copied into a new array. Each
        /// event is a struct copy, so its TpgItems array is shared with the source. Both result
        /// arrays are non-null, and empty when the source array is null.
        /// </summary>
        public BasicTpgValue Clone()
        {
            BasicTpgValue result = new BasicTpgValue();
            var weekItems = new List<BasicTpgValueItem>();
            if (this.WeekItems != null)
            {
                foreach (var item in this.WeekItems)
                {
                    weekItems.Add(new BasicTpgValueItem
                    {
                        StartTime = item.StartTime,
                        BoolValue = item.BoolValue,
                        Float32Value = item.Float32Value,
                        Int16Value = item.Int16Value
                    });
                }
            }
            result.WeekItems = weekItems.ToArray();
            result.CurrentValue = this.CurrentValue;
            var specialEvents = new List<BasicTpgSpecialEvent>();
            if (this.SpecialEvents != null)
            {
                foreach (var item in this.SpecialEvents)
                {
                    specialEvents.Add(item);
                }
            }
            result.SpecialEvents = specialEvents.ToArray();
            return result;
        }
    }
}
