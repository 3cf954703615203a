namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
  /// <summary>
  /// Returns if isSet proberty is true
  /// </summary>
  public class ConditionManual : Condition
  {
    public ConditionManual(string id, bool initialValue = false) : base(id, initialValue) { }

    public bool IsSet { get; set; }

    /// <summary>
    /// Value follows IsSet on every evaluation.
    /// </summary>
    protected override void ActionCore()
    {
      LogicalValue.Value = IsSet;
    }
  }
}
