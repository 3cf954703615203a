/*
 * Matches Saturday (6) and Sunday (0) in System.DayOfWeek numbering, read from the current UTC
 * date.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionWeekend : DayConditionBase
    {
	    public ConditionWeekend() : this(Guid.Empty)
	    {
	    }
	    public ConditionWeekend(Guid id) : base(id)
	    {
		    EnabledDays = new List<int> { 6, 0 };
	    }

	    public override string GetConditionType()
	    {
		    return "week";
	    }

    }
}
