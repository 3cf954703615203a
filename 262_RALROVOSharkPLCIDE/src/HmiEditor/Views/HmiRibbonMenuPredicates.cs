/*
 * Ribbon menu predicates that are evaluated over the current context objects. One checks only
 * whether simple mode is current. The other lets Add template through except in simple mode while
 * a Mode template is being edited.
 */
namespace RALROVO.SharkPLC.IDE.HmiEditor.Views
{
    using System.Linq;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.Core.Extensions;
    using RALROVO.SharkPLC.IDE.Definitions;
    using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

    public static class HmiRibbonMenuPredicates
    {
        /// <summary>
        /// The lambda ignores its argument and checks only whether simple mode is current.
        /// </summary>
        public static readonly MenuEnumerablePredicate IsInSimpleMode =
            PredicateSources.Contexts.Any(obj => GuiModesSimpleMode.SimpleMode.IsCurrent());

        public static readonly MenuEnumerablePredicate AddTemplateSimpleModePredicate =
            PredicateSources.Contexts.Any(
                obj =>
                    {
                        // Outside simple mode, adding a template is always allowed.
                        if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                        {
                            return true;
                        }

                        var editorView = obj as HmiTemplateEditorView;
                        // An entry view resolves to its parent editor, so both kinds of view check
                        // the same template.
                        var entryView = obj as HmiTextMenuEntryView;
                        if (entryView != null)
                        {
                            editorView = entryView.ParentEditor;
                        }

                        if (editorView != null)
                        {
                            var template = editorView.Template;
                            // Example: in simple mode while a Mode template is being edited, this
                            // returns false.
                            if (template != null && template.TemplateType == HmiTemplateType.Mode)
                            {
                                return false;
                            }
                        }

                        return true;
                    });
    }
}
