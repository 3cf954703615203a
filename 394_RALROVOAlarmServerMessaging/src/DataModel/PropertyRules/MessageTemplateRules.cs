/*
 * Hides the governed property only when exactly one send reaction is selected and it uses the
 * default template; always writable.
 */
using System;
using System.Linq;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.PropertyRules
{
    public class MessageTemplateRules : IPropertyViewRules
    {
        public bool GetIsVisible(IPropertyView view)
        {
            bool retval = true;

            // Throws InvalidCastException if the single target is not a SendReactionModel.
            if (view.TargetObjects.Count() == 1 &&
                ((SendReactionModel)view.TargetObjects.First()).HasDefaultMessageTemplate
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
