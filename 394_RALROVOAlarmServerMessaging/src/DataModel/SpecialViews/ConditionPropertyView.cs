/*
 * Property view for a condition property that always offers an editor, which opens a modal
 * ConditionDialog on the current value, in sequential mode when the first selected object is a
 * SequentialReactionModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class ConditionPropertyView : SinglePropertyView<AndConditionModel>
    {
        public ConditionPropertyView(string propname, IEnumerable<object> targets) :
            base(propname, targets)

        {
        }

        public override bool OnCanInvokeEditor()
        {
            return true;
        }
        public override void OnInvokeEditor()
        {
            bool isSequential = false;
            // Only the first target is checked; First throws when no target is selected.
            if(TargetObjects.First() is SequentialReactionModel)
            {
                isSequential = true;
            }
            Window w = new RALROVO.AlarmServer.Messaging.UserControls.Dialogs.ConditionDialog(Value, isSequential);
            // The dialog is owned by the application's first window.
            w.Owner = System.Windows.Application.Current.Windows[0];
            w.ShowDialog();
        }
    }
}
