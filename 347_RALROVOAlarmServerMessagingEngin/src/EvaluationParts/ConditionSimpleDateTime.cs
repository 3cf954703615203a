/*
 * True on the configured weekday in local time when the time of day falls in (FromTime, ToTime],
 * or all day when the two are equal; it is recomputed only in the cause-driven state.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class ConditionSimpleDateTime : Condition
	{
		public TimeSpan FromTime;
		public TimeSpan ToTime;
		public DayOfWeek DayOfWeek;

		public ConditionSimpleDateTime(string id, bool initialValue = false) : base(id, initialValue)
		{
		}

		protected override void ActionCore()
		{
			switch(ParentEvaluation.CurrentState)
			{
				case EngineState.EvaluationPointCauseDriven:
					var now = DateTime.Now;
					// A window with FromTime after ToTime never matches; 08:00 to 17:00 is false
					// at exactly 08:00 and true at 17:00.
					LogicalValue.Value = (FromTime == ToTime || (now.TimeOfDay > FromTime && now.TimeOfDay <= ToTime)) && DayOfWeek == now.DayOfWeek;
					break;
			}
		}
	}
}
