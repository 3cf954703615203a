/*
 * Matches Monday through Friday, System.DayOfWeek values 1 to 5, on the current UTC date; Saturday
 * and Sunday evaluate false.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionWorkDay : DayConditionBase
    {
	    public ConditionWorkDay() : this(Guid.Empty)
	    {
	    }
	    public ConditionWorkDay(Guid id) : base(id)
	    {
		    EnabledDays = new List<int> { 1,2,3,4,5 };
	    }

	    public override string GetConditionType()
	    {
		    return "workDay";
	    }
    }
}
