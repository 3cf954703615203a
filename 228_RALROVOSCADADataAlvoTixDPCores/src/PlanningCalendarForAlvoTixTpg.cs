/*
 * Keeps a data point's planning-calendar property in step with its month-specific TPG definitions,
 * and can also turn a calendar back into a one-week TPG. Initialize binds the named properties and
 * restores the calendar from project storage. After that, LocalRun runs at most once a minute: it
 * reads the TPG for the current and the next month and rebuilds the calendar's events for this
 * week and the next through CreateCalendarValueFromTpg. That builder places each weekly TPG item
 * onto real dates counted from a Monday, splits items where the next month's TPG takes over, and
 * cuts special events into the timeline. CreateTpgValue works the other way, folding calendar
 * events from a UTC instant into one week of offsets in project local time, which
 * WriteNewValueIfChanged writes only when the result differs; Stop clears the cached references,
 * so Initialize must run again before LocalRun.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    /// <summary>
    /// Caches the data point's calendar and TPG properties between Initialize and Stop, plus the
    /// earliest UTC time at which LocalRun may recalculate again.
    /// </summary>
    [SerializationGuid("D104F091-CD61-4640-B337-1312F86C2FC7")]
    public class PlanningCalendarForAlvoTixTpg : DPCore
    {
        //===========================================================================

        static readonly TimeSpan m_Week = TimeSpan.FromDays(7.0);

        //===========================================================================

        PlanningCalendarValueProperty m_Calendar;

        /// <summary>
        /// The combined TPG definition that WriteNewValueIfChanged compares against and overwrites;
        /// it is created alongside the calendar in CreateDefaultProperties.
        /// </summary>
        TPGCommunicationValueProperty m_TpgDefinition;

        /// <summary>
        /// Keyed 1 to 12 by calendar month and filled in Initialize; an entry is null when the data
        /// point has no such property or it has another type.
        /// </summary>
        Dictionary<int, TPGCommunicationValueProperty> m_TpgDefinitionMonths = new Dictionary<int, TPGCommunicationValueProperty>();

        DPValueProperty m_TpgSetup;

        /// <summary>
        /// Starting at the minimum UTC value makes the first LocalRun after construction
        /// recalculate immediately.
        /// </summary>
        DateTime m_NextCalculation = DateTimeHelper.UtcMin;

        /// <summary>
        /// Shared by property creation and lookup, so both use the same name.
        /// </summary>
        const string TpgDefinitionPropertyName = "TPGDefinition";

        //===========================================================================

        public PlanningCalendarForAlvoTixTpg(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        //===========================================================================

        void ResetHelperFields()
        {
            // Leaves every cached reference null until Initialize looks the properties up again.
            m_Calendar = null;
            m_TpgDefinition = null;
            m_TpgSetup = null;
        }

        //===========================================================================

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // The selector can carry several flags; the value properties are created only when
            // every bit of ValueProperties is set.
            if ((propertySelection & PropertyTypeSelector.ValueProperties) == PropertyTypeSelector.ValueProperties)
            {
                // Only the calendar and the combined TPG definition are created here; the twelve
                // monthly TPG properties and TPGSetup that Initialize looks up are not created by
                // this method.
                m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", String.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(m_Calendar);

                m_TpgDefinition = new TPGCommunicationValueProperty(TpgDefinitionPropertyName, String.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(m_TpgDefinition);
            }

            if ((propertySelection & PropertyTypeSelector.ActionProperties) == PropertyTypeSelector.ActionProperties)
            {
                // The SET action is bound to the "PlanningCalendar" property by name, so that name
                // must match the value property above.
                PlanningCalendarSetActionProperty setActionProperty = new PlanningCalendarSetActionProperty("SET", "PlanningCalendar", m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(setActionProperty);
            }
        }

        //===========================================================================

        ScadaDataId GetStoreId(Guid projectId, Guid dpId)
        {
            // Built from the project id and the data point id, so each data point gets its own
            // stored calendar; XmlConvert gives a culture-independent text form of the GUID.
            return ScadaDataId.FromSimpleParents(projectId, "plancalval", XmlConvert.ToString(dpId), "plancal");
        }

        //===========================================================================

        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            // Resetting here makes the first LocalRun after a restart recalculate without waiting
            // out the previous minute.
            m_NextCalculation = DateTimeHelper.UtcMin;

            m_Calendar = m_ParentDataPoint.GetValueProperty("PlanningCalendar") as PlanningCalendarValueProperty;
            m_TpgDefinition = m_ParentDataPoint.GetValueProperty(TpgDefinitionPropertyName) as TPGCommunicationValueProperty;

            // Each lookup uses "as", so a missing month property leaves a null entry; LocalRun
            // reads the entries for the current and the next month, so those must be present when
            // it runs.
            m_TpgDefinitionMonths[1] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth1") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[2] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth2") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[3] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth3") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[4] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth4") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[5] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth5") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[6] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth6") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[7] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth7") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[8] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth8") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[9] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth9") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[10] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth10") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[11] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth11") as TPGCommunicationValueProperty;
            m_TpgDefinitionMonths[12] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth12") as TPGCommunicationValueProperty;

            // Looked up by name like the others; it is null when the data point has no "TPGSetup"
            // property.
            m_TpgSetup = m_ParentDataPoint.GetValueProperty("TPGSetup");

            // Success depends only on the calendar property; missing TPG properties do not make
            // Initialize fail.
            if (m_Calendar != null)
            {

                {
                    try
                    {
                        ScadaDataId id = GetStoreId(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id);
                        // Result blocks until the asynchronous load completes, and any failure
                        // surfaces as an exception that the catch below swallows.
                        PlanningCalendarEvents storedValue = serverEnvironment.Storage.LoadFileDeserializeAsync<PlanningCalendarEvents>(id, "http://dev.jalmedor.eu/scada/datapoints", "planCalStoredValue").Result;
                        // The stored calendar replaces the current value; if loading throws, the
                        // property keeps whatever value it already had.
                        m_Calendar.SetValue(storedValue, ValuePropertyAttributes.NowAndGood);
                    }
                    catch
                    {
                        // Ignore failed retrieval -> no action necessary.
                    }
                }

                return true;
            }

            // Returns false only when no calendar property of the expected type exists.
            return false;
        }

        //===========================================================================

        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            // Throttles the work to once a minute: a run at 10:00:30 UTC sets the next run to
            // 10:01:30, and calls before then return at once without recalculating.
            if (m_NextCalculation <= DateTime.UtcNow)
                m_NextCalculation = DateTime.UtcNow.AddMinutes(1);
            else
                return new LocalRunResult() { CommErrorOnOutputProperty = false };

            PlanningCalendarEvents valueNow;
            Dictionary<int,PlanningCalendarEvent> events = new Dictionary<int, PlanningCalendarEvent>();

            // Local machine time, unlike the UTC throttle above; the month choice and the Monday
            // used for placing items both follow this local clock.
            DateTime now = DateTime.Now;

            // The attributes returned by the typed reads below are overwritten each time and never
            // inspected.
            ValuePropertyAttributes myattr = new ValuePropertyAttributes();
            valueNow = m_Calendar.GetTypedValue<PlanningCalendarEvents>(out myattr);

            // Picks the TPG for the current local month, for example key 3 in March.
            TPGValue cTpgValue = m_TpgDefinitionMonths[now.Month].GetTypedValue<TPGValue>(out myattr);
            // Wraps December to January: 12 becomes 1, every other month just adds one.
            int nextMonth = now.Month < 12 ? now.Month + 1 : 1;
            TPGValue cTpgValueNext = m_TpgDefinitionMonths[nextMonth].GetTypedValue<TPGValue>(out myattr);

            // Starts from an empty dictionary, so events already in the calendar are not merged;
            // the two-week result replaces them completely.
            events = CreateCalendarValueFromTpg(events, cTpgValue, cTpgValueNext, now.Month);

            // Sorting by start satisfies the ordering the property name demands and that
            // CreateTpgValue relies on when it binary-searches this array.
            valueNow.Events_MustBeSortedByStart = events.Values.OrderBy(i => i.Definition.Start).ToArray();

            // The default value is read again from the property, so it is kept unchanged while the
            // events are replaced.
            valueNow.DefaultValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>(out myattr).DefaultValue;

            m_Calendar.SetValue(valueNow, ValuePropertyAttributes.NowAndGood);

            return new LocalRunResult() { CommErrorOnOutputProperty = false };
        }

        //===========================================================================

        Dictionary<int, PlanningCalendarEvent> CreateCalendarValueFromTpg(Dictionary<int, PlanningCalendarEvent> events, TPGValue tpgValue, TPGValue tpgValueNext, int month)
        {
            // Item Start and End are offsets from the week's Monday, while special event Start and
            // End are measured from DateTime.MinValue and so act as absolute date-times.
            TPGItem[] items = tpgValue.GetItemsCopy();
            TPGItem[] specialEvents = tpgValue.GetSpecialEventsCopy();

            // Init with defaults.
            TPGItem specialEvent = new TPGItem();
            // Holds the event for the current item; each pass of the item loop reassigns it and
            // adds it to the dictionary at the end of the pass.
            PlanningCalendarEvent TPG_event = new PlanningCalendarEvent();
            // Position of the current special event in specialEvents; it only moves forward, apart
            // from the reset on a month switch.
            int event_idx = 0;

            DateTime monday = DateTime.MinValue;
            // Anchor for turning item offsets into dates; the outer loop moves it forward by seven
            // days for the second week.
            monday = DateTime.Now.StartOfWeek(DayOfWeek.Monday);

            //Find first SpecialEvent in the future
            if (specialEvents.Length != 0)
            {
                int n;
                for (n = 0; n < specialEvents.Length; n++)
                {
                    // Skips special events that ended by this Monday; if every one did, the
                    // default placeholder stays and event_idx remains 0.
                    if ( specialEvents[n].End.Ticks > monday.Ticks)
                        break;
                }
                // Only a found event replaces the placeholder; otherwise n equals the array length
                // and nothing is taken.
                if (n < specialEvents.Length)
                {
                    specialEvent = specialEvents[n];
                    event_idx = n;
                }
            }

            //two weeks plan: this week and next week (two weeks will be calculated at each call of LocalRun)
            for (int twoWeeks = 0; twoWeeks < 2; twoWeeks++)
            {
                // Reset for each of the two weeks, so the wrap-around filler below is built at the
                // start of both weeks.
                bool first_incomplete_week = true;

                //Calculate from the monday of this week to the sunday of next week
                for (int i = 0; i < items.Length; i++)
                {

                    TPGItem item = items[i];

                    DateTime startTPGItem, endTPGItem;

                    //Only in case of splitted monthes
                    if (i == 0)
                    {
                        // When the first item does not start at Monday 00:00, the gap is filled
                        // with the week's last item, which carries on past Sunday midnight; for
                        // example, a first item at 06:00 gets a filler from 00:00 to 06:00 with
                        // the last item's values.
                        if (first_incomplete_week && item.Start.Ticks != 0)
                        {
                            TPGItem prev_item = items[items.Length - 1];

                            item = new TPGItem
                            {
                                Start = new TimeSpan(0, 0, 0, 0),
                                End = item.Start,
                                Int64Value = prev_item.Int64Value,
                                BoolValue = prev_item.BoolValue,
                                DoubleValue = prev_item.DoubleValue,
                                ID = 0
                            };
                            // Stepping back means items[0] itself is handled in the next pass, and
                            // first_incomplete_week being false then stops a second filler.
                            i--;
                        }
                    }
                    first_incomplete_week = false;


                    // Converts the weekly offsets into date-times for the week being built.
                    startTPGItem = monday + item.Start;
                    endTPGItem = monday + item.End;

                    //check for splitted months, if new TPGDefinition is added for the next months
                    if (startTPGItem.Month == month % 12 + 1)
                    {
                        // When the item starts in the next month (month % 12 + 1 gives 5→6 and
                        // 12→1), the next month's TPG takes over from here, including its items
                        // and special events.
                        items = tpgValueNext.GetItemsCopy();
                        specialEvents = tpgValueNext.GetSpecialEventsCopy();
                        // The next month's special events are used from their first entry on; the
                        // search for the first future special event is not repeated.
                        event_idx = 0;

                        //check if specialEvent structure is already initialized with a default value
                        if (specialEvents.Length != 0)
                            specialEvent = specialEvents[0];
                        else
                            specialEvent = new TPGItem();

                        //update event with new month start
                        startTPGItem = new DateTime(startTPGItem.Year, startTPGItem.Month, 1, 0, 0, 0);
                        // Moves the item start to midnight on the first of the new month, stored
                        // again as an offset from this Monday.
                        item.Start = startTPGItem - monday;

                        //set end of event
                        endTPGItem = monday + items[0].End;
                        // The loop index is redirected into the new month's item array, so the
                        // outer for-loop continues over those items.
                        i = 0;
                        // This walks the new month's items until one ends at or after the month
                        // start, stopping at the last item.
                        while (startTPGItem.Ticks > endTPGItem.Ticks && i + 1 < items.Length)
                        {
                            i++;
                            endTPGItem = monday + items[i].End;
                        }
                        // The switched item runs from the month start to the end of the first
                        // new-month item reached by the scan above.
                        item.End = items[i].End;

                        // Month may reach 13 after December; the modulo still yields the right
                        // next month, because 13 % 12 + 1 is 2.
                        month++;
                    }

                    //check for splitted months, if the end of the month is not calculated correctly
                    if (endTPGItem.Month == month % 12 + 1)
                    {
                        // Clips an item that crosses into the next month to 23:59:59 on the last
                        // day of its start month; for example, Jan 30 08:00 to Feb 1 06:00 ends at
                        // Jan 31 23:59:59, and the next item then triggers the month switch.
                        DateTime endOfMonth = new DateTime(startTPGItem.Year, startTPGItem.Month, DateTime.DaysInMonth(startTPGItem.Year, startTPGItem.Month), 23, 59, 59);
                        endTPGItem = endOfMonth;

                        item.End = endOfMonth - monday;
                    }

                    // The item's Int64 value is narrowed to int for the calendar event.
                    TPG_event = createPlannigCalendarEvent(startTPGItem, endTPGItem, (int)item.Int64Value);

                    //item is not completely covered by the special event
                    if (!((specialEvent.Start.Ticks < startTPGItem.Ticks) && (specialEvent.End.Ticks > endTPGItem.Ticks)))
                    {
                        // This block runs unless the special event starts strictly before and ends
                        // strictly after the item; in that case no splitting happens and the item
                        // is added below with its own value.
                        DateTime startEventTime;

                        // Without earlier events the item begins at its own start; otherwise it
                        // follows straight after the last event added.
                        startEventTime = monday + item.Start;

                        //continue right after the last added event
                        if (events.Count > 0)
                        {
                            // Keys run 0 to Count-1 in insertion order, so Count-1 is always the
                            // last event added, and the next event starts one second after it.
                            startEventTime = events[events.Count - 1].Definition.End;
                            startEventTime = startEventTime.AddSeconds(1.0);
                        }

                        //handle equal start and end time as "not defined event"
                        if (specialEvent.Start.Ticks != specialEvent.End.Ticks)
                        {

                            // Processes every special event that starts before this item ends, in
                            // order; when the list runs out, the last special event stays in
                            // specialEvent.
                            while (specialEvent.Start.Ticks < endTPGItem.Ticks && event_idx < specialEvents.Length)
                            {
                                PlanningCalendarEvent s_event, p_event;

                                // Case A: both outside the whole interval -> not possible

                                // Case B:
                                // -----0000000000000000000-------   interval
                                // ----------1111---------------    special event
                                if ((startTPGItem.Ticks <= specialEvent.Start.Ticks) && (specialEvent.End.Ticks <= endTPGItem.Ticks))
                                {
                                    // Case B example: item 08:00–18:00 with special 10:00–12:00
                                    // yields 08:00–09:59:59 with the item value, then
                                    // 10:00–11:59:59 with the special value, leaving TPG_event as
                                    // 12:00–18:00 for the rest.
                                    if (startEventTime.Ticks < specialEvent.Start.Ticks)
                                    {
                                        //Add event before special
                                        p_event = createPlannigCalendarEvent(startEventTime, DateTime.MinValue + specialEvent.Start, (int)item.Int64Value);
                                        // Events end one second before the next one starts; the
                                        // same convention is applied to every split below and when
                                        // events are chained.
                                        p_event.Definition.End = p_event.Definition.End.AddSeconds(-1.0);
                                        events.Add(events.Count, p_event);
                                    }

                                    //Add event during special
                                    s_event = createPlannigCalendarEvent(DateTime.MinValue + specialEvent.Start, DateTime.MinValue + specialEvent.End, (int)specialEvent.Int64Value);
                                    s_event.Definition.End = s_event.Definition.End.AddSeconds(-1.0);
                                    events.Add(events.Count, s_event);


                                    //Add event after special
                                    TPG_event = createPlannigCalendarEvent(DateTime.MinValue + specialEvent.End, endTPGItem, (int)item.Int64Value);

                                    // Continues the item after the special event; TPG_event
                                    // already holds this remainder and is added once the loop
                                    // ends.
                                    startEventTime = DateTime.MinValue + specialEvent.End;
                                    startEventTime.AddSeconds(1.0);

                                    //Get new special event
                                    event_idx++;
                                    // After the last special event the index passes the array end,
                                    // which stops the while loop.
                                    if (event_idx < specialEvents.Length)
                                        specialEvent = specialEvents[event_idx];
                                    continue;
                                }

                                // Case B1:
                                //               old event 1                         interval
                                // ---000000000000000000000000000000000000----00000000000000------
                                //                  2222222222222222222                 special event

                                //               old event 2
                                // ---00000000--000000000--------
                                //                22222            special event

                                // ---000000000000000000000000000000000000------   interval
                                //                       2222222222222222222      special event
                                if ((endTPGItem.Ticks > specialEvent.Start.Ticks) && (specialEvent.End.Ticks >= endTPGItem.Ticks))
                                {
                                    //Add event before special
                                    //Update end of event
                                    if (startEventTime.Ticks < specialEvent.Start.Ticks)
                                    {
                                        // The item's own value runs until one second before the
                                        // special event begins and is added as its own event.
                                        TPG_event.Definition.End = DateTime.MinValue + specialEvent.Start;
                                        TPG_event.Definition.End = TPG_event.Definition.End.AddSeconds(-1.0);

                                        events.Add(events.Count, TPG_event);
                                    }

                                    //Go to end of current tpg_item (possibly spanning multiple days) - tpg item which is used until special event starts (emphasize: start is not used)
                                    while ((i + 1 < items.Length) && (monday + items[i + 1].End).Ticks < specialEvent.End.Ticks) //for multiple day 
                                    {
                                        // Skips items that end before the special event ends,
                                        // because the special event covers them completely.
                                        i++;
                                    }
                                    //...and then add event during special
                                    DateTime start = DateTime.MinValue + specialEvent.Start;
                                    // TPG_event becomes the special event span with the special
                                    // value; it is added at the end of this pass, not here.
                                    TPG_event = createPlannigCalendarEvent(start,
                                                                             DateTime.MinValue + specialEvent.End, (int)specialEvent.Int64Value);
                                    TPG_event.Definition.End = TPG_event.Definition.End.AddSeconds(-1.0);

                                    //But: Get new special event
                                    event_idx++;
                                    if (event_idx < specialEvents.Length)
                                        specialEvent = specialEvents[event_idx];
                                    continue;
                                }

                                // Case B2:
                                //              old event                          interval
                                // ---0000000--------------------------------00  
                                //                     2222222222               special event

                                // ---000000000000000000000000000000000000----00000000000000------   interval
                                // -     0000000000 -----------000000000------                        special event (i.e. schedule)
                                //                              2222222222                            special event (this)
                                if ((startTPGItem.Ticks < specialEvent.End.Ticks) && (specialEvent.End.Ticks < endTPGItem.Ticks))
                                {
                                    //Update end of event
                                    TPG_event.Definition.End = DateTime.MinValue + specialEvent.End;

                                    //Add event during special
                                    s_event = createPlannigCalendarEvent(DateTime.MinValue + specialEvent.Start, DateTime.MinValue + specialEvent.End - new TimeSpan(0,0,1), (int)specialEvent.Int64Value);

                                    // The special event that began before this item is added with
                                    // its own value, ending one second before its end.
                                    events.Add(events.Count, s_event);

                                    //Get new special event
                                    event_idx++;
                                    if (event_idx < specialEvents.Length)
                                        specialEvent = specialEvents[event_idx];
                                    continue;
                                }

                                //Special event does not overlap the interval: get new special event
                                event_idx++;
                                if (event_idx < specialEvents.Length)
                                    specialEvent = specialEvents[event_idx];
                            } //while special event is inside actual interval
                        }
                    }

                    // Chains this event to the previous one, replacing the start it was created
                    // with, so each event begins one second after the last one ends.
                    if (events.Count > 0)
                    {
                        TPG_event.Definition.Start = events[events.Count - 1].Definition.End;
                        TPG_event.Definition.Start = TPG_event.Definition.Start.AddSeconds(1.0);
                    }
                    // Each pass of the item loop adds exactly one event here, after any events
                    // added by the special-event cases.
                    events.Add(events.Count, TPG_event);


                } //for all TPGItems within one tpgValue/month
                //next TPGMonday
                monday = monday.AddDays(7);
            }

            // Returns the same dictionary that was passed in, now filled with the events for both
            // weeks.
            return events;
        }

        /// <summary>
        /// Builds a calendar event from a start, an end and a value and sets no other fields.
        /// </summary>
        PlanningCalendarEvent createPlannigCalendarEvent(DateTime start, DateTime end, int value)
        {
            PlanningCalendarEvent event_ = new PlanningCalendarEvent();
            event_.Definition.Start = start;
            event_.Definition.End = end;
            event_.Definition.Value = value;
            return event_;
        }

        //===========================================================================

        public override void Stop()
        {
            // Only the single references are cleared; the month dictionary keeps its entries until
            // Initialize fills it again.
            ResetHelperFields();
        }

        //===========================================================================

        void SetNewCalendarValue(PlanningCalendarEvents newValue, string user, IEventSystemRegister eventSystems, out bool logWritten)
        {
            // The new calendar is written first and then logged, with logWritten reporting whether
            // AddNewEvent recorded the entry.
            m_Calendar.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
            // The message is built lazily in the lambda and names the data point by its path on
            // the default tree.
            logWritten = eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id, () => EventRecord.New(user, "ACTION_EXEC", "New Plan set on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));
        }

        static object m_ActionExecutionLock = new object();

        //===========================================================================

        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment)
        {
            // Reports the action as executed and logged, without reading the action or its
            // parameter and without changing the calendar.
            ExecuteActionResult result = new ExecuteActionResult();
            result.LogWritten = true;
            result.DetailedResult = null;
            result.Executed = true;
            return result;
        }

        //===========================================================================

        public static TPGValue CreateTpgValue(DateTime utcNow, Project project, PlanningCalendarEvents plan)
        {
            // The probe carries only End = utcNow and the comparer orders by end, so the search
            // finds the first event whose end is not before utcNow, given that ends rise along
            // with the starts.
            int idx = Array.BinarySearch(plan.Events_MustBeSortedByStart, new PlanningCalendarEvent { Definition = new PlanningCalendarEventDefinition() { End = utcNow } }, PlanningCalendarEventEndComparer.Default);
            // A negative result is the bitwise complement of the insertion point, so ~idx gives
            // the first event that ends after utcNow.
            if (idx < 0)
                idx = ~idx;

            if (idx < 0)
                idx = 0;

            // Collects week-relative switch points; each kept event adds one item for its start
            // and, if it ends within the week, one more for the return to the default value.
            List<TPGItem> tpgItems = new List<TPGItem>(10);

            bool firstItem = true;
            DateTime weekStart = DateTime.MinValue;
            DateTime weekUtcEnd = DateTime.MinValue;

            while (idx < plan.Events_MustBeSortedByStart.Length)
            {
                // Deleted events contribute nothing and are skipped one at a time.
                if (plan.Events_MustBeSortedByStart[idx].Definition.State == PlanningEventState.Deleted)
                {
                    ++idx;
                    continue;
                }

                PlanningCalendarEventDefinition evDef = plan.Events_MustBeSortedByStart[idx].Definition;
                // An event already running now is treated as starting at utcNow.
                if (evDef.Start < utcNow)
                    evDef.Start = utcNow;   // Assume an earlier end is also impossible to change now.

                // Caps events at one week ahead, because a weekly TPG cannot express anything
                // longer.
                if (evDef.End > utcNow.AddDays(7))
                    evDef.End = utcNow.AddDays(7);

                // Instead of converting to utc (which would also change the days based on different timezones possibly),
                // we convert this utc times to project local times. Calculate the tpg based on this project local times
                // as this will also be the timezone used on the alvotix.
                DateTime evDefStart = project.GetProjectLocalTimeFromUtcTime(evDef.Start);
                // Both ends are turned into project local time here, so the week offsets below
                // follow the project's local days.
                DateTime evDefEnd = project.GetProjectLocalTimeFromUtcTime(evDef.End);

                if (firstItem) // Only on the first item we need to check which week we currently are
                {
                    firstItem = false;

                    // The week is anchored on the Monday before the first kept event, in project
                    // local time.
                    weekStart = evDefStart.StartOfWeek(DayOfWeek.Monday);
                    // The window end is seven days after the first event's clamped start, in UTC,
                    // and only events starting before it add a start item.
                    weekUtcEnd = evDef.Start + m_Week;
                }

                // The offset from the anchor Monday is wrapped to one week: a start next Monday at
                // 03:00 is 7 days 3 hours away, giving 3 hours.
                if( evDef.Start < weekUtcEnd )
                    tpgItems.Add(new TPGItem { Start = new TimeSpan((evDefStart - weekStart).Ticks % m_Week.Ticks), Int64Value = evDef.Value, BoolValue = evDef.Value > 0, DoubleValue = evDef.Value, ID = evDef.Id });

                // If this range ends within this week, we have to add an other item switching back to the default values 
                // after this item has ended
                if (evDef.End < weekUtcEnd)
                    tpgItems.Add(new TPGItem { Start = new TimeSpan((evDefEnd - weekStart).Ticks % m_Week.Ticks), Int64Value = plan.DefaultValue, BoolValue = plan.DefaultValue > 0, DoubleValue = plan.DefaultValue, ID = 0 });

                // Skip the events starting before this one has ended
                do
                {
                    // Drops events that start before the current one ends; for example, with
                    // 08:00–12:00 kept, an event at 10:00–11:00 is skipped.
                    ++idx;
                } while (idx < plan.Events_MustBeSortedByStart.Length && plan.Events_MustBeSortedByStart[idx].Definition.Start < evDef.End);
            }

            // The collected items are passed to CreateWellDefined to build the resulting TPG
            // value.
            return TPGValue.CreateWellDefined(tpgItems.ToArray());
        }

        //===========================================================================

        void WriteNewValueIfChanged()
        {
            // Builds the TPG from one day before now, so an event that ended up to a day ago still
            // falls inside the search.
            TPGValue newTpgValue = CreateTpgValue(DateTime.UtcNow.AddDays(-1), m_ParentDataPoint.ParentProject, m_Calendar.GetTypedValue<PlanningCalendarEvents>());
            TPGValue currentValue;
            try
            {
                currentValue = m_TpgDefinition.GetTypedValue<TPGValue>();
            }
            catch
            {
                // If the current TPG cannot be read as a TPGValue, it is compared as a minimal
                // well-defined value.
                currentValue = TPGValue.CreateMinimalWellDefined();
            }

            // Writes only on a difference, so an unchanged plan does not produce a new value on
            // the property.
            if (currentValue.Equals(newTpgValue) == false)
                m_TpgDefinition.SetValue(newTpgValue, ValuePropertyAttributes.NowAndGood);
        }

        //===========================================================================

        public override string DefaultName
        {
            get
            {
                // Fixed name returned as the core's DefaultName.
                return "planCalSplc";
            }
        }

        //===========================================================================
        //===========================================================================
    };

    /// <summary>
    /// Describes this core for creation, under the display name "Planning calendar for AlvoTix
    /// TPG".
    /// </summary>
    public class PlanningCalendarForAlvoTixTpgDescription : DPCoreDescription
    {
        public PlanningCalendarForAlvoTixTpgDescription()
            : base("Planning calendar for AlvoTix TPG")
        {
        }

        //===========================================================================

        public override DPCore CreateInstance(params object[] creationParameters)
        {
            // Takes the first creation parameter as the parent data point; "as" gives null when it
            // is not a DataPoint.
            return new PlanningCalendarForAlvoTixTpg(creationParameters[0] as DataPoint);
        }
    }
}
