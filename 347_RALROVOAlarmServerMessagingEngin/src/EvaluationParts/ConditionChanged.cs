/*
 * Detects a rising edge of its first evaluated dependency: the value is true only in the state-1
 * evaluation where that dependency turns from false to true.
 */
using System.Linq;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
  /// <summary>
  /// change from false to true
  /// </summary>
  public class ConditionChanged : Condition
  {
    public ConditionChanged(string id, bool initialValue = false) : base(id, initialValue) { }
    private bool? m_PrevValue = null;
    protected override void ActionCore()
    {
      switch (ParentEvaluation.CurrentState)
      {
        case 1:
          LogicalValue.Value = false;
          foreach (var tmpDependsOnEvaluated in DependsOnEvaluated)
          {
            // No result while the previous value is unknown, so the first state-1 evaluation after
            // creation, or after state 2 or 3, stays false.
            if (m_PrevValue != null) LogicalValue.Value = m_PrevValue == false && ((Condition)tmpDependsOnEvaluated).LogicalValue.Value;
            m_PrevValue = ((Condition)tmpDependsOnEvaluated).LogicalValue.Value;
            break;
          }
          return;
        case 2:
        case 3:
          m_PrevValue = null;
          return;
      }

    }
  }
}
