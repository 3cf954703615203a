using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;

namespace RALROVO.ValvaFen.IDE.Definitions.Menu
{
    /// <summary>
    /// Holds the ribbon definitions for the graphic page editor. The fields are private and never
    /// read in this class; each one is registered only through its Menu attribute. The class name
    /// and field names are free labels here: what places an entry in the ribbon is its menuPath.
    /// </summary>
    class HmiGraphicTemplateEditorView
    {
        #region Grouping

        /// <summary>
        /// Group header for the grouping commands. It has no command and an empty icon, and
        /// includeAsUpdateCommand is false, so it only serves as the parent path for the two
        /// entries below. Its predicate matches theirs, so the header and its buttons appear on the
        /// same pages.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_Grouping = MenuPart.Define(
            menuPath: HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Grouping,
            header: GT._("Grouping"),
            icon: string.Empty,
            includeAsUpdateCommand: false,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Child of the Grouping path. The segment "10 GroupGadgets" has a space after the numeric
        /// prefix, unlike the other sections. Both grouping entries share the prefix "10", so only
        /// the text after it tells them apart.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_GroupGadgets = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Grouping, "10 GroupGadgets"),
            commandDefinition: HmiGraphicEditorCommands.GroupGadgets,
            header: GT._("Group Gadgets"),
            toolTipText: GT._("Locks selected gadgets to a group"),
            icon: "groupGadgets",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Shares the "10 " prefix with GroupGadgets. Keep the segment text different from its
        /// sibling so the two entries get separate menu paths.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_UngroupGadgets = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Grouping, "10 UngroupGadgets"),
            commandDefinition: HmiGraphicEditorCommands.UngroupGadgets,
            header: GT._("Ungroup Gadgets"),
            toolTipText: GT._("Collapses selected gadget groups"),
            icon: "ungroupGadgets",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region ZIndex

        /// <summary>
        /// Header for the stacking-order commands. Like the other headers, it carries no command
        /// and is kept out of the update command set.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZIndexMenuGroup = MenuPart.Define(
            menuPath: HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex,
            header: GT._("Z-Index"),
            icon: string.Empty,
            includeAsUpdateCommand: false,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// The path key is "02" although this field is declared first. The numeric prefix, not the
        /// field order, is what sets this entry apart from the other Z-Index items. Keep the keys
        /// "01"–"04" unique when adding entries.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_SendToBack = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "02SendToBack"),
            commandDefinition: HmiGraphicEditorCommands.SendToBack,
            header: GT._("Send To Back"),
            toolTipText: GT._("Sets lowest Z-Index"),
            icon: "zOrderToBackground",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "01" puts Bring To Front ahead of Send To Back in the key sequence, even though it
        /// is declared after it.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_BringToFront = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "01BringToFront"),
            commandDefinition: HmiGraphicEditorCommands.BringToFront,
            header: GT._("Bring To Front"),
            toolTipText: GT._("Sets highest Z-Index"),
            icon: "zOrderToForeground",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Step command: the tooltip promises a change of exactly one Z-Index level. The order
        /// relative to the other entries is carried by the "03" key.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_IncreaseZIndex = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "03IncreaseZIndex"),
            commandDefinition: HmiGraphicEditorCommands.IncreaseZIndex,
            header: GT._("Increase Z-Index"),
            toolTipText: GT._("Increases Z-Index by one"),
            icon: "zOrderIncrease",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Counterpart of IncreaseZIndex. Its key "04" keeps it last in the Z-Index sequence.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_DecreaseZIndex = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_ZIndex, "04DecreaseZIndex"),
            commandDefinition: HmiGraphicEditorCommands.DecreaseZIndex,
            header: GT._("Decrease Z-Index"),
            toolTipText: GT._("Decreases Z-Index by one"),
            icon: "zOrderDecrease",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Alignment

