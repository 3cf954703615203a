/*
 * Counts alarm-state variables by three status bits and publishes the totals to three internal
 * counter variables. The constructor looks up the counters, scans the evaluation's variables once
 * for AlarmStateVariable instances and computes the first counts. UpdateAlarmCounts recomputes
 * from that fixed list and has to be called again whenever alarm states change.
 */
namespace RALROVO.AlvoTix.Engine
{
  using System;
  using System.Collections;
  using RALROVO.EvaluationEngine.FBD;
  using RALROVO.EvaluationEngine.FBD.Variables;

  internal class AlarmIndicatorsManagement
  {
    /// <summary>
    /// Filled only in the constructor, so alarm variables added to the evaluation later are never
    /// counted.
    /// </summary>
    private ArrayList mAlarmVariables;
    private Evaluation mEvaluation;
    private IVariable mAlarmCountActive;
    private IVariable mAlarmCountAcknowledged;
    private IVariable mAlarmCountMemory;
    
    public AlarmIndicatorsManagement(Evaluation evaluation)
    {
      mEvaluation = evaluation;
      mAlarmCountActive = GetVariable(VariablesStorage.ALARM_COUNT_ACTIVE_GUID);
      mAlarmCountAcknowledged = GetVariable(VariablesStorage.ALARM_COUNT_ACKNOWLEDGED_GUID);
      mAlarmCountMemory = GetVariable(VariablesStorage.ALARM_COUNT_MEMORY_GUID);
      
      mAlarmVariables = new ArrayList();

      foreach (DictionaryEntry entry in evaluation.Variables) {
        VariableItem vItem = entry.Value as VariableItem;
        if (vItem != null) {
          AlarmStateVariable alarmStateVariable = vItem.EngineVariable as AlarmStateVariable;
          if (alarmStateVariable != null) {
            mAlarmVariables.Add(alarmStateVariable);            
          }
        }
      }
      UpdateAlarmCounts();            
    }

    /// <summary>
    /// Any exception from the lookup, such as an unknown GUID, yields a fresh unattached
    /// Int64Variable, so UpdateAlarmCounts can set and commit without null checks while that count
    /// goes nowhere.
    /// </summary>
    private IVariable GetVariable(Guid guid)
    {
      try {
        return mEvaluation.Variables[guid].EngineVariable;
      }
      catch { 
      }
      //placeholder when variable not found
      return new Int64Variable("placeholder", "", 0);
    }

    public void UpdateAlarmCounts()
    {
      int nActive = 0, nAck = 0, nMemory = 0;
      // The three bits are tested independently, so one variable can add to several counts; a
      // value of 0x300 adds one to the active and one to the acknowledged count.
      for (int i=0; i<mAlarmVariables.Count; i++) {
        long val = (mAlarmVariables[i] as IVariable).GetInt64Value();
        // VS_Active
        if ((val & 0x100)==0x100) {
          nActive++;
        }
        // VS_ActiveAndAck
        if ((val & 0x200)==0x200) {
          nAck++;
        }
        // VS_Memory
        if ((val & 0x400)==0x400) {
          nMemory++;
        }
      }

      // Each counter is committed right after its value is set, all with the same NowAndGood
      // attributes.
      ValueAttributes vAttrs = ValueAttributes.NowAndGood;
      mAlarmCountActive.SetInt64Value((long)nActive, vAttrs);
      mAlarmCountActive.CommitValue(false, true);
      mAlarmCountAcknowledged.SetInt64Value((long)nAck, vAttrs);
      mAlarmCountAcknowledged.CommitValue(false, true);
      mAlarmCountMemory.SetInt64Value((long)nMemory, vAttrs);
      mAlarmCountMemory.CommitValue(false, true);      
    }         
  }    
}
