/*
 * Base for parts that depend on other parts by name. The ids in m_DependsOn are resolved lazily
 * into m_DependsOnRes, and any change to the id list marks that resolution stale. Action runs
 * ActionCore on every wave, except in wave 1 when the termination condition is false; then
 * OnBeingRemoved runs and the part is removed from its parent evaluation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CompositionPart : EvaluationPart
	{
		private IList<string> m_DependsOn = new List<string>();
		private IDictionary<string, EvaluationPart> m_DependsOnRes = new Dictionary<string, EvaluationPart>();
		/// <summary>
		/// Set whenever dependency ids change and cleared only in RenewRes.
		/// </summary>
		private volatile bool m_ResDirty;

		private MessagingTraceLogOp_ m_Trace;
		private string m_TerminationCondition;

		protected MessagingTraceLogOp_ Trace { get { return m_Trace ?? (m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, Id, Id)); } }

		public string TerminationCondition { get { return m_TerminationCondition; } set { SetDependency(ref m_TerminationCondition, value); } }
		public Condition TerminationConditionRes { get { return GetPartRes<Condition>(TerminationCondition); } }
		public override IEnumerable<string> DependsOn { get { return m_DependsOn; } }

		protected IEnumerable<EvaluationPart> DependsOnRes
		{
			get
			{
				RenewRes();
				return m_DependsOnRes.Values;
			}
		}

		protected IEnumerable<EvaluationPart> DependsOnExceptTerminationCond
		{
			get
			{
				RenewRes();
				return m_DependsOnRes.Values.Where(part => part != TerminationConditionRes);
			}
		}

		protected IEnumerable<EvaluationPart> DependsOnEvaluated
		{
			get
			{
				RenewRes();
				// Returns only dependencies with a nonzero EvalStep, leaving out the termination
				// condition.
				return m_DependsOnRes.Values.Where(part => part != TerminationConditionRes && part.EvalStep != 0);
			}
		}

		public CompositionPart(string id) : base(id)
		{
			m_ResDirty = true;
		}

		public CompositionPart()
		{
			m_ResDirty = true;
		}
		protected void AddDependency(string id)
		{
			m_ResDirty = true;
			m_DependsOn.Add(id);
		}

		protected void RemoveDependency(string id)
		{
			m_ResDirty = true;
			m_DependsOn.Remove(id);
		}

		protected T GetPartRes<T>(string id) where T : EvaluationPart
		{
			RenewRes();
			// The dictionary indexer throws if id is not a current dependency; a null id returns
			// null.
			return id != null ? m_DependsOnRes[id] as T : null;
		}

		/// <summary>
		/// Swaps one tracked dependency for another: the old id leaves DependsOn and the new one
		/// joins it unless it is null.
		/// </summary>
		protected void SetDependency(ref string propHolder, string value)
		{
			if(propHolder != null)
				RemoveDependency(propHolder);
			propHolder = value;
			if(propHolder != null)
				AddDependency(propHolder);
		}

		protected virtual void OnRenewRes()
		{
		}

		private void RenewRes()
		{
			if(m_ResDirty)
			{
				m_DependsOnRes.Clear();
				foreach(var s in m_DependsOn)
				{
					// Duplicate ids collapse into one map entry.
					m_DependsOnRes[s] = ParentEvaluation.GetPartByName<EvaluationPart>(s);
				}
				// The flag is cleared before OnRenewRes, so a hook that reads the DependsOn views,
				// as Condition's does, finds the map current instead of recursing into another
				// rebuild.
				m_ResDirty = false;
				OnRenewRes();
			}
		}

		private static string GetText(ICollection<string> source)
		{
			StringBuilder str = new StringBuilder();
			if(source != null)
			{
				foreach(var value in source)
				{
					str.AppendLine(value);
				}
			}
			return str.ToString();
		}

		public override int GetActionMaxWave()
		{
			return TerminationCondition != null ? 1 : 0;
		}

		public override int Action(int i)
		{
			var result = base.Action(i);
			// Unlike Collection, ActionCore also runs in wave 1 when the termination condition
			// holds.
			if(i > 0 && TerminationCondition != null && !TerminationConditionRes.LogicalValue.Value)
			{
				OnBeingRemoved();
				ParentEvaluation.RemovePart(this);
				return result;
			}
			ActionCore(i);
			return result;
		}

		protected virtual void OnBeingRemoved()
		{
		}

		protected virtual void ActionCore(int i)
		{
		}


		public override string ToString()
		{
			return Id;
		}
	}
}