        /// <summary>
        /// Header for the alignment commands. Its child keys run from "10" to "15": the three
        /// horizontal alignments first, then the three vertical ones.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignmentMenuGroup = MenuPart.Define(
            menuPath: HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment,
            header: GT._("Alignment"),
            icon: string.Empty,
            includeAsUpdateCommand: false,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Alignment entries all use the physical gadget page predicate. They follow their header,
        /// which uses the same predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToLeft = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "10AlignToLeft"),
            commandDefinition: HmiGraphicEditorCommands.AlignToLeft,
            header: GT._("Align To Left"),
            toolTipText: GT._("Align selected gadgets to the leftmost gadget"),
            icon: "AlignLeft",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// The icon name is a key for an icon resource, not a file name. Its casing differs from
        /// the camelCase icons in the grouping and Z-Index sections, so keep it exactly as the icon
        /// set spells it.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToCenter = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "11AlignToCenter"),
            commandDefinition: HmiGraphicEditorCommands.AlignToCenter,
            header: GT._("Align To Center"),
            toolTipText: GT._("Align selected gadgets to center of the topmost gadget"),
            icon: "AlignHorizontalCenter",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "12" sits between the center ("11") and top ("13") alignments.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToRight = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "12AlignToRight"),
            commandDefinition: HmiGraphicEditorCommands.AlignToRight,
            header: GT._("Align To Right"),
            toolTipText: GT._("Align selected gadgets to the rightmost gadget"),
            icon: "AlignRight",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// From "13" on, the keys cover vertical alignment.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToTop = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "13AlignToTop"),
            commandDefinition: HmiGraphicEditorCommands.AlignToTop,
            header: GT._("Align To Top"),
            toolTipText: GT._("Align selected gadgets to the topmost gadget"),
            icon: "AlignTop",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// The key "14" places it between top and bottom. The tooltip text is passed to GT._ as a
        /// translation key, so any change to it also needs matching catalog entries.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToMiddle = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "14AlignToMiddle"),
            commandDefinition: HmiGraphicEditorCommands.AlignToMiddle,
            header: GT._("Align To Middle"),
            toolTipText: GT._("Align selected gadgets to the midldle of the leftmost gadget"),
            icon: "AlignVerticalCenter",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Last alignment key, "15".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_AlignToBottom = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Alignment, "15AlignToBottom"),
            commandDefinition: HmiGraphicEditorCommands.AlignToBottom,
            header: GT._("Align To Bottom"),
            toolTipText: GT._("Align selected gadgets to the bottommost gadget"),
            icon: "AlignBottom",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Sizing

        /// <summary>
        /// The header caption is "Size", while the path constant and region are named Sizing. Only
        /// the caption is shown to users.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_SizingMenuGroup = MenuPart.Define(
            menuPath: HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing,
            header: GT._("Size"),
            icon: string.Empty,
            includeAsUpdateCommand: false,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Sizing keys start at "20", so they do not overlap the alignment range "10"–"15".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_MakeSameWidth = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing, "20MakeSameWidth"),
            commandDefinition: HmiGraphicEditorCommands.MakeSameWidth,
            header: GT._("Make Same Width"),
            toolTipText: GT._("Make the same width for selected gadgets according to the leftmost one"),
            icon: "ResizeSameWidth",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "21", matching the width and size entries on either side.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_MakeSameHeight = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing, "21MakeSameHeight"),
            commandDefinition: HmiGraphicEditorCommands.MakeSameHeight,
            header: GT._("Make Same Height"),
            toolTipText: GT._("Make the same height for selected gadgets according to the leftmost one"),
            icon: "ResizeSameHeight",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "22". The tooltip says the reference is the leftmost gadget, the same as the width
        /// and height commands.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_MakeSameSize = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Sizing, "22MakeSameSize"),
            commandDefinition: HmiGraphicEditorCommands.MakeSameSize,
            header: GT._("Make Same Size"),
            toolTipText: GT._("Make the same Size for selected gadgets according to the leftmost one"),
            icon: "ResizeSameSize",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Spacing

        /// <summary>
        /// Header for the spacing commands. The horizontal entries use keys "30"–"33" and the
        /// vertical entries "40"–"43", so each set has room to grow within its own tens.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_SpacingMenuGroup = MenuPart.Define(
            menuPath: HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing,
            header: GT._("Spacing"),
            icon: string.Empty,
            includeAsUpdateCommand: false,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// First horizontal spacing entry. The Equate, Increase, Decrease, Remove order is repeated
        /// in the vertical block at "40".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_EquateHorizontalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "30EquateHorizontalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.EquateHorizontalSpacing,
            header: GT._("Equate Horizontal Spacing"),
            toolTipText: GT._("Equate Horizontal Spacing for selected gadgets between leftmost and rightmost gadgets"),
            icon: "hSpacingEqual",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// The key "31" keeps the increase entry right after equate.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_IncreaseHorizontalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "31IncreaseHorizontalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.IncreaseHorizontalSpacing,
            header: GT._("Increase Horizontal Spacing"),
            toolTipText: GT._("Increase Horizontal Spacing for selected gadgets"),
            icon: "hSpacingIncrease",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "32".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_DecreaseHorizontalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "32DecreaseHorizontalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.DecreaseHorizontalSpacing,
            header: GT._("Decrease Horizontal Spacing"),
            toolTipText: GT._("Decrease Horizontal Spacing for selected gadgets"),
            icon: "hSpacingDecrease",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "33" closes the horizontal range. A new horizontal command would take "34"–"39".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_RemoveHorizontalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "33RemoveHorizontalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.RemoveHorizontalSpacing,
            header: GT._("Remove Horizontal Spacing"),
            toolTipText: GT._("Remove Horizontal Spacing for selected gadgets"),
            icon: "hSpacingRemove",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// The vertical block starts at "40". Its tooltip is the same text as the horizontal one
        /// and shares its wording in the translation catalog.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_EquateVerticalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "40EquateVerticalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.EquateVerticalSpacing,
            header: GT._("Equate Vertical Spacing"),
            toolTipText: GT._("Equate Vertical Spacing for selected gadgets between leftmost and rightmost gadgets"),
            icon: "vSpacingEqual",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "41".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_IncreaseVerticalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "41IncreaseVerticalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.IncreaseVerticalSpacing,
            header: GT._("Increase Vertical Spacing"),
            toolTipText: GT._("Increase Vertical Spacing for selected gadgets"),
            icon: "vSpacingIncrease",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "42".
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_DecreaseVerticalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "42DecreaseVerticalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.DecreaseVerticalSpacing,
            header: GT._("Decrease Vertical Spacing"),
            toolTipText: GT._("Decrease Vertical Spacing for selected gadgets"),
            icon: "vSpacingDecrease",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "43" closes the vertical range.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_RemoveVerticalSpacing = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Spacing, "43RemoveVerticalSpacing"),
            commandDefinition: HmiGraphicEditorCommands.RemoveVerticalSpacing,
            header: GT._("Remove Vertical Spacing"),
            toolTipText: GT._("Remove Vertical Spacing for selected gadgets"),
            icon: "vSpacingRemove",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        #endregion

        #region Zoom

        /// <summary>
        /// The Zoom header uses PhysicalGraphicGadgetPagePredicate, while its three entries use
        /// GenericGraphicGadgetPagePredicate. Changing either predicate changes which pages show
        /// the header and which show its buttons.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZoomMenuGroup = MenuPart.Define(
            menuPath: HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom,
            header: GT._("Zoom"),
            icon: string.Empty,
            includeAsUpdateCommand: false,
            toolsPredicate: ContextMenuPredicates.PhysicalGraphicGadgetPagePredicate);

        /// <summary>
        /// Zoom entries use the generic graphic page predicate, unlike every other command in this
        /// class. The header and the tooltip are the same translation key.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZoomIn = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom, "01ZoomIn"),
            commandDefinition: HmiGraphicEditorCommands.ZoomIn,
            header: GT._("Zoom In"),
            toolTipText: GT._("Zoom In"),
            icon: "ZoomIn",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.GenericGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "02" follows Zoom In. It uses the same generic predicate.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_ZoomOut = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom, "02ZoomOut"),
            commandDefinition: HmiGraphicEditorCommands.ZoomOut,
            header: GT._("Zoom Out"),
            toolTipText: GT._("Zoom Out"),
            icon: "ZoomOut",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.GenericGraphicGadgetPagePredicate);

        /// <summary>
        /// Key "03". This is the only zoom entry whose tooltip differs from its caption.
        /// </summary>
        [Menu(MenuType = MenuType.Ribbon)]
        private static readonly MenuPartDefinition m_Ribbon_HmiGraphicEditor_FitToWidth = MenuPart.Define(
            menuPath: MenuPath.Create(HmiGraphicEditorMenuPaths.RM_HmiGraphicEditor_Zoom, "03FitToWidth"),
            commandDefinition: HmiGraphicEditorCommands.FitToWidth,
            header: GT._("Fit to Width"),
            toolTipText: GT._("Changes zoom to use all available width"),
            icon: "ZoomFit",
            hasSeparator: false,
            isLargeMenuItem: true,
            toolsPredicate: ContextMenuPredicates.GenericGraphicGadgetPagePredicate);

        #endregion
    }
}
