/*
 * Validates a tree path for targets that implement ISourcePathPropertyTarget and have a
 * ConfigurationDocument context: 1 when the path does not parse, 2 when the tree named by the
 * target's TreeId lacks it, 0 otherwise. Any other target gets 0.
 */
using System;
using System.Reflection;
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;
using RALROVO.Core.Collections.Tree;
using RALROVO.Core.Access.Tree;
using RALROVO.DataModel.Validation;
using RALROVO.AlarmServer.Messaging.DataModel.Resources;
using RALROVO.AlarmServer.Shared.Data;

namespace RALROVO.AlarmServer.Messaging.DataModel.Validation
{
    class TreePathValidation : PropertyValidation<string>
    {

        public TreePathValidation(PropertyInfo pi) : base(pi) { }

        protected override string GetErrorInfoCore(int flag)
        {
            string message = Messages.UnknownError;
            switch(flag)
            {
                case 1: message = Messages.PathInvalidSyntax;
                    break;
                case 2: message = Messages.PathDoesntExist;
                    break;
            }
            return message;
        }

        protected override int ValidateCore(object target, string value)
        {
            int errorCode = 0;
            var pathTarget = target as ISourcePathPropertyTarget;
            if(pathTarget != null && pathTarget.Context is ConfigurationDocument)
            {
                var doc = ((ConfigurationDocument)pathTarget.Context);
                try
                {
                        // ParsePath is called only for its exception; a syntax error jumps to the
                        // outer catch and yields 1.
                        TreeNode<AlarmPointTreeItem>.ParsePath(value);
                        var trees = doc.AlarmServerTrees;
                        if(trees != null)
                        {
                            PermissionItemTree<AlarmPointTreeItem> tree = null;
                            // The loop keeps going after a match, so with two trees of the same
                            // name the last one is used; with no match the path is only checked
                            // for syntax.
                            foreach (PermissionItemTree<AlarmPointTreeItem> treeitem in trees)
                            {
                                if (treeitem.Name == pathTarget.TreeId)
                                {
                                    tree = treeitem;
                                }
                            }

                            if (tree != null)
                            {
                                try
                                {
                                    // The returned nodes are discarded; only an exception counts,
                                    // and catching it here stops the outer catch from reporting a
                                    // missing path as a syntax error.
                                    tree.GetPathSubNodes(value, (x) => { return x.Path; });
                                }
                                catch (Exception)
                                {
                                    errorCode = 2;
                                }
                            }
                        }
                }
                catch
                {
                        // Any other exception in the block, including one raised while reading or
                        // enumerating the trees, is reported as a syntax error as well.
                        errorCode = 1;
                }

                
            }
            return errorCode;
        }
    }
}
