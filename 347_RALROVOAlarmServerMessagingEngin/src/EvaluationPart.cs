/*
 * Base unit that a domain evaluates. A part binds to one domain and reports its dependencies by Id
 * and a maximum wave. On each Action it records the current cycle in EvalStep, approves the state
 * transition and asks to be issued again after one second. Named values sit behind an indexer that
 * throws for an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Security.Permissions;

using RALROVO.AlarmServer;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.ServerAccess;



namespace RALROVO.AlarmServer.Messaging.EngineV2
{
	[DebuggerDisplay("id = {Id}")]
	public class EvaluationPart : IFormattable
	{
		private Dictionary<string, EvaluationValueBase> m_Values = new Dictionary<string,EvaluationValueBase>();

		private EvaluationDomain m_ParentEvaluation = null;
		protected EvaluationDomain ParentEvaluation { get { return m_ParentEvaluation; } private set { m_ParentEvaluation = value; } }

		public long EvalStep { get; private set; }

		public string Id { get; protected set; }

		public virtual IEnumerable<string> DependsOn
		{
			get
			{
				yield break;
			}
		}
		public bool Changed { get; protected set; }
		public bool MarkedForRemoval { get; private set; }
		public bool StateTransitionApproved { get; set; }

		protected DateTime NowTime { get { return ParentEvaluation.NowTime; } }
		public TimeSpan NextIssueTime { get; protected set; }

		public EvaluationValueBase this[string index] { get { return m_Values[index]; } set { m_Values[index] = value; } }

		/// <summary>
		/// An unknown name throws through the indexer; a value stored with another type parameter
		/// gives null.
		/// </summary>
		public EvaluationValue<T> GetValue<T>(string name)
		{
			var val = this[name];

			if (val is EvaluationValue<T>)
			{
				return val as EvaluationValue<T>;
			}

			return null;
		}

		public EvaluationPart(string id) { Id = id; }
		public EvaluationPart() {}

		public void InsertToEval(EvaluationDomain e)
		{
			Contract.Requires(e != null);

			// A part can belong to one domain only; a second insert throws.
			if (ParentEvaluation != null)
			{
				throw new ApplicationException();
			}

			ParentEvaluation = e;
		}

		/// <summary>
		/// Checks that the part is bound to e, then only sets MarkedForRemoval; the domain removes
		/// the part later.
		/// </summary>
		public void RemoveFromEval(EvaluationDomain e)
		{
			if (ParentEvaluation == null)
			{
				throw new ApplicationException("this element has already been removed");
			}
			if (ParentEvaluation != e)
			{
				throw new ApplicationException("this element is not part of provided domain");
			}

			MarkedForRemoval = true;
		}

		/// <summary>
		/// Setting EvalStep to the domain's cycle marks the part as done for this wave, so a
		/// re-sort pass skips it; overrides that skip the base call leave EvalStep unchanged.
		/// </summary>
		public virtual int Action(int i)
		{
			// Mark each as evaluated in this loop pass

			EvalStep = ParentEvaluation.EvaluationCycle;

			Changed = true;
			StateTransitionApproved = true;
			NextIssueTime = System.TimeSpan.FromSeconds(1);

			return -1;
		}

		/// <summary>
		/// The rule for inheriting maximum wave:
		/// the part at the head of dependency graph must receive all higher waves from the other parts that produce them
		/// </summary>
		/// <returns>maximum wave of this part</returns>
		public virtual int GetActionMaxWave() { return 0; }

		public override string ToString()
		{
			return ToString(null, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Ignores the format and the provider, so the domain's error log, which uses {1:F}, gets
		/// the Id.
		/// </summary>
		public virtual string ToString(string format, IFormatProvider formatProvider)
		{
			return Id;
		}
	}
}
