/*
 * Attaches property-grid metadata to the serial port device extension. The type gets a group name.
 * The port count, supported modes and port names get display names, hints and an order. The
 * assigned port numbers are hidden. Each entry is a private static field marked with
 * ItemDefinition and Definition attributes rather than referenced in code.
 */
using System;
using System.ComponentModel.Composition;

using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
  /// <summary>
  /// Contains metadata for serial port device extension.
  /// </summary>
  public class SerialPortDeviceExtensionMetadata
  {
    /// <summary>
    /// Applies at type level and puts the extension's properties under one translated group in the
    /// property grid.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition propertymetadata16 =
      MetadataDefinition.Create(typeof(SerialPortDeviceExtension),
        MetadataProperties.PropertyGridGroupName, GT._("Serial Port Extension"));

    //
    // Serial Port Extension
    //
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition SerialPortDeviceExtension_PortNumbers_Meatadata =
      MetadataDefinition.Create(SerialPortDeviceExtension.NumberOfPortsProperty,
                                MetadataProperties.DisplayName, GT._("Number of Ports"),
                                MetadataProperties.Hint, GT._("Number of Ports"),
                                MetadataProperties.PropertyGridOrder, 1);

    /// <summary>
    /// PropertyGridOrder values 1, 2 and 3 place port count, supported modes and port names in that
    /// order within the group.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition SerialPortDeviceExtension_SupportedModes_Meatadata =
      MetadataDefinition.Create(SerialPortDeviceExtension.SupportedModesProperty,
                                MetadataProperties.DisplayName, GT._("Supported Modes"),
                                MetadataProperties.Hint, GT._("Supported Modes"),
                                MetadataProperties.PropertyGridOrder, 2);

    /// <summary>
    /// The hint asks for names separated by commas, matching how the property text is expected to
    /// be entered.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition SerialPortDeviceExtension_PortNames_Meatadata =
      MetadataDefinition.Create(SerialPortDeviceExtension.PortNamesProperty,
                                MetadataProperties.DisplayName, GT._("Port Names"),
                                MetadataProperties.Hint, GT._("Comma separated port names (eg. COM1,COM2,COMx)"),
                                MetadataProperties.PropertyGridOrder, 3);

    /// <summary>
    /// Assigned port numbers are hidden from the grid and excluded from export, so users cannot
    /// edit them there.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    private static readonly MetadataDefinition SerialPortDeviceExtension_AssignedNumbers_Meatadata =
      MetadataDefinition.Create(SerialPortDeviceExtension.AssignedPortNumbersProperty,
                                MetadataProperties.HideInPropertyGrid, true,
                                MetadataProperties.DontExportProperty, true);

  }
}
