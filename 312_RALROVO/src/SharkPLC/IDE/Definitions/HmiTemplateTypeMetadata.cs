/*
 * Attaches a localization dictionary to the HmiTemplateType enum, so that each listed value maps
 * to a display string translated through GT._. The single private field is tagged as a definition
 * keyed by Type.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions {
  /// <summary>
  /// Describes extra metadata for HmiTemplate.
  /// </summary>
  public static class HmiTemplateTypeMetadata {
    /// <summary>
    /// An enum member that has no entry in this dictionary gets no text from it, so a new
    /// HmiTemplateType value needs a line added here.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition m_HmiTemplateTypeMetadata =
      MetadataDefinition.Create(typeof(HmiTemplateType),
        MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string> {
          {HmiTemplateType.FunctionBlock, GT._("Function Block")},
          {HmiTemplateType.PLC, GT._("PLC")},
          {HmiTemplateType.Terminal, GT._("Terminal")},
          {HmiTemplateType.Program, GT._("Program")},
          {HmiTemplateType.UserDataset, GT._("User Dataset")},
          {HmiTemplateType.Undefined, GT._("Undefined")},
        }
      );
  }
}
