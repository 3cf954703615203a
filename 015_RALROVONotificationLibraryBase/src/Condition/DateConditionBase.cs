/*
 * Base for conditions that match the current UTC calendar day against a list of dates by day and
 * month only, so each entry repeats every year. Subclasses fill EnabledDates. Initialization and
 * saved state are empty because nothing changes at runtime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using Microsoft.Extensions.Logging;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public abstract class DateConditionBase : ConditionBase
    {
	    protected List<DateTime> EnabledDates { get; set; }

	    public DateConditionBase() : this(Guid.Empty)
	    {
	    }

	    public DateConditionBase(Guid id) : base(id)
	    {
			EnabledDates = new List<DateTime>();
		}

		public override void Initialize(ConditionEvalCtx ctxEvalData, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{

		}

	    public sealed override ConditionEvalResult Evaluate(ConditionEvalCtx ctxEvalData, GraphStateCtx graphStateCtx)
	    {
		    DateTime now = DateTime.UtcNow;
		    // Example: an entry for 24 December matches every 24 December, whatever year the entry
		    // holds. A null or empty list gives false.
		    return new ConditionEvalResult(this.EnabledDates != null && this.EnabledDates.Where(d => d.Day == now.Day && d.Month == now.Month)
			                                   .Count() > 0);
	    }

	    public override string GetConditionAsString()
	    {
		    // Produces text such as Date(FeastDaysCZ)[01.01.,19.04.], where dd.MM. prints day and
		    // month with leading zeros.
		    return $"Date({GetConditionType()}){""}[{string.Join(",", this.EnabledDates.Select(d => d.ToString("dd.MM.")))}]";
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
