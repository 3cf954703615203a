/*
 * Property view for a nullable boolean property; it only passes the property name and targets to
 * SinglePropertyView.
 */
using System.Collections.Generic;
using System.Windows;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class NullableBoolPropertyView : SinglePropertyView<bool?>
    {
        public NullableBoolPropertyView(string propname, IEnumerable<object> targets) :
            base(propname, targets)

        {
        }
    }
}
