/*
 * A date condition whose matching day-month pairs come from the caller; CustomDates exposes the
 * inherited list itself, so changes to that list affect later evaluations.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.NotificationLibrary.Base.Condition
{
    public class ConditionCustomDates : DateConditionBase
    {
	    public List<DateTime> CustomDates
	    {
		    get { return EnabledDates; }
		    set { EnabledDates = value; }
	    }
		public ConditionCustomDates() : this(Guid.Empty, null)
	    {
	    }

	    public ConditionCustomDates(Guid id, List<DateTime> customDates) : base(id)
	    {
		    // A null list keeps the empty list made by the base constructor, which evaluates
		    // false.
		    if (customDates != null)
		    {
			    CustomDates = customDates;
		    }
	    }

		public override string GetConditionType()
	    {
		    return "ConditionCustomDates";
	    }

    }
}
