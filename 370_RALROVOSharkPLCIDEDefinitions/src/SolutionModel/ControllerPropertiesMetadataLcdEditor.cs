/*
 * Attaches property-grid metadata to the LCD property definitions. The Controller.Lcd property and
 * the LcdParameters type are both hidden in the grid with order 12. Each of the three child
 * properties gets a translated display name, a hint, IsWritableWhenPrototyped set to true, and
 * grid orders of 10, 20 and 30, which place menu path, backlight delay and scroll speed in that
 * order. The fields are private and not read within this class. Each one carries ItemDefinition
 * and a Definition attribute whose type matches its target: PropertyDefinitionBase for the
 * property definitions and System.Type for LcdParameters itself.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
 /// <summary>
 /// Each MetadataDefinition.Create call takes its target followed by alternating key and value
 /// pairs. For example, ScrollSpeed pairs DisplayName with "Scroll Speed [1-30]" and
 /// PropertyGridOrder with 30. The 1-30 range appears only in the label text and is not enforced
 /// here. All user-visible strings pass through GT._ for gettext translation.
 /// </summary>
 internal static class ControllerPropertiesMetadataLcdEditor
 {
  // ------ Controller.Lcd ------

  [ItemDefinition]
  [Definition(typeof(PropertyDefinitionBase))]
  static readonly MetadataDefinition m_LcdParametersMetadata =
    MetadataDefinition.Create
    (ControllerPropertiesLcdEditor.LcdParams,
     MetadataProperties.HideInPropertyGrid, true,
     MetadataProperties.PropertyGridOrder, 12);

  // ------ LcdParameters Type ------

  [ItemDefinition]
  [Definition(typeof(System.Type))]
  static readonly MetadataDefinition m_LcdParametersTypeMetadata =
    MetadataDefinition.Create(typeof(LcdParameters),
    MetadataProperties.PropertyGridGroupName, GT._("LCD Parameters - external HMI editor"),
    MetadataProperties.HideInPropertyGrid, true,
    MetadataProperties.PropertyGridOrder, 12);

  // ------ Controller.Lcd.LcdMenuPath ------

  [ItemDefinition]
  [Definition(typeof(PropertyDefinitionBase))]
  static readonly MetadataDefinition m_LcdMenuPathMeta =
    MetadataDefinition.Create(LcdParameters.LcdMenuPath,
     MetadataProperties.IsWritableWhenPrototyped, true,
     MetadataProperties.DisplayName, GT._("Menu Path"),
     MetadataProperties.Hint, GT._("Path to a LCD menu definition file"),
     MetadataProperties.PropertyGridOrder, 10);

  // ------ Controller.Lcd.BacklightDelay ------

  [ItemDefinition]
  [Definition(typeof(PropertyDefinitionBase))]
  static readonly MetadataDefinition m_BacklightDelayMeta =
    MetadataDefinition.Create(LcdParameters.BacklightDelay,
     MetadataProperties.IsWritableWhenPrototyped, true,
     MetadataProperties.DisplayName, GT._("Backlight Delay"),
     MetadataProperties.Hint, GT._("Backlight Off delay time"),
     MetadataProperties.PropertyGridOrder, 20);

  // ------ Controller.Lcd.ScrollSpeed ------

  [ItemDefinition]
  [Definition(typeof(PropertyDefinitionBase))]
  static readonly MetadataDefinition m_ScrollSpeedMeta =
    MetadataDefinition.Create(LcdParameters.ScrollSpeed,
     MetadataProperties.IsWritableWhenPrototyped, true,
     MetadataProperties.DisplayName, GT._("Scroll Speed [1-30]"),
     MetadataProperties.Hint, GT._("Scrolling speed (lower value = quicker scrolling)"),
     MetadataProperties.PropertyGridOrder, 30);

 } // class ControllerPropertiesMetadataLcdEditor
} // namespace
