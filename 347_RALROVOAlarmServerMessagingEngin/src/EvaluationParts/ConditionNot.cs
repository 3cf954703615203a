/*
 * Negates the first evaluated subcondition that the dependency enumeration yields, only in the
 * cause-driven state; further subconditions are ignored.
 */
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionNot : Condition
	{
		public ConditionNot(string id, bool initialValue = false) : base(id, initialValue)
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
								logicalValue = !((Condition)part).LogicalValue.Value;
								break;
							}
						}
						// If no subcondition has been evaluated, the previous value stays.
						if(evaluated)
							LogicalValue.Value = logicalValue;
					}
					break;
			}
		}
	}
}
