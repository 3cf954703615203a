/*
 * Turns true once the evaluation time is strictly later than DueTime and never sets itself back to
 * false.
 */
using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
  /// <summary>
  /// returns true if DueTime reached
  /// </summary>
  public class ConditionDelayedTrue : Condition
  {
    public DateTime DueTime { get; set; }
    public ConditionDelayedTrue(string id) : base(id, false) { }
    protected override void ActionCore()
    {
      if (ParentEvaluation.NowTime > DueTime) LogicalValue.Value = true;
    }
  }
}
