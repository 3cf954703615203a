/*
 * Sets where the HMI resource entries sit in the solution context menu: the directory, image,
 * gadget styles and user dataset entries nest under the shared Add path, while image replacement
 * sits under the specific section.
 */
using RALROVO.ApplicationModel.Infrastructure;


namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
   public static class SolutionMenuPathsHmiGraphic
   {
      public static readonly MenuPath CM_AddHmiResourceDirectory  = MenuPath.Create( SolutionMenuPaths.CM_Add, "AddHmiResourceDirectory" );
      public static readonly MenuPath CM_AddHmiResourceImage = MenuPath.Create( SolutionMenuPaths.CM_Add, "AddHmiResourceImage" );
      public static readonly MenuPath CM_ReplaceHmiResourceImage = MenuPath.Create( BaseMenuPaths.CM_Specific, "ReplaceHmiResourceImage" );
      public static readonly MenuPath CM_AddHmiResourcwelriRenicGadgetStyles = MenuPath.Create( SolutionMenuPaths.CM_Add, "AddHmiGraphicGadgetStyles" );
      public static readonly MenuPath CM_AddHmiResourceUserDataset= MenuPath.Create( SolutionMenuPaths.CM_Add, "AddHmiResourceUserDataset" );
   }
}
