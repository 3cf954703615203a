/*
 * Edits a message template string in a modal editor. When a bound source can be found behind a
 * reaction target, the editor is opened for that source's tree and path; otherwise it opens
 * without one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;
using RALROVO.AlarmServer.Messaging.UserControls.Dialogs;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class MessageTemplatePropertyView : SinglePropertyView<string> {
        public MessageTemplatePropertyView(string propname, IEnumerable<object> targets) : base(propname, targets)
        {
        }

        public override bool OnCanInvokeEditor() {
            return true;
        }

        public override void OnInvokeEditor() {
            // Walks two levels of Predecessors from each ReactionModel target and takes the first
            // BindingModel found at that depth.
            var reaction = TargetObjects.OfType<ReactionModel>().SelectMany(x => x.Predecessors).SelectMany(y => y.Predecessors).OfType<BindingModel>().FirstOrDefault();

            var ew = reaction == null ? new MessageTemplateEditor() : new  MessageTemplateEditor(reaction.TreeId, reaction.Path);
            ew.Owner = Application.Current.Windows[0];

            ew.Text = Value;
            // Value changes only when the dialog is confirmed; cancelling leaves the template
            // unchanged.
            if (ew.ShowDialog().Value) {
                Value = ew.Text;   
            }
        }
    }
}
