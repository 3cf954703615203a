/*
 * Base for conditions that are true while the current UTC time of day lies in any of a list of
 * start and end windows. Subclasses or callers fill EnabledTimes. There is no runtime state, so
 * initialization and persistence do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class TimeConditionBase : ConditionBase
    {
	    /// <summary>
	    /// Item1 is the start of a window and Item2 its end; both bounds are inclusive.
	    /// </summary>
	    protected List<Tuple<TimeSpan, TimeSpan>> EnabledTimes { get; set; }

	    /// <summary>
	    /// This constructor starts with an empty EnabledTimes list, so Evaluate is false until
	    /// windows are added.
	    /// </summary>
	    public TimeConditionBase() : base(Guid.Empty)
	    {
			EnabledTimes = new List<Tuple<TimeSpan, TimeSpan>>();
	    }

	    public TimeConditionBase(Guid id) : base(id)
	    {
			EnabledTimes = new List<Tuple<TimeSpan, TimeSpan>>();
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{

		}
		public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
	    {
		    DateTime now = DateTime.UtcNow;
		    // Example: the window 08:00 to 17:00 matches at 08:00:00 and 17:00:00 UTC but not at
		    // 17:00:01. A window whose start is after its end, such as 22:00 to 02:00, matches no
		    // time, because no time of day is both at least 22:00 and at most 02:00.
		    return new ConditionEvalResult(this.EnabledTimes != null && this.EnabledTimes.Where(t => t.Item1 <= now.TimeOfDay && t.Item2 >= now.TimeOfDay)
			                                   .Count() > 0);

		}

		public override string GetConditionAsString()
		{
			// Prints each window as {start->end}, for example
			// Time(ConditionCustomTimeInDay)[{08:00:00->17:00:00}].
			return $"Time({GetConditionType()})[{string.Join(",", this.EnabledTimes.Select(t => $"{{{t.Item1}->{t.Item2}}}"))}]";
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
