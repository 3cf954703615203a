/*
 * Defines the HMI graphic editor's command handlers for deleting pages, changing z-order,
 * aligning, matching sizes, adjusting spacing and opening a referenced template's editor. Each
 * static field passes CommandFactory.Create the "IContext" key, a command from
 * HmiGraphicEditorCommands, an execute lambda and a can-execute lambda; both lambdas receive the
 * selected gadget views and a command parameter. Layout execute lambdas use GetParentPageView to
 * find the page that holds the first gadget that has one, then call a parameterless page method,
 * so the page decides which gadgets change. Their can-execute lambdas require the default editing
 * mode and a minimum number of positionable gadgets from CommonPositionableGadgetsPredicate.
 */
using RALROVO.ApplicationModel;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Holds no state of its own; every member is static, and the command fields are marked with
    /// CommandImplementation.
    /// </summary>
    public static class HmiGraphicEditorCommandsImpl
    {
        /// <summary>
        /// Checks the views in order and returns the first GraphicEditorPageView-style ancestor it
        /// finds. For views [a, b], where only b sits inside page P, it checks a, gets null, then
        /// returns P from b. An empty sequence, or one where no view has such an ancestor, gives
        /// null.
        /// </summary>
        private static T GetParentPageView<T>(IEnumerable<IGraphicGadgetView> views)
            where T : class, IGraphicEditorPageView
        {
            // Because T is constrained to a class, default(T) is null, and that is the value
            // returned when the loop never runs.
            var page = default(T);
            foreach (var gadgetView in views)
            {
                // Each view's lookup overwrites page, so after a full loop page can only be the
                // last null result.
                page = gadgetView.GetPredecessor<T>();
                if (page != null)
                {
                    return page;
                }
            }
            return page;
        }

        /// <summary>
        /// Returns true as soon as minCount positionable gadgets have been counted and false
        /// otherwise. It returns false at once when the first template editor found is locked. For
        /// minCount 2 and views [mirror, g1, grouped g2, g3], the count reaches 1 at g1, skips g2
        /// and reaches 2 at g3, which gives true. An empty sequence gives false for any minCount,
        /// because the count is compared only after it goes up.
        /// </summary>
        private static bool CommonPositionableGadgetsPredicate(IEnumerable<IGraphicGadgetView> views, int minCount = 1)
        {
            // Counts only gadgets that pass the mirror and group filter below, not every selected
            // view.
            var count = 0;
            // locked templates can not be edited
            var template = default(HmiGraphicTemplateEditorView);
            foreach (var gadgetView in views)
            {
                // The template lookup is repeated only until a view inside a template editor is
                // found. After that, template is no longer null, so the lock of that first editor
                // decides the result for the whole selection.
                if (template == null)
                {
                    template = gadgetView.GetPredecessor<HmiGraphicTemplateEditorView>();
                    // GetPredecessor can return null when a view is not inside a template editor;
                    // such a view has no template lock to respect.
                    if (template?.IsLocked == true)
                    {
                        return false;
                    }
                }

                // 1. Don't count a mirror
                // 2. Don't count a gadget that is a part of a group
                if (!(gadgetView.WrappedItem is GraphicGadgetMirror) && gadgetView.ParentGroupId == Guid.Empty)
                {
                    // The comparison follows the increment, so a minCount of 0 or 1 both need one
                    // countable gadget.
                    count++;
                    if (count >= minCount)
                    {
                        // Returning here stops the enumeration, so views after the threshold are
                        // never checked for a template lock.
                        return true;
                    }
                }
            }
            // Reached when the selection has fewer countable gadgets than minCount.
            return false;
        }

        /// <summary>
        /// Lazily yields the template item of each selected GadgetTemplateView whose link and item
        /// are both non-null; other views and dangling links are skipped. Being an iterator, it
        /// enumerates views again on every call.
        /// </summary>
        private static IEnumerable<Item> GetExistingReferencedTemplates(IEnumerable<IGraphicGadgetView> views)
        {
            foreach (var view in views)
            {
                if (view is GadgetTemplateView templateView)
                {
                    var existingTemplateItem = templateView.TemplateLink?.TemplateItem;
                    if (existingTemplateItem != null)
                    {
                        yield return existingTemplateItem;
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the page passed as the command parameter and ignores the selected gadgets.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_DeletePageCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.DeletePage,
            (IEnumerable<IGraphicGadgetView> views, object o) =>
            {
                // Rechecks the page type and CanDeletePage, so an unsuitable parameter leaves the
                // command as a no-op even if it runs.
                if (!(o is IGraphicEditorPageView editorPageView) || !editorPageView.CanDeletePage())
                {
                    return;
                }

                // Starts as true so that an empty page is deleted without a dialog.
                bool? result = true;
                if (!editorPageView.IsEmpty)
                {
                    result = MessageBox.Show(GT._("Are you sure you want to delete page?"), GT._("Question"),
                        MessageBoxButton.YesNo);
                }

                // A null dialog result counts as a refusal, so only an explicit Yes deletes a page
                // that is not empty.
                if (result ?? false)
                {
                    editorPageView.DeletePage();
                }
            },
            (IEnumerable<IGraphicGadgetView> views, object o) =>
            {
                // Uses the same guard as the execute lambda and also requires the default editing
                // mode.
                if (!(o is IGraphicEditorPageView editorPageView) || !editorPageView.CanDeletePage())
                {
                    return false;
                }

                return EditingModes.Default.IsCurrent();
            });

        /// <summary>
        /// Uses the predicate's default minCount of 1, so one unlocked, ungrouped, non-mirror
        /// gadget is enough.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_IncreaseZIndexCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.IncreaseZIndex,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // The predicate does not check for a page, so if no view has a
                // GraphicEditorPageView ancestor the null-conditional call makes the command do
                // nothing.
                page?.IncreaseZIndexForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x));

        [CommandImplementation]
        private static ICommand m_DecreaseZIndexCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.DecreaseZIndex,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                // Mirrors IncreaseZIndex: same page lookup and the same single-gadget minimum.
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.DecreaseZIndexForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x));

        [CommandImplementation]
        private static ICommand m_SendToBackCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.SendToBack,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                // SendToBack takes no gadget argument; the page decides what it moves.
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.SendToBack();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x));

        [CommandImplementation]
        private static ICommand m_BringToFrontCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.BringToFront,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // Gated like the other z-order commands, with a minimum of one countable gadget.
                page?.BringToFront();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x));

        /// <summary>
        /// Alignment passes minCount 2, so the command stays disabled while fewer than two
        /// countable gadgets are selected.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_AlignToLeftCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.AlignToLeft,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.AlignGadgetsToLeft();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_AlignToRightCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.AlignToRight,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // A missing page makes this call a no-op, the same as for every other layout
                // command.
                page?.AlignGadgetsToRight();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_AlignToCenterCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.AlignToCenter,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // AlignToCenter needs two countable gadgets, like the other alignment commands.
                page?.AlignGadgetsToCenter();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_AlignToTopCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.AlignToTop,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // Same lookup and null-conditional call as the other alignment commands.
                page?.AlignGadgetsToTop();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_AlignToBottomCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.AlignToBottom,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // Selected mirrors and grouped gadgets do not count toward the minimum of two.
                page?.AlignGadgetsToBottom();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_AlignToMiddleCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.AlignToMiddle,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // AlignToMiddle uses the same two-gadget gate.
                page?.AlignGadgetsToMiddle();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        /// <summary>
        /// The size-matching commands also need at least two countable gadgets.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_MakeSameWidthCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.MakeSameWidth,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.MakeSameWidthForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_MakeSameHeightCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.MakeSameHeight,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // MakeSameHeight uses the same page lookup and two-gadget gate.
                page?.MakeSameHeightForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_MakeSameSizeCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.MakeSameSize,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // MakeSameSize uses the same two-gadget gate as the width and height commands.
                page?.MakeSameSizeForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        /// <summary>
        /// Passes minCount 3 rather than 2, since only three or more items leave two or more gaps
        /// to make equal.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_EquateHorizontalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.EquateHorizontalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.EquateHorizontalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 3));

        /// <summary>
        /// Increasing, decreasing or removing spacing needs only two countable gadgets, unlike
        /// equating, which needs three.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_IncreaseHorizontalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.IncreaseHorizontalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.IncreaseHorizontalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_DecreaseHorizontalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.DecreaseHorizontalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // DecreaseHorizontalSpacing uses the same two-gadget gate and null-safe page call.
                page?.DecreaseHorizontalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_RemoveHorizontalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.RemoveHorizontalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // RemoveHorizontalSpacing keeps the two-gadget minimum.
                page?.RemoveHorizontalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        /// <summary>
        /// Vertical equating needs three countable gadgets, like horizontal equating.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_EquateVerticalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.EquateVerticalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                page?.EquateVerticalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 3));

        [CommandImplementation]
        private static ICommand m_IncreaseVerticalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.IncreaseVerticalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // IncreaseVerticalSpacing mirrors its horizontal counterpart, with a minimum of
                // two.
                page?.IncreaseVerticalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_DecreaseVerticalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.DecreaseVerticalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // DecreaseVerticalSpacing keeps the same two-gadget minimum.
                page?.DecreaseVerticalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        [CommandImplementation]
        private static ICommand m_RemoveVerticalSpacingCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.RemoveVerticalSpacing,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                var page = GetParentPageView<GraphicEditorPageView>(x);
                // RemoveVerticalSpacing uses the same gate as the other remove and adjust spacing
                // commands.
                page?.RemoveVerticalSpacingForGadgets();
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                EditingModes.Default.IsCurrent() && CommonPositionableGadgetsPredicate(x, 2));

        /// <summary>
        /// Unlike the other commands, this one ignores the editing mode and template locks; it only
        /// needs a selected template view whose link resolves to an item.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_JumpToEditorCommandImplementation = CommandFactory.Create(
            "IContext",
            HmiGraphicEditorCommands.JumpToEditor,
            (IEnumerable<IGraphicGadgetView> x, object par) =>
            {
                // The empty property pattern binds item only when FirstOrDefault returns non-null,
                // and it stops after the first resolvable template in selection order.
                if (GetExistingReferencedTemplates(x).FirstOrDefault() is { } item)
                {
                    // Opens the editor for the first referenced template only; any other selected
                    // template references are ignored.
                    item.Invoke(SolutionItemCommands.OpenEditor);
                }
            },
            (IEnumerable<IGraphicGadgetView> x, object par) =>
                GetExistingReferencedTemplates(x).Any());
    }
}
