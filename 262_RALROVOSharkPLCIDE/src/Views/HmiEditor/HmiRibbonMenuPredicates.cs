/*
 * Defines menu predicates that test the menu's context objects, applied through
 * MenuPredicateExtensions.Any, against the simple GUI mode. The second one refuses only in simple
 * mode, and only for a DayLight template.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public static class HmiRibbonMenuPredicates
    {
        public static readonly MenuEnumerablePredicate IsInSimpleMode = MenuPredicateExtensions.Any(PredicateSources.Contexts, obj => GuiModesSimpleMode.SimpleMode.IsCurrent());

        public static readonly MenuEnumerablePredicate AddTemplateSimpleModePredicate = MenuPredicateExtensions.Any(PredicateSources.Contexts, obj =>
        {
            // Outside simple mode the predicate allows the entry, whatever the context object is.
            if(!GuiModesSimpleMode.SimpleMode.IsCurrent())
                return true;

            var te = obj as HmiTemplateEditorView;
            var meView = obj as HmiTextMenuEntryView;
            // A text menu entry view is resolved to its parent editor, so both kinds of context
            // reach the same template check.
            if(meView != null)
                te = meView.ParentEditor;

            if(te != null)
            {
                var template = te.Template;
                // A null editor, a null template or any other template type falls through to true.
                if(template?.TemplateType == HmiTemplateType.DayLight)
                    return false;
            }

            return true;
        });
    }
}
