/*
 * Registers three item commands for the graphic template item, each pairing an execute action with
 * a can-execute predicate that also defers to the shared solution rule. Each action wraps its edit
 * of the template document's page list in a named ChangeContext, so the edit is grouped as one
 * change.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// The graphic template item's page commands (<see cref="SolutionItemCommandsHmiGraphic"/>), on its document's
    /// pages, each one change: add a page of the template's page size after the last one, delete the given page
    /// (parameter: the page), move the given page to a position (parameter: the page and its new index).
    /// </summary>
    public static class SolutionItemCommandsHmiGraphicImpl
    {
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        static IDefinitionChunk m_AddGraphicTemplatePage = ItemCommandDefinition.Create<Item, object>(
            SolutionItemCommandsHmiGraphic.AddGraphicTemplatePage,
            (item, par) =>
            {
                // Does nothing when the item's document is not a graphic template, and the
                // parameter is ignored.
                if (item.GetDocument() is HmiGraphicTemplate template)
                {
                    using (new ChangeContext("HmiGraphicEditor-AddPage"))
                        template.AddPage();
                }
            },
            SolutionRules.ItemCommandCanExecutePredicate);

        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        static IDefinitionChunk m_DeleteGraphicTemplatePage = ItemCommandDefinition.Create<Item, GraphicEditorPageBase>(
            SolutionItemCommandsHmiGraphic.DeleteGraphicTemplatePage,
            (item, page) =>
            {
                // The null-conditional skips the removal when the document is not a template,
                // though the predicate below only enables the command when the page is in the
                // template's list.
                using (new ChangeContext("HmiGraphicEditor-DeletePage"))
                    (item.GetDocument() as HmiGraphicTemplate)?.EditorPages.Remove(page);
            },
            (item, page) => (item.GetDocument() as HmiGraphicTemplate)?.EditorPages.Contains(page) == true
                && SolutionRules.ItemCommandCanExecutePredicate(item, page));

        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        static IDefinitionChunk m_MoveGraphicTemplatePage = ItemCommandDefinition.Create<Item, Tuple<GraphicEditorPageBase, int>>(
            SolutionItemCommandsHmiGraphic.MoveGraphicTemplatePage,
            (item, move) =>
            {
                // Casts without a check, relying on the predicate having confirmed a template
                // document, a page in its list and an index from 0 to Count minus 1.
                var pages = ((HmiGraphicTemplate)item.GetDocument()).EditorPages;
                using (new ChangeContext("HmiGraphicEditor-MovePage"))
                {
                    // Removes first, then inserts at the target index: with pages A, B, C, moving
                    // A to 2 leaves B, C and then inserts A at 2, giving B, C, A. The index was
                    // checked against the full count, so after removal it is at most the new count
                    // and Insert still accepts it.
                    pages.Remove(move.Item1);
                    pages.Insert(move.Item2, move.Item1);
                }
            },
            (item, move) => move != null && item.GetDocument() is HmiGraphicTemplate template && template.EditorPages.Contains(move.Item1)
                && move.Item2 >= 0 && move.Item2 < template.EditorPages.Count && SolutionRules.ItemCommandCanExecutePredicate(item, move));
    }
}
