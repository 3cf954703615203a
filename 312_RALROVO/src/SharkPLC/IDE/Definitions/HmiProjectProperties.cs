/*
 * Declares the property definitions of an HMI project item and the display metadata for its
 * project-kind property. Every field carries an ItemDefinition attribute and a Definition
 * attribute that tie it to the hmi_project key or to property-definition metadata. The name,
 * definition stream path and definition stream directory fields reuse the shared item definitions
 * instead of defining new ones. The project kind and recreated-template definitions are created
 * here.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions {
  /// <summary>
  /// Describes standard properties of items <see cref="Item"/>.
  /// (defines property definition fields <see cref="PropertyDefinition{TProperty}"/>).
  /// </summary>
  public static class HmiProjectProperties {

    [ItemDefinition]
    [Definition("hmi_project")]
    public static readonly SimplePropertyDefinition<string> NameProperty = ItemProperties.NameProperty;

    [ItemDefinition]
    [Definition("hmi_project")]
    public readonly static SimplePropertyDefinition<HmiProjectKind> HmiProjectKindProperty = new SimplePropertyDefinition<HmiProjectKind>("HmiProject.HmiProjectKind", HmiProjectKind.Project);

    [ItemDefinition]
    [Definition("hmi_project")]
    public static readonly SimplePropertyDefinition<string> DefinitionStreamPathProperty = ItemProperties.DefinitionStreamPathProperty;

    [ItemDefinition]
    [Definition("hmi_project")]
    public static readonly GetPropertyDefinition<string> DefinitionStreamDirectoryProperty = ItemProperties.DefinitionStreamDirectoryProperty;

    /// <summary>
    /// The default value is null, but the factory lambda creates a new empty dictionary each time
    /// it runs, so no single dictionary instance is handed out as the default.
    /// </summary>
    [ItemDefinition]
    [Definition("hmi_project")]
    public readonly static PropertyDefinitionBase<Dictionary<Guid, ItemReference>> RecreatedTemplatesProperty =
      PropertyDefinitions.DefineSimple <Dictionary<Guid, ItemReference> >(
        "RALROVO.SharkPLC.IDE.Definitions.HmiProjectProperties.RecreatedTemplates", null, x => new Dictionary<Guid, ItemReference>());
  }

  /// <summary>
  /// Definition of main properties, of project type,
  /// </summary>
  public static class HmiProjectPropertiesMetadata {

    /// <summary>
    /// Gives the project-kind property a translated display name, an empty hint and a property-grid
    /// order of -2.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition m_ProjectKindMetadata =
      MetadataDefinition.Create(HmiProjectProperties.HmiProjectKindProperty,
        MetadataProperties.DisplayName, GT._("HMI Project Kind"),
        MetadataProperties.Hint, "",
        MetadataProperties.PropertyGridOrder, -2
      );

  }
}
