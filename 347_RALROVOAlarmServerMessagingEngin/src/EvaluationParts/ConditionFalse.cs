/*
 * Condition fixed at false; nothing in it recomputes LogicalValue, and its default id is
 * "condition_false".
 */
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionFalse : Condition
	{
		public ConditionFalse() : base("condition_false")
		{
			LogicalValue.Value = false;
		}

		public ConditionFalse(string id) : base(id)
		{
			LogicalValue.Value = false;
		}
	}
}
