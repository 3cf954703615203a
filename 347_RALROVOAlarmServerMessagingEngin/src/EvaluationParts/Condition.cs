/*
 * Boolean part whose LogicalValue is set by subclasses in ActionCore. Before every action, its
 * Condition dependencies other than the termination condition are re-linked as base values of
 * LogicalValue. Subconditions are added by id through AddSubcondition.
 */
using System;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class Condition : CompositionPart
	{
		public bool InitialValue { get; private set; }

		public Condition(string id, bool initialValue = false) : base(id)
		{
			LogicalValue = new EvaluationValue<bool>();
			LogicalValue.Value = InitialValue = initialValue;
		}

		public const string VALUE_LOGICAL = "logical_value";

		public EvaluationValue<bool> LogicalValue { get { return GetValue<bool>(VALUE_LOGICAL); } private set { this[VALUE_LOGICAL] = value; } }

		public sealed override int GetActionMaxWave()
		{
			return TerminationCondition != null ? 1 : 0;
		}

		protected sealed override void ActionCore(int i)
		{
			// Rebuilds the base-value links on every wave, so a subclass ActionCore runs in wave 0
			// and also in wave 1 when a termination condition holds.
			OnRenewRes();
			ActionCore();
		}

		public sealed override int Action(int i)
		{
			return base.Action(i);
		}

		protected virtual void ActionCore()
		{
		}

		protected override void OnRenewRes()
		{
			LogicalValue.BaseValues.Clear();
			foreach(var part in DependsOnExceptTerminationCond)
			{
				if(part is Condition)
					LogicalValue.BaseValues.Add(((Condition)part).LogicalValue);
			}
		}

		public void AddSubcondition(string id)
		{
			AddDependency(id);
		}

		protected void RemoveSubcondition(string id)
		{
			RemoveDependency(id);
		}
	}
}
