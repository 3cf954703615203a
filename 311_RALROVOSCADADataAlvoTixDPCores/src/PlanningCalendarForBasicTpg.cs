/*
 * Keeps a planning calendar on its parent data point, turns it into a weekly time program, and
 * publishes the calendar's current title. Initialize binds the properties and restores the
 * calendar saved in project storage. LocalRun recalculates at most once a minute while
 * PlanningCalendarSetTPG is 1 or absent. It writes the program from CreateTpgValue, or an all-zero
 * program when ForceTurnOff is 1, into TPGDefinition or the current month's property, then
 * refreshes Output. ExecuteAction, DeleteEventsFromLayer and SetEmailForNotifications save a
 * changed calendar and reset m_NextCalculation so the next LocalRun recalculates. One static
 * semaphore shared by every instance serializes these steps.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.ProjectStorage.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ActionProperty = RALROVO.SCADA.Data.BasicDPProperties.ActionProperties.PlanningCalendarSetActionProperty;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    [SerializationGuid("12641619-2BDE-440B-AD17-BC8625BF20B7")]
    public class PlanningCalendarForBasicTpg : Shared.Data.DPCore
    {
        #region Fields
        /// <summary>
        /// When this property exists it receives the program; when it is missing, Initialize binds
        /// twelve monthly properties instead.
        /// </summary>
        public const string TpgDefinitionPropertyName = "TPGDefinition";
        /// <summary>
        /// Optional number property; only the exact value 1 switches the program to a single
        /// all-zero item.
        /// </summary>
        private const string ForceTurnOffPropertyName = "ForceTurnOff";
        /// <summary>
        /// Optional number property; only the exact value 1 lets LocalRun recalculate, and a
        /// missing property counts as 1.
        /// </summary>
        private const string PlanningCalendarSetTPGPropertyName = "PlanningCalendarSetTPG";
        public const string TpgSetupPropertyName = "TPGSetup";

        private ILogger m_Logger;
        private PlanningCalendarValueProperty m_Calendar;
        private Shared.Data.DPValueProperty m_TpgDefinition;
        private Shared.Data.DPValueProperty m_TpgSetup;
        private Shared.Data.DPValueProperty m_Output;
        private Shared.Data.DPValueProperty m_ForceTurnOff;
        private Shared.Data.DPValueProperty m_PlanningCalendarSetTPG;
        /// <summary>
        /// Earliest UTC time of the next recalculation; UtcMin makes the next LocalRun recalculate
        /// at once.
        /// </summary>
        private DateTime m_NextCalculation = DateTimeHelper.UtcMin;
        /// <summary>
        /// Keyed 1 to 12 like DateTime.Month and filled only when TPGDefinition is missing.
        /// </summary>
        private Dictionary<int, Shared.Data.DPValueProperty> m_TpgDefinitionMonths = new Dictionary<int, Shared.Data.DPValueProperty>();
        #endregion
        #region Constructor
        public PlanningCalendarForBasicTpg(Shared.Data.DataPoint parentDataPoint) : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        /// <summary>
        /// Stop calls this too, so after Stop the methods that check m_Calendar for null do nothing
        /// until Initialize binds it again.
        /// </summary>
        private void ResetHelperFields()
        {
            m_Calendar = null;
            m_TpgDefinition = null;
            m_TpgSetup = null;
        }
        #endregion
        #region Set up
        public override void CreateDefaultProperties(Shared.Data.PropertyTypeSelector propertySelection)
        {
            // Bitwise test, so one call can create value properties, action properties or both.
            if ((propertySelection & Shared.Data.PropertyTypeSelector.Value) == Shared.Data.PropertyTypeSelector.Value)
            {
                m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", String.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(m_Calendar);
                m_TpgDefinition = m_ParentDataPoint.GetValueProperty(TpgDefinitionPropertyName);
                if (m_TpgDefinition != null)
                {
                    // The existing TPGDefinition property is added to the data point again when it
                    // is found.
                    m_ParentDataPoint.AddValueProperty(m_TpgDefinition);
                }
            }
            if ((propertySelection & Shared.Data.PropertyTypeSelector.Action) == Shared.Data.PropertyTypeSelector.Action)
            {
                // ExecuteAction later finds the calendar through this action's
                // DefinitionPropertyName and needs the parameter wrapper that belongs to this
                // action type.
                var action = new PlanningCalendarSetActionProperty("SET", "PlanningCalendar", m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(action);
            }
        }

        /// <summary>
        /// Initialize loads under this key and every save uses it, so loading and saving stay
        /// paired only while both go through this method.
        /// </summary>
        private ScadaDataId GetStoreId(Guid projectId, Guid dpId)
        {
            return ScadaDataId.FromSimpleParents(projectId, "plancalval", XmlConvert.ToString(dpId), "plancal");
        }

        public override bool Initialize(Shared.Data.RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            // A failure to create the logger is swallowed, so m_Logger may stay null.
            try { m_Logger = serverEnvironment.LoggerFactory?.CreateLogger<PlanningCalendarForBasicTpg>(); } catch { }
            // Passed by ref to every property check below, so one flag carries the result of all
            // of them.
            bool OK = true;

            var NumberType = typeof(double);
            var StringType = typeof(string);
            var BasicTpgType = typeof(BasicTpgValue);
            var PlanCalEventsType = typeof(PlanningCalendarEvents);

            // Forces the first LocalRun after Initialize to recalculate.
            m_NextCalculation = DateTimeHelper.UtcMin;

            m_Calendar = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, "PlanningCalendar", true, PlanCalEventsType, PlanCalEventsType, serverEnvironment) as PlanningCalendarValueProperty;
            m_TpgDefinition = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, TpgDefinitionPropertyName, false, BasicTpgType, BasicTpgType, serverEnvironment);
            // Without a single definition property, the program goes to a per-month property
            // chosen at run time.
            if (m_TpgDefinition == null)
            {
                for (int m = 1; m <= 12; m++)
                {
                    string propertyName = string.Format("TPGDefinitionMonth{0}", m);
                    m_TpgDefinitionMonths[m] = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, propertyName, true, BasicTpgType, BasicTpgType, serverEnvironment);
                }
            }
            m_TpgSetup = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, TpgSetupPropertyName, true, typeof(TPGSetupValue), null, serverEnvironment);
            m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, "Output", true, StringType, StringType, serverEnvironment);
            m_ForceTurnOff = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, ForceTurnOffPropertyName, false, NumberType, null, serverEnvironment);
            m_PlanningCalendarSetTPG = m_ParentDataPoint.GetAndCheckValueProperty(ref OK, PlanningCalendarSetTPGPropertyName, false, NumberType, null, serverEnvironment);

            // The saved calendar is restored only when every property check passed.
            if (OK)
            {
                // An exception during load or restore is swallowed, and the calendar keeps the
                // value it had.
                try
                {
                    ScadaDataId storeId = GetStoreId(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id);
                    Func<string> domainId = serverEnvironment.CreateProjectGetter(m_ParentDataPoint.ParentProject.Id, (p) => p.Domain);
                    // Blocks on the asynchronous load, because Initialize is synchronous.
                    PlanningCalendarEvents storedValue = serverEnvironment.Storage.LoadFileDeserializeAsync
                                        <PlanningCalendarEvents>(domainId, storeId, "http://dev.vendor.example/scada/datapoints", "planCalStoredValue").GetAwaiter().GetResult();

                    // The blacklist notifications come from the live calendar, not from the saved
                    // copy.
                    storedValue.UserBlacklistNotifications = m_Calendar.GetTypedValue<PlanningCalendarEvents>().UserBlacklistNotifications;

                    // A saved value without layers is not applied.
                    if (storedValue.Layers != null)
                    {
                        m_Calendar.SetValue(storedValue, Shared.Data.ValuePropertyAttributes.NowAndGood, false);
                    }
                }
                catch { }
            }

            return OK;
        }

        #endregion
        #region LocalRun

        /// <summary>
        /// Week length; item start times are taken modulo this, so each one falls within one week.
        /// </summary>
        static readonly TimeSpan m_Week = TimeSpan.FromDays(7);

        /// <summary>
        /// Static with a count of 1, so one lock serializes calendar changes and recalculation
        /// across all instances of this class.
        /// </summary>
        static SemaphoreSlim m_ActionExecutionLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Cap on the number of items in one weekly program.
        /// </summary>
        static int m_MaxTPGItems = 40;



        /// <summary>
        /// Reads both flags before taking the lock, then recalculates at most once a minute, then
        /// always rewrites Output.
        /// </summary>
        public override Shared.Data.LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            double forceTurnOff = 0;
            if (m_ForceTurnOff != null)
            {
                forceTurnOff = m_ForceTurnOff.GetTypedValue<double>();
            }

            double setTPG = 1;
            if (m_PlanningCalendarSetTPG != null)
            {
                setTPG = m_PlanningCalendarSetTPG.GetTypedValue<double>();
            }

            m_ActionExecutionLock.Wait();
            try
            {
                // Exact comparison: a PlanningCalendarSetTPG of 0.5 or 2 blocks recalculation just
                // as 0 does.
                if (m_NextCalculation <= DateTime.UtcNow && setTPG == 1)
                {
                    // Set before the work, so a recalculation that throws still waits a minute
                    // before the next try.
                    m_NextCalculation = DateTime.UtcNow.AddMinutes(1);

                    if (m_TpgDefinition == null)
                    {
                        // Month is taken from local time, so in March the program goes to
                        // TPGDefinitionMonth3.
                        var now = DateTime.Now;
                        // The program is forced off only when ForceTurnOff exists and equals 1.
                        WriteNewValueIfChanged((m_ForceTurnOff != null) && (forceTurnOff == 1), m_TpgDefinitionMonths[now.Month]);
                    }
                    else
                    {
                        WriteNewValueIfChanged((m_ForceTurnOff != null) && (forceTurnOff == 1), m_TpgDefinition);
                    }
                }
            }
            finally
            {
                m_ActionExecutionLock.Release();
            }

            Shared.Data.LocalRunResult result = new Shared.Data.LocalRunResult();
            result.CommErrorOnOutputProperty = false;
            Shared.Data.ValuePropertyAttributes attr = default;
            // Reads Output's own attributes so that rewriting the text keeps them.
            m_Output.GetTypedValue<string>(out attr);
            setOutputPropertyValue(attr);
            return result;
        }

        /// <summary>
        /// The text is the calendar's title at the current UTC time, written with the attributes
        /// passed in.
        /// </summary>
        private void setOutputPropertyValue(Shared.Data.ValuePropertyAttributes sourceAttrs)
        {
            if (m_ForceTurnOff != null)
            {
                var value = (double)m_ForceTurnOff.GetValue();
            }

            string v = m_Calendar.GetActualValueTitle(DateTime.UtcNow);
            m_Output.SetValue(v, sourceAttrs, false);
        }

        /// <summary>
        /// Sets only Start, End and Value; every other field of the definition keeps what the
        /// constructor gave it.
        /// </summary>
        private PlanningCalendarEvent createPlannigCalendarEvent(DateTime start, DateTime end, int value)
        {
            PlanningCalendarEvent planningCalendarEvent = new PlanningCalendarEvent();
            planningCalendarEvent.Definition.Start = start;
            planningCalendarEvent.Definition.End = end;
            planningCalendarEvent.Definition.Value = value;
            return planningCalendarEvent;
        }

        #endregion
        #region Stop

        public override void Stop()
        {
            ResetHelperFields();
        }

        #endregion
        #region ExecuteAction

        /// <summary>
        /// Commits the new calendar with current time and good quality, then adds an ACTION_EXEC
        /// event with the data point's path; logWritten is whatever the event system returns.
        /// </summary>
        private void SetNewCalendarValue(PlanningCalendarEvents newValue, IRalrovoIdentity identity, Shared.Events.IEventSystemRegister eventSystems, out bool logWritten)
        {
            //	commit new value to figure, write to virtual point and save the plan object
            m_Calendar.SetValue(newValue, Shared.Data.ValuePropertyAttributes.NowAndGood, false);

            //	log the change to event system
            logWritten = eventSystems.AddNewEventOfDatapoint(
                                        m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id,
                                        () => EventRecord.New(identity, "ACTION_EXEC", "New Plan set on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));
        }


        /// <summary>
        /// Saves the changed calendar before setting it, so a failed save throws out with the
        /// calendar unchanged and the lock released. On success it refreshes Output and forces
        /// recalculation. With no bound calendar it does nothing.
        /// </summary>
        public async Task DeleteEventsFromLayer(string layerName, DateTime from, DateTime to, PrincipalBase principal, IServerEnvironment serverEnvironment, Shared.Data.DataPoint dp)
        {
            if (m_Calendar != null)
            {
                m_ActionExecutionLock.Wait();
                try
                {
                    PlanningCalendarEvents actValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>();
                    PlanningCalendarEvents newValue = actValue.DeleteEventsFromLayer(layerName, from, to, principal);

                    ScadaDataId key = GetStoreId(dp.ParentProject.Id, dp.Id);

                    VacuumParams vacuumParams = new VacuumParams { KeepNumber = 0 };

                    // Author is null when the principal or its identity is missing.
                    await serverEnvironment.Storage.SaveFileQueueAsync(key, newValue, "http://dev.vendor.example/scada/datapoints", "planCalStoredValue", new SaveFileOptions { Author = principal?.Identity?.Fullname, VacuumParams = vacuumParams });

                    m_Calendar.SetValue(newValue, Shared.Data.ValuePropertyAttributes.NowAndGood, false);

                    setOutputPropertyValue(Shared.Data.ValuePropertyAttributes.NowAndGood);
                    m_NextCalculation = DateTimeHelper.UtcMin;
                }
                finally
                {
                    m_ActionExecutionLock.Release();
                }
            }
        }

        /// <summary>
        /// Returns 0 when no calendar is bound. The statistic type is parsed by enum name, and a
        /// name that does not parse throws.
        /// </summary>
        public long GetStatistics(string layerName, string valueType, int value, DateTime from, DateTime to, PrincipalBase principal, IServerEnvironment serverEnvironment, Shared.Data.DataPoint dp)
        {
            long result = 0;

            if (m_Calendar != null)
            {
                lock (m_ActionExecutionLock)
                {
                    PlanningCalendarEvents actValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>();

                    PlanningStatValueType stat;

                    if (Enum.TryParse(valueType, out stat))
                    {
                        // Integer division drops any remainder of the raw statistic.
                        result = actValue.GetStatistics(layerName, stat, value, from, to) / 36000000000;
                    }
                    else throw new Exception();
                }
            }

            return result;
        }

        /// <summary>
        /// Same save-then-set order as DeleteEventsFromLayer, but Output is not refreshed here;
        /// only the recalculation is forced.
        /// </summary>
        public async Task SetEmailForNotifications(string emailForNotifications, PrincipalBase principal, IServerEnvironment serverEnvironment, Shared.Data.DataPoint dp)
        {
            if (m_Calendar != null)
            {
                m_ActionExecutionLock.Wait();
                try
                {
                    PlanningCalendarEvents actValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>();

                    PlanningCalendarEvents newValue = actValue.SetEmailForNotifications(emailForNotifications, principal);

                    ScadaDataId key = GetStoreId(dp.ParentProject.Id, dp.Id);

                    VacuumParams vacuumParams = new VacuumParams { KeepNumber = 0 };

                    await serverEnvironment.Storage.SaveFileQueueAsync(key, newValue, "http://dev.vendor.example/scada/datapoints", "planCalStoredValue", new SaveFileOptions { Author = principal?.Identity?.Fullname, VacuumParams = vacuumParams });


                    m_Calendar.SetValue(newValue, Shared.Data.ValuePropertyAttributes.NowAndGood, false);

                    m_NextCalculation = DateTimeHelper.UtcMin;
                }
                finally
                {
                    m_ActionExecutionLock.Release();
                }
            }
        }

        /// <summary>
        /// Handles only the planning-calendar set action with its own parameter wrapper, and only
        /// when the named definition property is a planning calendar; in every other case it
        /// returns Nothing without changing anything.
        /// </summary>
        public override Shared.Data.ExecuteActionResult ExecuteAction(Shared.Data.DPActionProperty action, Shared.Data.ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
        {
            Shared.Data.ExecuteActionResult result = Shared.Data.ExecuteActionResult.Nothing;
            ActionProperty actionProperty = action as ActionProperty;

            if (m_ParentDataPoint != null && actionProperty != null && parameter is PlanningCalendarSetActionPropertySerializationWrapper)
            {
                PlanningCalendarValueProperty definition = m_ParentDataPoint.GetValueProperty(actionProperty.DefinitionPropertyName) as PlanningCalendarValueProperty;

                PlanningCalendarSetActionWrapperValue planChangeRequest = (PlanningCalendarSetActionWrapperValue)parameter.Value;

                if (definition != null)
                {
                    // The parameter's timestamp, or now, stamps both the new calendar value and
                    // the Output refresh.
                    Shared.Data.ValuePropertyAttributes attr = new Shared.Data.ValuePropertyAttributes(parameter?.Timestamp ?? DateTime.UtcNow, Shared.Data.ValuePropertyQuality.Good);

                    m_ActionExecutionLock.Wait();
                    try
                    {
                        PlanningCalendarEvents actValue = definition.GetTypedValue<PlanningCalendarEvents>();

                        DateTime start, end;
                        List<string> monthTpgChanges;
                        List<PlanningEventChange> eventChanges;
                        // Start, end and the change lists come from the old value and are used
                        // only for the notification mail.
                        actValue.GetStartEndChanges(planChangeRequest, out start, out end, out monthTpgChanges, out eventChanges, principal);

                        PlanningCalendarApplyChangesResult resultOfApply = default;
                        PlanningCalendarEvents newValue = actValue.CreateNewValueByApplyingChangesAndGetResult(planChangeRequest, out resultOfApply, principal, true);

                        //
                        // mail notifications
                        //
                        if (principal != null)
                        {
                            // Mail goes out only when a principal is present, that principal may
                            // send notifications, and an address is set; the address is put in
                            // Bcc.
                            if (actValue.UserCanSentNotification(principal) && actValue.EmailForNotifications != null && actValue.EmailForNotifications != "")
                            {
                                // The changed range is shown in project local time.
                                DateTime localStart = action.ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(start);
                                DateTime localEnd = action.ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(end);

                                string emailBody = actValue.GetEmailBodyWithChanges(localStart, localEnd, newValue, principal, monthTpgChanges, action.ParentDataPoint, eventChanges);

                                // An empty body means there is nothing to report, so no mail is
                                // queued.
                                if (emailBody != "")
                                {
                                    RALROVOMailMessage mail = new RALROVOMailMessage();
                                    mail.From = "Cymerex Notifications";
                                    mail.ToBcc = actValue.EmailForNotifications;
                                    mail.Subject = "Úprava plánovacího kalendáře - " + action.ParentDataPoint.Name;
                                    mail.BodyText = emailBody;
                                    serverEnvironment.NotificationServices.QueueSendMail(mail);
                                }
                            }
                        }

                        result.DetailedResult = resultOfApply;

                        // Save new stored plan value
                        ScadaDataId key = GetStoreId(action.ParentDataPoint.ParentProject.Id, action.ParentDataPoint.Id);

                        VacuumParams vacuumParams = new VacuumParams { KeepNumber = 0 };

                        // Blocks until the save finishes; if it throws, the calendar is not
                        // updated and the lock is still released.
                        serverEnvironment.Storage.SaveFileQueueAsync(key, newValue, "http://dev.vendor.example/scada/datapoints", "planCalStoredValue", new SaveFileOptions { Author = principal?.Identity?.Fullname, VacuumParams = vacuumParams }).GetAwaiter().GetResult();

                        //	commit new value to figure, write to virtual point and save the plan object
                        definition.SetValue(newValue, attr, false);

                        // Makes the next LocalRun rebuild the program from the new calendar.
                        m_NextCalculation = DateTimeHelper.UtcMin;
                    }
                    finally
                    {
                        m_ActionExecutionLock.Release();
                    }

                    // Reported as not logged, since no event record is written on this path.
                    result.LogWritten = false;
                    result.Executed = true;
                    // Runs after the lock is released, so Output reflects the new calendar right
                    // away.
                    setOutputPropertyValue(attr);

                    return result;
                }
            }
            return Shared.Data.ExecuteActionResult.Nothing;
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Scans the sum layer's events, sorted by start, over a seven-day window that starts two
        /// hours before today's UTC midnight. It emits a value item at each event start and a
        /// default item where a gap follows. Start times are offsets from the Monday that begins
        /// utcNow's week, taken modulo one week.
        /// </summary>
        public static BasicTpgValue CreateTpgValue(DateTime utcNow, Shared.Data.Project project, PlanningCalendarEvents plan)
        {
            PlanningCalendarEvent[] items = plan.GetSumLayer().Events_MustBeSortedByStart;

            DateTime start = DateTime.UtcNow.Date.Add(new TimeSpan(-2, 0, 0));
            int index = Array.BinarySearch(items, new PlanningCalendarEvent()
            {
                Definition = new PlanningCalendarEventDefinition { End = start }
            }, PlanningCalendarEventEndComparer.Default
                );
            // BinarySearch is negative unless some event ends exactly at the window start; the
            // scan then begins at 0, and the skip below passes over earlier events.
            if (index < 0)
            {
                index = 0;
            }

            var itemList = new List<BasicTpgValueItem>(10);
            bool mustSetStart = true;
            DateTime utcTpgStart = DateTime.MinValue;
            DateTime utcTpgEnd = DateTime.MinValue;
            utcTpgStart = utcNow.StartOfWeek(DayOfWeek.Monday);
            utcTpgEnd = start.AddDays(7);

            //
            // filling itemList
            // from actual week start to end
            //
            while (index < items.Length)
            {
                // Disabled events and events that ended before the window add nothing.
                if (items[index].Definition.State == PlanningEventState.Disabled || items[index].Definition.End < start)
                {
                    index++;
                    continue;
                }

                PlanningCalendarEventDefinition definition = items[index].Definition;

                // utcFrom and utcTo hold the event's start and end converted to project local
                // time.
                DateTime utcFrom = project.GetProjectLocalTimeFromUtcTime(definition.Start);
                DateTime utcTo = project.GetProjectLocalTimeFromUtcTime(definition.End);


                // An event already running at the window start is clipped to begin there.
                if (definition.Start < start)
                {
                    utcFrom = start;
                }

                if (definition.End > utcTpgEnd)
                {
                    utcTo = utcTpgEnd;
                }

                // Events are sorted by start, so once one begins at or after the window end, the
                // scan stops.
                if (utcFrom >= utcTpgEnd)
                {
                    break;
                }

                if (mustSetStart)
                {
                    mustSetStart = false;

                    // A default item fills the span from the window start up to the first event.
                    if (itemList.Count == 0 && utcFrom > start)
                    {
                        // Example: with the week origin on Monday 00:00 and the window start on
                        // Wednesday 22:00, the offset is 2 days 22 hours; a time nine days after
                        // the origin becomes 2 days.
                        itemList.Add(new BasicTpgValueItem { StartTime = new TimeSpan((start - utcTpgStart).Ticks % m_Week.Ticks),
                            Int16Value = (short)plan.DefaultValue, BoolValue = plan.DefaultValue > 0, Float32Value = plan.DefaultValue });
                    }
                }

                if (utcFrom < utcTpgEnd)
                {
                    // The item's value comes from the event's own parent layer.
                    long currValue = plan.Layers[definition.ParentLayer].GetItemIntValue(definition);

                    // BoolValue is true only for exactly 1, while default items use DefaultValue >
                    // 0.
                    itemList.Add(new BasicTpgValueItem
                    {
                        StartTime = new TimeSpan((utcFrom - utcTpgStart).Ticks % m_Week.Ticks),
                        Int16Value = (short)currValue,
                        BoolValue = (currValue == 1),
                        Float32Value = currValue
                    });
                }

                // After an event ends inside the window, the default value returns unless the next
                // event starts exactly then or earlier.
                if (utcTo < utcTpgEnd && (
                    index + 1 >= items.Length || utcTo < project.GetProjectLocalTimeFromUtcTime(items[index + 1].Definition.Start))
                   )
                {
                    itemList.Add(new BasicTpgValueItem
                    {
                        StartTime = new TimeSpan((utcTo - utcTpgStart).Ticks % m_Week.Ticks),
                        Int16Value = (short)plan.DefaultValue,
                        BoolValue = plan.DefaultValue > 0,
                        Float32Value = plan.DefaultValue
                    });
                }
                // Skips events that start before this one ends, and zero-length events, so the
                // first of overlapping events wins.
                while (
                        (++index) < items.Length &&
                        (items[index].Definition.Start < definition.End || items[index].Definition.Start == items[index].Definition.End)
                      )
                { }
            }


            //
            //additions
            //
            if (itemList.Count == 0)
            {
                itemList.Add(new BasicTpgValueItem
                {
                    StartTime = new TimeSpan(0),
                    Int16Value = (short)plan.DefaultValue,
                    BoolValue = plan.DefaultValue > 0,
                    Float32Value = plan.DefaultValue
                });
            }

            // Drops items that repeat the previous Float32Value and keeps at most 40. This runs in
            // scan order, before the sort by StartTime below.
            var itemList2 = new List<BasicTpgValueItem>(itemList.Count);
            foreach (BasicTpgValueItem item in itemList)
            {
                if (m_MaxTPGItems <= itemList2.Count)
                {
                    break;
                }

                if (itemList2.Count == 0 || itemList2[itemList2.Count - 1].Float32Value != item.Float32Value)
                {
                    itemList2.Add(item);
                }
            }

            BasicTpgValue tpg = BasicTpgValue.CreateMinimalWellDefined();
            tpg.WeekItems = itemList2.OrderBy(i => i.StartTime).ToArray();
            return tpg;
        }

        /// <summary>
        /// Builds the program, empties its special events, and writes it only when its states
        /// differ from the stored program. If the stored value cannot be read, an empty program is
        /// compared instead.
        /// </summary>
        private void WriteNewValueIfChanged(bool disabled, Shared.Data.DPValueProperty tpgDefinition)
        {
            BasicTpgValue newTpgValue = BasicTpgValue.CreateMinimalWellDefined();
            if (!disabled)
            {
                //znovu vse prepocitame
                newTpgValue = CreateTpgValue(DateTime.UtcNow.AddDays(-1), m_ParentDataPoint.ParentProject, m_Calendar.GetTypedValue<PlanningCalendarEvents>());
            }
            else
            {
                //vypnuto -> vse 0
                var itemList = new List<BasicTpgValueItem>(1);
                // A single item at offset zero holds every output at zero for the whole week.
                itemList.Add(new BasicTpgValueItem
                {
                    StartTime = new TimeSpan(0),
                    Int16Value = 0,
                    BoolValue = false,
                    Float32Value = 0
                });

                newTpgValue.WeekItems = itemList.OrderBy(i => i.StartTime).ToArray();
            }

            //vse co bylo do ted je maximalne "upcoming event", po prepsani TPG tabulky jiz nemusi byt platne - smazeme
            newTpgValue.SpecialEvents = new BasicTpgSpecialEvent[0];

            //nacteme soucasnou definici
            BasicTpgValue oldTpgValue;
            Shared.Data.ValuePropertyAttributes attr = default;
            try
            {
                // A stored value that cannot be read as a program is compared as an empty program
                // instead.
                oldTpgValue = tpgDefinition.GetTypedValue<BasicTpgValue>();
                tpgDefinition.GetTypedValue<BasicTpgValue>(out attr);
            }
            catch
            {
                oldTpgValue = BasicTpgValue.CreateMinimalWellDefined();
            }

            if (oldTpgValue.EqualStates(newTpgValue) == false)
            {
                //zapiseme do DP jen pokud je zmena (tzn. min. jednou zapisem za 24h)
                tpgDefinition.SetValue(newTpgValue, Shared.Data.ValuePropertyAttributes.NowAndGood, false);
            }
        }
        #endregion

        /// <summary>
        /// Default name for data points that use this core.
        /// </summary>
        public override string DefaultName => "planCalSplc";
    }
}
