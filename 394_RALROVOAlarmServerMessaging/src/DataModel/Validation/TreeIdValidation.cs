/*
 * Offers the names of the document's alarm server trees as the allowed values for a tree id
 * property.
 */
using System.Collections.Generic;
using System.Reflection;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Tree;
using RALROVO.DataModel.Validation;

namespace RALROVO.AlarmServer.Messaging.DataModel.Validation
{
    public class TreeIdValidation : EnumeratedValidation<string>
    {

        public TreeIdValidation(PropertyInfo pi) : base(pi) { }

        protected override IEnumerable<string> GetValues(object target)
        {
            // The target's own document is preferred, then ConfigurationDocument.Current; being an
            // iterator, this choice is made only when the result is enumerated.
            ConfigurationDocument doc = (target.GetMsgDocument() != null) ?
                target.GetMsgDocument() : 
                ((ConfigurationDocument.Current == null) ? null : ConfigurationDocument.Current);
            // No document or no trees yields an empty sequence.
            if (doc != null)
            {
                if (doc.AlarmServerTrees != null)
                {
                    foreach (PermissionItemTree<AlarmPointTreeItem> tree in doc.AlarmServerTrees)
                    {
                        yield return tree.Name;
                    }
                }
            }
        }
    }
}
