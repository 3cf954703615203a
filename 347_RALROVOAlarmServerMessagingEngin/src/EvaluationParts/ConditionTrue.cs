/*
 * Condition fixed at true, with default id "condition_true"; nothing here recomputes it.
 */
namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionTrue : Condition
	{
		public ConditionTrue() : base("condition_true")
		{
			LogicalValue.Value = true;
		}

		public ConditionTrue(string id) : base(id)
		{
			LogicalValue.Value = true;
		}
	}
}
