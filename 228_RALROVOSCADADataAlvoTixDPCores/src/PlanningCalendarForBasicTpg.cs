/*
 * Keeps a datapoint's weekly basic time program (TPG) in step with its planning calendar, and sets
 * an Output label from the calendar event that is active now. Initialize caches the datapoint's
 * value properties and restores the calendar from a per-datapoint stored file. LocalRun then
 * rebuilds one week of TPG items from the calendar's sum layer through CreateTpgValue, at most
 * once a minute and under a lock shared by all instances. It writes them to the single TPG
 * definition, or to the current month's definition, but only when they differ. ExecuteAction,
 * DeleteEventsFromLayer and SetEmailForNotifications change the calendar, save it under the same
 * store key and reset the next-calculation time, so the following LocalRun recomputes at once.
 * Stop clears the cached references, so Initialize has to run again before the next LocalRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using RALROVO.Core;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions;
using RALROVO.Core.Extensions.ConfigurationObjects;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Storage.Scada;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.CommunicationDPProperties;
using RALROVO.SCADA.Shared.Communication;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.Filters;
using RALROVO.SCADA.Shared.ExternalApplications;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Persistence.Storage;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
    /// <summary>
    /// Datapoint core that turns a planning calendar into a weekly basic time program (TPG) of the datapoint.
    /// </summary>
    [SerializationGuid("12641619-2BDE-440B-AD17-BC8625BF20B7")]
    public class PlanningCalendarForBasicTpg : DPCore
    {
        public override string DefaultName => "planCalSplc";

        /// <summary>
        /// Name of the single weekly TPG property; when the datapoint has no property of this name,
        /// Initialize falls back to twelve per-month properties instead.
        /// </summary>
        const string TpgDefinitionPropertyName = "TPGDefinition";

        /// <summary>
        /// XML namespace passed with the element name planCalStoredValue on every load and save of
        /// the stored calendar, so the read in Initialize matches what the edit methods write.
        /// </summary>
        const string StoreXmlNamespace = "http://dev.vendor.example/scada/datapoints";

        #region cache for fast code references
        //cache values - post init
        private PlanningCalendarValueProperty m_Calendar;
        private DPValueProperty m_TpgDefinition;
        private DPValueProperty m_TpgSetup;
        private DPValueProperty m_Output;
        private DPValueProperty m_ForceTurnOff;
        private DPValueProperty m_PlanningCalendarSetTPG;
        #endregion

        //local fields
        private DateTime m_NextCalculation = DateTimeHelper.UtcMin;
        /// <summary>
        /// Per-month TPG definitions keyed by calendar month 1 to 12; filled only in Initialize
        /// when TPGDefinition is absent, and LocalRun then writes the entry for the current local
        /// month, e.g. key 3 in March.
        /// </summary>
        private Dictionary<int, DPValueProperty> m_TpgDefinitionMonths = new Dictionary<int, DPValueProperty>();



        /// <summary>
        /// Creator setups only low level links between objects and resets values. In resulting state DataPoint is not usable yet (should not be used).
        /// </summary>
        /// <param name="parentDataPoint"></param>
        public PlanningCalendarForBasicTpg(DataPoint parentDataPoint)
            : base(parentDataPoint)
        {
            ResetHelperFields();
        }

        /// <summary>
        /// Clears only the calendar, TPG definition and TPG setup references; the other cached
        /// properties stay set until the next Initialize reassigns them.
        /// </summary>
        private void ResetHelperFields()
        {
            m_Calendar = null;
            m_TpgDefinition = null;
            m_TpgSetup = null;
        }


        /// <summary>
        /// Used during engineering, creates all DataPoint properties (by default with some reasonable naming and settings)
        /// </summary>
        public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
        {
            //create properties 
            if ((propertySelection & PropertyTypeSelector.ValueProperty) == PropertyTypeSelector.ValueProperty)
            {
                m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", string.Empty, m_ParentDataPoint);
                m_ParentDataPoint.AddValueProperty(m_Calendar);

                // Looks up an existing TPGDefinition property and adds it again; if none exists
                // nothing is added.
                m_TpgDefinition = m_ParentDataPoint.GetValueProperty(TpgDefinitionPropertyName);
                if (m_TpgDefinition != null)
                {
                    m_ParentDataPoint.AddValueProperty(m_TpgDefinition);
                }


            }

            // Adds a SET action bound by name to the PlanningCalendar property; ExecuteAction
            // later resolves the calendar through that name rather than through m_Calendar.
            if ((propertySelection & PropertyTypeSelector.ActionProperty) == PropertyTypeSelector.ActionProperty)
            {
                var setAction = new PlanningCalendarSetActionProperty("SET", "PlanningCalendar", m_ParentDataPoint);
                m_ParentDataPoint.AddActionProperty(setAction);

            }
        }

        /// <summary>
        /// Builds the storage key from the project id and the datapoint id, so every datapoint
        /// keeps its own stored calendar; Initialize loads and all three edit paths save under this
        /// same key.
        /// </summary>
        private ScadaDataId GetStoreId(Guid projectId, Guid dpId)
        {
            var id = ScadaDataId.FromSimpleParents(projectId, "plancalval", XmlConvert.ToString(dpId), "plancal");
            return id;
        }


        /// <summary>
        /// Used on every start of SCADA Server runtime after DataPoint properties are loaded before setting timestamp fixup
        /// </summary>
        /// <returns>Result of initialization or false if there is no need to proceeed with this datapoint during run.</returns>
        public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
        {
            // Setting the next calculation time to the minimum makes the first LocalRun after
            // start rebuild the TPG immediately.
            m_NextCalculation = DateTimeHelper.UtcMin;


            m_Calendar = m_ParentDataPoint.GetValueProperty("PlanningCalendar") as PlanningCalendarValueProperty;
            m_TpgDefinition = m_ParentDataPoint.GetValueProperty(TpgDefinitionPropertyName);
            // Without a single TPGDefinition property, the twelve monthly properties are cached so
            // LocalRun can write the one for the current month.
            if (m_TpgDefinition == null)
            {
                m_TpgDefinitionMonths[1] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth1");
                m_TpgDefinitionMonths[2] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth2");
                m_TpgDefinitionMonths[3] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth3");
                m_TpgDefinitionMonths[4] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth4");
                m_TpgDefinitionMonths[5] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth5");
                m_TpgDefinitionMonths[6] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth6");
                m_TpgDefinitionMonths[7] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth7");
                m_TpgDefinitionMonths[8] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth8");
                m_TpgDefinitionMonths[9] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth9");
                m_TpgDefinitionMonths[10] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth10");
                m_TpgDefinitionMonths[11] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth11");
                m_TpgDefinitionMonths[12] = m_ParentDataPoint.GetValueProperty("TPGDefinitionMonth12");
            }

            m_TpgSetup = m_ParentDataPoint.GetValueProperty("TPGSetup");
            m_Output = m_ParentDataPoint.GetValueProperty("Output");
            m_ForceTurnOff = m_ParentDataPoint.GetValueProperty("ForceTurnOff");
            m_PlanningCalendarSetTPG = m_ParentDataPoint.GetValueProperty("PlanningCalendarSetTPG");


            if (m_Calendar != null)
            {
                try
                {
                    var id = GetStoreId(m_ParentDataPoint.ParentProject.Id, m_ParentDataPoint.Id);
                    // .Result blocks until the stored calendar is read. A loaded value is applied
                    // only when it has layers, and any exception from the load is swallowed, so
                    // the calendar keeps its loaded property value and initialization still
                    // succeeds.
                    var calVal = serverEnvironment.Storage.LoadFileDeserializeAsync<PlanningCalendarEvents>(id, StoreXmlNamespace, "planCalStoredValue").Result;
                    if (calVal.Layers != null)
                    {
                        m_Calendar.SetValue(calVal, ValuePropertyAttributes.NowAndGood);
                    }
                }
                catch
                {
                }

                // The datapoint takes part in runs only when it has a PlanningCalendar property of
                // the expected type; otherwise Initialize returns false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static, so one lock is shared by every instance of this core; it serialises TPG
        /// recalculation in LocalRun with calendar edits and their saves.
        /// </summary>
        private static SemaphoreSlim m_ActionExecutionLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// One week, used as the modulus that folds item start offsets into the range from 0 up to
        /// 7 days.
        /// </summary>
        private static readonly TimeSpan m_Week = TimeSpan.FromDays(7);

        /// <summary>
        /// Used to "scan" local properties and/or read/write values outside a DataPoint
        /// </summary>
        /// <param name="localRunServices">APIs and methods to get access to local device services, values and methods</param>
        public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
        {
            var sourceAttrs = default(ValuePropertyAttributes);

            var result = new LocalRunResult();

            double forceTurnOff = 0;

            // A ForceTurnOff value of 1 replaces the planned week with a single off item and makes
            // the Output label use value 0.
            if (m_ForceTurnOff != null)
            {
                forceTurnOff = (double)m_ForceTurnOff.GetValue();
            }

            //if m_ForceTurnOff == 1 we want to turn off instantly

            double setPlanTPG = 1;
            // When the PlanningCalendarSetTPG property is missing, the flag stays 1 and TPG
            // writing is on; any other value stops the TPG from being rewritten, but Output is
            // still updated below.
            if (m_PlanningCalendarSetTPG != null)
            {
                setPlanTPG = (double)m_PlanningCalendarSetTPG.GetValue();
            }

            m_ActionExecutionLock.Wait();
            try
            {
                // Recalculation runs at most once a minute; the edit methods reset
                // m_NextCalculation to the minimum to force the next run to recalculate at once.
                if (m_NextCalculation <= DateTime.UtcNow && setPlanTPG == 1)
                {
                    m_NextCalculation = DateTime.UtcNow.AddMinutes(1);


                    if (m_TpgDefinition == null)
                    {
                        // Month selection uses local time (DateTime.Now), so the monthly
                        // definition switches at local midnight on the first of the month.
                        var now = DateTime.Now;
                        WriteNewValueIfChanged(m_ForceTurnOff != null && forceTurnOff == 1, m_TpgDefinitionMonths[now.Month]);
                    }
                    else
                    {
                        WriteNewValueIfChanged(m_ForceTurnOff != null && forceTurnOff == 1, m_TpgDefinition);
                    }
                }



            }
            finally
            {
                m_ActionExecutionLock.Release();
            }





            result.CommErrorOnOutputProperty = false;
            // This read only fills sourceAttrs with the Output property's current attributes; the
            // value itself is discarded, and the attributes are reused when the new label is
            // written.
            m_Output.GetTypedValue<string>(ref sourceAttrs);

            setOutputPropertyValue(sourceAttrs);

            return result;
        }

        /// <summary>
        /// Looks up the calendar event active at the current UTC time and turns it into a label
        /// through the TPG setup, so Output follows the calendar even when TPG writing is switched
        /// off.
        /// </summary>
        private void setOutputPropertyValue(ValuePropertyAttributes sourceAttrs)
        {
            double forceTurnOff = 0;

            if (m_ForceTurnOff != null)
            {
                forceTurnOff = (double)m_ForceTurnOff.GetValue();
            }

            var currentEvent = m_Calendar.FindItem(DateTime.UtcNow);


            var valueSetup = m_TpgSetup.GetTypedValue<TPGSetupValue>();

            var outValue = "";


            // When forced off, the first argument becomes 0 while the second and third still come
            // from the active event; the third argument is true only when the event value is
            // exactly 1.
            if (m_ForceTurnOff != null && forceTurnOff == 1)
            {
                outValue = valueSetup.GetItemLabel(0, currentEvent.Definition.Value, currentEvent.Definition.Value == 1);
            }
            else
            {
                outValue = valueSetup.GetItemLabel(currentEvent.Definition.Value, currentEvent.Definition.Value, currentEvent.Definition.Value == 1);
            }

            m_Output.SetValue(outValue, sourceAttrs);
        }

        private PlanningCalendarEvent createPlannigCalendarEvent(DateTime start, DateTime end, int value)
        {
            var result = new PlanningCalendarEvent();
            result.Definition.Start = start;
            result.Definition.End = end;
            result.Definition.Value = value;
            return result;
        }

        /// <summary>
        /// Called on every SCADA Server run shutdown (eg. when stop server is called). All values of DataPoint should be reinitialized on next initialization to
        /// ensure proper shadow copying of temporary Runtime entities.
        /// </summary>
        public override void Stop()
        {
            ResetHelperFields();
        }

        /// <summary>
        /// Stores the value as now and good and registers an ACTION_EXEC event naming the datapoint
        /// path; the record is built by a lambda passed to AddNewEvent, and logWritten carries that
        /// call's result.
        /// </summary>
        private void SetNewCalendarValue(PlanningCalendarEvents newValue, string user, IEventSystemRegister eventSystems, out bool logWritten)
        {
            m_Calendar.SetValue(newValue, ValuePropertyAttributes.NowAndGood);

            logWritten = eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id,
                () => { return EventRecord.New(user, "ACTION_EXEC", "New Plan set on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)); }
            );
        }



        //Special edits (UI and also external apps on server).
        public async Task DeleteEventsFromLayer(string layerName, DateTime from, DateTime to, PrincipalBase principal, IServerEnvironment serverEnvironment, DataPoint dp)
        {
            if (m_Calendar != null)
            {
                m_ActionExecutionLock.Wait();
                try
                { 
                // The change is saved to storage before the property is updated; then the Output
                // label is refreshed and the next LocalRun is forced to rebuild the TPG. Nothing
                // happens when Initialize found no calendar.
                var newValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>().DeleteEventsFromLayer(layerName, from, to, principal);
                var id = GetStoreId(dp.ParentProject.Id, dp.Id);
                await serverEnvironment.Storage.SaveFileQueueAsync(id, newValue, StoreXmlNamespace, "planCalStoredValue");
                m_Calendar.SetValue(newValue, ValuePropertyAttributes.NowAndGood);

                setOutputPropertyValue(ValuePropertyAttributes.NowAndGood);
                m_NextCalculation = RALROVO.Core.Time.DateTimeHelper.UtcMin;
                }
                finally
                {
                    m_ActionExecutionLock.Release();
                }
            }
        }

        public long GetStatistics(string layerName, string valueType, int value, DateTime from, DateTime to, PrincipalBase principal, IServerEnvironment serverEnvironment, DataPoint dp)
        {
            var result = 0L;
            if (m_Calendar != null)
            {
                lock (m_ActionExecutionLock)
                {
                    var cal = m_Calendar.GetTypedValue<PlanningCalendarEvents>();
                    PlanningStatValueType valueType2;
                    // valueType must name a PlanningStatValueType member, otherwise a plain
                    // Exception is thrown; with no calendar the method returns 0.
                    if (Enum.TryParse(valueType, out valueType2))
                    {

                        // The divisor is the number of 100 ns ticks in one hour, so a tick count
                        // becomes whole hours, truncated: 90 minutes (54,000,000,000 ticks) gives
                        // 1.
                        result = cal.GetStatistics(layerName, valueType2, value, from, to) / (10000L * 1000 * 3600);
                    }
                    else
                    {
                        throw new System.Exception();
                    }

                }
            }

            return result;
        }

        public async Task SetEmailForNotifications(string emailForNotifications, PrincipalBase principal, IServerEnvironment serverEnvironment, DataPoint dp)
        {
            if (m_Calendar != null)
            {
                m_ActionExecutionLock.Wait();
                try
                {
                    // Same save-then-set order as the other edits; Output is not refreshed because
                    // only the notification address changes.
                    var newValue = m_Calendar.GetTypedValue<PlanningCalendarEvents>().SetEmailForNotifications(emailForNotifications, principal);
                    var id = GetStoreId(dp.ParentProject.Id, dp.Id);
                    await serverEnvironment.Storage.SaveFileQueueAsync(id, newValue, StoreXmlNamespace, "planCalStoredValue");
                    m_Calendar.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
                    m_NextCalculation = RALROVO.Core.Time.DateTimeHelper.UtcMin;
                }
                finally
                {
                    m_ActionExecutionLock.Release();
                }
            }
        }

        /// <summary>
        /// User has executed an action defined for this datapoint - this method is used only in server runs
        /// </summary>
        public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment)
        {
            var result = ExecuteActionResult.Nothing;
            var setAction = action as PlanningCalendarSetActionProperty;
            // Only a PlanningCalendarSetActionProperty with a matching wrapper parameter is
            // handled; anything else returns Nothing without touching the calendar.
            if (m_ParentDataPoint != null && setAction != null && parameter is PlanningCalendarSetActionPropertySerializationWrapper)
            {
                var calendarValueProperty = m_ParentDataPoint.GetValueProperty(setAction.DefinitionPropertyName) as PlanningCalendarValueProperty;
                var actionValue = (PlanningCalendarSetActionWrapperValue)parameter.Value;
                if (calendarValueProperty != null)
                {
                    m_ActionExecutionLock.Wait();
                    try
                    {
                        var oldValue = calendarValueProperty.GetTypedValue<PlanningCalendarEvents>();
                        DateTime changesStart;
                        DateTime changesEnd;
                        List<string> affectedVersions;
                        List<PlanningEventChange> changesBeforeEmailPatternApply;
                        // The change window, the affected versions and the change list are taken
                        // from the old value before the changes are applied, because the
                        // notification mail describes the difference between old and new.
                        oldValue.GetStartEndChanges(actionValue, out changesStart, out changesEnd, out affectedVersions, out changesBeforeEmailPatternApply, principal);
                        var applyChangesResult = default(PlanningCalendarApplyChangesResult);

                        // applyChangesResult is filled by reference and handed back to the caller
                        // as DetailedResult.
                        var newValue = oldValue.CreateNewValueByApplyingChangesAndGetResult(actionValue, ref applyChangesResult, principal, true);

                        // Mail goes out only with a principal and a non-empty address list on the
                        // old value; the change window is converted to project local time for the
                        // mail text.
                        if (principal != null && oldValue.EmailForNotifications != null && oldValue.EmailForNotifications != "")
                        {
                            var localChangesStart = action.ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(changesStart);
                            var localChangesEnd = action.ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(changesEnd);
                            var emailBody = oldValue.GetEmailBodyWithChanges(localChangesStart, localChangesEnd, newValue, principal, affectedVersions, action.ParentDataPoint, changesBeforeEmailPatternApply);
                            if (emailBody != "")
                            {
                                // Addresses are split on commas without trimming, and one mail is
                                // queued per entry.
                                foreach (var emailAddress in oldValue.EmailForNotifications.Split(','))
                                {
                                    var mailMessage = default(RALROVOMailMessage);
                                    mailMessage.From = "alarm.server@vendor.example";
                                    mailMessage.To = emailAddress;
                                    mailMessage.Subject = "Úprava plánovacího kalendáře - " + action.ParentDataPoint.Name;
                                    mailMessage.BodyText = emailBody;
                                    serverEnvironment.NotificationServices.QueueSendMail(mailMessage);
                                }
                            }
                        }

                        result.DetailedResult = applyChangesResult;



                        var id = GetStoreId(action.ParentDataPoint.ParentProject.Id, action.ParentDataPoint.Id);
                        // Waits for the save, so the stored file holds the new calendar before the
                        // property changes and the lock is released.
                        serverEnvironment.Storage.SaveFileQueueAsync(id, newValue, StoreXmlNamespace, "planCalStoredValue").Wait();

                        calendarValueProperty.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
                        m_NextCalculation = RALROVO.Core.Time.DateTimeHelper.UtcMin;
                    }
                    finally
                    {
                        m_ActionExecutionLock.Release();
                    }

                    result.LogWritten = false;
                    result.Executed = true;

                    // Output is refreshed after the lock is released, from the calendar value just
                    // set.
                    setOutputPropertyValue(ValuePropertyAttributes.NowAndGood);

                    return result;
                }
            }

            return ExecuteActionResult.Nothing;
        }

        public static BasicTpgValue CreateTpgValue(DateTime utcNow, Project project, PlanningCalendarEvents plan)
        {
            // Works on the sum layer's events, which have to be sorted by start for the binary
            // search and the forward scan below.
            var calendarEvents = plan.GetSumLayer().Events_MustBeSortedByStart;

            // The window begins 2 hours before today's UTC midnight, e.g. 22:00 of the previous
            // day, and endMoment closes it 7 days later; beginTime comes from the current clock,
            // while utcNow only sets beginMoment.
            var beginTime = DateTime.UtcNow.Date.Add(new TimeSpan(-2, 0, 0));
            var binarySearchHelper = new PlanningCalendarEvent();
            binarySearchHelper.Definition.End = beginTime;
            // Searches by end time for the first candidate; a negative result restarts the scan at
            // index 0, and the loop then skips events that end before beginTime.
            var binarySearchHelperStartIndex = Array.BinarySearch(calendarEvents, binarySearchHelper, PlanningCalendarEventEndComparer.Default);
            if (binarySearchHelperStartIndex < 0)
            {
                binarySearchHelperStartIndex = 0;
            }

            var items = new List<BasicTpgValueItem>(10);
            var isFirstValid = true;
            var beginMoment = new DateTime();
            var endMoment = new DateTime();

            // beginMoment is the Monday week start of utcNow, and every StartTime is the offset
            // from it modulo one week: an event starting Wednesday 08:00 gives 2 days 8 hours, and
            // next Monday 03:00 (7 days 3 hours) folds to 3 hours.
            beginMoment = utcNow.StartOfWeek(DayOfWeek.Monday);
            endMoment = beginTime.AddDays(7);


            while (binarySearchHelperStartIndex < calendarEvents.Length)
            {
                // Events in the Changed state and events that end before the window are skipped.
                if (calendarEvents[binarySearchHelperStartIndex].Definition.State == PlanningEventState.Changed || calendarEvents[binarySearchHelperStartIndex].Definition.End < beginTime)
                {
                    binarySearchHelperStartIndex++;
                    continue;
                }
                var item = calendarEvents[binarySearchHelperStartIndex].Definition;

                // Times are converted to project local time; a start before the window is clamped
                // to beginTime, and an end past the window is clamped to endMoment.
                var start = project.GetProjectLocalTimeFromUtcTime(item.Start);
                var end = project.GetProjectLocalTimeFromUtcTime(item.End);
                if (item.Start < beginTime)
                {
                    start = beginTime;
                }
                if (item.End > endMoment)
                {
                    end = endMoment;
                }

                // Events are sorted by start, so once one begins at or after the window's end, no
                // later event can fall inside it.
                if (start >= endMoment)
                {
                    break;
                }

                // If the first kept event starts after the window opens, a default-value item is
                // inserted at beginTime, so the gap before it has a defined value.
                if (isFirstValid)
                {
                    isFirstValid = false;
                    if (items.Count == 0 && start > beginTime)
                    {
                        items.Add(new BasicTpgValueItem()
                        {
                            StartTime = new TimeSpan((beginTime - beginMoment).Ticks % m_Week.Ticks),
                            Int16Value = (short)plan.DefaultValue,
                            BoolValue = plan.DefaultValue > 0,
                            Float32Value = (float)plan.DefaultValue
                        });
                    }
                }


                if (start < endMoment)
                {
                    // The value comes from the event's own parent layer, and BoolValue is true
                    // only for exactly 1, whereas default items use DefaultValue greater than 0.
                    var sourceValue = plan.Layers[item.ParentLayer].GetItemIntValue(item);
                    items.Add(new BasicTpgValueItem()
                    {
                        StartTime = new TimeSpan((start - beginMoment).Ticks % m_Week.Ticks),
                        Int16Value = (short)sourceValue,
                        BoolValue = sourceValue == 1,
                        Float32Value = (float)sourceValue
                    });
                }


                // A trailing default item is added when the event ends inside the window and
                // before the next event's local start, or when it is the last event, so gaps fall
                // back to the plan default.
                if (end < endMoment && (binarySearchHelperStartIndex + 1 >= calendarEvents.Length || end < project.GetProjectLocalTimeFromUtcTime(calendarEvents[binarySearchHelperStartIndex + 1].Definition.Start)))
                {
                    items.Add(new BasicTpgValueItem()
                    {
                        StartTime = new TimeSpan((end - beginMoment).Ticks % m_Week.Ticks),
                        Int16Value = (short)plan.DefaultValue,
                        BoolValue = plan.DefaultValue > 0,
                        Float32Value = (float)plan.DefaultValue
                    });
                }
                // Advances past the current event and skips events that start before its UTC end,
                // as well as zero-length events, so overlapping events are not written twice.
                while (++binarySearchHelperStartIndex < calendarEvents.Length && (calendarEvents[binarySearchHelperStartIndex].Definition.Start < item.End || calendarEvents[binarySearchHelperStartIndex].Definition.Start == calendarEvents[binarySearchHelperStartIndex].Definition.End))
                {
                }
            }





            // A window with no usable events yields one default item at week offset 0, so the week
            // always has at least one item.
            if (items.Count == 0)
            {
                items.Add(new BasicTpgValueItem()
                {
                    StartTime = new TimeSpan(0),
                    Int16Value = (short)plan.DefaultValue,
                    BoolValue = plan.DefaultValue > 0,
                    Float32Value = (float)plan.DefaultValue
                });
            }

            // Drops each item whose Float32Value equals that of the item kept just before it, in
            // insertion order, and only then sorts by StartTime; values 1, 1, 0 keep the first 1
            // and the 0.
            var sortedItems = new List<BasicTpgValueItem>(items.Count);
            foreach (var item in items)
            {
                if (sortedItems.Count == 0 || sortedItems[sortedItems.Count - 1].Float32Value != item.Float32Value)
                {
                    sortedItems.Add(item);
                }
            }

            var tpgValue = BasicTpgValue.CreateMinimalWellDefined();
            tpgValue.WeekItems = sortedItems.OrderBy(i => i.StartTime).ToArray();
            return tpgValue;
        }

        private void WriteNewValueIfChanged(bool disabled, DPValueProperty tpgDefinition)
        {
            var value = BasicTpgValue.CreateMinimalWellDefined();

            if (disabled == false)
            {
                // Passes the clock one day back as utcNow, which selects the Monday used as the
                // base for the week offsets.
                value = CreateTpgValue(DateTime.UtcNow.AddDays(-1), m_ParentDataPoint.ParentProject, m_Calendar.GetTypedValue<PlanningCalendarEvents>());
            }
            else
            {
                // Forced off: one item at offset 0 with all values 0 or false, so the whole week
                // is off.
                var items = new List<BasicTpgValueItem>(1);
                items.Add(new BasicTpgValueItem()
                {
                    StartTime = new TimeSpan(0),
                    Int16Value = (short)0,
                    BoolValue = false,
                    Float32Value = 0
                });
                value.WeekItems = items.OrderBy(i => i.StartTime).ToArray();
            }

            // Special events are always emptied, whichever branch built the week.
            value.SpecialEvents = new BasicTpgSpecialEvent[0];

            
            BasicTpgValue actualTPGValue;
            // If the current value cannot be read as a BasicTpgValue, a minimal well-defined value
            // is compared instead, so the new value is written unless it equals that minimum.
            try
            {
                actualTPGValue = tpgDefinition.GetTypedValue<BasicTpgValue>();
                var dontCare = default(ValuePropertyAttributes);
                tpgDefinition.GetTypedValue<BasicTpgValue>(ref dontCare);
            }
            catch
            {
                actualTPGValue = BasicTpgValue.CreateMinimalWellDefined();
            }

            // Writes only on a real change of state, so the unchanged once-a-minute recalculations
            // produce no new values.
            if (!actualTPGValue.EqualStates(value))
            {
                tpgDefinition.SetValue(value, ValuePropertyAttributes.NowAndGood);
            }
        }
    }
}
