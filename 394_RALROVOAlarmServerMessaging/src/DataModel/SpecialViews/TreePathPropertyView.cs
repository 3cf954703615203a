/*
 * Edits a source path inside an alarm server tree chosen by the target's TreeId. The editor is
 * offered only when the first target carries a tree id that names one of the document's trees, and
 * it opens a path selector on that tree. A change of the TreeId property makes the displayed path
 * be set again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.Core.Collections.Tree;
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;
using RALROVO.AlarmServer.Messaging.UserControls.Dialogs;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Access.Tree;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class TreePathPropertyView : StringPropertyView
    {
        public TreePathPropertyView(string propname, IEnumerable<object> targets) : base(propname, targets)
        {

        }

        public override void OtherPropertyHasChanged(IPropertyView changed) {
            base.OtherPropertyHasChanged(changed);
            // Assigning a different value and then the original makes both assignments real
            // changes, so the view re-evaluates the path against the new tree even though the text
            // is the same.
            if (changed is ISinglePropertyView && ((ISinglePropertyView) changed).TargetPropertyName == "TreeId") {
                var path = Value;
                Value += " "; //refresh :(
                Value = path;
            }
        }

        public override bool OnCanInvokeEditor()
        {
            var target = TargetObjects.FirstOrDefault();
            // When the target has no message document, the current configuration document is used.
            var doc = target.GetMsgDocument() ?? ConfigurationDocument.Current;
            if (target is ISourcePathPropertyTarget && doc != null && doc.AlarmServerTrees != null)
            {
                var pathTarget = (ISourcePathPropertyTarget)target;
                foreach (var tree in doc.AlarmServerTrees)
                {
                    // Tree names are matched exactly against the target's TreeId; no match or no
                    // trees disables the editor.
                    if(tree.Name == pathTarget.TreeId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void OnInvokeEditor()
        {
            var target = TargetObjects.FirstOrDefault();
            var doc = target.GetMsgDocument() ?? ConfigurationDocument.Current;
            if (target is ISourcePathPropertyTarget && doc != null && doc.AlarmServerTrees != null)
            {
                var pathTarget = (ISourcePathPropertyTarget)target;
                PermissionItemTree<AlarmPointTreeItem> tree = null;
                // The loop does not stop at a match, so with duplicate names the last matching
                // tree is used.
                foreach (var t in doc.AlarmServerTrees) {
                    if (t.Name == pathTarget.TreeId) {
                        tree = t;
                    }
                }
                if (tree != null) {
                    var dlg = new PathSelectorDialog(tree);
                    // The first window of the application owns the dialog, and the path is written
                    // back only when the dialog is confirmed.
                    dlg.Owner = Application.Current.Windows[0];
                    if (dlg.ShowDialog().Value) {
                        Value = dlg.SelectedPath;
                    }
                }
            }
        }
    }
}
