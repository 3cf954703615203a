using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions {
  /// <summary>
  /// Describes additional properties of HmiTemplateItem.
  /// </summary>
  public static class HmiTemplateItemProperties {

    /// <summary>
    /// Property defining type of HmiTemplateItem.
    /// Each HmiTemplateItem has a type which cannot be changed.
    /// Type of the item defines set of gadget types available for selection.
    /// </summary>
    public readonly static SimplePropertyDefinition<HmiTemplateType> TypeProperty =
      new SimplePropertyDefinition<HmiTemplateType>("HmiTemplateItem.Type", HmiTemplateType.Undefined);

    /// <summary>
    /// These association properties default to null, meaning no PLC, terminal, program, function
    /// block or dataset is linked.
    /// </summary>
    public readonly static SimplePropertyDefinition<ItemReference> AssociatedPlcProperty =
      new SimplePropertyDefinition<ItemReference>("HmiTemplateItem.AssociatedPlc", null);

    public readonly static SimplePropertyDefinition<ItemReference> AssociatedTerminalProperty =
      new SimplePropertyDefinition<ItemReference>("HmiTemplateItem.AssociatedTerminal", null);

    public readonly static SimplePropertyDefinition<LibraryElementReference> AssociatedProgramProperty =
      new SimplePropertyDefinition<LibraryElementReference>("HmiTemplateItem.AssociatedProgram", null);

    public readonly static SimplePropertyDefinition<LibraryElementReference> AssociatedFunctionBlockProperty =
      new SimplePropertyDefinition<LibraryElementReference>("HmiTemplateItem.AssociatedFunctionBlock", null);

    public readonly static SimplePropertyDefinition<ItemReference> AssociatedUserDatasetProperty =
      new SimplePropertyDefinition<ItemReference>("HmiTemplateItem.AssociatedUserDataset", null);

    /// <summary>
    /// Property Key of selected platform which was used in last template export
    /// </summary>
    public readonly static SimplePropertyDefinition<string> LastDeployPlatformKeyProperty =
      new SimplePropertyDefinition<string>("HmiTemplateItem.LastDeployPlatformKey", null, null, false, false, PropertyFlags.Category_Runtime);
    
    /// <summary>
    /// Last deploy destination reference
    /// </summary>
    public readonly static SimplePropertyDefinition<ItemReference> LastDeployDeviceProperty =
      new SimplePropertyDefinition<ItemReference>("HmiTemplateItem.LastDeployDevice", null, null, false, false, PropertyFlags.Category_Runtime);
  }
}
