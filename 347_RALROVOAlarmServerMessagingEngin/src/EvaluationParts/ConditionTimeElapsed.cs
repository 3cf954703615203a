/*
 * True once the source event's Duration strictly exceeds Delay, recomputed only in the
 * cause-driven state; Source is tracked as a dependency.
 */
using System;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionTimeElapsed : Condition
	{
		private string m_Source;
		public TimeSpan Delay;

		public string Source { get { return m_Source; } set { SetDependency(ref m_Source, value); } }
		public IEvent SourceRes { get { return GetPartRes<EvaluationPart>(Source) as IEvent; } }

		public ConditionTimeElapsed(string id, bool initialValue = false) : base(id, initialValue)
		{
		}

		protected override void ActionCore()
		{
			switch(ParentEvaluation.CurrentState)
			{
				case EngineState.EvaluationPointCauseDriven:
					// A duration exactly equal to Delay still gives false.
					LogicalValue.Value = SourceRes.Duration > Delay;
					break;
			}
		}
	}
}
