using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Views.ControllerEditor;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
  /// <summary>Command implementation rules for MappingView</summary>
  static class RefactorCommandsImplMappingView
  {
    /// <summary>
    /// Add item to MappingProperty
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(MappingValueView))]
    static IDefinitionChunk m_AddItemCommandImplementation
      = ItemCommandDefinition.Create<MappingValueView, DeferredReference>(BaseCommands.AddItem,
          (target, param) => target.MappingProperty.Set(target.WrappedItem, new[] { param.GetFullNamePlain() }),
          (target, reference) => reference != null && InternalActivityContext.IsActive && EditingModes.Default.IsCurrent());
  }
}
