/*
 * Periodically turns a planning calendar into one statistic and writes it to Output. It reads
 * three properties of the parent data point: the calendar, the statistic settings and the interval
 * settings. It asks the calendar for a statistic over the interval and divides the result into
 * whole hours. Initialize must bind the properties before LocalRun. LocalRun recalculates at most
 * every ten minutes unless the calendar's timestamp has moved, Stop clears part of the bindings,
 * and no actions are handled.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
  /// <summary>
  /// Driv pocitalo statistiky. Kandidat na smazani.
  /// </summary>
  [Obsolete("Driv pocitalo statistiky, ktere ted pocita Pavel Kral. Kandidat na smazani.")]
  [SerializationGuid("09E713FE-755C-40DC-AFD8-F5EF31C8D657")]
  public class PlanningCalendarStatisticForBasicTpg : DPCore
  {
    private PlanningCalendarValueProperty m_Calendar;
    private DPValueProperty m_PlanningCalendar = null;
    private DPValueProperty m_PlanningCalendarOutput = null;
    private DPValueProperty m_IntervalSettings = null;
    private DPValueProperty m_StatSettings = null;
    private DPValueProperty m_Output = null;
    /// <summary>
    /// UtcMin makes the first LocalRun calculate at once; after that it holds the time ten minutes
    /// after the last attempt started.
    /// </summary>
    private DateTime m_NextCalculation = DateTimeHelper.UtcMin;
    /// <summary>
    /// Timestamp of the calendar value behind the last successful Output write; a newer calendar
    /// timestamp forces a recalculation before the timer runs out.
    /// </summary>
    private DateTime m_CalendarLastChange = DateTimeHelper.UtcMin;
    private string m_StatSettingsString = "";
    private ILogger m_Logger = null;
    private static object m_ActionExecutionLock = new object();

    public override string DefaultName => "mthPlanCal";

    public PlanningCalendarStatisticForBasicTpg(DataPoint parentDataPoint)
      : base(parentDataPoint)
    {
      this.ResetHelperFields();
    }

    private void ResetHelperFields()
    {
      this.m_Calendar = (PlanningCalendarValueProperty) null;
      this.m_StatSettings = (DPValueProperty) null;
      this.m_PlanningCalendar = (DPValueProperty) null;
      this.m_PlanningCalendarOutput = (DPValueProperty) null;
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      if ((propertySelection & PropertyTypeSelector.Value) != PropertyTypeSelector.Value)
        return;
      // Only the calendar property is created here; StatSettings, IntervalSettings and Output,
      // which Initialize also looks up, are not.
      this.m_Calendar = new PlanningCalendarValueProperty("PlanningCalendar", string.Empty, this.m_ParentDataPoint);
      this.m_ParentDataPoint.AddValueProperty((DPValueProperty) this.m_Calendar);
    }

    public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      // Each GetAndCheckValueProperty call receives success by ref, so the returned flag reflects
      // all four lookups together.
      bool success = true;
      Type mainType = typeof (long);
      Type intervalSettingsType = typeof (IntervalSettingsValue);
      Type calendarType = typeof (PlanningCalendarEvents);
      Type statSettingsType = typeof (PlanningCalendarStatSettingsValue);

      this.m_PlanningCalendar = this.m_ParentDataPoint.GetAndCheckValueProperty(ref success, "PlanningCalendar", true, calendarType, (Type) null, serverEnvironment);
      this.m_StatSettings = this.m_ParentDataPoint.GetAndCheckValueProperty(ref success, "StatSettings", true, statSettingsType, (Type) null, serverEnvironment);
      this.m_IntervalSettings = this.m_ParentDataPoint.GetAndCheckValueProperty(ref success, "IntervalSettings", true, intervalSettingsType, (Type) null, serverEnvironment);
      this.m_Output = this.m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Output", true, mainType, mainType, serverEnvironment);
      // LoggerFactory may be null, which leaves the logger null; LocalRun logs through ?. so
      // logging is then skipped.
      m_Logger = serverEnvironment.LoggerFactory?.CreateLogger<PlanningCalendarStatisticForBasicTpg>();
      return success;
    }

    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult lr;
      long stat;
      // Records the last step reached, so the error log shows where an exception came from: 0
      // reading the inputs, 1 interval bounds, 2 the statistic, 3 the output write, 4 bookkeeping.
      string phase = "0";
      DateTime calTs = this.m_PlanningCalendar.GetAttributes().TimeStamp;

      // Recalculates when the timer has run out or the calendar carries a newer timestamp than the
      // one last processed.
      if (m_NextCalculation <= DateTime.UtcNow || calTs > m_CalendarLastChange)
      {
        // The timer moves forward before the work, so the timer alone won't retry a failed
        // calculation for ten minutes. It is still retried on the next run while the calendar
        // timestamp stays newer, because m_CalendarLastChange only moves on success.
        this.m_NextCalculation = DateTime.UtcNow.AddMinutes(10.0);

        try
        {
          PlanningCalendarEvents calendar = this.m_PlanningCalendar.GetTypedValue<PlanningCalendarEvents>();
          PlanningCalendarStatSettingsValue statSettings = this.m_StatSettings.GetTypedValue<PlanningCalendarStatSettingsValue>();
          IntervalSettingsValue intervalSettings = this.m_IntervalSettings.GetTypedValue<IntervalSettingsValue>();

          phase = "1";
          DateTime intFrom = intervalSettings.GetFrom();
          DateTime intTo = intervalSettings.GetTo();

          phase = "2";
          // Integer division by the ticks in one hour (36,000,000,000) truncates, so 90 minutes
          // (54,000,000,000 ticks) becomes 1. int.Parse throws on a non-numeric Value, which is
          // logged with phase 2.
          stat = calendar.GetStatistics(statSettings.LayerName, statSettings.Type, int.Parse(statSettings.Value), intFrom, intTo) / TimeSpan.FromHours(1).Ticks; // hodiny ve statistikach
          phase = "3";
          this.m_Output.SetValue(stat, ValuePropertyAttributes.NowAndGood);

          phase = "4";
          this.m_CalendarLastChange = calTs;
        }
        catch (Exception ex)
        {
          m_Logger?.LogError("PlanningCalendarStatisticForBasicTpg - LocalRun (er:{0}) Exception: {1}", phase, ex);
          try
          {
            // On failure Output keeps its current value but gets InitialAttributes; any error from
            // this rewrite is swallowed so LocalRun still returns.
            this.m_Output.SetValue(this.m_Output.GetValue(), ValuePropertyAttributes.InitialAttributes);
          }
          catch
          {
          }
        }
      }
      // Only the comm-error flag of the result is set here.
      lr.CommErrorOnOutputProperty = false;
      return lr;
    }

    public override void Stop()
    {
      this.ResetHelperFields();
    }

    /// <summary>
    /// Handles no actions; every call returns ExecuteActionResult.Nothing.
    /// </summary>
    public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IServerEnvironment serverEnvironment, ILocalRunServices localRunServices)
    {
      ExecuteActionResult er = ExecuteActionResult.Nothing;

      return er;
    }
  }
}
