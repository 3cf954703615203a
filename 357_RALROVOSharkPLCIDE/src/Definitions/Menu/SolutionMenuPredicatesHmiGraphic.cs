/*
 * Defines the visibility predicates used by the HMI graphic solution menu entries. Most of them
 * test the item type string of the selected contexts through Contexts.Any, so one matching item in
 * the selection is enough.
 */
using RALROVO.ApplicationModel.Infrastructure;
using System.Linq;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using static RALROVO.ApplicationModel.Infrastructure.MenuPredicateExtensions;
using static RALROVO.ApplicationModel.Infrastructure.PredicateSources;


namespace RALROVO.SharkPLC.IDE.Definitions.Menu
{
   public static class SolutionMenuPredicatesHmiGraphic
   {

      /// <summary>
      /// The | operator combines the two type checks, so both root and nested resource directories
      /// match.
      /// </summary>
      public static readonly MenuEnumerablePredicate AnyHmiResourcesDirectory
         = Contexts.Any( IsItem.OfType( "hmi_resources_root_directory" ) |
                         IsItem.OfType( "hmi_resources_directory" ) );

      public static readonly MenuEnumerablePredicate AnyHmiImage
         = Contexts.Any( IsItem.OfType( "hmi_resources_image" ) );

      public static readonly MenuEnumerablePredicate AnyHmiImageOrDefaultImage
         = Contexts.Any( IsItem.OfType( "hmi_resources_image" ) ) |
           Contexts.Any( IsItem.OfType( "hmi_resources_default_image" ) );

      public static readonly MenuEnumerablePredicate AnyHmiGadgetStyles
         = Contexts.Any( IsItem.OfType( "hmi_graphic_gadget_styles" ) );

      /// <summary>
      /// Matches by runtime type instead of by a type string, which selects individual GadgetStyle
      /// objects.
      /// </summary>
      public static readonly MenuEnumerablePredicate AnyHmiGadgetStyle
         = Contexts.Any( x => x is GadgetStyle );

      public static readonly MenuEnumerablePredicate AnyHmiGraphicTemplate
         = Contexts.Any( IsItem.OfType( "hmi_graphic_template" ) );
   }
}
