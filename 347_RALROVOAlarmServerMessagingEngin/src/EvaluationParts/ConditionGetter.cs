/*
 * Takes its logical value from the supplied delegate, calling it again on every action rather than
 * caching the result.
 */
using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
  public class ConditionGetter : Condition
  {
    private Func<bool> m_Getter;
    public ConditionGetter(string id, Func<bool> getter, bool initialValue = false) : base(id, initialValue) { 
      m_Getter = getter;
    }
    protected override void ActionCore()
    {
      LogicalValue.Value = m_Getter();
    }
  }
}
