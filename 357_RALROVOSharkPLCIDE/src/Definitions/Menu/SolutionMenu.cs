/*
 * Registers the HMI graphic context-menu entries for the solution tree. Each field either pairs a
 * menu path with a command, a translated label and a visibility predicate, or applies a show or
 * hide rule to an existing shared entry. Predicates come from SolutionMenuPredicatesHmiGraphic,
 * and several paths come from SolutionMenuPathsHmiGraphic, so the rules for when an entry appears
 * are kept apart from where it is placed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using static RALROVO.ApplicationModel.Infrastructure.MenuPredicateExtensions;
using static RALROVO.ApplicationModel.Infrastructure.PredicateSources;


namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
   internal static class SolutionMenu
   {

      /// <summary>
      /// Makes the shared Add submenu visible when any selected item is an HMI resources root
      /// directory or subdirectory, so the add entries below have a parent to appear under.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_AddShowContextMenuItem
         = MenuPart.ModifyShow( SolutionMenuPaths.CM_Add, SolutionMenuPredicatesHmiGraphic.AnyHmiResourcesDirectory );



      /// <summary>
      /// Reuses the generic directory command but shows it only under HMI resource directories; the
      /// label goes through GT._ for translation.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_AddHmiResourceDirectoryMenuItem
         = MenuPart.Define( SolutionMenuPathsHmiGraphic.CM_AddHmiResourceDirectory,
                            SolutionItemCommands.AddDirectory,
                            GT._( "Add Directory" ),
                            SolutionMenuPredicatesHmiGraphic.AnyHmiResourcesDirectory );

      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_AddHmiResourceImageMenuItem
         = MenuPart.Define( SolutionMenuPathsHmiGraphic.CM_AddHmiResourceImage,
                            SolutionItemCommandsHmiGraphic.AddHmiResourceImage,
                            GT._( "Add Image" ),
                            SolutionMenuPredicatesHmiGraphic.AnyHmiResourcesDirectory );

      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition s_ContextAddHmiResourceUserDatasetMenuItem
         = MenuPart.Define( SolutionMenuPathsHmiGraphic.CM_AddHmiResourceUserDataset,
                            SolutionItemCommandsHmiGraphic.AddNewUserDataset,
                            GT._( "Add HMI User Dataset" ),
                            SolutionMenuPredicatesHmiGraphic.AnyHmiResourcesDirectory );

      /// <summary>
      /// Shown only for HMI images, and placed in the specific section rather than under Add.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_ReplaceHmiImageResourceMenuItem
         = MenuPart.Define( SolutionMenuPathsHmiGraphic.CM_ReplaceHmiResourceImage,
                            SolutionItemCommandsHmiGraphic.ReplaceHmiImageResource,
                            GT._( "Replace Image" ),
                            SolutionMenuPredicatesHmiGraphic.AnyHmiImage );

      /// <summary>
      /// The path is built inline instead of coming from SolutionMenuPathsHmiGraphic.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_ReAssignHmiTempalteMenuItem
         = MenuPart.Define( MenuPath.Create( BaseMenuPaths.CM_Specific, "ReAssignHmiTemplate_Graphic" ),
                            SolutionItemCommandsHmiGraphic.ReAssignHmiTemplate,
                            GT._( "Re-Assign HMI template" ),
                            SolutionMenuPredicatesHmiGraphic.AnyHmiGraphicTemplate );

      /// <summary>
      /// Placed in the terminal-operation section, with null as the second argument. Unlike the
      /// other entries it is gated by Contexts.All, so any selected item that fails IsItem.Terminal
      /// hides it.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_DeleteGraphicsTemplate
         = MenuPart.Define( MenuPath.Create( BaseMenuPaths.CM_Specific_TermnalOperation, "10 DeleteGraphicsTemplate" ), null,
                            SolutionItemCommandsHmiGraphic.DeleteGraphicsTemplate,
                            GT._( "Delete Graphics Template" ),
                            Contexts.All( IsItem.Terminal ) );

      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_AddHmiGraphicGadgetStylesMenuItem
         = MenuPart.Define( SolutionMenuPathsHmiGraphic.CM_AddHmiResourcwelriRenicGadgetStyles,
                            SolutionItemCommandsHmiGraphic.AddHmiGraphicGadgetStyles,
                            GT._( "Add Gadget Styles" ),
                            SolutionMenuPredicatesHmiGraphic.AnyHmiResourcesDirectory );


      /// <summary>
      /// A second show rule for the same Add submenu, this one triggered by gadget styles items.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_AddShowContextMenuItem2
         = MenuPart.ModifyShow( SolutionMenuPaths.CM_Add, SolutionMenuPredicatesHmiGraphic.AnyHmiGadgetStyles );

      /// <summary>
      /// Matches selected GadgetStyle objects by their runtime type, while the next field covers
      /// gadget styles items matched by type name.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_OpenEditorMenuItem
         = MenuPart.ModifyShow( SolutionMenuPaths.CM_OpenEditor, SolutionMenuPredicatesHmiGraphic.AnyHmiGadgetStyle );

      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_OpenEditorMenuItem2
         = MenuPart.ModifyShow( SolutionMenuPaths.CM_OpenEditor, SolutionMenuPredicatesHmiGraphic.AnyHmiGadgetStyles );



      /// <summary>
      /// Hides the shared replace entry for HMI images, which get the Replace Image entry defined
      /// above under the same predicate instead.
      /// </summary>
      [ Menu( MenuType = MenuType.ContextMenu ) ]
      static readonly MenuPartDefinition m_Context_Replace_HideMenuItem
         = MenuPart.ModifyHide( BaseMenuPaths.CM_CutCopy_Replace, SolutionMenuPredicatesHmiGraphic.AnyHmiImage );

      /// <summary>
      /// Written with named arguments, and shown when the selection holds any HMI image or any
      /// default image.
      /// </summary>
      [Menu(MenuType = MenuType.ContextMenu)]
      static readonly MenuPartDefinition m_Context_ExportItem_MenuItem
         = MenuPart.Define( path:                 MenuPath.Create( BaseMenuPaths.CM_Specific, "04 Export" ),
                            command:              SolutionItemCommandsHmiGraphic.ExportItem,
                            name:                 GT._("Export"),
                            visibilityPredicates: SolutionMenuPredicatesHmiGraphic.AnyHmiImageOrDefaultImage );

   }
}
