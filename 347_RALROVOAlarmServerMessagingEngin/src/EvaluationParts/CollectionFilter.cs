/*
 * Base for collections derived from another named collection. ElementsEnr yields the source's
 * current elements for which FilterOut returns false, and the inherited diff then reports what
 * entered or left the filtered set. The source is resolved lazily by name and listed first in
 * DependsOn, and ActionCore tags the published elements with this filter.
 */
using System.Collections;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public abstract class CollectionFilter : Collection
	{
		public const string VALUE_ELEMENTS_META_FILTERED_COLL_NODE = "filtered_coll_node";

		private string m_Source;
		private Collection m_SourceRes;
		private bool m_SourceDirty;

		public CollectionFilter(string id) : base(id)
		{
		}

		public CollectionFilter()
		{
		}

		protected override IEnumerable ElementsEnr
		{
			get
			{
				foreach(object o in SourceRes.ElementsValue.Value)
				{
					if(!FilterOut(o))
						yield return o;
				}
			}
		}

		protected abstract bool FilterOut(object value);

		public override IEnumerable<string> DependsOn
		{
			get
			{
				yield return Source;
				if(TerminationCondition != null)
					yield return TerminationCondition;
			}
		}
		public string Source
		{
			get { return m_Source; }
			set
			{
				m_Source = value;
				m_SourceDirty = true;
			}
		}

		/// <summary>
		/// Resolves once after each Source assignment and appends the source's ElementsValue to
		/// this part's BaseValues; a name that resolves to null is not retried until Source is set
		/// again.
		/// </summary>
		public Collection SourceRes
		{
			get
			{
				if(m_SourceDirty)
				{
					m_SourceRes = ParentEvaluation.GetPartByName<Collection>(Source);
					if(m_SourceRes != null)
						ElementsValue.BaseValues.Add(m_SourceRes.ElementsValue);
				}
				m_SourceDirty = false;
				return m_SourceRes;
			}
		}

		protected override void ActionCore()
		{
			base.ActionCore();
			ElementsValue[VALUE_ELEMENTS_META_FILTERED_COLL_NODE] = this;
		}
	}
}
