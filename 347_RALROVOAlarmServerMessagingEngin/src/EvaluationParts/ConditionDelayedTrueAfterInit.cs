using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{

  /// <summary>
  /// Returns internal evaluation value. Returns true after DueTime after all dependencies are set
  /// </summary>
  public class ConditionDelayedTrueAfterInit : Condition
  {
    /// <summary>
    /// MinValue marks that the timer has not started.
    /// </summary>
    private DateTime m_DueTime = DateTime.MinValue;
    /// <summary>
    /// Timeout after all dependencies are set
    /// </summary>
    public TimeSpan Timeout { get; set; }
    public ConditionDelayedTrueAfterInit(string id) : base(id, false) { Timeout = TimeSpan.FromSeconds(5); }
    protected override void ActionCore()
    {
      switch (ParentEvaluation.CurrentState)
      {
        case 1:
          // The first evaluation in state 1 only starts the timer and clears the value, so the default timeout of 5
          // seconds gives true from about 5 seconds later.
          if (m_DueTime == DateTime.MinValue)
          {
            m_DueTime = ParentEvaluation.NowTime + Timeout;
            LogicalValue.Value = false;
          }
          else
            LogicalValue.Value = ParentEvaluation.NowTime > m_DueTime;
          return;
        case 2:
          // State 2 resets the timer; the value is left as it was.
          m_DueTime = DateTime.MinValue;
          return;
      }
    }
  }
}
