/*
 * Drives an integer output through configured mask actions and shows its state as text. LocalRun
 * takes the magnitude of Source and maps it with the discrete input's lookup. When no mapping
 * fits, it falls back to the texts of fitting mask actions, then writes Output and raises or
 * cancels the alarm. ExecuteAction applies a mask action to the property the action names. With no
 * duration this is a single masked write; otherwise it is a timed pulse of inverted mask, mask and
 * inverted mask again, the last two written from a background task. Every write is stamped with
 * the current time and followed by a reread request and a log entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Domain;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.Core.Multithreading;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  [SerializationGuidAttribute("D6129FE9-4C9B-4693-8E86-B9B3C29F3144")]
  public class DiscreteOutput : DPCore
  {
    public const string MappingsPropertyName = "Mappings";


    public DiscreteOutput(DataPoint parentDataPoint)
      : base(parentDataPoint)
    {
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      if ((propertySelection & PropertyTypeSelector.Value) != 0)
      {
        // Unlike the input core, no Mappings property is created here, so unless the data point
        // has one, the state text comes from the mask-action fallback.
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
      }
    }

    private DPValueProperty m_Source;
    private DPValueProperty m_Output;

    public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_Output = m_ParentDataPoint.GetValueProperty("Output");

      return m_Source == null || m_Output == null || m_Source.CanGetType(typeof(Int64)) && m_Output.CanGetType(typeof(string));
    }

    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult retVal;
      bool alarmPresent;
      ValuePropertyAttributes vqt;
      // The Int64 source is folded to its magnitude before the unsigned lookup, so -3 maps exactly
      // like 3. vqt carries the source's attributes to Output.
      string stateString = GetMappedStateString(Convert.ToUInt64(Math.Abs(Convert.ToInt64(m_Source.GetValue(out vqt)))), out alarmPresent);

      if (alarmPresent)
      {
        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(stateString);
      }
      else
      {
        localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(stateString);
      }

      m_ParentDataPoint.GetValueProperty("Output").SetValue(stateString, vqt, false);
      retVal.CommErrorOnOutputProperty = (vqt.Quality & ValueQuality.COMMFAIL) == ValueQuality.COMMFAIL;
      return retVal;
    }

    /// <summary>
    /// Tries the mapping table first, with first-match semantics. Only when that gives an empty
    /// string does it scan every MaskValueActionProperty among the action properties. It joins the
    /// texts of all actions whose mask value fits with ", " and sets the alarm if any of them is an
    /// alarm state. Non-mask actions are skipped. With no fitting mapping and no fitting action,
    /// the result is empty with no alarm.
    /// </summary>
    private string GetMappedStateString(ulong sourceValue, out bool alarmPresent)
    {
      string retVal = DiscreteInput.GetMappedStateString(sourceValue, out alarmPresent, m_ParentDataPoint, true);
      if (retVal == string.Empty)
      {
        // Reset so that the fallback alone decides the alarm once no mapping fit.
        alarmPresent = false;
        if (m_ParentDataPoint.ActionProperties != null && m_ParentDataPoint.ActionProperties.Count > 0)
        {
          foreach (KeyValuePair<string, DPActionProperty> actionProperty in m_ParentDataPoint.ActionProperties)
          {
            MaskValueActionProperty action = actionProperty.Value as MaskValueActionProperty;
            if (action != null)
            {
              if (action.MaskValue.ValueFits(sourceValue))
              {
                if (action.MaskValue.AlarmState && !alarmPresent)
                  alarmPresent = true;
                if (retVal != string.Empty)
                  retVal += ", ";

                retVal += action.MaskValue.Text;
              }
            }
          }
        }
      }
      return retVal;
    }

    /// <summary>
    /// Only MaskValueActionProperty actions are handled here; any other action returns
    /// ExecuteActionResult.Nothing.
    /// </summary>
    public override RALROVO.SCADA.Shared.Data.ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment)
    {
      ExecuteActionResult retVal = new ExecuteActionResult();
      MaskValueActionProperty maskAction = action as MaskValueActionProperty;
      
      if (maskAction != null)
      {
        // The state text is read before any write, so every log entry shows the state the action
        // started from.
        string currentState = m_Output.GetTypedValue<string>();

        // The target is the property named by the action, which need not be Source. Its Int64
        // value is reinterpreted as unsigned for the mask operations.
        var toBeMasked = m_ParentDataPoint.GetValueProperty(maskAction.ToBeModifiedPropertyName);
        string user = principal != null ? principal.Identity.Name : null;
        if (toBeMasked != null)
        {
          ulong currentValue = (ulong)toBeMasked.GetTypedValue<Int64>();

          // A zero or negative duration means a one-shot write; a positive duration starts the
          // timed pulse.
          if (maskAction.TimeButtonFunctionDuration <= TimeSpan.Zero)
          {
            retVal.LogWritten = ProceedWithoutTimeFunction(user, serverEnvironment.EventSystemRegister, maskAction, currentState, toBeMasked, currentValue);
          }
          else
          {
            retVal.LogWritten = ProceedWithTimeFunction(user, serverEnvironment.EventSystemRegister, maskAction, currentState, toBeMasked, currentValue);
          }
        }
        else
        {
          // A missing target property is logged as misconfigured, and the action is still reported
          // as executed.
          maskAction.LogResultOfActionInDefaultManner("Setting state of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.",
            maskAction.ToBeModifiedPropertyName, null, user, serverEnvironment.EventSystemRegister, out retVal.LogWritten);
        }

        retVal.Executed = true;
        retVal.DetailedResult = null;
        return retVal;
      }

      return ExecuteActionResult.Nothing;
    }

    private static bool ProceedWithoutTimeFunction(string user, IEventSystemRegister eventSystems, MaskValueActionProperty maskAction, string currentState, DPValueProperty toBeMasked, ulong valueToUse)
    {
      bool logWritten;

      // Applies the action's mask to the value read in ExecuteAction, then casts back to Int64 for
      // the write.
      long newValue = (long)maskAction.MaskValue.ProduceMaskedOutput(valueToUse);
      
      ValuePropertyAttributes now = ValuePropertyAttributes.NowAndGood;
      toBeMasked.SetValue(newValue, now, false);
      // The reread request carries the same timestamp as the write it follows.
      toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, now.TimeStamp);
      
      maskAction.LogResultOfActionInDefaultManner("Setting state of \"{1}\" from \"{2}\" to \"{0}\"",
        currentState, newValue, user, eventSystems, out logWritten);

      return logWritten;
    }

    /// <summary>
    /// Writes the inverted masked value at once and returns. A background task then writes the
    /// masked value after a short wait, and the inverted value again after the configured duration.
    /// All three values derive from valueToUse as captured when the action ran, so changes made to
    /// the property in between are not re-read. The returned flag reflects only the first log
    /// entry, because the task's log entries come after return.
    /// </summary>
    private static bool ProceedWithTimeFunction(string user, IEventSystemRegister eventSystems, MaskValueActionProperty maskAction, string currentState, DPValueProperty toBeMasked, ulong valueToUse)
    {
      bool logWritten;

      long newValue = (long)maskAction.MaskValue.ProduceInvertedMaskedOutput(valueToUse);

      ValuePropertyAttributes now = ValuePropertyAttributes.NowAndGood;
      toBeMasked.SetValue(newValue, now, false);
      toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, now.TimeStamp);
      maskAction.LogResultOfActionInDefaultManner("Running time function of \"{0}\" on \"{1}\" [set-inv-init]",
        currentState, newValue, user, eventSystems, out logWritten);

      // The task is started and not awaited, so ExecuteAction returns before the pulse ends. The
      // lambda shares newValue, now and logWritten with this method through the closure.
      Task.Factory.StartNew(async () =>
        {
          RALROVO.Core.Multithreading.AsyncSleep.Sleeper sleeper = new RALROVO.Core.Multithreading.AsyncSleep.Sleeper();
          // Both waits use the same sleeper on the 500 ms time base: first with a count of 1,
          // later with the duration in milliseconds.
          await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, 1);
          newValue = (long)maskAction.MaskValue.ProduceMaskedOutput(valueToUse);

          now = ValuePropertyAttributes.NowAndGood;
          toBeMasked.SetValue(newValue, now, false);
          toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, now.TimeStamp);
          maskAction.LogResultOfActionInDefaultManner("Running time function of \"{0}\" on \"{1}\" [set-val]",
            currentState, newValue, user, eventSystems, out logWritten);

          // TotalMilliseconds is truncated to int; for example, a 2.5 s duration passes 2500.
          await AsyncSleepHelper.TimeBase500ms.Sleep(sleeper, (int)maskAction.TimeButtonFunctionDuration.TotalMilliseconds);
          newValue = (long)maskAction.MaskValue.ProduceInvertedMaskedOutput(valueToUse);

          now = ValuePropertyAttributes.NowAndGood;
          toBeMasked.SetValue(newValue, now, false);
          toBeMasked.SetPropertyRereadPendingActionWhenSupported(maskAction.Name, now.TimeStamp);
          maskAction.LogResultOfActionInDefaultManner("Running time function of \"{0}\" on \"{1}\" [set-inv]",
            currentState, newValue, user, eventSystems, out logWritten);
        });

      return logWritten;
    }

    public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
    {
      if (typeof(T) == typeof(bool) ||
        typeof(T) == typeof(long) ||
        typeof(T) == typeof(double))
      {
        if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
        {
          bool b;
          // Converts numeric history for Output to state text, including the mask-action fallback;
          // negative values are folded to their magnitude, as in LocalRun.
          historyItem.Value = GetMappedStateString(Convert.ToUInt64(Math.Abs(Convert.ToInt64(historyItem.Value))), out b);
          base.AddHistoryValue<string>(propertyWithHistory, historyItem);
          return;
        }
      }
      base.AddHistoryValue<T>(propertyWithHistory, historyItem);
    }

    public override string DefaultName
    {
      get { return "discreteOutput"; }
    }
  }

  public class DiscreteOutputDescription : DPCoreDescription
  {
    public DiscreteOutputDescription()
      : base("Discrete output")
    { }

    public override DPCore CreateInstance(params object[] creationParameters)
    {
      // The owning DataPoint must be the first creation parameter; any other object yields a core
      // whose parent is null.
      return new DiscreteOutput(creationParameters[0] as DataPoint);
    }
  }
}
