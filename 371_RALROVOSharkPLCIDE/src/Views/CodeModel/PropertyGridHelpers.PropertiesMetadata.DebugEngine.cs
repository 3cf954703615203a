/*
 * Exports, under a MEF contract name, a converter that maps a property definition to a controller
 * reference. For properties whose name starts with the AnyController debug prefix, it returns the
 * controller of the active code document's debug scope; otherwise it returns null.
 */
#region Usings
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using System.ComponentModel.Composition;

#endregion

namespace RALROVO.SharkPLC.IDE.Views.CodeModel
{
  static class PropertyGridHelpersPropertiesMetadataDebugEngine
  {
    static ItemReference GetActiveScope()
    {
      // Takes the first ICodeUnitDocument among the active-document entries; the result stays null
      // when there is no such document or it has no debug scope.
      var codeModelDocument = GlobalContext.LookupManager.GlobalLookup["ActiveDocument"]
        .OfType<ICodeUnitDocument>().FirstOrDefault();
      ItemReference itemReference = null;
      if (codeModelDocument != null)
      {
        DebugScope debugScope = codeModelDocument.GetDebugScope();
        if (debugScope != null)
        {
          itemReference = debugScope.ControllerRef;
        }
      }

      return itemReference;
    }

    [Export("RALROVO.SharkPLC.IDE.Views.CodeModel.ValuePropertyToController.Converters")]
// ReSharper disable once InconsistentNaming
    static Func<PropertyDefinitionBase, ItemReference> m_AnyControllerConverter = p =>
    {
      // Any other property name, or a null definition, yields null.
      if (p != null && p.Name.StartsWith("Temporary.Value.Debug.AnyController"))
      {
        return GetActiveScope();
      }

      return null;
    };
  }
}
