/*
 * Defines the HMI graphic editor's ribbon as static MenuPartDefinition fields: six group headers,
 * each followed by the command buttons placed under it. Every button path is built with
 * MenuPath.Create from its group's path constant plus a segment name, so a group and its buttons
 * stay tied to the same HmiGraphicEditorMenuPaths value. Group headers use the seven-argument
 * MenuPart.Define form, with a label and no command. Buttons use the nine-argument form: an empty
 * label slot, an HmiGraphicEditorCommands entry, a translated caption and tooltip, and a key
 * string. Each definition also carries a ContextMenuPredicates value and the Menu attribute set to
 * MenuType.Ribbon, and nothing in the class reads the fields.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.ValvaFen.IDE.Definitions.Menu
{
    /// <summary>
    /// Has no access modifier, so it is internal, and holds only static fields; nothing here
    /// creates an instance of it. Static field initializers run once, in textual order, when the
    /// type initializes, so each group definition is built before the buttons listed after it.
    /// </summary>
    class HmiGraphicTemplateEditorView
    {
        #region Grouping

        /// <summary>
        /// Group header for the grouping buttons. The label goes in the second argument, the
        /// command slot is null and the fourth argument is an empty string. This is the reverse of
        /// the button form below, where the second argument is null and the caption comes later.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_Grouping = MenuPart.Define(
            HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Grouping,
            GT._("Grouping"),
            null,
            string.Empty,
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Groups the current selection through HmiGraphicEditorCommands.GroupGadgets. Its path is
        /// the Grouping path with the segment "10 GroupGadgets" appended, so changing
        /// RM_HmiGraphicEditor_Grouping moves this button along with its header.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_GroupGadgets = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Grouping, "10 GroupGadgets"),
            null,
            HmiGraphicEditorCommands.GroupGadgets,
            GT._("Group Gadgets"),
            GT._("Locks selected gadgets to a group"),
            "groupGadgets",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Counterpart to Group Gadgets, calling UngroupGadgets. It shares the group path, the
        /// trailing true and false flags and the physical-page predicate with its neighbour, so
        /// changing one entry's predicate alone would let the two buttons follow different
        /// conditions.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_UngroupGadgets = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Grouping, "10 UngroupGadgets"),
            null,
            HmiGraphicEditorCommands.UngroupGadgets,
            GT._("Ungroup Gadgets"),
            GT._("Collapses selected gadget groups"),
            "ungroupGadgets",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region ZIndex

        /// <summary>
        /// Header for the Z-Index buttons, labelled "Z-Index"; the four buttons below all hang from
        /// RM_HmiGraphicEditor_ZIndex.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZIndexMenuGroup = MenuPart.Define(
            HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex,
            GT._("Z-Index"),
            null,
            string.Empty,
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Send To Back uses the segment "02SendToBack", while Bring To Front, declared after it,
        /// uses "01BringToFront". The declaration order here therefore does not match the numeric
        /// prefixes of the segments.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_SendToBack = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "02SendToBack"),
            null,
            HmiGraphicEditorCommands.SendToBack,
            GT._("Send To Back"),
            GT._("Sets lowest Z-Index"),
            "zOrderToBackground",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Bring To Front maps to the BringToFront command. Its tooltip says it sets the highest
        /// Z-Index, the opposite end from Send To Back.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_BringToFront = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "01BringToFront"),
            null,
            HmiGraphicEditorCommands.BringToFront,
            GT._("Bring To Front"),
            GT._("Sets highest Z-Index"),
            "zOrderToForeground",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Increase Z-Index takes the segment prefix 03 and Decrease Z-Index takes 04, continuing
        /// after the 01 and 02 used by the front and back buttons.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_IncreaseZIndex = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "03IncreaseZIndex"),
            null,
            HmiGraphicEditorCommands.IncreaseZIndex,
            GT._("Increase Z-Index"),
            GT._("Increases Z-Index by one"),
            "zOrderIncrease",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Decrease Z-Index pairs with the increase button above. Both tooltips describe a step of
        /// one, unlike the front and back buttons, which set the lowest or highest value.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_DecreaseZIndex = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "04DecreaseZIndex"),
            null,
            HmiGraphicEditorCommands.DecreaseZIndex,
            GT._("Decrease Z-Index"),
            GT._("Decreases Z-Index by one"),
            "zOrderDecrease",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Alignment

        /// <summary>
        /// Header for the six alignment buttons. Their segment prefixes run from 10 to 15 in the
        /// same order as the fields are declared.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignmentMenuGroup = MenuPart.Define(
            HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment,
            GT._("Alignment"),
            null,
            string.Empty,
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Each alignment button's key string follows the same left, horizontal-centre, right, top,
        /// vertical-centre, bottom pattern as the captions, starting with "AlignLeft" here.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToLeft = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "10AlignToLeft"),
            null,
            HmiGraphicEditorCommands.AlignToLeft,
            GT._("Align To Left"),
            GT._("Align selected gadgets to the leftmost gadget"),
            "AlignLeft",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Align To Center uses the key string "AlignHorizontalCenter", pairing it with the
        /// horizontal buttons on either side, while Align To Middle further down uses
        /// "AlignVerticalCenter".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToCenter = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "11AlignToCenter"),
            null,
            HmiGraphicEditorCommands.AlignToCenter,
            GT._("Align To Center"),
            GT._("Align selected gadgets to center of the topmost gadget"),
            "AlignHorizontalCenter",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Align To Right mirrors Align To Left: only the segment, command, captions and key string
        /// differ, and the flags and predicate are unchanged.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToRight = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "12AlignToRight"),
            null,
            HmiGraphicEditorCommands.AlignToRight,
            GT._("Align To Right"),
            GT._("Align selected gadgets to the rightmost gadget"),
            "AlignRight",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Align To Top begins the vertical trio at the segment prefix 13, right after the three
        /// horizontal alignment buttons.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToTop = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "13AlignToTop"),
            null,
            HmiGraphicEditorCommands.AlignToTop,
            GT._("Align To Top"),
            GT._("Align selected gadgets to the topmost gadget"),
            "AlignTop",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Align To Middle, at segment 14, dispatches AlignToMiddle; its key string makes it the
        /// vertical counterpart of Align To Center.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToMiddle = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "14AlignToMiddle"),
            null,
            HmiGraphicEditorCommands.AlignToMiddle,
            GT._("Align To Middle"),
            GT._("Align selected gadgets to the midldle of the leftmost gadget"),
            "AlignVerticalCenter",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Align To Bottom closes the alignment group at segment 15, the highest prefix under
        /// RM_HmiGraphicEditor_Alignment.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToBottom = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "15AlignToBottom"),
            null,
            HmiGraphicEditorCommands.AlignToBottom,
            GT._("Align To Bottom"),
            GT._("Align selected gadgets to the bottommost gadget"),
            "AlignBottom",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Sizing

        /// <summary>
        /// The header is shown as "Size" although its path constant and field use the word Sizing.
        /// The translated label, not the path name, supplies the caption text.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_SizingMenuGroup = MenuPart.Define(
            HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing,
            GT._("Size"),
            null,
            string.Empty,
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Make Same Width begins the sizing buttons at prefix 20. Its tooltip names the leftmost
        /// selected gadget as the reference width.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_MakeSameWidth = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing, "20MakeSameWidth"),
            null,
            HmiGraphicEditorCommands.MakeSameWidth,
            GT._("Make Same Width"),
            GT._("Make the same width for selected gadgets according to the leftmost one"),
            "ResizeSameWidth",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Make Same Height follows at prefix 21, and its tooltip names the same leftmost-gadget
        /// reference.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_MakeSameHeight = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing, "21MakeSameHeight"),
            null,
            HmiGraphicEditorCommands.MakeSameHeight,
            GT._("Make Same Height"),
            GT._("Make the same height for selected gadgets according to the leftmost one"),
            "ResizeSameHeight",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Make Same Size, at prefix 22, calls MakeSameSize. Its key string "ResizeSameSize"
        /// completes the ResizeSame series used by the three sizing buttons.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_MakeSameSize = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing, "22MakeSameSize"),
            null,
            HmiGraphicEditorCommands.MakeSameSize,
            GT._("Make Same Size"),
            GT._("Make the same Size for selected gadgets according to the leftmost one"),
            "ResizeSameSize",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Spacing

        /// <summary>
        /// Header for eight spacing buttons: four horizontal ones with prefixes 30 to 33 and four
        /// vertical ones with prefixes 40 to 43.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_SpacingMenuGroup = MenuPart.Define(
            HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing,
            GT._("Spacing"),
            null,
            string.Empty,
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Equate Horizontal Spacing opens the horizontal set. Key strings in this group start with
        /// hSpacing for the horizontal buttons and vSpacing for the vertical ones.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_EquateHorizontalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "30EquateHorizontalSpacing"),
            null,
            HmiGraphicEditorCommands.EquateHorizontalSpacing,
            GT._("Equate Horizontal Spacing"),
            GT._("Equate Horizontal Spacing for selected gadgets between leftmost and rightmost gadgets"),
            "hSpacingEqual",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Increase Horizontal Spacing, at prefix 31, maps to IncreaseHorizontalSpacing. Like every
        /// spacing button, it uses the physical-page predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_IncreaseHorizontalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "31IncreaseHorizontalSpacing"),
            null,
            HmiGraphicEditorCommands.IncreaseHorizontalSpacing,
            GT._("Increase Horizontal Spacing"),
            GT._("Increase Horizontal Spacing for selected gadgets"),
            "hSpacingIncrease",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Decrease Horizontal Spacing, at prefix 32, is the counterpart of the increase button
        /// above and has the key string "hSpacingDecrease".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_DecreaseHorizontalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "32DecreaseHorizontalSpacing"),
            null,
            HmiGraphicEditorCommands.DecreaseHorizontalSpacing,
            GT._("Decrease Horizontal Spacing"),
            GT._("Decrease Horizontal Spacing for selected gadgets"),
            "hSpacingDecrease",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Remove Horizontal Spacing, at prefix 33, ends the horizontal set. The vertical set
        /// restarts at 40 rather than continuing at 34.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_RemoveHorizontalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "33RemoveHorizontalSpacing"),
            null,
            HmiGraphicEditorCommands.RemoveHorizontalSpacing,
            GT._("Remove Horizontal Spacing"),
            GT._("Remove Horizontal Spacing for selected gadgets"),
            "hSpacingRemove",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Equate Vertical Spacing carries the same tooltip wording about the leftmost and
        /// rightmost gadgets as its horizontal counterpart, with the key string "vSpacingEqual".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_EquateVerticalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "40EquateVerticalSpacing"),
            null,
            HmiGraphicEditorCommands.EquateVerticalSpacing,
            GT._("Equate Vertical Spacing"),
            GT._("Equate Vertical Spacing for selected gadgets between leftmost and rightmost gadgets"),
            "vSpacingEqual",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Increase Vertical Spacing, at prefix 41, mirrors the horizontal increase button, with
        /// the command IncreaseVerticalSpacing.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_IncreaseVerticalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "41IncreaseVerticalSpacing"),
            null,
            HmiGraphicEditorCommands.IncreaseVerticalSpacing,
            GT._("Increase Vertical Spacing"),
            GT._("Increase Vertical Spacing for selected gadgets"),
            "vSpacingIncrease",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Decrease Vertical Spacing, at prefix 42, pairs with the increase button above and has
        /// the key string "vSpacingDecrease".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_DecreaseVerticalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "42DecreaseVerticalSpacing"),
            null,
            HmiGraphicEditorCommands.DecreaseVerticalSpacing,
            GT._("Decrease Vertical Spacing"),
            GT._("Decrease Vertical Spacing for selected gadgets"),
            "vSpacingDecrease",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Remove Vertical Spacing, at prefix 43, is the last spacing button and the highest prefix
        /// under RM_HmiGraphicEditor_Spacing.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_RemoveVerticalSpacing = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "43RemoveVerticalSpacing"),
            null,
            HmiGraphicEditorCommands.RemoveVerticalSpacing,
            GT._("Remove Vertical Spacing"),
            GT._("Remove Vertical Spacing for selected gadgets"),
            "vSpacingRemove",
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Zoom

        /// <summary>
        /// The Zoom header keeps the physical-page predicate, unlike the three zoom buttons below,
        /// which use GenericGraphicGadgetPagePredicate. The header and its buttons therefore test
        /// different predicates.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZoomMenuGroup = MenuPart.Define(
            HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom,
            GT._("Zoom"),
            null,
            string.Empty,
            true,
            false,
            ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Zoom In passes the same translated text as both caption and tooltip. It is the first
        /// entry in the class to use GenericGraphicGadgetPagePredicate.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZoomIn = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom, "01ZoomIn"),
            null,
            HmiGraphicEditorCommands.ZoomIn,
            GT._("Zoom In"),
            GT._("Zoom In"),
            "ZoomIn",
            true,
            false,
            ContextMenuPredicates.GenericGraphicGadgetPagePredicate);

        /// <summary>
        /// Zoom Out, at prefix 02, mirrors Zoom In, with the caption repeated as the tooltip and
        /// the generic predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZoomOut = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom, "02ZoomOut"),
            null,
            HmiGraphicEditorCommands.ZoomOut,
            GT._("Zoom Out"),
            GT._("Zoom Out"),
            "ZoomOut",
            true,
            false,
            ContextMenuPredicates.GenericGraphicGadgetPagePredicate);

        /// <summary>
        /// Fit to Width, at prefix 03, calls FitToWidth. Its tooltip says it changes the zoom to
        /// use all available width, and its key string is "ZoomFit", unlike the ZoomIn and ZoomOut
        /// keys, which match their captions.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_FitToWidth = MenuPart.Define(
            MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom, "03FitToWidth"),
            null,
            HmiGraphicEditorCommands.FitToWidth,
            GT._("Fit to Width"),
            GT._("Changes zoom to use all available width"),
            "ZoomFit",
            true,
            false,
            ContextMenuPredicates.GenericGraphicGadgetPagePredicate);

        #endregion
    }
}
