/*
 * A date condition preloaded with thirteen fixed day-month pairs.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionFeastDaysCZ : DateConditionBase
    {
	    public ConditionFeastDaysCZ() : this(Guid.Empty)
	    {
	    }

	    public ConditionFeastDaysCZ(Guid id) : base(id)
	    {
		    
		    // DateConditionBase.Evaluate compares only day and month against the UTC date, so the
		    // year 1 in these entries is never read and the same days match every year.
		    EnabledDates = new List<DateTime>
		    {
				new DateTime(1,1,1),//"1.1"
			    new DateTime(1,4,19),//"19.4."
				new DateTime(1,4,22),//"22.4."
			    new DateTime(1,5,1), //"1.5."
			    new DateTime(1,5,8), //"8.5."
			    new DateTime(1,7,5), //"5.7."
			    new DateTime(1,7,6), //"6.7."
			    new DateTime(1,9,28),//"28.9."
			    new DateTime(1,10,28),//"28.10."
			    new DateTime(1,11,17),//"17.11."
			    new DateTime(1,12,24),//"24.12."
			    new DateTime(1,12,25),//"25.12."
			    new DateTime(1,12,26),//"26.12."
		    };
		}

		public override string GetConditionType()
	    {
		    return "FeastDaysCZ";
	    }

    }
}
