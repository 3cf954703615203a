/*
 * Declares two unsigned integer properties on items of the library.metadata.vmodel definition,
 * holding fixed communication and history UIDs that are applied when solution files are modified
 * for deployment.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Defines additional properties - used at the OEM level to modify Solution files for deployment.
  /// </summary>
  public static class DeployPropertiesOem
  {
    /// <summary>
    /// Defaults to 0u. The flags combine unconditional serialization with export as an attribute,
    /// and export is unconditional as well.
    /// </summary>
    [ItemDefinition]
    [Definition(new[] { "library.metadata.vmodel" })]
    public static readonly PropertyDefinitionBase<UInt32> FixedCommUidProperty = 
      PropertyDefinitions.DefineSimple<UInt32>(
        "VariableModel.FixedCommUid",
        0u,
        null,
        PropertyFlags.SerializeUnconditional | PropertyFlags.ExportAttribute |
          PropertyFlags.ExportUnconditional
      );

    /// <summary>
    /// Has the same default and flags as FixedCommUidProperty; only the property name differs.
    /// </summary>
    [ItemDefinition]
    [Definition(new[] { "library.metadata.vmodel" })]
    public static readonly PropertyDefinitionBase<UInt32> FixedHistoryUidProperty = 
      PropertyDefinitions.DefineSimple<UInt32>(
        "VariableModel.FixedHistoryUid",
        0u,
        null,
        PropertyFlags.SerializeUnconditional | PropertyFlags.ExportAttribute
          | PropertyFlags.ExportUnconditional
      );
  }
}
