/*
 * Enumerated view for picking a channel, tied to the SendKind property of the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class PreferredChannelPropertyView : EnumeratedPropertyView<ChannelBaseModel>
    {
        public PreferredChannelPropertyView(string propname, IEnumerable<object> targets)
            : base(propname, targets)
        {
        }

        public override void OtherPropertyHasChanged(IPropertyView changed)
        {
            if (TargetObjects.Count() == 1)
            {
                // Only with exactly one target: the possible channels are re-announced and Value
                // reset to the first of them, or null when the list is empty.
                if (changed is ISinglePropertyView && ((ISinglePropertyView)changed).TargetPropertyName == "SendKind")
                {
                    RaisePropertyChanged("PossibleValues");
                    Value = PossibleValues.Cast<ChannelBaseModel>().FirstOrDefault();
                }
            }
        }
    }
}
