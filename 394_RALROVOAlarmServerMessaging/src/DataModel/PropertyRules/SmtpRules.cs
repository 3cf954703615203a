/*
 * Hides the governed property only when exactly one SMTP server is selected and its
 * UseAuthentication is false; always writable.
 */
using System;
using System.Linq;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.PropertyRules
{
    public class SmtpRules : IPropertyViewRules
    {
        public bool GetIsVisible(IPropertyView view)
        {
            bool retval = true;

            // Throws InvalidCastException if the single target is not a SmtpServerModel.
            if (view.TargetObjects.Count() == 1 &&
                !((SmtpServerModel)view.TargetObjects.First()).UseAuthentication
                )
                return false;

            return retval;
        }

        public bool GetIsWriteable(IPropertyView view)
        {
            return true;
        }
    }
}
