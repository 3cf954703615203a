/*
 * Holds a planning calendar as named layers of time-ordered events, plus a default value, a
 * notification email, a notification blacklist and a top-level event list, and reads and writes
 * them through the IReader and IWriter methods. Edits such as
 * CreateNewValueByApplyingChangesAndGetResult and DeleteEventsFromLayer work on a copy of the
 * layers and rebuild each changed layer's event array. They then call MergeLayersToSum, which lays
 * the non-sum layers over one another in ascending Order with MergeEventsToSumBinary or
 * MergeEventsToSum to fill the sum layer. FindItem, GetActualValueTitle and GetNameActualLayer
 * read that sum layer, and GetStatistics totals matching time in one layer. GetStartEndChanges,
 * GetEmailBodyWithChanges and PremareMessageBody turn a change set into an hourly HTML comparison
 * for notification mail. The merges and lookups expect event arrays sorted by Start, and the
 * methods that collect events into a new list sort it by Start before storing it.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// TypeId reads this GUID back through SerializationGuidAttribute.GetTypeGuid, so it is the
    /// identifier the serializer sees for this struct.
    /// </summary>
    [SerializationGuid("B0077B8B-4B15-4DC2-8A51-00365C07DB92")]
    public struct PlanningCalendarEvents : IRalrovoSerializable
    {
        /// <summary>
        /// Only the top-level event array is set, to a zero-length array; Layers, SumLayer and the
        /// other reference fields stay null and DefaultValue stays 0. Because the field is static
        /// readonly and the type is a struct, a method that assigns fields, such as GetSumLayer,
        /// runs on a copy of it.
        /// </summary>
        public static readonly PlanningCalendarEvents Empty = new PlanningCalendarEvents { Events_MustBeSortedByStart = new PlanningCalendarEvent[0] };

        /// <summary>
        /// Copies the blacklist and the top-level events into new arrays of the same length, and
        /// copies Layers into a new dictionary, so adding, removing or replacing entries in the
        /// copy leaves this value's collections alone. The EventLayer objects in the new dictionary
        /// are the same instances as in this value. SumLayer is not copied and starts null, so
        /// GetSumLayer or MergeLayersToSum on the copy finds it again from Layers.
        /// </summary>
        public PlanningCalendarEvents Clone()
        {
            PlanningCalendarEvents copy;

            copy = new PlanningCalendarEvents();
            copy.DefaultValue = DefaultValue;
            copy.EmailForNotifications = EmailForNotifications;
            // A null blacklist stays null in the copy, since the field keeps its default.
            if (UserBlacklistNotifications != null)
            {
                int length = UserBlacklistNotifications.Length;

                copy.UserBlacklistNotifications = new PermissionOwner[length];
                UserBlacklistNotifications.CopyTo(copy.UserBlacklistNotifications, 0);
            }
            // A null top-level array is carried over as null rather than replaced by an empty one.
            if (Events_MustBeSortedByStart != null)
            {
                int length = Events_MustBeSortedByStart.Length;

                copy.Events_MustBeSortedByStart = new PlanningCalendarEvent[length];
                Events_MustBeSortedByStart.CopyTo(copy.Events_MustBeSortedByStart, 0);
            }
            else
                copy.Events_MustBeSortedByStart = null;
            // A null Layers stays null, so the edit methods that index Layers cannot run on the
            // copy either.
            if (Layers != null)
            {
                copy.Layers = new Dictionary<string, EventLayer>(Layers);
            }
            
            return copy;
        }

        /// <summary>
        /// Setup item key that GetActualValueTitle falls back to when no sum-layer event covers the
        /// requested time; it is looked up in each layer's ItemsList in turn.
        /// </summary>
        public int DefaultValue;
        /// <summary>
        /// Read back with an empty-string default when the attribute is missing.
        /// </summary>
        public string EmailForNotifications;
        /// <summary>
        /// Permission owners that UserCanSentNotification checks against a principal. It can be
        /// null after a plain new, and WriteTo skips it when it is null or empty.
        /// </summary>
        public PermissionOwner[] UserBlacklistNotifications;
        /// <summary>
        /// Top-level events, sorted by Start in ReadFrom. The merge and the lookups use the
        /// per-layer arrays instead; this one takes part in ==, decides GetHashCode and is passed
        /// through unchanged by CreateNewValueByApplyingChangesAndGetResult.
        /// </summary>
        public PlanningCalendarEvent[] Events_MustBeSortedByStart;
        /// <summary>
        /// Keyed by layer name. ReadFrom gives each layer an Order equal to its position in the
        /// stream, and that Order sets both the merge sequence and the order of rows in the mail
        /// table.
        /// </summary>
        public Dictionary<string, EventLayer> Layers;
        /// <summary>
        /// Cached reference to the layer whose IsSumLayer is true, filled by GetSumLayer or
        /// MergeLayersToSum. It is not serialized and not copied by Clone.
        /// </summary>
        public EventLayer SumLayer;

        /// <summary>
        /// Compares DefaultValue, EmailForNotifications, the layers and the top-level events;
        /// UserBlacklistNotifications and SumLayer take no part. Each x layer is looked up in y by
        /// its Name, and only its EditableOnlyBeforeMidnight and its events are compared, element
        /// by element in array order.
        /// </summary>
        public static bool operator ==(PlanningCalendarEvents x, PlanningCalendarEvents y)
        {
            if (x.DefaultValue != y.DefaultValue)
                return false;

            if (x.EmailForNotifications != y.EmailForNotifications)
                return false;

            // Layers must be either both null or both present; a null and a non-null dictionary
            // are unequal even if the other has no entries.
            if (x.Layers == null && y.Layers != null || x.Layers != null && y.Layers == null)
                return false;

            // The same null-against-present rule applies to the top-level event arrays.
            if (x.Events_MustBeSortedByStart == null && y.Events_MustBeSortedByStart != null ||
                x.Events_MustBeSortedByStart != null && y.Events_MustBeSortedByStart == null)
                return false;

            int intArrLength;

            // With equal counts, finding every x layer in y by name means the two layer sets have
            // the same names whenever each layer's Name matches its key.
            if (x.Layers != null && y.Layers != null)
            {
                if (x.Layers.Count != y.Layers.Count)
                    return false;

                // ToArray takes a snapshot of x's layers before the loop reads y.
                foreach (EventLayer layer in x.Layers.Values.ToArray())
                {
                    // A name missing from y, or mapped to null there, makes the values unequal.
                    if (!y.Layers.ContainsKey(layer.Name) || y.Layers[layer.Name] == null)
                        return false;

                    EventLayer otherLayer = y.Layers[layer.Name];

                    // The midnight setting is compared by Ticks, so two values with the same ticks
                    // but different DateTimeKind still count as equal.
                    if (layer.EditableOnlyBeforeMidnight.Ticks != otherLayer.EditableOnlyBeforeMidnight.Ticks)
                        return false;

                    // Layer event arrays of different lengths are unequal; equal lengths are
                    // compared pairwise, so the same events in a different order are unequal.
                    if ((intArrLength = layer.Events_MustBeSortedByStart.Length) == otherLayer.Events_MustBeSortedByStart.Length)
                    {
                        for (int i = 0; i < intArrLength; i++)
                        {
                            if (layer.Events_MustBeSortedByStart[i] != otherLayer.Events_MustBeSortedByStart[i])
                                return false;
                        }
                    }
                    else
                        return false;
                }
            }

            // Reached only after the layer checks pass; two null top-level arrays count as equal
            // here.
            if (x.Events_MustBeSortedByStart == null && y.Events_MustBeSortedByStart == null)
                return true;

            if (x.Events_MustBeSortedByStart == null || y.Events_MustBeSortedByStart == null)
                return false;

            // Same rule as for the layers: equal length, then element by element in array order.
            if ((intArrLength = x.Events_MustBeSortedByStart.Length) == y.Events_MustBeSortedByStart.Length)
            {
                for (int i = 0; i < intArrLength; i++)
                {
                    if (x.Events_MustBeSortedByStart[i] != y.Events_MustBeSortedByStart[i])
                        return false;
                }

                return true;
            }

            return false;
        }

        public static bool operator !=(PlanningCalendarEvents x, PlanningCalendarEvents y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Null or any boxed value of another type is unequal; otherwise the boxed struct is
        /// unboxed and compared with ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is PlanningCalendarEvents))
                return false;

            return this == (PlanningCalendarEvents)obj;
        }

        /// <summary>
        /// Hashes only the top-level event count, with 0 when the array is null. Values equal under
        /// == have top-level arrays that are both null or of the same length, so they hash alike;
        /// many unequal values share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (Events_MustBeSortedByStart != null)
            {
                return Events_MustBeSortedByStart.Length;
            }
            else
                return 0;
        }

        /// <summary>
        /// Returns the cached SumLayer when set; otherwise scans every layer and keeps the last
        /// one, in dictionary enumeration order, whose IsSumLayer is true. It returns null when no
        /// layer qualifies. Because this is a struct, the cache write lands on the copy the method
        /// runs on.
        /// </summary>
        public EventLayer GetSumLayer()
        {
            if (SumLayer != null)
                return SumLayer;
            else
            {
                foreach (EventLayer layer in Layers.Values)
                {
                    if (layer.IsSumLayer())
                        SumLayer = layer;
                }

                return SumLayer;
            }
        }

        /// <summary>
        /// Rebuilds the sum layer's events from the other layers. Layers are sorted by Order; the
        /// first is the base, and each later non-sum layer is merged over the accumulated result
        /// with the binary or the plain merge, as chosen by the sum layer's GetSumLayerType. Needs
        /// at least one layer, and SumLayer must be found among the later layers or already be
        /// cached before the final assignment uses it. The method returns true in every case.
        /// </summary>
        public bool MergeLayersToSum()
        {
            bool result = true;
            // Keys run 0 to Count-1 in insertion order, so the dictionary acts as an indexable
            // list; the merge methods read events[i] for each i below Count and build their output
            // the same way.
            Dictionary<int, PlanningCalendarEvent> result0 = new Dictionary<int, PlanningCalendarEvent>();

            // OrderBy is a stable sort, so layers with equal Order keep their dictionary
            // enumeration order.
            KeyValuePair<string, EventLayer>[] layers = Layers.OrderBy(item => item.Value.Order).ToArray();

            PlanningCalendarEvent[] eventsMain = layers[0].Value.Events_MustBeSortedByStart;
            for (int i = 0; i < eventsMain.Length; i++)
            {
                // Base events are cloned and tagged with the base layer's name as ParentLayer. The
                // binary merge and the mail sampling use that name to look up the setup items of
                // the layer an event came from.
                PlanningCalendarEvent item = eventsMain[i].Clone();
                item.Definition.ParentLayer = layers[0].Value.Name;
                result0.Add(result0.Count, item);
            }

            // Only layers after the base are checked; if several are sum layers, the last in Order
            // is kept.
            for (int i = 1; i < layers.Length; i++)
            {
                if (layers[i].Value.IsSumLayer())
                    SumLayer = layers[i].Value;
            }

            // Layers are applied in ascending Order, so each later layer is merged over everything
            // that came before it.
            for (int j = 1; j < layers.Length; j++)
            {
                if (!layers[j].Value.IsSumLayer())
                {
                    // The type string is compared exactly, so any other value, including a
                    // different case, selects the plain merge.
                    if (SumLayer.GetSumLayerType() == "binary")
                    {
                        result0 = MergeEventsToSumBinary(layers[j].Value.Events_MustBeSortedByStart, result0, layers[j].Value.Name);
                    }
                    else
                    {
                        result0 = MergeEventsToSum(layers[j].Value.Events_MustBeSortedByStart, result0, layers[j].Value.Name);
                    }
                }
            }

            // The merges append pieces in the order they process them, so sorting by Start here
            // restores the order the field needs.
            SumLayer.Events_MustBeSortedByStart = result0.Values.OrderBy(ii => ii.Definition.Start).ToArray(); ;

            return result;
        }

        /// <summary>
        /// Merges the events of layer layerName (eventsMain) into the accumulated events, both
        /// sorted by Start, and returns a new index-keyed dictionary. Where an accumulated event
        /// and a main event overlap, the one whose setup item has the larger DoubleValue takes the
        /// shared span, and ties go to the main event. Each output piece is pushed to start at or
        /// after the previous piece's End, so pieces never overlap.
        /// </summary>
        public Dictionary<int, PlanningCalendarEvent> MergeEventsToSumBinary(PlanningCalendarEvent[] eventsMain, Dictionary<int, PlanningCalendarEvent> events, string layerName)
        {
            Dictionary<int, PlanningCalendarEvent> result = new Dictionary<int, PlanningCalendarEvent>();

            int iMain = 0;
            int i = 0;
            // The paired walk runs only while both lists have events; whatever is left of either
            // list is appended by the two tail loops.
            while (i < events.Count && iMain < eventsMain.Length)
            {
                // Accumulated events that end before the current main event starts pass straight
                // through. An End equal to that Start does not count as ending before it, so such
                // an event is handled by the overlap logic below.
                while (i < events.Count && events[i].Definition.End < eventsMain[iMain].Definition.Start)
                {
                    // The event is copied whole when it starts at or after the last output's End,
                    // or cut to begin there when it reaches past it. An event lying wholly inside
                    // the last output is dropped.
                    if (result.Count == 0 || events[i].Definition.Start >= result[result.Count - 1].Definition.End)
                    {
                        result.Add(result.Count, events[i].Clone());
                    }
                    else if (events[i].Definition.Start < result[result.Count - 1].Definition.End
                        && events[i].Definition.End > result[result.Count - 1].Definition.End)
                    {
                        PlanningCalendarEvent trimmed = events[i].Clone();
                        trimmed.Definition.Start = result[result.Count - 1].Definition.End;
                        result.Add(result.Count, trimmed);
                    }

                    i++;
                }

                // Once the accumulated list is used up, the remaining main events are handled by
                // the first tail loop.
                if (i >= events.Count)
                    break;

                PlanningCalendarEvent planningCalendarEventMain = eventsMain[iMain];
                PlanningCalendarEvent planningCalendarEvent = events[i];

                bool subtractHourAndChangeIndex = false;

                // _start is the earlier of the two starts, pushed forward to the last output's End
                // (_d1). Example: main 08:00–12:00, accumulated 10:00–14:00 and last output ending
                // at 09:00 give _start 09:00 and _end 12:00, the earlier of the two ends.
                DateTime _start = (planningCalendarEventMain.Definition.Start < planningCalendarEvent.Definition.Start ? planningCalendarEventMain.Definition.Start : planningCalendarEvent.Definition.Start);
                // With no output yet, DateTime.MinValue keeps _start where it is.
                DateTime _d1 = (result.Count > 0 ? result[result.Count - 1].Definition.End : DateTime.MinValue);
                if (_start < _d1)
                    _start = _d1;

                DateTime _end = (planningCalendarEventMain.Definition.End < planningCalendarEvent.Definition.End ? planningCalendarEventMain.Definition.End : planningCalendarEvent.Definition.End);

                // Setup items for each side's value: the main event's value in layer layerName,
                // and the accumulated event's value in the layer named by its ParentLayer. Both
                // must be present, since reading Value on an empty Nullable throws
                // InvalidOperationException.
                PlanninCalendarSetupItem? t1 = FindPlanninCalendarSetupItem(this.Layers[layerName].ItemsList, planningCalendarEventMain.Definition.Value);
                PlanninCalendarSetupItem? t2 = FindPlanninCalendarSetupItem(this.Layers[planningCalendarEvent.Definition.ParentLayer].ItemsList, planningCalendarEvent.Definition.Value);
                // Default choice by value: the accumulated event wins only on a strictly larger
                // DoubleValue.
                PlanningCalendarEvent planningCalendarEventTaken = (t2.Value.DoubleValue > t1.Value.DoubleValue ? planningCalendarEvent : planningCalendarEventMain);

                // If the window ends at or before the accumulated event's start, only the main
                // event lies in it, and the reverse holds for the next test. Otherwise the value
                // choice stands, unless the starts differ and the cases below cut off a head
                // piece.
                if (_end <= planningCalendarEvent.Definition.Start)
                    planningCalendarEventTaken = planningCalendarEventMain;
                else if ((_end <= planningCalendarEventMain.Definition.Start))
                    planningCalendarEventTaken = planningCalendarEvent;
                else if (planningCalendarEventMain.Definition.Start != planningCalendarEvent.Definition.Start)
                {
                    if ((planningCalendarEventMain.Definition.Start < planningCalendarEvent.Definition.End)
                        || (planningCalendarEvent.Definition.Start < planningCalendarEventMain.Definition.End))
                    {
                        if (_d1 < planningCalendarEventMain.Definition.Start
                            || _d1 < planningCalendarEvent.Definition.Start)
                        {
                            if ((planningCalendarEvent.Definition.Start >= planningCalendarEventMain.Definition.Start)
                                && (planningCalendarEvent.Definition.Start <= planningCalendarEventMain.Definition.End)
                                || (planningCalendarEventMain.Definition.Start >= planningCalendarEvent.Definition.Start)
                                && (planningCalendarEventMain.Definition.Start <= planningCalendarEvent.Definition.End))
                            {
                                // The main event starts later, so the head piece ends at the main
                                // event's start and belongs to the accumulated event.
                                if ((_d1 < planningCalendarEventMain.Definition.Start)
                                    && (planningCalendarEventMain.Definition.Start > _start))
                                {
                                    _end = planningCalendarEventMain.Definition.Start;
                                    planningCalendarEventTaken = planningCalendarEvent;
                                    subtractHourAndChangeIndex = true;
                                }

                                // The accumulated event starts later, so the head piece ends at
                                // its start and belongs to the main event.
                                if ((_d1 < planningCalendarEvent.Definition.Start)
                                    && (planningCalendarEvent.Definition.Start > _start))
                                {
                                    _end = planningCalendarEvent.Definition.Start;
                                    planningCalendarEventTaken = planningCalendarEventMain;
                                    subtractHourAndChangeIndex = true;
                                }
                            }
                        }
                    }
                }

                // The winner is cloned and set to [_start, _end]. Only an empty-string ParentLayer
                // is replaced by layerName, so accumulated pieces keep the layer they came from.
                PlanningCalendarEvent _newEvent = planningCalendarEventTaken.Clone();
                _newEvent.Definition.Start = _start;
                _newEvent.Definition.End = _end;
                if (_newEvent.Definition.ParentLayer == "")
                    _newEvent.Definition.ParentLayer = layerName;

                // Pieces are appended in order, and the key is the current count, so the output
                // stays index-keyed from 0.
                result.Add(result.Count, _newEvent);

                // The main index is kept for the next pass when a head piece was cut off or when
                // the main event outlasts the accumulated one; the decrement cancels the increment
                // at the end of the loop body.
                if (subtractHourAndChangeIndex || (planningCalendarEventMain.Definition.End > planningCalendarEvent.Definition.End))
                    iMain--;

                // The accumulated index moves on only when that event ended exactly at _end, which
                // means it is fully consumed.
                if (planningCalendarEvent.Definition.End == _end)
                    i++;

                iMain++;
            }

            // Main events left after the accumulated list ran out are tagged with layerName and
            // appended with the same copy-or-cut rule.
            while (iMain < eventsMain.Length)
            {
                if (result.Count == 0 || eventsMain[iMain].Definition.Start >= result[result.Count - 1].Definition.End)
                {
                    PlanningCalendarEvent item = eventsMain[iMain].Clone();
                    item.Definition.ParentLayer = layerName;
                    result.Add(result.Count, item);
                }
                else if (eventsMain[iMain].Definition.Start < result[result.Count - 1].Definition.End
                    && eventsMain[iMain].Definition.End > result[result.Count - 1].Definition.End)
                {
                    PlanningCalendarEvent trimmed = eventsMain[iMain].Clone();
                    trimmed.Definition.ParentLayer = layerName;
                    trimmed.Definition.Start = result[result.Count - 1].Definition.End;
                    result.Add(result.Count, trimmed);
                }

                iMain++;
            }

            // Accumulated events left after the main list ran out follow with the same rule and
            // keep their own ParentLayer.
            while (i < events.Count)
            {
                if (result.Count == 0 || events[i].Definition.Start >= result[result.Count - 1].Definition.End)
                {
                    result.Add(result.Count, events[i].Clone());
                }
                else if (events[i].Definition.Start < result[result.Count - 1].Definition.End
                    && events[i].Definition.End > result[result.Count - 1].Definition.End)
                {
                    PlanningCalendarEvent trimmed = events[i].Clone();
                    trimmed.Definition.Start = result[result.Count - 1].Definition.End;
                    result.Add(result.Count, trimmed);
                }

                i++;
            }

            return result;
        }

        /// <summary>
        /// Plain merge of layer layerName's events (eventsMain) into the accumulated events, both
        /// sorted by Start, returning a new index-keyed dictionary. Main events are placed whole in
        /// most branches, and accumulated events fill the time around them; the copy-or-cut rule
        /// against the last output's End keeps pieces from overlapping. Unlike the binary merge,
        /// the outer loop runs until every main event is handled, and accumulated events left after
        /// that are appended by the tail loop.
        /// </summary>
        public Dictionary<int, PlanningCalendarEvent> MergeEventsToSum(PlanningCalendarEvent[] eventsMain, Dictionary<int, PlanningCalendarEvent> events, string layerName)
        {
            Dictionary<int, PlanningCalendarEvent> result = new Dictionary<int, PlanningCalendarEvent>();

            int iMain = 0;
            int i = 0;
            while (iMain < eventsMain.Length)
            {
                // Accumulated events that end before this main event starts are passed through
                // with the copy-or-cut rule, as in the binary merge.
                while (i < events.Count && events[i].Definition.End < eventsMain[iMain].Definition.Start)
                {
                    if (result.Count == 0 || events[i].Definition.Start >= result[result.Count - 1].Definition.End)
                    {
                        result.Add(result.Count, events[i].Clone());
                    }
                    else if (events[i].Definition.Start < result[result.Count - 1].Definition.End
                        && events[i].Definition.End > result[result.Count - 1].Definition.End)
                    {
                        PlanningCalendarEvent trimmed = events[i].Clone();
                        trimmed.Definition.Start = result[result.Count - 1].Definition.End;
                        result.Add(result.Count, trimmed);
                    }
                    i++;
                }

                // The main event goes in whole when no accumulated event is left, when the next
                // one starts at or after this main event's end, or when it lies wholly inside the
                // main event. In the last case the accumulated index is not advanced; on a later
                // pass that event ends inside the output and is dropped.
                if (i >= events.Count || events[i].Definition.Start >= eventsMain[iMain].Definition.End
                        || (events[i].Definition.Start >= eventsMain[iMain].Definition.Start && events[i].Definition.End <= eventsMain[iMain].Definition.End))
                {
                    PlanningCalendarEvent item = eventsMain[iMain].Clone();
                    item.Definition.ParentLayer = layerName;
                    result.Add(result.Count, item);
                }
                else
                {
                    // Set when the spanning loop below has already advanced iMain, so that the
                    // outer increment does not skip the first main event that loop did not cover.
                    bool subtractHour = false;
                    // The accumulated event spans the main one. For each consecutive main event it
                    // covers, the part of the accumulated event before that main event is added,
                    // then the main event itself. beforeStart then moves to that main event's end.
                    if (events[i].Definition.Start <= eventsMain[iMain].Definition.Start
                        && events[i].Definition.End >= eventsMain[iMain].Definition.End)
                    {
                        DateTime beforeStart = events[i].Definition.Start;

                        while (iMain < eventsMain.Length && (events[i].Definition.Start <= eventsMain[iMain].Definition.Start
                            && events[i].Definition.End >= eventsMain[iMain].Definition.End))
                        {
                            PlanningCalendarEvent before = events[i].Clone();
                            before.Definition.Start = beforeStart;
                            before.Definition.End = eventsMain[iMain].Definition.Start;

                            if (result.Count > 0 && before.Definition.Start < result[result.Count - 1].Definition.End)
                                before.Definition.Start = result[result.Count - 1].Definition.End;

                            result.Add(result.Count, before);

                            PlanningCalendarEvent mainPiece = eventsMain[iMain].Clone();
                            mainPiece.Definition.ParentLayer = layerName;
                            result.Add(result.Count, mainPiece);

                            beforeStart = mainPiece.Definition.End;
                            iMain++;
                        }

                        subtractHour = true;
                    }

                    // The accumulated event starts at or before this main event and ends inside
                    // it. Its part before the main start is added if it is still non-empty after
                    // being pushed to the last output's End, then the main event is added whole.
                    // The accumulated event is consumed, and subtractHour is cleared so the outer
                    // increment moves past the main event just added.
                    if (iMain < eventsMain.Length && events[i].Definition.End >= eventsMain[iMain].Definition.Start
                        && events[i].Definition.Start <= eventsMain[iMain].Definition.Start)
                    {
                        PlanningCalendarEvent before = events[i].Clone();
                        before.Definition.End = eventsMain[iMain].Definition.Start;

                        if (result.Count > 0 && before.Definition.Start < result[result.Count - 1].Definition.End)
                            before.Definition.Start = result[result.Count - 1].Definition.End;

                        if (before.Definition.Start < before.Definition.End)
                            result.Add(result.Count, before);

                        PlanningCalendarEvent mainPiece = eventsMain[iMain].Clone();
                        mainPiece.Definition.ParentLayer = layerName;
                        result.Add(result.Count, mainPiece);

                        i++;
                        subtractHour = false;
                    }
                    else if (iMain < eventsMain.Length && eventsMain[iMain].Definition.Start < events[i].Definition.Start
                        && eventsMain[iMain].Definition.End > events[i].Definition.Start && eventsMain[iMain].Definition.Start < events[i].Definition.End)
                    {
                        PlanningCalendarEvent mainPiece = eventsMain[iMain].Clone();
                        mainPiece.Definition.End = events[i].Definition.Start;

                        result.Add(result.Count, mainPiece);
                    }
                    else if (result.Count > 0 && result[result.Count - 1].Definition.End < events[i].Definition.End)
                    {
                        PlanningCalendarEvent after = events[i].Clone();
                        after.Definition.Start = result[result.Count - 1].Definition.End;

                        if (iMain + 1 < eventsMain.Length && eventsMain[iMain + 1].Definition.Start < after.Definition.End)
                            after.Definition.End = eventsMain[iMain + 1].Definition.Start;

                        result.Add(result.Count, after);
                    }

                    // Cancels the outer increment so that the first main event the spanning loop
                    // did not cover is handled on the next pass.
                    if (subtractHour)
                        iMain--;
                }

                iMain++;
            }

            // Accumulated events left after every main event has been handled are appended with
            // the copy-or-cut rule.
            while (i < events.Count)
            {
                if (result.Count == 0 || events[i].Definition.Start >= result[result.Count - 1].Definition.End)
                {
                    result.Add(result.Count, events[i].Clone());
                }
                else if (events[i].Definition.Start < result[result.Count - 1].Definition.End
                    && events[i].Definition.End > result[result.Count - 1].Definition.End)
                {
                    PlanningCalendarEvent trimmed = events[i].Clone();
                    trimmed.Definition.Start = result[result.Count - 1].Definition.End;
                    result.Add(result.Count, trimmed);
                }
                i++;
            }

            return result;
        }

        /// <summary>
        /// Applies the changes with no principal, so every named layer counts as editable and no
        /// editor name or time is stamped on created or updated events; sendMail is passed as
        /// false.
        /// </summary>
        public PlanningCalendarEvents CreateNewValueByApplyingChangesAndGetResult(PlanningCalendarSetActionWrapperValue changes, out PlanningCalendarApplyChangesResult result)
        {
            return CreateNewValueByApplyingChangesAndGetResult(changes, out result, null, false);
        }

        /// <summary>
        /// Builds a value holding only the named layers, each a clone whose events are those
        /// EventLayer.GetLayerEventsFromTo returns for the range, sorted by Start. Names missing
        /// from Layers are skipped, and a name given twice makes Add throw ArgumentException.
        /// DefaultValue, the email, the blacklist and the top-level events stay at their defaults.
        /// </summary>
        public PlanningCalendarEvents GetLayersEventsFromTo(string[] layersNames, DateTime from, DateTime to)
        {
            Dictionary<string, EventLayer> newLayers = new Dictionary<string, EventLayer>(layersNames.Length);
            foreach (string layer in layersNames)
            {
                EventLayer actualLayer;
                if (this.Layers.TryGetValue(layer, out actualLayer))
                {
                    EventLayer newActualLayer = actualLayer.Clone();
                    Dictionary<int, PlanningCalendarEvent> newActualEvents = actualLayer.GetLayerEventsFromTo(from, to);
                    newActualLayer.Events_MustBeSortedByStart = newActualEvents.Values.OrderBy(ii => ii.Definition.Start).ToArray();
                    newLayers.Add(layer, newActualLayer);
                }
            }

            return new PlanningCalendarEvents() { Layers = newLayers };
        }

        /// <summary>
        /// Returns a Clone with only the email replaced; the principal is not read.
        /// </summary>
        public PlanningCalendarEvents SetEmailForNotifications(string emailForNotifications, PrincipalBase principal)
        {
            PlanningCalendarEvents newValue = Clone();
            newValue.EmailForNotifications = emailForNotifications;
            return newValue;
        }

        /// <summary>
        /// Returns a copy in which layer layerName keeps only the events not wholly inside [from,
        /// to]. Example: with 08:00–12:00, an event 09:00–11:00 is removed while 07:00–09:00 and
        /// 11:00–13:00 stay. When a principal is given and the layer's UserCanEditateLayer refuses
        /// it, every event is kept. The copy's sum layer is then rebuilt.
        /// </summary>
        public PlanningCalendarEvents DeleteEventsFromLayer(string layerName, DateTime from, DateTime to, PrincipalBase principal)
        {
            PlanningCalendarEvents newValue = Clone();
            // An unknown layer name throws KeyNotFoundException.
            EventLayer actualLayer = this.Layers[layerName];
            Dictionary<int, PlanningCalendarEvent> eventsInLayer = new Dictionary<int, PlanningCalendarEvent>();

            bool editptermitted = true;

            if (principal != null && !this.Layers[actualLayer.Name].UserCanEditateLayer(principal))
                editptermitted = false;

            PlanningCalendarEvent[] events_MustBeSortedByStart = this.Layers[actualLayer.Name].Events_MustBeSortedByStart;

            if (events_MustBeSortedByStart != null)
            {
                foreach (PlanningCalendarEvent item in events_MustBeSortedByStart)
                {
                    // An event is kept when editing is refused, when it starts before from, or
                    // when it ends after to.
                    if (!editptermitted || item.Definition.Start < from || item.Definition.End > to)
                        eventsInLayer.Add(eventsInLayer.Count, item);
                }
            }

            EventLayer newLayer = this.Layers[actualLayer.Name].Clone();
            newLayer.Events_MustBeSortedByStart = eventsInLayer.Values.OrderBy(ii => ii.Definition.Start).ToArray();
            // Clone gave the copy its own dictionary, so replacing this entry leaves this value's
            // Layers unchanged.
            newValue.Layers[actualLayer.Name] = newLayer;
            // Sum layers are cloned too, so rebuilding the sum leaves this value's sum layer as it is.
            foreach (string layerKey in newValue.Layers.Keys.ToArray())
            {
                if (newValue.Layers[layerKey].IsSumLayer())
                    newValue.Layers[layerKey] = newValue.Layers[layerKey].Clone();
            }
            newValue.MergeLayersToSum();

            return newValue;
        }

        /// <summary>
        /// Walks the same changes as the apply method without modifying anything. It collects the
        /// overall UTC range touched, the distinct dd.MM.yyyy day strings involved and the change
        /// list used for the mail text. Layers the principal may not edit are skipped. start and
        /// end keep their DateTimeHelper.UtcMax and UtcMin starting values when no change is
        /// counted.
        /// </summary>
        public void GetStartEndChanges(PlanningCalendarSetActionWrapperValue changes, out DateTime start, out DateTime end, out List<string> changedDays, out List<PlanningEventChange> changedEvents, PrincipalBase principal)
        {
            DateTime minDate = DateTimeHelper.UtcMax;
            DateTime maxDate = DateTimeHelper.UtcMin;
            changedDays = new List<string>();
            changedEvents = new List<PlanningEventChange>();

            for (int i = 0; i < changes.Layers.Length; i++)
            {
                PlanningCalendarLayer actualLayer = changes.Layers[i];

                bool editptermitted = true;
                Dictionary<int, PlanningCalendarEvent> eventsInLayer = new Dictionary<int, PlanningCalendarEvent>();

                // An unknown layer name throws KeyNotFoundException here or on the next lookup.
                if (principal != null && !this.Layers[actualLayer.Name].UserCanEditateLayer(principal))
                    editptermitted = false;

                PlanningCalendarEvent[] events_MustBeSortedByStart = this.Layers[actualLayer.Name].Events_MustBeSortedByStart;

                if (events_MustBeSortedByStart != null)
                {
                    foreach (PlanningCalendarEvent item in events_MustBeSortedByStart)
                    {
                        // Stored events are indexed by Id; with duplicate ids the later event in
                        // the array is the one kept.
                        eventsInLayer[item.Definition.Id] = item;
                    }
                }

                if (actualLayer.Changes != null && editptermitted)
                {
                    for (int j = 0; j < actualLayer.Changes.Length; j++)
                    {
                        PlanningCalendarEventChange change = actualLayer.Changes[j];

                        DateTime minDateInLayer = DateTimeHelper.UtcMin;
                        DateTime maxDateInLayer = DateTimeHelper.UtcMin;

                        // Creates and updates are recorded with the submitted definition. Deletes
                        // are recorded below with the stored definition, so the mail can show the
                        // deleted event's comment.
                        if (change.Command != PlanningEventCommand.Delete)
                        {
                            changedEvents.Add(new PlanningEventChange(change.Definition, change.Command));
                        }

                        if (change.Command == PlanningEventCommand.Create)
                        {
                            // SpecifyKind only relabels the Kind as UTC; the clock value stays as
                            // submitted.
                            minDateInLayer = DateTime.SpecifyKind(change.Definition.Start, DateTimeKind.Utc);
                            maxDateInLayer = DateTime.SpecifyKind(change.Definition.End, DateTimeKind.Utc);
                        }
                        else
                        {
                            PlanningCalendarEvent planCalEvent;

                            // A delete of an unknown id changes nothing, as in the apply below.
                            if (!eventsInLayer.TryGetValue((int)change.Definition.Id, out planCalEvent) && change.Command == PlanningEventCommand.Delete)
                                continue;
                            if (change.Command == PlanningEventCommand.Delete)
                            {
                                changedEvents.Add(new PlanningEventChange(planCalEvent.Definition, change.Command));
                                minDateInLayer = DateTime.SpecifyKind(planCalEvent.Definition.Start, DateTimeKind.Utc);
                                maxDateInLayer = DateTime.SpecifyKind(planCalEvent.Definition.End, DateTimeKind.Utc);
                            }

                            // An update of an unknown id is still counted here, using the
                            // submitted times.
                            if (change.Command == PlanningEventCommand.Update)
                            {
                                minDateInLayer = DateTime.SpecifyKind(change.Definition.Start, DateTimeKind.Utc);
                                maxDateInLayer = DateTime.SpecifyKind(change.Definition.End, DateTimeKind.Utc);
                            }
                        }

                        // Runs at least once and stops at the end's day, or at once if the end is
                        // earlier. Example: 22:00 on one day to 01:00 two days later adds three day
                        // strings.
                        int ii = 0;
                        DateTime dd;
                        do
                        {
                            if (changedDays.IndexOf(minDateInLayer.AddDays(ii).ToString("dd.MM.yyyy")) == -1)
                                changedDays.Add(minDateInLayer.AddDays(ii).ToString("dd.MM.yyyy"));

                            dd = minDateInLayer.AddDays(ii++);
                        } while (dd.Date < maxDateInLayer.Date);

                        // The overall range widens with each change; SpecifyKind marks the stored
                        // bound as UTC without shifting it.
                        if (minDate > minDateInLayer)
                            minDate = DateTime.SpecifyKind(minDateInLayer, DateTimeKind.Utc);
                        if (maxDate < maxDateInLayer)
                            maxDate = DateTime.SpecifyKind(maxDateInLayer, DateTimeKind.Utc);
                    }
                }
            }

            start = minDate;
            end = maxDate;
        }

        /// <summary>
        /// Adds a new event when it collides with no other event in the layer. The result item
        /// reports the submitted Id, but the stored event gets maxId, which is then incremented, so
        /// new ids in one batch stay distinct and above every id seen so far. On a collision the
        /// layer is unchanged and the status is Collision.
        /// </summary>
        private static void CreateEvent(Dictionary<int, PlanningCalendarEvent> events, List<PlanningCalendarApplyChangesResultItem> resultItems, PlanningCalendarEventDefinition change, int revision, ref int maxId, PrincipalBase principal)
        {
            PlanningCalendarApplyChangesResultItem resultItem = new PlanningCalendarApplyChangesResultItem { EventId = change.Id, Command = PlanningEventCommand.Create, Status = PlanningCalendarApplyStatus.Failed };
            if (!EventColission(change, events, true))
            {
                change.Id = maxId++;
                PlanningCalendarEvent eventDefinition = new PlanningCalendarEvent { Revision = revision, Definition = change };
                // Stamps the principal's ToString() and the current local time as the last edit.
                if (principal != null)
                {
                    eventDefinition.Definition.LastEditedBy = principal.ToString();
                    eventDefinition.Definition.LastEdited = DateTime.Now;
                }
                events[change.Id] = eventDefinition;
                resultItem.Status = PlanningCalendarApplyStatus.Success;
            }
            else
                resultItem.Status = PlanningCalendarApplyStatus.Collision;
            resultItems.Add(resultItem);
        }

        /// <summary>
        /// Replaces the stored definition of an existing id with the submitted one and sets the
        /// batch revision. The collision check skips events with that id, so moving an event over
        /// its own old span is allowed. An unknown id reports InvalidId, and a collision leaves the
        /// stored event unchanged.
        /// </summary>
        private static void UpdateEvent(Dictionary<int, PlanningCalendarEvent> events, List<PlanningCalendarApplyChangesResultItem> resultItems, PlanningCalendarEventDefinition change, int revision, PrincipalBase principal)
        {
            PlanningCalendarApplyChangesResultItem resultItem = new PlanningCalendarApplyChangesResultItem { EventId = change.Id, Command = PlanningEventCommand.Update, Status = PlanningCalendarApplyStatus.Failed };
            PlanningCalendarEvent actualEventDefinition;
            if (events.TryGetValue(change.Id, out actualEventDefinition))
            {
                if (!EventColission(change, events, true))
                {
                    PlanningCalendarEvent eventDefinition = actualEventDefinition;
                    eventDefinition.Revision = revision;
                    eventDefinition.Definition = change;
                    // Stamps the principal's ToString() and the current UTC time as the last edit.
                    if (principal != null)
                    {
                        eventDefinition.Definition.LastEditedBy = principal.ToString();
                        eventDefinition.Definition.LastEdited = DateTime.UtcNow;
                    }
                    events[change.Id] = eventDefinition;
                    resultItem.Status = PlanningCalendarApplyStatus.Success;
                }
                else
                    resultItem.Status = PlanningCalendarApplyStatus.Collision;
            }
            else
                resultItem.Status = PlanningCalendarApplyStatus.InvalidId;
            resultItems.Add(resultItem);
        }

        /// <summary>
        /// Returns true when the new span overlaps any other event: its start lies strictly inside,
        /// its end lies strictly inside, or it covers the other span. Events that only touch do not
        /// collide. Example: against 08:00–10:00, 10:00–12:00 passes, 09:00–11:00 collides (start
        /// inside) and 07:00–10:00 collides (covers).
        /// </summary>
        private static bool EventColission(PlanningCalendarEventDefinition newDefinition, Dictionary<int, PlanningCalendarEvent> events, bool excludeNewDefId)
        {
            foreach (PlanningCalendarEvent item in events.Values)
            {
                if (!excludeNewDefId || newDefinition.Id != item.Definition.Id)
                {
                    PlanningCalendarEventDefinition eventDefinition = item.Definition;
                    if (newDefinition.Start > eventDefinition.Start && newDefinition.Start < eventDefinition.End)
                        return true;
                    if (newDefinition.End > eventDefinition.Start && newDefinition.End < eventDefinition.End)
                        return true;
                    if (newDefinition.Start <= eventDefinition.Start && newDefinition.End >= eventDefinition.End)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new value from clones of every layer. For each layer named in changes, it
        /// rebuilds that layer's events, running all deletes first and then creates and updates in
        /// submitted order, and records each outcome in result. Finally it copies the remaining
        /// fields and rebuilds the sum layer. sendMail is not read here.
        /// </summary>
        public PlanningCalendarEvents CreateNewValueByApplyingChangesAndGetResult(PlanningCalendarSetActionWrapperValue changes, out PlanningCalendarApplyChangesResult result, PrincipalBase principal, bool sendMail)
        {
            PlanningCalendarEvents newValue;

            newValue = new PlanningCalendarEvents();
            newValue.Layers = new Dictionary<string, EventLayer>();

            foreach (KeyValuePair<string, EventLayer> layerVar in this.Layers)
            {
                newValue.Layers.Add(layerVar.Value.Name, layerVar.Value.Clone());
            }

            // Both counters carry over from one changed layer to the next, so a later layer's
            // revision and new ids are also above those of earlier changed layers.
            int maxRevision = 0;
            int maxId = 0;
            PlanningCalendarEvent[] events_MustBeSortedByStart = this.Events_MustBeSortedByStart;
            List<PlanningCalendarApplyChangesResultItem> resultItems = new List<PlanningCalendarApplyChangesResultItem>();

            for (int i = 0; i < changes.Layers.Length; i++)
            {
                Dictionary<int, PlanningCalendarEvent> eventsInLayer = new Dictionary<int, PlanningCalendarEvent>();
                PlanningCalendarLayer actualLayer = changes.Layers[i];

                bool editptermitted = true;

                // A refused principal still gets the layer copied, but its changes are skipped
                // without result items.
                if (principal != null && !this.Layers[actualLayer.Name].UserCanEditateLayer(principal))
                    editptermitted = false;

                events_MustBeSortedByStart = this.Layers[actualLayer.Name].Events_MustBeSortedByStart;

                if (events_MustBeSortedByStart != null)
                {
                    foreach (PlanningCalendarEvent item in events_MustBeSortedByStart)
                    {
                        if (maxRevision < item.Revision)
                            maxRevision = item.Revision;
                        if (maxId < item.Definition.Id)
                            maxId = item.Definition.Id;
                        eventsInLayer[item.Definition.Id] = item;
                    }
                }

                // One above the highest found: created and updated events in this layer get this
                // revision, and new ids start here.
                maxRevision++;
                maxId++;

                // Ids deleted in the first pass. The second pass skips every change with such an
                // id, so a create or update sharing a deleted id in the same batch is dropped
                // without a result item.
                Dictionary<int, bool> deletedIds = new Dictionary<int, bool>();

                if (actualLayer.Changes != null && editptermitted)
                {
                    for (int j = 0; j < actualLayer.Changes.Length; j++)
                    {
                        PlanningCalendarEventChange change = actualLayer.Changes[j];
                        // A delete of an id not in the layer is not handled here and falls to the
                        // default branch below, which records nothing.
                        if (change.Command == PlanningEventCommand.Delete && eventsInLayer.ContainsKey((int)change.Definition.Id))
                        {
                            eventsInLayer.Remove((int)change.Definition.Id);
                            deletedIds[change.Definition.Id] = true;
                            resultItems.Add(new PlanningCalendarApplyChangesResultItem { EventId = change.Definition.Id, Command = change.Command, Status = PlanningCalendarApplyStatus.Success });
                            continue;
                        };
                    }

                    for (int j = 0; j < actualLayer.Changes.Length; j++)
                    {
                        PlanningCalendarEventChange change = actualLayer.Changes[j];
                        if (deletedIds.ContainsKey((int)change.Definition.Id))
                            continue;

                        PlanningCalendarEventDefinition eventDefintion = change.Definition;

                        // A definition that fails IsValid is reported as InvalidData and not
                        // applied.
                        if (!eventDefintion.IsValid)
                        {
                            resultItems.Add(new PlanningCalendarApplyChangesResultItem { EventId = change.Definition.Id, Command = change.Command, Status = PlanningCalendarApplyStatus.InvalidData });
                            continue;
                        }

                        switch (change.Command)
                        {
                            case PlanningEventCommand.Create:
                                CreateEvent(eventsInLayer, resultItems, change.Definition, maxRevision, ref maxId, principal);
                                continue;
                            case PlanningEventCommand.Update:
                                UpdateEvent(eventsInLayer, resultItems, change.Definition, maxRevision, principal);
                                continue;
                            default:
                                continue;
                        };
                    }
                }

                // The changed layer is rebuilt from a fresh clone of this value's layer with the
                // new events sorted by Start, replacing the clone made at the start.
                EventLayer newLayer = this.Layers[actualLayer.Name].Clone();
                newLayer.Events_MustBeSortedByStart = eventsInLayer.Values.OrderBy(ii => ii.Definition.Start).ToArray();
                newValue.Layers[actualLayer.Name] = newLayer;
            }

            result = new PlanningCalendarApplyChangesResult { Result = resultItems.ToArray() };

            newValue.DefaultValue = this.DefaultValue;
            newValue.EmailForNotifications = this.EmailForNotifications;
            // The blacklist and top-level event arrays are shared with this value, not copied.
            newValue.UserBlacklistNotifications = this.UserBlacklistNotifications;
            newValue.Events_MustBeSortedByStart = this.Events_MustBeSortedByStart;
            // The merge runs on the new value's cloned layers, so it finds and fills the new
            // value's own sum layer.
            newValue.MergeLayersToSum();
            
            
            return newValue;

        }

        /// <summary>
        /// Returns false as soon as any blacklist entry's IsPermitted accepts the principal, and
        /// true otherwise, including for an empty list. The list must not be null, since a foreach
        /// over null throws NullReferenceException.
        /// </summary>
        public bool UserCanSentNotification(PrincipalBase principal)
        {
            foreach (PermissionOwner blackListItem in this.UserBlacklistNotifications)
            {
                if (blackListItem.IsPermitted(principal))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Samples each layer hour by hour, in Order, from the midnight before start to the
        /// midnight after end: first newValue's layers, then this value's after rebuilding its sum
        /// layer. Each sample holds the setup item's int value, label and color, and hours before
        /// an event are padded with value -1. Returns an empty string when changedEvents is empty,
        /// and otherwise the HTML from PremareMessageBody.
        /// </summary>
        public string GetEmailBodyWithChanges(DateTime start, DateTime end, PlanningCalendarEvents newValue, PrincipalBase principal, List<string> changedDays, DataPoint parentDataPoint, List<PlanningEventChange> changedEvents)
        {
            List<List<mailHourState>> sums = new List<List<mailHourState>>();
            List<List<mailHourState>> newSums = new List<List<mailHourState>>();

            // Rounds start down to midnight by removing the ticks past the day boundary, with no
            // time-zone conversion. Example: 14:30 becomes 00:00 of the same day.
            long remainder = start.Ticks % TimeSpan.FromDays(1).Ticks;
            DateTime minRozsah = start.AddTicks(-(remainder));

            // Rounds end up to the next midnight unless it already falls on one. Example: 14:30
            // becomes 00:00 of the next day, while exactly 00:00 stays.
            remainder = end.Ticks % TimeSpan.FromDays(1).Ticks;
            DateTime maxRozsah = (remainder == 0) ? end : end.AddTicks(TimeSpan.FromDays(1).Ticks - remainder);

            var layersArray = newValue.Layers.OrderBy(item => item.Value.Order).ToArray();

            int indexOfLayer = 0;
            foreach (KeyValuePair<string, EventLayer> layerVar in layersArray)
            {
                sums.Add(new List<mailHourState>());

                PlanningCalendarEvent[] events_MustBeSortedByStart = layerVar.Value.Events_MustBeSortedByStart;

                // Every layer in newValue must have a non-null event array.
                for (int i = 0; i < events_MustBeSortedByStart.Length; i++)
                {

                    PlanningCalendarEvent planningCalendarEvent = events_MustBeSortedByStart[i];

                    // Events are sorted by Start, so once one starts past the range none of the
                    // rest can fall inside it.
                    if (planningCalendarEvent.Definition.Start > maxRozsah)
                        break;

                    // Pads the hours between the last sample and this event's local start with -1.
                    // Sample k always stands for minRozsah plus k hours, because its time is
                    // computed from the list's count when it is added.
                    while (minRozsah < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(planningCalendarEvent.Definition.End)
                        && minRozsah.AddHours(sums[indexOfLayer].Count) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(planningCalendarEvent.Definition.Start))
                    {
                        // Padding stops at the end of the range.
                        if (minRozsah.AddHours(sums[indexOfLayer].Count) >= maxRozsah)
                            break;

                        sums[indexOfLayer].Add(new mailHourState(minRozsah.AddHours(sums[indexOfLayer].Count), -1, "-", new Color()));
                    }

                    // Each hour slot that begins before the event's local End gets this event's
                    // value. Example: an event ending at 10:30 also fills the 10:00 slot.
                    while ((minRozsah.AddHours(sums[indexOfLayer].Count) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(planningCalendarEvent.Definition.End))
                        && (minRozsah.AddHours(sums[indexOfLayer].Count) < maxRozsah))
                    {
                        double intValue = 0;
                        string title = "";
                        Color color = new Color();

                        // Sum-layer events take their value, label and color from the layer named
                        // by their ParentLayer, looked up in this value's Layers rather than
                        // newValue's.
                        if (layerVar.Value.IsSumLayer())
                        {
                            intValue = (double)Layers[planningCalendarEvent.Definition.ParentLayer].GetItemIntValue(planningCalendarEvent.Definition);
                            title = Layers[planningCalendarEvent.Definition.ParentLayer].GetItemLabel(planningCalendarEvent.Definition);
                            color = Layers[planningCalendarEvent.Definition.ParentLayer].GetItemColor(planningCalendarEvent.Definition);
                        }
                        else
                        {
                            intValue = (double)layerVar.Value.GetItemIntValue(planningCalendarEvent.Definition);
                            title = layerVar.Value.GetItemLabel(planningCalendarEvent.Definition);
                            color = layerVar.Value.GetItemColor(planningCalendarEvent.Definition);
                        }

                        sums[indexOfLayer].Add(new mailHourState(minRozsah.AddHours(sums[indexOfLayer].Count), intValue, title, color));
                    }
                }

                indexOfLayer++;
            }

            // Rebuilds this value's sum layer from its own layers before sampling them for the old
            // state.
            MergeLayersToSum();
            layersArray = Layers.OrderBy(item => item.Value.Order).ToArray();

            indexOfLayer = 0;
            foreach (KeyValuePair<string, EventLayer> layerVar in layersArray)
            {
                newSums.Add(new List<mailHourState>());

                PlanningCalendarEvent[] events_MustBeSortedByStart = layerVar.Value.Events_MustBeSortedByStart;

                for (int i = 0; i < events_MustBeSortedByStart.Length; i++)
                {

                    PlanningCalendarEvent planningCalendarEvent = events_MustBeSortedByStart[i];

                    if (planningCalendarEvent.Definition.Start > maxRozsah)
                        break;

                    while (minRozsah < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(planningCalendarEvent.Definition.End)
                        && minRozsah.AddHours(newSums[indexOfLayer].Count) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(planningCalendarEvent.Definition.Start))
                    {
                        if (minRozsah.AddHours(newSums[indexOfLayer].Count) >= maxRozsah)
                            break;

                        newSums[indexOfLayer].Add(new mailHourState(minRozsah.AddHours(newSums[indexOfLayer].Count), -1, "", new Color()));
                    }

                    while ((minRozsah.AddHours(newSums[indexOfLayer].Count) < parentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(planningCalendarEvent.Definition.End))
                        && (minRozsah.AddHours(newSums[indexOfLayer].Count) < maxRozsah))
                    {
                        double intValue = 0;
                        string title = "";
                        Color color = new Color();

                        if (layerVar.Value.IsSumLayer())
                        {
                            intValue = (double)Layers[planningCalendarEvent.Definition.ParentLayer].GetItemIntValue(planningCalendarEvent.Definition);
                            title = Layers[planningCalendarEvent.Definition.ParentLayer].GetItemLabel(planningCalendarEvent.Definition);
                            color = Layers[planningCalendarEvent.Definition.ParentLayer].GetItemColor(planningCalendarEvent.Definition);
                        }
                        else
                        {
                            intValue = (double)layerVar.Value.GetItemIntValue(planningCalendarEvent.Definition);
                            title = layerVar.Value.GetItemLabel(planningCalendarEvent.Definition);
                            color = layerVar.Value.GetItemColor(planningCalendarEvent.Definition);
                        }

                        newSums[indexOfLayer].Add(new mailHourState(minRozsah.AddHours(newSums[indexOfLayer].Count), intValue, title, color));
                    }


                }

                indexOfLayer++;
            }


            // sums, sampled from newValue, is passed as the new state and newSums, sampled from
            // this value, as the old state.
            if (changedEvents.Count > 0)
                return PremareMessageBody(sums, newSums, principal, changedDays, parentDataPoint, changedEvents);
            else
                return "";
        }

        /// <summary>
        /// Builds the HTML body: a heading with the data point name, the principal and the current
        /// local time, then a paragraph for each changed event with a non-empty comment, then a
        /// table and a legend for the highlight color. The first layer's list adds, for each full
        /// day of 24 samples, a date row, an hour row and its own row; each later layer adds one
        /// row per 24 samples after those. Cells show the new label and are highlighted when it
        /// differs from the old one.
        /// </summary>
        private string PremareMessageBody(List<List<mailHourState>> newSums, List<List<mailHourState>> oldSums, PrincipalBase principal, List<string> changedDays, DataPoint parentDataPoint, List<PlanningEventChange> changedEvents)
        {
            string messageBody = "";

            string mailValues = "";
            string valuesRows = "";

            messageBody += "<p><strong>Změna v plánovacím kalendáři - " + WebUtility.HtmlEncode(parentDataPoint.Name) + "</strong></p><br />";
            // DateTime.Now is formatted with the current culture's default pattern; the data point
            // name and principal text are HTML-encoded.
            messageBody += "<p>Uživatel <strong>" + WebUtility.HtmlEncode(principal.ToString()) + "</strong> v čase <strong>" + DateTime.Now.ToString() + "</strong> změnil nastavení plánovacího kalendáře takto: </p><br />";

            EventLayer actualSumLayer = GetSumLayer();

            // Maps the sum layer's setup items by Index; it is used only for layers with no
            // samples, to label their old hours.
            Dictionary<double, PlanninCalendarSetupItem> setupItemsByValue = new Dictionary<double, PlanninCalendarSetupItem>();

            foreach (PlanninCalendarSetupItem item in actualSumLayer.Items)
            {
                setupItemsByValue[item.Index] = item;
            }

            string changedEventsString = "";

            foreach (PlanningEventChange changedEvent in changedEvents)
            {
                // Changes whose Comment is an empty string are left out of the list.
                if (changedEvent.Definition.Comment != "")
                {
                    changedEventsString += "<p>";
                    if (changedEvent.Command == PlanningEventCommand.Create)
                        changedEventsString += "Vytvořena událost: ";
                    else if (changedEvent.Command == PlanningEventCommand.Delete)
                        changedEventsString += "Smazána událost: ";
                    else if (changedEvent.Command == PlanningEventCommand.Update)
                        changedEventsString += "Upravena událost: ";
                    changedEventsString += "<strong>" + WebUtility.HtmlEncode(changedEvent.Definition.Comment) + "</strong>";
                    changedEventsString += "</p>";
                }
            }

            // Row labels come from this value's layers sorted by Order, so list k in newSums is
            // labelled with this value's k-th layer.
            var layersArray0 = Layers.OrderBy(item => item.Value.Order).ToArray();

            if (changedEventsString != "")
            {
                mailValues += changedEventsString;
                mailValues += "<br />";
            }

            int indexOfLayer0 = 0;
            foreach (List<mailHourState> ssums in newSums)
            {
                List<mailHourState> oldSums2 = oldSums.ElementAt(indexOfLayer0);

                for (int i = 0; i < ssums.Count; i += 24)
                {
                    string sumValues = "";

                    string dateString;
                    string timesRow;

                    if (indexOfLayer0 == 0)
                    {
                        // The first layer needs at least 24 more samples for a day block; a
                        // shorter tail ends its loop, so a partial last day shows no rows for it.
                        if (ssums.Count <= (i + 23))
                            break;

                        // The block's date is taken from its sample at index i+12.
                        mailHourState firstMailHourState = ssums[i + 12];
                        dateString = firstMailHourState.Date.ToString("dd.MM.yyyy");

                        timesRow = "<tr>";
                        timesRow += "<td><strong>Energetický čas</strong></td>";

                        sumValues += "<tr>";
                        sumValues += string.Format(@"<td><strong>{0}</strong></td>", dateString);
                        // The first header row lists hours 00 to 23, zero-padded, after the date;
                        // the second lists 1 to 24 after a fixed label.
                        for (int j = 1; j < 25; j++)
                        {
                            sumValues += string.Format(@"<td style=""text-align: center;"">{0}</td>", (j - 1 < 10 ? "0" + (j - 1).ToString() : (j - 1).ToString()));
                            timesRow += string.Format(@"<td style=""text-align: center;"">{0}</td>", j);
                        }
                        sumValues += "</tr>";

                        timesRow += "</tr>";
                        sumValues += timesRow;
                    }

                    sumValues += "<tr>";
                    sumValues += string.Format(@"<td>{0}</td>", WebUtility.HtmlEncode(layersArray0[indexOfLayer0].Value.Name));

                    for (int j = 0; j < 24; j++)
                    {
                        string newTitle = "-";
                        string cloumBackgroundColor = "white";
                        string fontColor = "black";

                        // Hours that are missing or padded with -1 show "-".
                        if ((i + j) < ssums.Count && ssums[i + j].Value != -1)
                        {
                            newTitle = ssums[i + j].Title;
                        }

                        string oldTitle = "-";

                        // The old sample at the same index is compared by title. Example: new
                        // label A against old "-" is highlighted with #FF9966.
                        if ((i + j) < oldSums2.Count && (i + j) < oldSums2.Count && oldSums2[i + j].Value != -1)
                            oldTitle = oldSums2[i + j].Title;

                        if (newTitle != oldTitle)
                        {
                            cloumBackgroundColor = "#FF9966";
                            fontColor = "black";
                        }

                        sumValues += string.Format(@"<td style=""background-color: {3}; color: {2}; padding: 4px;"">{1}</td>", i + j, WebUtility.HtmlEncode(newTitle), fontColor, cloumBackgroundColor);
                    }
                    sumValues += "</tr>";

                    valuesRows += sumValues;
                }

                // A layer with no samples in the range still gets one row of 24 "-" cells. A cell
                // is highlighted when the old sample at that hour has a value, and its label,
                // found by that value in the sum layer's items, is not "-"; a value missing from
                // those items throws KeyNotFoundException.
                if (ssums.Count == 0)
                {
                    string sumValues = "";

                    sumValues += "<tr>";
                    sumValues += string.Format(@"<td>{0}</td>", WebUtility.HtmlEncode(layersArray0[indexOfLayer0].Value.Name));

                    for (int j = 0; j < 24; j++)
                    {
                        string newTitle = "-";
                        string cloumBackgroundColor = "white";

                        if (j < oldSums2.Count)
                        {
                            string oldTitle = "-";

                            if (j < oldSums2.Count && oldSums2[j].Value != -1)
                                oldTitle = setupItemsByValue[(int)oldSums2[j].Value].Label;

                            if (newTitle != oldTitle)
                            {
                                cloumBackgroundColor = "#FF9966";
                            }
                        }

                        sumValues += string.Format(@"<td style=""background-color: {3}; color: {2}; padding: 4px;"">{1}</td>", j, newTitle, "black", cloumBackgroundColor);
                    }
                    sumValues += "</tr>";

                    valuesRows += sumValues;
                }

                indexOfLayer0++;
            }

            // When no rows were produced, a plain paragraph replaces the table.
            if (valuesRows != "")
                mailValues += "<table>" + valuesRows + "</table>";
            else
                mailValues += "<p>Kalendář byl uložen beze změny.</p>";

            // The legend row explains the highlight color used for changed cells.
            mailValues += "<br />";
            mailValues += "<table>";
            mailValues += @"<tr><td style=""background-color: #FF9966; width: 30px;""></td><td>Došlo ke změně oproti předchozímu nastavení</td></tr>";
            mailValues += "</table>";

            return messageBody + mailValues;
        }


        /// <summary>
        /// Returns null when the list is null or lacks the key; the int index widens to the long
        /// key type.
        /// </summary>
        private Nullable<PlanninCalendarSetupItem> FindPlanninCalendarSetupItem(Dictionary<long, PlanninCalendarSetupItem> planninCalendarSetupItemList, int index)
        {
            if (planninCalendarSetupItemList != null)
            {
                if (planninCalendarSetupItemList.ContainsKey(index))
                    return planninCalendarSetupItemList[index];
            }

            return null;
        }

        /// <summary>
        /// Sums the ticks, clipped to [from, to], of the layer's events whose value matches. An
        /// event qualifies when its start lies in [from, to] or its end lies in (from, to]. Index
        /// mode compares the stored value directly; Value mode compares the IntValue of the setup
        /// item found in the event's ParentLayer, or in this layer when ParentLayer is empty.
        /// Example: from 08:00, to 12:00 and a matching event 06:00–10:00 add two hours of ticks.
        /// </summary>
        public long GetStatistics(string layerName, PlanningStatValueType valueType, int value, DateTime from, DateTime to)
        {
            long duration = 0;

            // An unknown layer name throws KeyNotFoundException.
            EventLayer actualLayer = this.Layers[layerName];

            PlanningCalendarEvent[] events_MustBeSortedByStart = this.Layers[actualLayer.Name].Events_MustBeSortedByStart;

            if (events_MustBeSortedByStart != null)
            {
                foreach (PlanningCalendarEvent item in events_MustBeSortedByStart)
                {

                    if (((item.Definition.Start >= from) && (item.Definition.Start <= to))
                        || ((item.Definition.End > from) && (item.Definition.End <= to)))
                    {
                        bool match = false;

                        switch (valueType)
                        {
                            case PlanningStatValueType.Index:
                                if (item.Definition.Value == value)
                                    match = true;
                                break;
                            case PlanningStatValueType.Value:
                                PlanninCalendarSetupItem? setupItem;

                                if (item.Definition.ParentLayer != "")
                                    setupItem = FindPlanninCalendarSetupItem(this.Layers[item.Definition.ParentLayer].ItemsList, item.Definition.Value);
                                else
                                    setupItem = FindPlanninCalendarSetupItem(actualLayer.ItemsList, item.Definition.Value);

                                // A value with no setup item does not match.
                                if (setupItem != null && (setupItem.HasValue) && (setupItem.Value.IntValue == value))
                                    match = true;
                                break;

                        }

                        if (match)
                        {
                            // The event is clipped to the range before its length is added.
                            DateTime dateFrom = item.Definition.Start;
                            DateTime dateTo = item.Definition.End;

                            if (item.Definition.End > to)
                                dateTo = to;

                            if (item.Definition.Start < from)
                                dateFrom = from;

                            duration += (dateTo - dateFrom).Ticks;
                        }
                    }
                }
            }

            return duration;
        }


        /// <summary>
        /// Returns the ParentLayer of the sum-layer event that FindItem finds for DateTime.UtcNow,
        /// or an empty string when that ParentLayer is null.
        /// </summary>
        public string GetNameActualLayer()
        {
            string actualLayer = "";

            PlanningCalendarEvent actualEvent = this.FindItem(DateTime.UtcNow);

            if (actualEvent.Definition.ParentLayer != null)
                actualLayer = actualEvent.Definition.ParentLayer;

            return actualLayer;
        }

        /// <summary>
        /// Returns the label of the sum-layer event covering dateTime, taken from the layer named
        /// by its ParentLayer. An event whose Start or End equals DateTime.MinValue counts as no
        /// match. In that case the method returns the label for DefaultValue from the first layer,
        /// in dictionary order, whose ItemsList has it, or an empty string when none does.
        /// </summary>
        public string GetActualValueTitle(DateTime dateTime)
        {
            PlanningCalendarEvent item = FindItem(dateTime);
            string actualvalueTitle = "";

            if (item.Definition.Start != DateTime.MinValue && item.Definition.End != DateTime.MinValue)
                actualvalueTitle = this.Layers[item.Definition.ParentLayer].GetItemLabel(item.Definition);
            else if (this.Layers != null)
            {
                foreach (KeyValuePair<string, EventLayer> layerVar in this.Layers)
                {
                    Nullable<PlanninCalendarSetupItem> setupItem = FindPlanninCalendarSetupItem(layerVar.Value.ItemsList, this.DefaultValue);

                    if (setupItem.HasValue)
                    {
                        actualvalueTitle = setupItem.Value.Label;
                        break;
                    }
                }
            }

            return actualvalueTitle;
        }

        /// <summary>
        /// Scans the sum layer's sorted events for the first whose [Start, End] contains dateTime,
        /// with both ends inclusive, so at a boundary shared by two events the earlier one is
        /// returned. The scan stops early once an event starts after dateTime, and
        /// PlanningCalendarEvent.Empty is returned when nothing matches.
        /// </summary>
        public PlanningCalendarEvent FindItem(DateTime dateTime)
        {
            PlanningCalendarEvent result = PlanningCalendarEvent.Empty;

            EventLayer sumLayer = GetSumLayer();

            for (int i = 0; i < sumLayer.Events_MustBeSortedByStart.Length; i++)
            {
                if (SumLayer.Events_MustBeSortedByStart[i].Definition.Start <= dateTime && SumLayer.Events_MustBeSortedByStart[i].Definition.End >= dateTime)
                {
                    result = SumLayer.Events_MustBeSortedByStart[i];
                    break;
                }
                else if (dateTime < SumLayer.Events_MustBeSortedByStart[i].Definition.Start)
                {
                    break;
                }
            }

            return result;
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            get { return "planCalEvents"; }
        }

        /// <summary>
        /// Reads the two attributes with defaults 0 and empty string, then the blacklist, the
        /// layers and the top-level events. Each layer's Order is set from its position in the
        /// stream, counting from 0, so after a round trip the merge order follows the order in
        /// which WriteTo wrote Layers.Values. Layers are keyed by Name, and two layers with the
        /// same name make Add throw ArgumentException.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.DefaultValue = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/basic-props", "defaultValue", 0);
            this.EmailForNotifications = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/basic-props", "emailForNotifications", "");
            this.UserBlacklistNotifications = reader.ReadListOfObjects<PermissionOwner>("http://dev.vendor.example/permissions", "userBlacklistNotifications", "r").ToArray(); 
            var layers = reader.ReadListOfObjects<EventLayer>("http://dev.vendor.example/scada/basic-props", "layers", "l").ToArray();
            if (layers != null)
            {
                this.Layers = new Dictionary<string, EventLayer>(layers.Length);
                int order = 0;
                foreach (var layer in layers)
                {
                    ((EventLayer)layer).Order = order++;
                    Layers.Add(layer.Name, layer);
                }
            }
            var events = reader.ReadListOfObjects<PlanningCalendarEvent>("http://dev.vendor.example/scada/basic-props", "events", "e");
            if (events != null)
            {
                // Top-level events are sorted by Start as they are read; a null list becomes an
                // empty array.
                this.Events_MustBeSortedByStart = events.OrderBy(i => i.Definition.Start).ToArray();
            }
            else
                this.Events_MustBeSortedByStart = new PlanningCalendarEvent[] { };
        }

        /// <summary>
        /// Writes the layers only when there is at least one, and the blacklist and top-level
        /// events only when they are non-empty. SumLayer is not written separately; it travels as
        /// one of the layers.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if ((this.Layers != null) && (this.Layers.Count > 0))
                writer.WriteListOfObjects("http://dev.vendor.example/scada/basic-props", "layers", "l", Layers.Values.ToArray());
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/basic-props", "defaultValue", this.DefaultValue);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/basic-props", "emailForNotifications", this.EmailForNotifications);
            if (this.UserBlacklistNotifications?.Length > 0)
                writer.WriteListOfObjects("http://dev.vendor.example/permissions", "userBlacklistNotifications", "r", this.UserBlacklistNotifications);
            if (Events_MustBeSortedByStart?.Length > 0)
                writer.WriteListOfObjects("http://dev.vendor.example/scada/basic-props", "events", "e", Events_MustBeSortedByStart);
        }

        /// <summary>
        /// Passes the function to every non-null layer; nothing happens when Layers is null.
        /// </summary>
        public void SetImplicitDomainFunc(Func<string> getImplicitDomain)
        {
            if (Layers != null)
            {
                foreach (var keyValuePair in Layers)
                {
                    keyValuePair.Value?.SetImplicitDomainFunc(getImplicitDomain);
                }
            }
        }
    }
}
