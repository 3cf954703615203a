/*
 * Keeps an ordered snapshot of the elements that a subclass yields from ElementsEnr. On each
 * evaluation it publishes the full element set plus the elements added and removed since the
 * previous run. Elements are matched by GetKeyFor. Wave 0 recomputes the diff, and when a
 * TerminationCondition is named, wave 1 removes the part from its parent evaluation once that
 * condition is false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.AlarmServer.Messaging.Definition;
using RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts;
using RALROVO.AlarmServer.Shared;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.AlarmServer.Shared.Definition;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
	public abstract class Collection : EvaluationPart
	{
		public const string VALUE_ELEMENTS = "elements";
		public const string VALUE_ELEMENTS_ADDED = "elements_added";
		public const string VALUE_ELEMENTS_REMOVED = "elements_removed";

		private MessagingTraceLogOp_ m_Trace;
		/// <summary>
		/// Maps each key to its element in the order of the latest enumeration; it stays null until
		/// the first ActionCore, so null marks the first run.
		/// </summary>
		private OrderedDictionary m_Value;

		protected MessagingTraceLogOp_ Trace { get { return m_Trace ?? (m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, Id, Id)); } }
		protected abstract IEnumerable ElementsEnr { get; }

		public override IEnumerable<string> DependsOn
		{
			get
			{
				if(TerminationCondition != null)
					yield return TerminationCondition;
			}
		}
		public string TerminationCondition { get; set; }
		public Condition TerminationConditionRes { get { return TerminationCondition != null ? ParentEvaluation.GetPartByName<Condition>(TerminationCondition) : null; } }

		public Collection(string id) : base(id)
		{
			ElementsValue = new EvaluationValue<IEnumerable>();
			ElementsValueAdded = new EvaluationValue<IEnumerable>();
			ElementsValueRemoved = new EvaluationValue<IEnumerable>();
		}

		public Collection()
		{
			ElementsValue = new EvaluationValue<IEnumerable>();
			ElementsValueAdded = new EvaluationValue<IEnumerable>();
			ElementsValueRemoved = new EvaluationValue<IEnumerable>();
		}

		public EvaluationValue<IEnumerable> ElementsValue { get { return GetValue<IEnumerable>(VALUE_ELEMENTS); } protected set { this[VALUE_ELEMENTS] = value; } }
		public EvaluationValue<IEnumerable> ElementsValueAdded { get { return GetValue<IEnumerable>(VALUE_ELEMENTS_ADDED); } protected set { this[VALUE_ELEMENTS_ADDED] = value; } }
		public EvaluationValue<IEnumerable> ElementsValueRemoved { get { return GetValue<IEnumerable>(VALUE_ELEMENTS_REMOVED); } protected set { this[VALUE_ELEMENTS_REMOVED] = value; } }

		public sealed override int GetActionMaxWave()
		{
			return TerminationCondition != null ? 1 : 0;
		}

		/// <summary>
		/// Decides which elements count as the same for the added/removed diff; by default that is
		/// equality of the element itself.
		/// </summary>
		protected virtual object GetKeyFor(object element)
		{
			return element;
		}

		/// <summary>
		/// Wave 1 exists only when TerminationCondition is set, and in it the part either removes
		/// itself or does nothing; only wave 0 recomputes.
		/// </summary>
		public sealed override int Action(int i)
		{
			var result = base.Action(i);
			if(i > 0 && TerminationCondition != null && !TerminationConditionRes.LogicalValue.Value)
			{
				ParentEvaluation.RemovePart(this);
			}
			else if(i == 0)
			{
				ActionCore();
			}
			return result;
		}

		protected virtual void ActionCore()
		{
			var addedList = new ArrayList();
			var removedList = new ArrayList();
			if(m_Value != null)
			{
				// Each current element is moved to position pndx, so after the loop the first pndx
				// entries are the current elements and everything behind them was not seen.
				// Example: stored [A,B,C], current [B,D]. B moves to 0, D is new and goes to 1,
				// giving [B,D,A,C], and the tail is reported removed as C, then A.
				int pndx = 0;
				foreach(object ele in ElementsEnr)
				{
					object key = GetKeyFor(ele);
					if(m_Value.Contains(key))
					{
						m_Value.Remove(key);
					}
					else
					{
						addedList.Add(ele);
					}
					m_Value.Insert(pndx++, key, ele);
				}
				while(pndx != m_Value.Count)
				{
					removedList.Add(m_Value[m_Value.Count - 1]);
					m_Value.RemoveAt(m_Value.Count - 1);
				}
			}
			else
			{
				// The first run builds the map without a diff, so nothing is reported added;
				// OrderedDictionary.Add throws on a repeated key.
				m_Value = new OrderedDictionary();
				foreach(object ele in ElementsEnr)
				{
					m_Value.Add(GetKeyFor(ele), ele);
				}
			}
			// A non-empty diff always installs a new list object, while an empty diff keeps the
			// existing object and empties it, which requires that value to hold an ArrayList.
			if(ParentEvaluation.CurrentState == EngineState.EvaluationPointCauseDriven)
			{
				if(ElementsValueAdded.Value == null)
					ElementsValueAdded.Value = addedList;
				else if(addedList.Count > 0)
					ElementsValueAdded.Value = addedList; // change array.
				else
					((ArrayList)ElementsValueAdded.Value).Clear(); // reuse existing array.

				if(ElementsValueRemoved.Value == null)
					ElementsValueRemoved.Value = removedList;
				else if(removedList.Count > 0)
					ElementsValueRemoved.Value = removedList; // change array.
				else
					((ArrayList)ElementsValueRemoved.Value).Clear(); // reuse existing array.
			}
			else
			{
				// Outside the cause-driven state the diff computed above is dropped while m_Value
				// still advances, so those changes never appear in the added or removed values.
				if(ElementsValueRemoved.Value == null)
					ElementsValueRemoved.Value = new ArrayList();
				if(ElementsValueAdded.Value == null)
					ElementsValueAdded.Value = new ArrayList();
			}
			ElementsValue.Value = m_Value.Values;

		}

	}
}
