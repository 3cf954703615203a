/*
 * Hides the governed property only when exactly one GSM channel is selected and its UsePin is
 * false; always writable.
 */
using System;
using System.Linq;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.PropertyRules
{
    public class PinRules : IPropertyViewRules
    {
        public bool GetIsVisible(IPropertyView view)
        {
            bool retval = true;

            // Throws InvalidCastException if the single target is not a GsmChannelModel.
            if (view.TargetObjects.Count() == 1 &&
                !((GsmChannelModel)view.TargetObjects.First()).UsePin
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
