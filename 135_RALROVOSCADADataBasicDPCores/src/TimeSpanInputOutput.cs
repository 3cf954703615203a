/*
 * Copies a TimeSpan source value to an output, checks it against optional low and high alarm
 * limits, and lets actions change it. CreateDefaultProperties builds the default properties and an
 * INIT action, and Initialize caches every property in fields that Stop clears again, so LocalRun
 * and ExecuteAction rely on Initialize having run first. ExecuteAction handles increment/decrement
 * and init actions. Both write the clamped new value to Source through SetNewValue and log an
 * event, so Output changes only on the next LocalRun copy.
 */
using System;
using System.Linq;
using System.Diagnostics;

using RALROVO.Core;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions.Reflection;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.Hardware;
using RALROVO.SCADA.Shared.Derivates;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;

using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using System.Globalization;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  [SerializationGuid("B5DE23CA-019D-4FCF-95A7-92CE6857658D")]
  public class TimeSpanInputOutput : DPCore
  {
    //-------------------------------------------------------------

    //name of the properties used in the CreateDefaultProperties
    public static readonly string[] ValuePropertyNames = new string[] { "Source", "Output", "LAlr", "HAlr" };
    /// <summary>
    /// Each entry is the start value for the ValuePropertyNames entry at the same index, so the two
    /// arrays must stay the same length.
    /// </summary>
    public static readonly TimeSpan[] DefaultValues = new TimeSpan[] { TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero };
    public const string DecrementValuePropertyName = "Dec";
    public const string IncrementValuePropertyName = "Inc";
    /// <summary>
    /// Min, Max, CheckMin and CheckMax are not created by default; SetNewValue skips clamping while
    /// any pair is missing.
    /// </summary>
    public const string MinValuePropertyName = "Min";
    public const string MaxValuePropertyName = "Max";
    public const string CheckMinValuePropertyName = "CheckMin";
    public const string CheckMaxValuePropertyName = "CheckMax";
    public const string LowAlarmLimitPropertyName = "LAlr";
    public const string HighAlarmLimitPropertyName = "HAlr";
    public const string LowAlarmLimitActivePropertyName = "LAlrAct";
    public const string HighAlarmLimiActivetPropertyName = "HAlrAct";

    /// <summary>
    /// Paired by index with BoolDefaultValues, so both limit checks start disabled.
    /// </summary>
    public static readonly string[] BoolPropertyNames = new string[] { "LAlrAct", "HAlrAct" };
    public static readonly bool[] BoolDefaultValues = new bool[] { false, false };

    private DPValueProperty m_Source;
    private DPValueProperty m_Min;
    private DPValueProperty m_Max;
    private DPValueProperty m_Output;
    private DPValueProperty m_CheckMin;
    private DPValueProperty m_CheckMax;
    private DPValueProperty m_LoAlr;
    private DPValueProperty m_HiAlr;
    private DPValueProperty m_LAlrAct;
    private DPValueProperty m_HAlrAct;

    //-------------------------------------------------------------

    public TimeSpanInputOutput(DataPoint parentDataPoint)
      : base(parentDataPoint)
    {
      // The constructor and Stop share this reset, so a core outside the Initialize/Stop span
      // holds no cached properties.
      ResetHelperFields();
    }

    //-------------------------------------------------------------

    private void ResetHelperFields()
    {
      m_Source = null;
      m_Min = null;
      m_Max = null;
      m_Output = null;
      m_CheckMin = null;
      m_CheckMax = null;
      m_LoAlr = null;
      m_HiAlr = null;
      m_LAlrAct = null;
      m_HAlrAct = null;
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      if ((propertySelection & PropertyTypeSelector.Values) == PropertyTypeSelector.Values)
      {
        for (int i = 0; i < ValuePropertyNames.Length; i++)
        {
          // Each property is given its default value with current timestamp and good quality
          // before it is added to the data point.
          TimeSpanValueProperty current = new TimeSpanValueProperty(ValuePropertyNames[i], string.Empty, m_ParentDataPoint);
          current.SetValue(DefaultValues[i], ValuePropertyAttributes.NowAndGood, false);
          m_ParentDataPoint.AddValueProperty(current);
        }

        for (int i = 0; i < BoolPropertyNames.Length; i++)
        {
          BoolValueProperty current = new BoolValueProperty(BoolPropertyNames[i], string.Empty, m_ParentDataPoint);
          current.SetValue(BoolDefaultValues[i], ValuePropertyAttributes.NowAndGood, false);
          m_ParentDataPoint.AddValueProperty(current);
        }
      }

      if ((propertySelection & PropertyTypeSelector.Actions) == PropertyTypeSelector.Actions)
      {
        // The default INIT action targets Output, takes its value interactively, and uses
        // TimeSpan.Zero when run without interaction.
        TimeSpanValueInitActionProperty initAction = new TimeSpanValueInitActionProperty("INIT", "Output", true, TimeSpan.Zero, m_ParentDataPoint);
        m_ParentDataPoint.AddActionProperty(initAction);
      }
    }

    public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_Min = m_ParentDataPoint.GetValueProperty(MinValuePropertyName);
      m_Max = m_ParentDataPoint.GetValueProperty(MaxValuePropertyName);
      m_Output = m_ParentDataPoint.GetValueProperty("Output");
      m_CheckMin = m_ParentDataPoint.GetValueProperty(CheckMinValuePropertyName);
      m_CheckMax = m_ParentDataPoint.GetValueProperty(CheckMaxValuePropertyName);
      m_LoAlr = m_ParentDataPoint.GetValueProperty(LowAlarmLimitPropertyName);
      m_HiAlr = m_ParentDataPoint.GetValueProperty(HighAlarmLimitPropertyName);
      m_LAlrAct = m_ParentDataPoint.GetValueProperty(LowAlarmLimitActivePropertyName);
      m_HAlrAct = m_ParentDataPoint.GetValueProperty(HighAlarmLimiActivetPropertyName);

      // Unlike StringInput, a missing source, output, limit or limit-active property makes
      // initialization fail.
      if (m_Source != null && m_LoAlr != null && m_HiAlr != null && m_Output != null && 
          m_LAlrAct != null && m_HAlrAct != null)
      {
        Type timeSpanType = typeof(TimeSpan);
        Type boolType = typeof(bool);
        // Output's type is not checked here; only the source, the two limits and the two
        // activation flags must be readable.
        return m_Source.CanGetType(timeSpanType) && m_LoAlr.CanGetType(timeSpanType) &&
               m_HiAlr.CanGetType(timeSpanType) && m_LAlrAct.CanGetType(boolType) && m_HAlrAct.CanGetType(boolType);
      }
      else
      {
        return false;
      }
    }

    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult localRunResult;

      bool isAlarm = false;
      string alarmString = string.Empty;

      //do the alarm check and handling
      ValuePropertyAttributes inAttr;
      TimeSpan inTs = m_Source.GetTypedValue<TimeSpan>(out inAttr);
      // The communication error flag comes from the source quality, which is copied to Output
      // unchanged on the next line.
      localRunResult.CommErrorOnOutputProperty = (inAttr.Quality & ValuePropertyQualities.CommError) == ValuePropertyQualities.CommError;

      //the value are copied directly
      m_Output.SetValue(inTs, inAttr, false);

      bool useLowLimit = m_LAlrAct.GetTypedValue<bool>();
      TimeSpan lLimit = m_LoAlr.GetTypedValue<TimeSpan>();
      bool useHighLimit = m_HAlrAct.GetTypedValue<bool>();
      TimeSpan hLimit = m_HiAlr.GetTypedValue<TimeSpan>();

      // Each limit is checked only when its activation flag is set, and the comparisons are
      // strict. Example: low limit 00:05:00 active with input 00:04:30 raises the alarm, while an
      // input of exactly 00:05:00 does not.
      isAlarm = (useLowLimit && inTs < lLimit) || (useHighLimit && inTs > hLimit);
      // The constant "c" format with invariant culture gives text such as "1.02:00:00" for one day
      // and two hours, followed by Output's unit.
      alarmString = string.Format(CultureInfo.InvariantCulture, "{0:c} {1}", inTs, m_Output.Unit);

      if (isAlarm)
      {
        // The alarm is raised or cancelled on every run, and the current value text is passed each
        // time.
        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(alarmString);
      }
      else
      {
        localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(alarmString);
      }

      return localRunResult;
    }

    public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment)
    {
      ExecuteActionResult result;

      //get the current value
      TimeSpan currValue = m_Output.GetTypedValue<TimeSpan>();

      //get the username
      string currentUser = principal != null ? principal.Identity.Name : null;

      IncDecActionProperty incDecAction = action as IncDecActionProperty;

      if (incDecAction != null)
      {
        // Increment and decrement actions that target any property other than Output are ignored.
        if (incDecAction.TargetPropertyName != "Output")
        {
          return ExecuteActionResult.Nothing;
        }
        else
        {
          TimeSpan diff = TimeSpan.Zero;

          try
          {
            // The step size is read from the property the action names; lookup or conversion
            // failures are swallowed and leave the step at zero.
            DPValueProperty changeProperty = m_ParentDataPoint.GetValueProperty(incDecAction.DifferencePropertyName);

            if (changeProperty != null)
            {
              diff = changeProperty.GetTypedValue<TimeSpan>();
            }
          }
          catch
          {
          }

          // A zero step writes nothing and logs nothing, but the action is still reported as
          // executed.
          if (diff != TimeSpan.Zero)
          {
            // Example: Output 00:10:00 with a step of 00:00:30 gives 00:10:30 before any min/max
            // clamping; a negative step decrements.
            TimeSpan newValue = currValue + diff;
            SetNewValue(action.Name, newValue, currValue, currentUser, serverEnvironment.EventSystemRegister, out result.LogWritten);
          }
          else
          {
            result.LogWritten = false;
          }

          result.Executed = true;
          result.DetailedResult = null;
          return result;
        }
      }

      TimeSpanValueInitActionProperty initAction = action as TimeSpanValueInitActionProperty;

      if (initAction != null)
      {
        try
        {
          if (initAction.InteractiveValueInput)
          {
            //set the interactive parameter
            if (parameter != null)
            {
              // The interactive parameter must hold a TimeSpan; a different type throws, which the
              // catch below logs and reports as not executed.
              SetNewValue(action.Name, (TimeSpan)parameter.Value, currValue, currentUser, serverEnvironment.EventSystemRegister, out result.LogWritten);
            }
            else
            {
              // Without a parameter, an interactive init writes nothing, yet it still counts as
              // executed.
              result.LogWritten = false;
            }
          }
          else
          {
            SetNewValue(action.Name, initAction.NonInteractiveValue, currValue, currentUser, serverEnvironment.EventSystemRegister, out result.LogWritten);
          }

          result.DetailedResult = null;
          result.Executed = true;
          return result;
        }
        catch (Exception ex)
        {
          // Failures are traced as critical, with the action name, data point id and project id,
          // instead of being rethrown.
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Critical, 0,
            "Problem with action {0} on DP id {1} in the project id {2}: {3}",
            action.Name, action.ParentDataPoint.Id, action.ParentDataPoint.ParentProject.Id, ex.ToString()
            );
          return ExecuteActionResult.Nothing;
        }
      }
      else
      {
        // Any action that is neither inc/dec nor init is not handled by this core.
        return ExecuteActionResult.Nothing;
      }
    }

    private void SetNewValue(string actionName, TimeSpan newValue, TimeSpan currValue, string user, IEventSystemRegister eventSystems, out bool logWritten)
    {
      //First check the min value
      if (m_CheckMin != null && m_Min != null)
      {
        bool doCheck = m_CheckMin.GetTypedValue<bool>();
        TimeSpan limit = m_Min.GetTypedValue<TimeSpan>();

        // The minimum is applied before the maximum, so if both checks are active and Min exceeds
        // Max, the value ends at Max.
        if (doCheck && newValue < limit)
        {
          newValue = limit;
        }
      }

      if (m_CheckMax != null && m_Max != null)
      {
        bool doCheck = m_CheckMax.GetTypedValue<bool>();
        TimeSpan limit = m_Max.GetTypedValue<TimeSpan>();

        if (doCheck && newValue > limit)
        {
          // Example: Min 00:01:00 and Max 00:10:00 with both checks on turn a requested 00:12:00
          // into 00:10:00.
          newValue = limit;
        }
      }

      //write the source property. The interruption must set the correct output
      ValuePropertyAttributes newAttributes = ValuePropertyAttributes.NowAndGood;
      m_Source.SetValue(newValue, newAttributes, false);
      // The action name and the write timestamp are recorded as a pending reread, where the source
      // property supports it.
      m_Source.SetPropertyRereadPendingActionWhenSupported(actionName, newAttributes.TimeStamp);

      // The record is built in a delegate, so the data point path is only resolved when the event
      // system calls it. The message contains the old Output value and the clamped new value, and
      // the log flag is whatever AddNewEvent returns.
      logWritten = eventSystems.AddNewEvent(
        m_ParentDataPoint.ParentProject.Id,
         delegate()
         {
           return EventRecord.New(
             user,
             "ACTION_EXEC",
             "Value of \"{0}\" changed from {1} to {2} {3}",
             m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint),
             currValue,
             newValue,
             m_Output.Unit);
         }
        );
    }

    public override void Stop()
    {
      // Clearing the cached properties means Initialize has to run again before the next LocalRun
      // or action.
      ResetHelperFields();
    }

    //-------------------------------------------------------------

    public override string DefaultName
    {
      get { return "timeSpanInputOutput"; }
    }

    //-------------------------------------------------------------
  }
}
