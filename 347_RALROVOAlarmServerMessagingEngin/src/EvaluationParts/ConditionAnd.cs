/*
 * Computes the AND of the subconditions that have been evaluated, only in the cause-driven state;
 * the initial value defaults to true.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionAnd : Condition
	{
		public ConditionAnd(string id, bool initialValue = true) : base(id, initialValue)
		{
		}

		protected override void ActionCore()
		{
			switch(ParentEvaluation.CurrentState)
			{
				case EngineState.EvaluationPointCauseDriven:
					{
						var logicalValue = true;
						var evaluated = false;
						foreach(var part in DependsOnEvaluated)
						{
							if(part is Condition)
							{
								evaluated = true;
								logicalValue &= ((Condition)part).LogicalValue.Value;
							}
							if(!logicalValue) break;
						}
						// With no evaluated subcondition the previous value is kept; true and
						// false give false, and the loop stops at the false.
						if(evaluated)
							LogicalValue.Value = logicalValue;
					}
					break;
			}
		}
	}
}
