/*
 * Base for conditions that wrap exactly one child, such as NOT. Initialization, text and saved
 * state all pass straight through to that child. The saved string is the child's own string with
 * no wrapping, so InitializeFromStore hands it back unchanged.
 */
using System;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class SingleConditionBase : ConditionBaseWithOwnGraphStateCtx
    {
	    /// <summary>
	    /// When this is null, Initialize and InitializeFromStore do nothing and
	    /// GetSerializedObjectForStore returns an empty string.
	    /// </summary>
	    public ICondition Condition { get; set; }
		public SingleConditionBase() : this(Guid.Empty, null)
		{
		}

		public SingleConditionBase(Guid id, ICondition condition) : base(id)
		{
			Condition = condition;
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
	    {
		    if (Condition != null)
		    {
			    Condition.Initialize(ctxEvalData, loggerFactory);
		    }
	    }

		public override string GetConditionAsString()
		{
			// Example: ConditionNot wrapping ConditionTrue prints (not True).
			return $"({GetConditionType()} {Condition.GetConditionAsString()})";
		}

		#region manage state

		public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string serializedObjectFromStore)
		{
			if (Condition != null)
			{
				Condition.InitializeFromStore(conditionEvalCtx, loggerFactory, serializedObjectFromStore);
			}
		}

		public override string GetSerializedObjectForStore()
		{
			string res = string.Empty;
			if (Condition != null)
			{
				res = Condition.GetSerializedObjectForStore();
			}

			return res;
		}

		#endregion manage state
	}
}
