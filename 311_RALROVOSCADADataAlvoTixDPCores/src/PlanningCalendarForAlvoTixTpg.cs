/*
 * Builds a planning calendar of concrete dated events from week-based TPG definitions, one per
 * month, and converts a calendar back into a weekly TPG value. Initialize binds the calendar
 * property and the twelve month properties, then overwrites the calendar with a value loaded from
 * project storage when one can be read. LocalRun recomputes at most once a minute: it reads the
 * TPG values for the current and the following month, expands two weeks of events starting from
 * the Monday-based week start, sorts them and writes them into the calendar property.
 * CreateTpgValue works the other way, folding calendar events into offsets within one week in
 * project local time. Initialize must run before LocalRun, because LocalRun reads m_Calendar and
 * indexes m_TpgDefinitionMonths, which only Initialize fills.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    [Obsolete("Nyni neni pouzivan, pouziva se '..ForBasicTpg'. Kandidat na smazani.")]
    [SerializationGuid("D104F091-CD61-4640-B337-1312F86C2FC7")]
    public class PlanningCalendarForAlvoTixTpg : DPCore
    {
        /// <summary>
        /// Shared by CreateDefaultProperties and Initialize, so the property created by default is
        /// the one looked up later.
        /// </summary>
        private const string TpgDefinitionPropertyName = "TPGDefinition";

        /// <summary>
        /// Target of LocalRun's output and of the value loaded from storage in Initialize; it is
        /// null until CreateDefaultProperties or Initialize assigns it, and again after Stop.
        /// </summary>
        private PlanningCalendarValueProperty m_Calendar;
        private TPGCommunicationValueProperty m_TpgDefinition;
        private DPValueProperty m_TpgSetup;
        /// <summary>
        /// Throttle for LocalRun; starting at UtcMin makes the first LocalRun after Initialize
        /// compute immediately.
        /// </summary>
        private DateTime m_NextCalculation = DateTimeHelper.UtcMin;
        /// <summary>
        /// Keyed 1..12 to match DateTime.Month in LocalRun; an entry is null when the property is
        /// absent or not a TPGCommunicationValueProperty, because of the as cast. ResetHelperFields
        /// does not clear it.
        /// </summary>
        private Dictionary<Int32, TPGCommunicationValueProperty> m_TpgDefinitionMonths = new Dictionary<int, TPGCommunicationValueProperty>();
        /// <summary>
        /// Used in CreateTpgValue as the modulus that folds any offset into a single week, and as
        /// the length of the accepted window.
        /// </summary>
        private static readonly TimeSpan m_Week = TimeSpan.FromDays(7.0);

        #region "helper methods"

        public PlanningCalendarForAlvoTixTpg(DataPoint parentDataPoint) : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        /// <summary>
        /// Called from the constructor and Stop; it clears only the three property references, not
        /// the month map or m_NextCalculation.
        /// </summary>
        private void ResetHelperFields()
        {
            m_Calendar = null;
            m_TpgDefinition = null;
            m_TpgSetup = null;
        }

        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            // Bit tests, so one call can create both the value properties and the action property.
            if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
            {
                m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", string.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(m_Calendar);

                m_TpgDefinition = new TPGCommunicationValueProperty(TpgDefinitionPropertyName, string.Empty, m_ParentDataPoint, CommunicationValueProperty.DateTimeKindTreatment.UTC);
                m_ParentDataPoint.AddValueProperty(m_TpgDefinition);
            }

            if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
            {
                var setAction = new BasicDPProperties.ActionProperties.PlanningCalendarSetActionProperty("SET", "PlanningCalendar", m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(setAction);
            }
        }

        private static object m_ActionExecutionLock = new object();

        /// <summary>
        /// Derives the storage key from the project id and data point id, so the same data point
        /// maps to the same stored file across restarts.
        /// </summary>
        private ScadaDataId GetStoreId(Guid projectId, Guid dpId)
        {
            return ScadaDataId.FromSimpleParents(projectId, "plancalval", XmlConvert.ToString(dpId),
                new[] { "plancal" });
        }

        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            bool areRequiredPropertiesPresent = true;
            var tpgValueType = typeof (TPGValue);
            var planningCalendarEventsType = typeof (PlanningCalendarEvents);

            // Resetting here makes the first LocalRun after a re-initialization compute at once.
            m_NextCalculation = DateTimeHelper.UtcMin;
            m_Calendar =
                m_ParentDataPoint.GetAndCheckValueProperty(ref areRequiredPropertiesPresent, "PlanningCalendar", true,
                    planningCalendarEventsType,
                    planningCalendarEventsType,
                    serverEnvironment) as PlanningCalendarValueProperty;
            m_TpgDefinition =
                m_ParentDataPoint.GetAndCheckValueProperty(ref areRequiredPropertiesPresent, TpgDefinitionPropertyName, false,
                    tpgValueType,
                    tpgValueType,
                    serverEnvironment) as TPGCommunicationValueProperty;

            // Month properties are named TPGDefinitionMonth1 to TPGDefinitionMonth12; each lookup
            // can clear areRequiredPropertiesPresent through the ref argument.
            for (int i = 1; i <= 12; i++)
            {
                string propertyname = string.Format("TPGDefinitionMonth{0}", i);
                m_TpgDefinitionMonths[i] = m_ParentDataPoint.GetAndCheckValueProperty(ref areRequiredPropertiesPresent,
                    propertyname, false, tpgValueType, null, serverEnvironment) as TPGCommunicationValueProperty;
            }

            m_TpgSetup = m_ParentDataPoint.GetAndCheckValueProperty(ref areRequiredPropertiesPresent, "TPGSetup", false, null, null, serverEnvironment);

            if (areRequiredPropertiesPresent)
            {
                //Stored value overrides a possibility to still configure something in TpgDefinition
                try
                {
                    var id = GetStoreId(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id);
                    var getDomainFunc = serverEnvironment.CreateProjectGetter(m_ParentDataPoint.ParentProject.Id, p => p.Domain);
                    // Result blocks until the load finishes; any exception (for example no stored
                    // file) is caught below, so Initialize still returns true and the calendar
                    // keeps its current value.
                    var calEvs = serverEnvironment.Storage.LoadFileDeserializeAsync<PlanningCalendarEvents>(getDomainFunc, id, "http://dev.vendor.example/scada/datapoints", "planCalStoredValue").Result;
                    m_Calendar.SetValue(calEvs, ValuePropertyAttributes.NowAndGood, false);
                }
                catch
                {
                }
            }

            // True only when every GetAndCheckValueProperty call left the ref flag set.
            return areRequiredPropertiesPresent;
        }

        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            var result = new LocalRunResult();
            // Example: with m_NextCalculation at 10:01:00 UTC, a call at 10:00:40 returns at once,
            // and a call at 10:01:05 computes and sets the next run to 10:02:05.
            if (m_NextCalculation <= DateTime.UtcNow)
            {
                m_NextCalculation = DateTime.UtcNow.AddMinutes(1);
            }
            else
            {
                result.CommErrorOnOutputProperty = false;
                return result;
            }

            var attr = new ValuePropertyAttributes();
            PlanningCalendarEvents calEvents;
            Dictionary<Int32, PlanningCalendarEvent> calendarMaker = new Dictionary<int, PlanningCalendarEvent>();

            // Local time decides the month and week, while the throttle above uses UTC.
            var dtNow = DateTime.Now;
            calEvents = m_Calendar.GetTypedValue<PlanningCalendarEvents>(out attr);
            // Throws when Initialize has not filled the map, and fails when the month's property
            // is null.
            var tpgValue = m_TpgDefinitionMonths[dtNow.Month].GetTypedValue<TPGValue>(out attr);

            // Wraps December to January, e.g. 12 gives 1 and 5 gives 6.
            var monthNext = dtNow.Month < 12 ? dtNow.Month + 1 : 1;
            var tpgValueNext = m_TpgDefinitionMonths[monthNext].GetTypedValue<TPGValue>(out attr);

            //Create calendar value from TPG value
            calendarMaker = CreateCalendarValueFromTpg(calendarMaker, tpgValue, tpgValueNext, dtNow.Month);
            // The dictionary keys are only insertion counters, so the events are ordered by start
            // here to satisfy the sorted-array contract of the property.
            calEvents.Events_MustBeSortedByStart = calendarMaker.Values.OrderBy(i => i.Definition.Start).ToArray();
            calEvents.DefaultValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>(out attr).DefaultValue;
            m_Calendar.SetValue(calEvents, ValuePropertyAttributes.NowAndGood, false);

            result.CommErrorOnOutputProperty = false;
            return result;
        }

        /// <summary>
        /// Returns events for two consecutive weeks. Each TPG item holds Start and End as offsets
        /// from the week start, while special events hold absolute times stored as TimeSpan ticks.
        /// The dictionary is keyed by events.Count at insertion, so keys run 0..n-1 and
        /// events[events.Count - 1] is always the last event added. Event ends are inclusive:
        /// consecutive events are separated by one second.
        /// </summary>
        private Dictionary<int, PlanningCalendarEvent> CreateCalendarValueFromTpg(Dictionary<int, PlanningCalendarEvent> events, TPGValue tpgValue, TPGValue tpgValueNext, int month)
        {
            var items = tpgValue.GetItemsCopy();
            var specialItems = tpgValue.GetSpecialEventsCopy();
            TPGItem specialItem = new TPGItem();

            DateTime dtStart = DateTime.MinValue;

            // Base instant for all item offsets, moved forward seven days after each week.
            dtStart = DateTime.Now.StartOfWeek(DayOfWeek.Monday);
            int specialItemIndex = 0;
            if (specialItems.Length != 0)
            {
                int specIndex = 0;

                // Skips special events that ended at or before the week start; if all ended,
                // specialItem stays a default item with Start equal to End, which the check
                // further down uses to skip special handling.
                while (specIndex < specialItems.Length && specialItems[specIndex].End.Ticks <= dtStart.Ticks)
                {
                    specIndex++;
                }

                if (specIndex < specialItems.Length)
                {
                    specialItem = specialItems[specIndex];
                    specialItemIndex = specIndex;
                }
            }

            // Two passes; the second reuses whichever item and special lists were selected last,
            // which may already be the next month's.
            for (int week = 0; week < 2; week++)
            {
                bool beginingOfWeek = true;
                for (int index = 0; index < items.Length; index++)
                {
                    var item = items[index];

                    if (index == 0)
                    {
                        // When the week's first item starts after offset zero, a synthetic item
                        // fills the gap from 00:00 with the last item's values, and index-- makes
                        // the next pass handle the real item 0. Example: first item at 06:00 and
                        // last item value 3 give a 00:00–06:00 event with value 3. beginingOfWeek
                        // is false by then, so the filler is added once.
                        if (beginingOfWeek && item.Start.Ticks != 0)
                        {
                            //continues from last week - copy last hour
                            TPGItem lastItem = items[items.Length - 1];
                            item = new TPGItem()
                            {
                                Start = TimeSpan.Zero,
                                End = item.Start,
                                Int64Value = lastItem.Int64Value,
                                BoolValue = lastItem.BoolValue,
                                DoubleValue = lastItem.DoubleValue,
                                ID = 0
                            };
                            index--;
                        }
                    }

                    beginingOfWeek = false;

                    DateTime dtItemStart = dtStart + item.Start;
                    DateTime dtItemEnd = dtStart + item.End;

                    // month % 12 + 1 is the following month, e.g. 12 gives 1. When an item starts
                    // there, the code switches to the next month's items and special events, pulls
                    // the start back to the first of that month at 00:00, and finds the first item
                    // whose end reaches that start.
                    if (dtItemStart.Month == month % 12 + 1)
                    {
                        items = tpgValueNext.GetItemsCopy();
                        specialItems = tpgValueNext.GetSpecialEventsCopy();
                        specialItemIndex = 0;
                        if (specialItems.Length != 0)
                        {
                            specialItem = specialItems[0];
                        }
                        else
                        {
                            specialItem = new TPGItem();
                        }
                        // Example: an item starting February 1 at 04:00 is moved to February 1 at
                        // 00:00, one second after the previous event's clamped end of January 31
                        // 23:59:59.
                        dtItemStart = new DateTime(dtItemStart.Year, dtItemStart.Month, 1, 0, 0, 0);
                        item.Start = dtItemStart - dtStart;

                        dtItemEnd = dtStart + items[0].End;
                        index = 0;

                        while (dtItemStart.Ticks > dtItemEnd.Ticks && index + 1 < items.Length)
                        {
                            ++index;
                            dtItemEnd = dtStart + items[index].End;
                        }

                        item.End = items[index].End;
                        // After the switch, the checks here and below look for the month after the
                        // new one.
                        ++month;
                    }

                    // An item running into the following month is cut at the last second of its
                    // start month. DaysInMonth gives the day, e.g. 29 for February 2024.
                    if (dtItemEnd.Month == month % 12 + 1)
                    {
                        //we are at next month
                        var synchroTime = new DateTime(
                                                dtItemStart.Year,
                                                dtItemStart.Month,
                                                DateTime.DaysInMonth(dtItemStart.Year, dtItemStart.Month),
                                                23,
                                                59,
                                                59);
                        dtItemEnd = synchroTime;
                        item.End = synchroTime - dtStart;
                    }

                    // Default event for the item, replaced or shortened below when special events
                    // overlap it.
                    PlanningCalendarEvent calendarEvent = createPlannigCalendarEvent(dtItemStart, dtItemEnd, (int)item.Int64Value);

                    if ((specialItem.Start.Ticks >= dtItemStart.Ticks) || (dtItemEnd.Ticks >= specialItem.End.Ticks))
                    {
                        DateTime prevDt = dtStart + item.Start;
                        DateTime currentEnd = dtStart + item.End;

                        // Continues one second after the last recorded event, keeping the
                        // inclusive-end spacing.
                        if (events.Count > 0)
                        {
                            prevDt = events[events.Count - 1].Definition.End;
                            prevDt = prevDt.AddSeconds(1);
                        }

                        // default(DateTime) has zero ticks, so staticDt + specialItem.Start turns
                        // the special event's stored ticks into the matching DateTime.
                        DateTime staticDt = default(DateTime);

                        if (specialItem.Start.Ticks != specialItem.End.Ticks)
                        {
                            // Consumes special events that start before the item ends; each branch
                            // advances specialItemIndex, so the loop ends when the list is used
                            // up.
                            while (specialItem.Start.Ticks < dtItemEnd.Ticks && specialItemIndex < specialItems.Length)
                            {
                                // The special event lies inside the item, which is split into
                                // three events: the regular part up to one second before the
                                // special event, the special event, and the rest of the item,
                                // which becomes calendarEvent.
                                if ((dtItemStart.Ticks <= specialItem.Start.Ticks) &&
                                    (specialItem.End.Ticks <= dtItemEnd.Ticks))
                                {
                                    if (prevDt.Ticks < specialItem.Start.Ticks)
                                    {
                                        PlanningCalendarEvent prevEv = createPlannigCalendarEvent(prevDt, staticDt + specialItem.Start, (int)item.Int64Value);
                                        prevEv.Definition.End = prevEv.Definition.End.AddSeconds(-1);
                                        events.Add(events.Count, prevEv);
                                    }

                                    PlanningCalendarEvent newEv = createPlannigCalendarEvent(staticDt + specialItem.Start, staticDt + specialItem.End, (int)specialItem.Int64Value);
                                    newEv.Definition.End = newEv.Definition.End.AddSeconds(-1);
                                    events.Add(events.Count, newEv);

                                    calendarEvent = createPlannigCalendarEvent(staticDt + specialItem.End, dtItemEnd, (int)item.Int64Value);
                                    prevDt = staticDt + specialItem.End;
                                    prevDt.AddSeconds(1);

                                    specialItemIndex++;
                                    if (specialItemIndex < specialItems.Length)
                                    {
                                        specialItem = specialItems[specialItemIndex];
                                    }
                                }
                                else if ((dtItemEnd.Ticks > specialItem.Start.Ticks) && (specialItem.End.Ticks >= dtItemEnd.Ticks))
                                {
                                    // The special event starts inside the item and runs past its
                                    // end. The regular part is closed one second before the
                                    // special event, and calendarEvent becomes the special event
                                    // itself.
                                    if (prevDt.Ticks < specialItem.Start.Ticks)
                                    {
                                        calendarEvent.Definition.End = staticDt + specialItem.Start;
                                        calendarEvent.Definition.End = calendarEvent.Definition.End.AddSeconds(-1);
                                        events.Add(events.Count, calendarEvent);
                                    }

                                    // Skips items whose end lies before the special event's end,
                                    // so they produce no events of their own.
                                    while (index + 1 < items.Length && (dtStart + items[index + 1].End).Ticks < specialItem.End.Ticks)
                                    {
                                        index++;
                                    }

                                    calendarEvent = createPlannigCalendarEvent(staticDt + specialItem.Start, staticDt + specialItem.End, (int)specialItem.Int64Value);
                                    calendarEvent.Definition.End = calendarEvent.Definition.End.AddSeconds(-1);

                                    specialItemIndex++;
                                    if (specialItemIndex < specialItems.Length)
                                    {
                                        specialItem = specialItems[specialItemIndex];
                                    }
                                }
                                else if ((dtItemStart.Ticks < specialItem.End.Ticks) &&
                                         (specialItem.End.Ticks < dtItemEnd.Ticks))
                                {
                                    calendarEvent.Definition.End = staticDt + specialItem.End;
                                    // The special event started before the item and ends inside
                                    // it; it is added with an inclusive end one second before its
                                    // stored end.
                                    PlanningCalendarEvent newEv = createPlannigCalendarEvent(staticDt + specialItem.Start, staticDt + specialItem.End + TimeSpan.FromSeconds(-1), (int)specialItem.Int64Value);
                                    events.Add(events.Count, newEv);
                                    specialItemIndex++;
                                    if (specialItemIndex < specialItems.Length)
                                    {
                                        specialItem = specialItems[specialItemIndex];
                                    }
                                }
                                else
                                {
                                    // The special event does not overlap the item: go on with the next one.
                                    specialItemIndex++;
                                    if (specialItemIndex < specialItems.Length)
                                    {
                                        specialItem = specialItems[specialItemIndex];
                                    }
                                }
                            }
                        }
                    }

                    // Chains the start to the previous event, e.g. a previous end of 05:59:59
                    // gives 06:00:00.
                    if (events.Count > 0)
                    {
                        calendarEvent.Definition.Start = events[events.Count - 1].Definition.End;
                        calendarEvent.Definition.Start = calendarEvent.Definition.Start.AddSeconds(1);
                    }

                    // Keying by the count keeps the keys contiguous and in insertion order.
                    events.Add(events.Count, calendarEvent);
                }

                dtStart = dtStart.AddDays(7);
            }

            return events;
        }

        private PlanningCalendarEvent createPlannigCalendarEvent(DateTime start, DateTime end, int value)
        {
            var planningCalendarEvent = new PlanningCalendarEvent();
            planningCalendarEvent.Definition.Start = start;
            planningCalendarEvent.Definition.End = end;
            planningCalendarEvent.Definition.Value = value;

            return planningCalendarEvent;
        }

        /// <summary>
        /// Drops the property references; Initialize has to run again before LocalRun.
        /// </summary>
        public override void Stop()
        {
            ResetHelperFields();
        }

        #endregion

        private void SetNewCalendarValue(PlanningCalendarEvents newValue, IRalrovoIdentity identity, IEventSystemRegister eventSystems, out bool logWritten)
        {
            m_Calendar.SetValue(newValue, ValuePropertyAttributes.NowAndGood, false);
            logWritten = eventSystems.AddNewEventOfDatapoint(m_ParentDataPoint.ParentProject.Id,
                    m_ParentDataPoint.Id, () => EventRecord.New(identity, "ACTION_EXEC",
                    "New Plan set on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));
        }

        public override ExecuteActionResult ExecuteAction(DPActionProperty action,
            ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
           return new ExecuteActionResult()
           {
               LogWritten = true,
               DetailedResult = null,
               Executed = true
           };

        }
        public override string DefaultName
        {
            get { return "planCalSplc"; }
        }

        /// <summary>
        /// Creates TPGValue from PlanningCalendarEvents
        /// </summary>
        /// <remarks>
        /// Create plan that starts on current week (beginning on Monday), ends next week.
        /// </remarks>
        /// <param name="utcNow">Now for calculation</param>
        /// <param name="project"></param>
        /// <param name="plan">Plan definition from HMI</param>
        public static TPGValue CreateTpgValue(DateTime utcNow, Project project, PlanningCalendarEvents plan)
        {
            // Index of first event end date >= now
            // not using more robust (starts before now, ends after now) because duration might be 4 minutes, we do not care about changes twice an hour

            // it might even be finer to assume that HMI prepares the right plan
            int planIx = Array.BinarySearch(plan.Events_MustBeSortedByStart,
                new PlanningCalendarEvent { Definition = new PlanningCalendarEventDefinition { End = utcNow } },
                PlanningCalendarEventEndComparer.Default);

            // not found, but which of two positions shall we use? Must use index following the event before plan event end belongs
            if (planIx < 0)
                planIx = (~planIx);

            if (planIx < 0)
                planIx = 0;

            // Each kept event adds at most two items: one for its start value and one for the
            // return to the default.
            var resultItems = new List<TPGItem>(10);

            // The first enabled event fixes the week origin (Monday, project local time) and a
            // limit one week after its clamped start; disabled events never set it.
            bool first = true;
            DateTime dtWeekStart = DateTime.MinValue;
            DateTime dtWeekEnd = DateTime.MinValue;
            DateTime dtLimitWeek = DateTime.MinValue;

            for (int i = planIx; i < plan.Events_MustBeSortedByStart.Length; i++)
            {
                if (plan.Events_MustBeSortedByStart[i].Definition.State == PlanningEventState.Disabled)
                    continue;

                var item = plan.Events_MustBeSortedByStart[i].Definition;
                // Clamps each event to the window from utcNow to utcNow plus seven days. Example:
                // an event from 08:00 to 10:00 with utcNow at 09:00 starts at 09:00.
                if (item.Start < utcNow)
                    item.Start = utcNow;
                if (item.End > utcNow.AddDays(7.0))
                    item.End = utcNow.AddDays(7.0);
                // Offsets are taken in project local time, so the TPG follows the project's clock.
                var dtProjectStart = project.GetProjectLocalTimeFromUtcTime(item.Start);
                var dtProjectEnd = project.GetProjectLocalTimeFromUtcTime(item.End);

                if (first)
                {
                    first = false;

                    dtWeekStart = dtProjectStart.StartOfWeek(DayOfWeek.Monday);
                    dtLimitWeek = item.Start + m_Week;
                }

                // my si zacatek a konec planovaci udalosti vzdycky posunem na tyden zpet (= od pondeli 00:00:00)

                if (item.Start < dtLimitWeek)
                    resultItems.Add(new TPGItem() { Start = new TimeSpan((dtProjectStart - dtWeekStart).Ticks % m_Week.Ticks), Int64Value = item.Value,
                        BoolValue = item.Value > 0, DoubleValue = item.Value, ID = item.Id });

                // An event ending inside the limit adds an item that switches back to
                // plan.DefaultValue at its end. The modulo folds offsets of a week or more back
                // into one week: an end on the following Monday at 02:00 is 7d02h from the origin
                // and becomes 02:00.
                if (item.End < dtLimitWeek)
                    resultItems.Add(new TPGItem() { Start = new TimeSpan((dtProjectEnd - dtWeekStart).Ticks % m_Week.Ticks), Int64Value = plan.DefaultValue,
                        BoolValue = plan.DefaultValue > 0, DoubleValue = plan.DefaultValue, ID = 0 });

                // skip events starting before the end of this one
                while (i + 1 < plan.Events_MustBeSortedByStart.Length && plan.Events_MustBeSortedByStart[i + 1].Definition.Start < item.End)
                    i++;
            }
            return TPGValue.CreateWellDefined(resultItems.ToArray());
        }

        private void WriteNewValueIfChanged()
        {
            var tpgValue = CreateTpgValue(DateTime.UtcNow.AddDays(-1), m_ParentDataPoint.ParentProject, m_Calendar.GetTypedValue<PlanningCalendarEvents>());
            TPGValue value;
            try
            {
                value = m_TpgDefinition.GetTypedValue<TPGValue>();
            }
            catch
            {
                value = TPGValue.CreateMinimalWellDefined();
            }

            if (!value.Equals(tpgValue))
            {
                m_TpgDefinition.SetValue(tpgValue, ValuePropertyAttributes.NowAndGood, false); //Write is not possible when setting custom timestamp setting.
            }
        }
    }
}
