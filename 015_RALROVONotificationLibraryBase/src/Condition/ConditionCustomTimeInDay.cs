/*
 * A time-of-day condition whose inclusive start and end windows come from the caller; CustomTimes
 * and SetEnableTimes both replace the inherited list that Evaluate checks.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionCustomTimeInDay : TimeConditionBase
    {
	    public List<Tuple<TimeSpan, TimeSpan>> CustomTimes
	    {
		    get { return EnabledTimes; }
		    set { EnabledTimes = value; }
	    }

	    public ConditionCustomTimeInDay() : this(Guid.Empty, null)
	    {
	    }

	    public ConditionCustomTimeInDay(Guid id, List<Tuple<TimeSpan, TimeSpan>> customTimes) : base(id)
	    {
		    // Null keeps the base's empty list, so no time of day matches.
		    if (customTimes != null)
		    {
			    CustomTimes = customTimes;
		    }
	    }

		public void SetEnableTimes(List<Tuple<TimeSpan, TimeSpan>> times)
	    {
		    EnabledTimes = times;
	    }

		public override string GetConditionType()
	    {
		    return "ConditionCustomTimeInDay";
	    }

    }
}
