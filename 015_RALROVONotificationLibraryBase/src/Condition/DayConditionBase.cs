/*
 * Base for conditions that match the current UTC weekday against a list of System.DayOfWeek
 * numbers, from 0 for Sunday to 6 for Saturday. Subclasses fill EnabledDays in their constructors.
 * There is no runtime state, so initialization and persistence do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class DayConditionBase : ConditionBase
    {
	    protected List<int> EnabledDays { get; set; }

	    public DayConditionBase() : this(Guid.Empty)
	    {
	    }

	    public DayConditionBase(Guid id) : base(id)
	    {
			EnabledDays = new List<int>();
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{

		}

		public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
	    {
		    // The weekday comes from UTC, so near midnight it can differ from the local weekday. A
		    // null or empty list gives false.
		    return new ConditionEvalResult(this.EnabledDays != null &&
		                                   this.EnabledDays.Contains((int) DateTime.UtcNow.DayOfWeek));
	    }


		public override string GetConditionAsString()
		{
			// Example: ConditionWorkDay prints Day(workDay)[1,2,3,4,5].
			return $"Day({GetConditionType()})[{string.Join(",", this.EnabledDays.Select(d => d.ToString()))}]";
		}

		#region manage state

		public override void InitializeFromStore(ConditionEvalCtx conditionEvalCtx, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, string serializedObjectFromStore)
		{
			Initialize(conditionEvalCtx, loggerFactory);
		}

		public override string GetSerializedObjectForStore()
		{
			return string.Empty;
		}

		#endregion manage state
	}
}
