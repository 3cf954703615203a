/*
 * Base for conditions built from a list of children, such as AND and OR. Initialize is passed down
 * to each child, and the text form joins the children's texts with the condition type. Saved state
 * is a JSON dictionary from each child's Id to that child's own saved string, which
 * InitializeFromStore reads back to restore each child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Persistence;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class MultipleConditionBase : ConditionBaseWithOwnGraphStateCtx
	{
	    public List<ICondition> Conditions { get; set; }

		public MultipleConditionBase() : this(Guid.Empty, null)
		{
		}

		public MultipleConditionBase(Guid id, IEnumerable<ICondition> conditions) : base(id)
		{
			// Copies the given children into a new list; null leaves the list empty.
			Conditions = new List<ICondition>();
			if (conditions != null)
			{
				Conditions.AddRange(conditions);
			}
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, ILoggerFactory loggerFactory)
		{
			if (Conditions != null)
			{
				foreach (ICondition c in Conditions)
				{
					c.Initialize(ctxEvalData, loggerFactory);
				}
			}
		}

		public override string GetConditionAsString()
		{
			// Example: the children delay and True under ConditionAnd print (delay=00:10:00 and
			// True).
			return $"({string.Join($" {GetConditionType()} ", Conditions.Select(c => c.GetConditionAsString()))})";
		}

		#region manage state

		public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, ILoggerFactory loggerFactory, string serializedObjectFromStore)
		{
			Dictionary<Guid, string> serializedObjectFromStoreDictionary = Json.DeserializeCustomObject<Dictionary<Guid, string>>(serializedObjectFromStore);

			// When the dictionary or the child list is null, every child gets a plain Initialize
			// instead.
			if ((serializedObjectFromStoreDictionary != null) && (Conditions != null))
			{
				foreach (ICondition c in Conditions)
				{
					// A child without a stored entry is initialized fresh rather than restored.
					if (serializedObjectFromStoreDictionary.ContainsKey(c.GetId()))
					{
						c.InitializeFromStore(conditionEvalCtx, loggerFactory, serializedObjectFromStoreDictionary[c.GetId()]);
					}
					else
					{
						c.Initialize(conditionEvalCtx, loggerFactory);
					}
				}
			}
			else
			{
				this.Initialize(conditionEvalCtx, loggerFactory);
			}
		}

		public override string GetSerializedObjectForStore()
		{
			Dictionary<Guid, string> serializedObjectFromStoreDictionary = new Dictionary<Guid, string>();
			if (Conditions != null)
			{
				foreach (ICondition c in Conditions)
				{
					// Dictionary.Add throws ArgumentException when two children share an Id,
					// including two that were both left at Guid.Empty.
					serializedObjectFromStoreDictionary.Add(c.GetId(), c.GetSerializedObjectForStore());	
				}
			}
			return Json.SerializeCustomObject(serializedObjectFromStoreDictionary);
		}

		#endregion manage state
	}
}
