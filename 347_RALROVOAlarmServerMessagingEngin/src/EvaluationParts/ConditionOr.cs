/*
 * Computes the OR of the evaluated subconditions, starting from false, only in the cause-driven
 * state.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionOr : Condition
	{
		public ConditionOr(string id, bool initialValue = false) : base(id, initialValue)
		{
		}

		protected override void ActionCore()
		{
			switch(ParentEvaluation.CurrentState)
			{
				case EngineState.EvaluationPointCauseDriven:
					{
						var logicalValue = false;
						var evaluated = false;
						foreach(var part in DependsOnEvaluated)
						{
							if(part is Condition)
							{
								evaluated = true;
								logicalValue |= ((Condition)part).LogicalValue.Value;
							}
							// Stops at the first true; with no evaluated subcondition the previous
							// value is kept.
							if(logicalValue) break;
						}
						if(evaluated)
							LogicalValue.Value = logicalValue;
					}
					break;
			}
		}
	}
}
