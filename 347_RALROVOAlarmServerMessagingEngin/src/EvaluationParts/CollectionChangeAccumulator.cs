/*
 * Forwards its source's elements unchanged. In the cause-driven state it also accumulates the
 * source's added and removed elements across evaluations instead of reporting only the latest
 * step. A removal cancels a pending addition of the same key, and an addition cancels a pending
 * removal, so a key sits in at most one of the two maps. GetText renders a collection as one
 * identifier per line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public class CollectionChangeAccumulator : CollectionFilter
	{
		private OrderedDictionary m_Added = new OrderedDictionary();
		private OrderedDictionary m_Removed = new OrderedDictionary();

		public CollectionChangeAccumulator()
		{
		}

		public CollectionChangeAccumulator(string id) : base(id)
		{
		}

		protected override bool FilterOut(object value)
		{
			return false;
		}

		protected override void ActionCore()
		{
			// Outside the cause-driven state nothing is accumulated; the lists are only made
			// non-null and the elements are forwarded.
			if(ParentEvaluation.CurrentState != EngineState.EvaluationPointCauseDriven)
			{
				if(ElementsValueRemoved.Value == null)
					ElementsValueRemoved.Value = new ArrayList();
				if(ElementsValueAdded.Value == null)
					ElementsValueAdded.Value = new ArrayList();
				ElementsValue[VALUE_ELEMENTS_META_FILTERED_COLL_NODE] = this;
				ElementsValue.Value = SourceRes.ElementsValue.Value;
				return;
			}
			bool hadAdded = false;
			bool hadRemoved = false;
			// Removals are applied before additions. Example: the source adds X, so m_Added holds
			// X; a later step removes X, which deletes it from m_Added and records no removal.
			foreach(object o in SourceRes.ElementsValueRemoved.Value)
			{
				object key = GetKeyFor(o);
				if(m_Added.Contains(key))
				{
					m_Added.Remove(key);
				}
				else if(!m_Removed.Contains(key))
				{
					hadRemoved = true;
					m_Removed[key] = o;
				}
			}
			foreach(object o in SourceRes.ElementsValueAdded.Value)
			{
				object key = GetKeyFor(o);
				if(m_Removed.Contains(key))
				{
					m_Removed.Remove(key);
				}
				else if(!m_Added.Contains(key))
				{
					hadAdded = true;
					m_Added[key] = o;
				}
			}
			ElementsValue[VALUE_ELEMENTS_META_FILTERED_COLL_NODE] = this;
			ElementsValue.Value = SourceRes.ElementsValue.Value;
			// A newly recorded key installs a fresh list; otherwise the existing list is refilled
			// in place, because cancellations may have shrunk it.
			if(hadAdded)
				ElementsValueAdded.Value = new ArrayList(m_Added.Values);
			else
			{
				if(ElementsValueAdded.Value == null)
					ElementsValueAdded.Value = new ArrayList();
				else
				{
					var arr = (ArrayList)ElementsValueAdded.Value;
					arr.Clear();
					arr.AddRange(m_Added.Values);
				}
			}
			if(hadRemoved)
				ElementsValueRemoved.Value = new ArrayList(m_Removed.Values);
			else
			{
				if(ElementsValueRemoved.Value == null)
					ElementsValueRemoved.Value = new ArrayList();
				else
				{
					var arr = (ArrayList)ElementsValueRemoved.Value;
					arr.Clear();
					arr.AddRange(m_Removed.Values);
				}
			}
		}

		/// <summary>
		/// Null input gives an empty string; AlarmPoints print their Id, and other values print
		/// through Convert.ToString.
		/// </summary>
		internal static string GetText(ICollection values)
		{
			StringBuilder str = new StringBuilder();
			string id = null;
			if(values != null)
			{
				foreach(var value in values)
				{
					if(value is AlarmPoint)
					{
						id = (value as AlarmPoint).Id;
					}
					else
					{
						id = Convert.ToString(value);
					}
					str.AppendLine(id);
				}
			}
			return str.ToString();
		}
	}
}
