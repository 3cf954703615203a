/*
 * Keeps the governed property visible, but writable only when exactly one binding is selected and
 * its TreeId is non-empty.
 */
using System;
using System.Linq;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel;

namespace RALROVO.AlarmServer.Messaging.DataModel.PropertyRules
{
    public class TreePathRules : IPropertyViewRules
    {
        public bool GetIsVisible(IPropertyView view)
        {
            return true;
        }

        public bool GetIsWriteable(IPropertyView view)
        {
            bool retval = true;

            // Several targets make it read-only; a single non-BindingModel target throws
            // InvalidCastException.
            if (view.TargetObjects.Count() != 1 ||
                String.IsNullOrEmpty(((BindingModel)view.TargetObjects.First()).TreeId)
                )
                retval = false;

            return retval;       
        }
    }
}
