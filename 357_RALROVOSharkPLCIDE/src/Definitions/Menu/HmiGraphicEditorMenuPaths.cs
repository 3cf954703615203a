/*
 * Holds the menu path constants for the HMI graphic editor: one add entry nested under the shared
 * specific context-menu section, and seven top-level paths for grouping, z-index, alignment,
 * sizing, spacing, export and zoom, whose names carry leading numbers 80 to 86 in declaration
 * order.
 */
using RALROVO.ApplicationModel.Infrastructure;


namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
   public static class HmiGraphicEditorMenuPaths
   {
      public static readonly MenuPath CM_HmiEditor_AddEntryPath = MenuPath.Create( BaseMenuPaths.CM_Specific, "0Add" );
      public static readonly MenuPath RM_HmiGraphicEditor_Grouping = MenuPath.Create("80 HmiGraphicEditorGrouping");
      public static readonly MenuPath RM_HmiGraphicEditor_ZIndex = MenuPath.Create("81 HmiGraphicEditorZIndex");
      public static readonly MenuPath RM_HmiGraphicEditor_Alignment = MenuPath.Create("82 HmiGraphicEditorAlignment");
      public static readonly MenuPath RM_HmiGraphicEditor_Sizing = MenuPath.Create("83 HmiGraphicEditorSizing");
      public static readonly MenuPath RM_HmiGraphicEditor_Spacing = MenuPath.Create("84 HmiGraphicEditorSpacing");
      public static readonly MenuPath RM_HmiGraphicEditor_Export = MenuPath.Create("85 HmiGraphicEditorExport");
      public static readonly MenuPath RM_HmiGraphicEditor_Zoom = MenuPath.Create("86 HmiGraphicEditorZoom");
   }
}
