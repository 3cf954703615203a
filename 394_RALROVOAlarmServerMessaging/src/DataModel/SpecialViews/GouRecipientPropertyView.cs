/*
 * Lets the user pick recipients, the users and groups of the domain server configuration, in a
 * modal dialog and stores them as a list of entity Guids. The current Guids are resolved to
 * entities to preselect them, and the confirmed selection is written back inside an undo
 * transaction when the document has an undo manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.AlarmServer.DataModel;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class GouRecipientPropertyView : SinglePropertyView<List<Guid>> {

        public GouRecipientPropertyView(string propname, IEnumerable<object> targets) : base(propname, targets)
        {
        }

        public override bool OnCanInvokeEditor() {
            return true;
        }

        public override void OnInvokeEditor() {
            // The document comes from the first target only, even when several objects are being
            // edited.
            var doc = TargetObjects.FirstOrDefault().GetMsgDocument();
            if (doc != null && doc.DomainServerConfiguration != null) {
                var usd = new UserSelectionDialog(doc.DomainServerConfiguration.Users, doc.DomainServerConfiguration.Groups);
                // Guids that GetEntity cannot resolve give null and are skipped, so they are left
                // out of the new list if the dialog is confirmed.
                foreach (var ae in Value.Select(i => doc.DomainServerConfiguration.GetEntity(i))) {
                    if (ae != null) {
                        usd.SelectedAuthenticationEntities.Add(ae);
                    }
                }
                if (usd.ShowDialog().Value) {
                    if (doc.UndoManager != null) {
                        // Push and pop bracket the single Value assignment, so the whole list
                        // change forms one transaction.
                        doc.UndoManager.PushTransaction();
                    }
                    Value = new List<Guid>(usd.SelectedAuthenticationEntities.Select(i => i.Id));
                    if (doc.UndoManager != null) {
                        doc.UndoManager.PopTransaction();
                    }
                }
            }
            else {
                MessageBox.Show(Resources.Messages.DomainConfigMissing);
            }
        }

        /// <summary>
        /// With several targets the list is shown as empty rather than merged, so an edit replaces
        /// every target's list with the dialog's selection.
        /// </summary>
        protected override object ResolveValue(object[] values) {
            if (values.Length == 0) {
                return new List<Guid>();
            }

            if (values.Length == 1) {
                return values[0];
            }

            return new List<Guid>();
        }
    }
}
