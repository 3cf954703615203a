/*
 * Represents a repeating weekly schedule: each item's Start is an offset from Monday midnight in
 * the range [0, 7 days), and a time maps to the last item starting at or before it, wrapping to
 * the final item before the first start. Special events carry absolute time ranges and take
 * priority during lookup. CreateWellDefined normalises item arrays to strictly increasing starts,
 * with neighbours of differing value and a first item that differs from the last; the XML loader,
 * the binary reader and Assign all pass through it. Saving expands the items into a legacy form
 * with explicit End times and an item at offset 0, which loading folds back. The #define DEBUG
 * keeps Assign's Debug.WriteLine active.
 */
#define DEBUG
namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    public struct TPGValue : IEnumerable {

        /// <summary>
        /// Kept well-defined by the factory methods. A default-constructed TPGValue has null Items,
        /// which FindItem and GetEnumerator cannot handle; FindItem also needs at least one item.
        /// </summary>
        private TPGItem[] Items;
        /// <summary>
        /// Start and End are compared directly with DateTime ticks in FindSpecialEvent, so they
        /// hold absolute times rather than week offsets.
        /// </summary>
        public TPGItem[] SpecialEvents;
        /// <summary>
        /// Stored and serialised with the value, and refreshed by SetCurrentValues from a lookup.
        /// </summary>
        public TPGItem CurrentValues;

        /// <summary>
        /// Creates a TPGValue with a single zero item.
        /// </summary>
        public static TPGValue CreateMinimalWellDefined() {
            // this has to make sure that when nothing is in the tpg, we still return a well defined version
            // this object shouldn't be stored to the database, but only as a default value 
            TPGValue value = new TPGValue();
            value.Items = new TPGItem[1];
            value.SpecialEvents = null;
            value.Items[0] = TPGItem.Zero;
            value.CurrentValues = TPGItem.Zero;

            return value;
        }

        /// <summary>
        /// when you construct a TPGValue with this function, you always get back a well defined object
        /// </summary>
        public static TPGValue CreateWellDefined(TPGItem[] items, TPGItem currentValues) {
            TPGValue value = new TPGValue();

            // An already well-defined input is copied into a new array, so later changes to the
            // caller's array do not reach this value.
            if (IsWellDefined(items)) {
                value.Items = new TPGItem[items.Length];
                value.SpecialEvents = null;
                items.CopyTo(value.Items, 0);
                value.CurrentValues = currentValues;
            }
            else {

                // this has to make sure that when nothing is in the tpg, we still return a well defined version
                // this object shouldn't be stored to the database, but only as a default value 
                if (items == null || items.Length == 0) return CreateMinimalWellDefined();

                // Builds the result one pass at a time. Each pass picks the smallest Start that is
                // in [0, week) and greater than the last picked Start, skipping candidates whose
                // value equals the last pick. Example with starts in days: 2:A, 0:A, 1:B, 1:C, 3:B
                // gives 0:A, 1:B, 2:A, 3:B; 1:C loses to the earlier 1:B with the same start.
                TPGItem[] sortedItems = new TPGItem[items.Length];
                TPGItem last_item = TPGItem.Zero;
                // A start of -1 second lets an item at offset 0 qualify on the first pass.
                last_item.Start = TimeSpan.FromSeconds(-1);

                //loop the items until we have a well defined structure
                int currentWellDefinedItems = 0;
                for (int i = 0; i < items.Length; i++) {
                    int foundItem = -1;
                    TimeSpan min = SECONDS_IN_WEEK;

                    //find closest item
                    for (int j = 0; j < items.Length; j++) {
                        TPGItem item = items[j];
                        // Because min starts at one week, only starts below a week can qualify.
                        if (item.Start.Ticks >= 0 && min > item.Start && last_item.Start < item.Start) {
                            if (currentWellDefinedItems == 0
                                || last_item.BoolValue != item.BoolValue
                                || last_item.Int64Value != item.Int64Value
                                || last_item.DoubleValue != item.DoubleValue
                                || last_item.StringValue != item.StringValue) {
                                //logical false value
                                foundItem = j;
                                min = item.Start;
                            }
                        }
                    }

                    // No candidate left means every remaining item is out of range, at or before
                    // the last start, or of equal value, so sorting ends.
                    if (foundItem > -1) {
                        sortedItems[currentWellDefinedItems] = items[foundItem];
                        last_item = items[foundItem];
                        currentWellDefinedItems++;
                    }
                    else {
                        // we are finished, and there are no more items to add
                        break;
                    }
                }

                int offsetIndex = 0;

                // The week wraps, so a last item equal in value to the first already covers Monday
                // midnight up to the second start. Example: 0:A, 1:B, 5:A drops 0:A and gives 1:B,
                // 5:A.
                if (currentWellDefinedItems > 1) {
                    // Then see if we have duplicates at the start and end
                    TPGItem firstItem = sortedItems[0];
                    TPGItem lastItem = sortedItems[currentWellDefinedItems - 1];

                    //logical false value
                    if (firstItem.BoolValue == lastItem.BoolValue
                        && firstItem.Int64Value == lastItem.Int64Value
                        && firstItem.DoubleValue == lastItem.DoubleValue
                        && firstItem.StringValue == lastItem.StringValue) {
                        // Force to be well defined
                        offsetIndex = 1;
                    }
                }

                // Reached when no item has a start in [0, week). The minimal value is returned,
                // and currentValues is not kept.
                if (currentWellDefinedItems == 0) return CreateMinimalWellDefined();

                value.CurrentValues = currentValues;
                value.Items = new TPGItem[currentWellDefinedItems - offsetIndex];
                value.SpecialEvents = null;

                int newi = value.Items.Length;

                // Starting the copy at offsetIndex skips the dropped first item.
                int id = offsetIndex;
                for (int i = 0; i < newi; i++) {
                    value.Items[i] = sortedItems[id];
                    id += 1;
                }

                return value;
            }
            return value;
        }

        /// <summary>
        /// Items always come back in a fresh array from CreateWellDefined, and special events are
        /// copied into a new array, so dst shares neither array with src.
        /// </summary>
        public static void Assign(ref TPGValue dst, TPGValue src) {
            Debug.WriteLine("Assign() TPG called");
            TPGValue t = CreateWellDefined(src.Items, src.CurrentValues);

            if (src.SpecialEvents != null) {
                t.SpecialEvents = new TPGItem[src.SpecialEvents.Length];
                src.SpecialEvents.CopyTo(t.SpecialEvents, 0);
            }

            dst = t;
        }

        /// <summary>
        /// Returns a new array, empty when Items is null, so replacing its entries does not change
        /// this value.
        /// </summary>
        public TPGItem[] GetItemsCopy() {
            int l = Items != null ? Items.Length : 0;
            TPGItem[] items = new TPGItem[l];
            for (int i = 0; i < l; i++) {
                items[i] = Items[i];
            }
            return items;
        }

        public static TPGValue CreateWellDefined(TPGItem[] items) {
            return CreateWellDefined(items, TPGItem.Zero);
        }

        private static readonly TimeSpan SECONDS_IN_WEEK = TimeSpan.FromDays(7);
        /// <summary>
        /// Indexed by DayOfWeek, where Sunday is 0: Sunday maps to 6 days, Monday to 0 and Saturday
        /// to 5.
        /// </summary>
        private static TimeSpan[] m_time_from_monday_mignight = new TimeSpan[7]
															  {
																  TimeSpan.FromDays(6),
																  TimeSpan.FromDays(0),
																  TimeSpan.FromDays(1),
																  TimeSpan.FromDays(2),
																  TimeSpan.FromDays(3),
																  TimeSpan.FromDays(4),
																  TimeSpan.FromDays(5)
															  };
        
        /// <summary>
        /// Uses only the day and clock fields and ignores Kind. Example: Wednesday 14:30 gives 2
        /// days plus 14:30, that is 2.14:30:00.
        /// </summary>
        public static TimeSpan GetTimeFromMondayMidnight(DateTime base_time) {
            TimeSpan h = new TimeSpan(0, base_time.Hour, base_time.Minute, base_time.Second, base_time.Millisecond);
            return h + m_time_from_monday_mignight[(int)base_time.DayOfWeek];
        }

        /// <summary>
        /// Returns the first event whose [Start, End) range contains the date's ticks, or
        /// TPGItem.Zero when none does or the array is null.
        /// </summary>
        private static TPGItem FindSpecialEvent(TPGItem[] specialEvents, DateTime date) {
            if (specialEvents != null) {
                foreach (TPGItem item in specialEvents) {
                    TimeSpan start = item.Start;
                    if (start.Ticks <= date.Ticks) {
                        TimeSpan end = item.End;
                        if (end.Ticks > date.Ticks) {
                            return item;
                        }
                    }
                }
            }
            return TPGItem.Zero;
        }

        private static TPGItem FindItem(DateTime dateTime, TPGValue tpg_value) {
            TPGItem special_event = FindSpecialEvent(tpg_value.SpecialEvents, dateTime);
            if (special_event != TPGItem.Zero) {
                return special_event;
            }

            // Finds the first item starting after ts and answers with the one before it. If ts is
            // before the first start, or no item starts after it, the last item is used. Example
            // with items 1d:B and 5d:A: Tuesday 08:00 gives B, while Monday 06:00 and Sunday 10:00
            // both give A.
            TimeSpan ts = GetTimeFromMondayMidnight(dateTime);
            int item_end_index = tpg_value.Items.Length - 1;
            for (int i = 0; i < tpg_value.Items.Length; ++i) {
                TPGItem item = tpg_value.Items[i];
                if (ts < item.Start) {
                    if (i > 0) {
                        item_end_index = i - 1;
                    }

                    break;
                }
            }

            return tpg_value.Items[item_end_index];
        }

        public static bool GetBoolValue(DateTime dateTime, TPGValue tpg_value) {
            return FindItem(dateTime, tpg_value).BoolValue;
        }

        public static long GetInt64Value(DateTime dateTime, TPGValue tpg_value) {
            return FindItem(dateTime, tpg_value).Int64Value;
        }

        public static double GetDoubleValue(DateTime dateTime, TPGValue tpg_value) {
            return FindItem(dateTime, tpg_value).DoubleValue;
        }

        public static string GetStringValue(DateTime dateTime, TPGValue tpg_value) {
            return FindItem(dateTime, tpg_value).StringValue;
        }

        /// <summary>
        /// Child names are matched case-sensitively, other nodes are ignored, and a later
        /// CurrentValue replaces an earlier one. A legacy list such as 0:A, 1:B, 5:A becomes 1:B,
        /// 5:A again through the wrap-around merge in CreateWellDefined.
        /// </summary>
        public static TPGValue LoadFromXMLAndMakeWellDefined(XmlNode value_node) {
            ArrayList values = new ArrayList();
            ArrayList specialValues = new ArrayList();

            TPGItem currentValues = TPGItem.Zero; // just as a safety measure

            foreach (XmlNode item_node in value_node.ChildNodes) {
                if (item_node.Name == "Item") {
                    values.Add(TPGItem.LoadFromXML(item_node));
                }
                else if (item_node.Name == "specialItem") {
                    specialValues.Add(TPGItem.LoadFromXML(item_node));
                } else if (item_node.Name == "CurrentValue") {
                    currentValues = TPGItem.LoadFromXML(item_node);
                }
            }

            TPGItem[] items = new TPGItem[values.Count];
            values.CopyTo(items);

            TPGValue value = CreateWellDefined(items, currentValues);
            // SpecialEvents is always a non-null array after loading, empty when no specialItem
            // was present.
            value.SpecialEvents = new TPGItem[specialValues.Count];
            specialValues.CopyTo(value.SpecialEvents);

            return value;
        }

        /// <summary>
        /// Writes sibling elements straight into the caller's current element without opening one
        /// of its own.
        /// </summary>
        public void SaveToXMLWithBackwardCompatibility(XmlWriter writer) {

            writer.WriteStartElement("CurrentValue");
            CurrentValues.SaveToXML(writer);
            writer.WriteEndElement();

            // Items are written in the legacy form with End times and an item at offset 0.
            if (Items != null) {
                TPGItem[] bc_items = CreateArrayWithBackwardCompatibility();
                if (bc_items != null) {
                    for (int i = 0; i < bc_items.Length; ++i) {
                        writer.WriteStartElement("Item");
                        bc_items[i].SaveToXML(writer);
                        writer.WriteEndElement();
                    }
                }
            }

            if (SpecialEvents != null) {
                foreach (TPGItem item in SpecialEvents) {
                    writer.WriteStartElement("specialItem");
                    item.SaveToXML(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes Items as stored, with no added wrap item and no recomputed End or ID.
        /// </summary>
        public void SaveToXMLInTheNewFormat(XmlWriter writer) {

            writer.WriteStartElement("CurrentValue");
            CurrentValues.SaveToXML(writer);
            writer.WriteEndElement();

            if (Items != null) {
                for (int i = 0; i < Items.Length; ++i) {
                    writer.WriteStartElement("Item");
                    Items[i].SaveToXML(writer);
                    writer.WriteEndElement();
                }
            }

            if (SpecialEvents != null) {
                foreach (TPGItem item in SpecialEvents) {
                    writer.WriteStartElement("specialItem");
                    item.SaveToXML(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Example: items 1d:B and 5d:A give three legacy items: a copy of A with Start 0 and End
        /// 1d minus 1s, then B with End 5d minus 1s, then A with End 7d minus 1s. Returns null when
        /// Items is null or empty.
        /// </summary>
        public TPGItem[] CreateArrayWithBackwardCompatibility() {

            if (Items != null && Items.Length > 0) {
                bool bExtraToWrap = false;

                int nci = Items.Length; // number of items to create (for backwards compatibility);

                // An extra leading item is needed only when no item already starts at offset 0.
                if (Items[0].Start.Ticks != 0) {
                    bExtraToWrap = true;
                    nci++;
                }

                int ii = 0; // indexer

                TimeSpan backward_compatibility_adjustment = TimeSpan.FromSeconds(1);

                TPGItem[] community_items = new TPGItem[nci];

                if (bExtraToWrap) {
                    TPGItem item = Items[Items.Length - 1];
                    item.Start = TimeSpan.FromTicks(0);
                    item.End = Items[0].Start - backward_compatibility_adjustment;
                    item.ID = TPGItem.GetBackwardCompatibilityID(item);

                    community_items[ii] = item;
                    ii++;
                }

                int len = Items.Length - 1;

                for (int i = 0; i <= len; ++i) {
                    TPGItem item = Items[i];
                    // Each End is one second before the next Start, and the last End is one second
                    // before the end of the week.
                    item.End = (i == len)
                                   ? ((TimeSpan) (SECONDS_IN_WEEK - backward_compatibility_adjustment))
                                   : (Items[i + 1].Start - backward_compatibility_adjustment);

                    item.ID = TPGItem.GetBackwardCompatibilityID(item);
                    community_items[ii] = item;
                    ii++;
                }

                return community_items;
            }
            else return null;
        }

        /// <summary>
        /// Reads the layout written by Write. An unversioned stream is treated as version 1 and has
        /// no special events; only version 2 or later reads them.
        /// </summary>
        public static TPGValue Read(BinaryReader reader, bool versionedData) {
            short version = (short)1;
            if (versionedData) {
                version = reader.ReadInt16();
            }

            TPGItem current_values = TPGItem.Zero;
            current_values.Read(reader);

            Int32 nItems = reader.ReadInt32();
            TPGItem[] items = new TPGItem[nItems];
            for (int i = 0; i < nItems; i++) {
                items[i] = new TPGItem();
                items[i].Read(reader);
            }

            // Item lists in the legacy form, with their leading wrap item, are folded back by
            // CreateWellDefined.
            TPGValue tpgValue = CreateWellDefined(items, current_values);

            if (version > 1) {
                int nSpecialItems = reader.ReadInt32();
                tpgValue.SpecialEvents = new TPGItem[nSpecialItems];
                for (int i = 0; i < nSpecialItems; i++) {
                    tpgValue.SpecialEvents[i] = new TPGItem();
                    tpgValue.SpecialEvents[i].Read(reader);
                }
            }

            return tpgValue;
        }

        /// <summary>
        /// Layout: an optional Int16 version 2, then CurrentValues, an Int32 count with the legacy
        /// items, and, only when versioned, an Int32 count with the special events. Read must be
        /// given the same versioned flag or the stream is misread.
        /// </summary>
        public void Write(BinaryWriter writer, bool versionedTpg) {
            if (versionedTpg) writer.Write((Int16)2); // add version
            
            CurrentValues.Write(writer);

            // Null items are written as a zero count, which Read turns into the minimal value.
            TPGItem[] bcItems = CreateArrayWithBackwardCompatibility();
            if (bcItems != null) {
                writer.Write(bcItems.Length);
                for (int i = 0; i < bcItems.Length; i++) bcItems[i].Write(writer);
            } else {
                // This should really never happen.
                writer.Write((Int32)0);                
            }

            if (versionedTpg) {
                // now write special event structures
                if (SpecialEvents != null) {
                    writer.Write(SpecialEvents.Length);

                    for (int i = 0; i < SpecialEvents.Length; i++) {
                        SpecialEvents[i].Write(writer);
                    }
                }
                else {
                    writer.Write((Int32)0);
                }
            }
        }

        /// <summary>
        /// This changes the struct it is called on, so calling it on a copy, such as a value
        /// returned from a method, leaves the original unchanged.
        /// </summary>
        public void SetCurrentValues(DateTime date_time) {
            CurrentValues = FindItem(date_time, this);
        }
        /// <summary>
        /// Enumerates the stored Items directly and needs Items to be non-null.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Rules: a start in [0, week) for every item, strictly increasing starts, no two
        /// neighbours of equal value, and a first item whose value differs from the last. Example:
        /// 0:A, 1:B, 5:A fails the first/last check, while 1:B, 5:A passes.
        /// </summary>
        public static bool IsWellDefined(TPGItem[] items) {
            if (items == null || items.Length <= 0) return false;

            // A single item has no neighbours or wrap to check, only its range.
            if (items.Length == 1) {
                return items[0].Start.Ticks >= 0 && items[0].Start < SECONDS_IN_WEEK;
            }

            // Do a duplicate value check at the start and end.                        
            TPGItem firstItem = items[0];
            TPGItem lastItem = items[items.Length - 1];

            //logical false value
            if (firstItem.BoolValue == lastItem.BoolValue
                && firstItem.Int64Value == lastItem.Int64Value
                && firstItem.DoubleValue == lastItem.DoubleValue)
                return false;

            // Then see if we have duplicates anywhere, and check that we are in order
            for (int i = 0; i < items.Length - 1; i++) {
                TPGItem itemN = items[i];
                TPGItem itemNp1 = items[i + 1];


                // Each item except the last is checked here against its successor; the last item's
                // range is checked after the loop.
                if (itemN.Start >= itemNp1.Start
                    || itemN.Start.Ticks < 0
                    || itemN.Start >= SECONDS_IN_WEEK

                    || (itemN.BoolValue == itemNp1.BoolValue
                        && itemN.Int64Value == itemNp1.Int64Value
                        && itemN.DoubleValue == itemNp1.DoubleValue
                        && itemN.StringValue == itemNp1.StringValue)) {
                    return false;
                }

            }

            // See if the last element is correctly defined
            return items[items.Length - 1].Start.Ticks >= 0 && items[items.Length - 1].Start < SECONDS_IN_WEEK;
        }

    }
}
