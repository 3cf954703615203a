/*
 * A weekday condition whose enabled System.DayOfWeek numbers, with Sunday as 0, are supplied by
 * the caller and exposed through CustomDays.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionCustomDay : DayConditionBase
    {
	    public List<int> CustomDays
	    {
		    get { return EnabledDays; }
		    set { EnabledDays = value; }
	    }

		public ConditionCustomDay() : this(Guid.Empty, null)
	    {
	    }

	    public ConditionCustomDay(Guid id, List<int> customDays) : base(id)
	    {
		    // Null leaves the base's empty list in place, so Evaluate returns false.
		    if (customDays != null)
		    {
			    CustomDays = customDays;
		    }
	    }

		public override string GetConditionType()
	    {
		    return "conditionCustomDay";
	    }

    }
}
