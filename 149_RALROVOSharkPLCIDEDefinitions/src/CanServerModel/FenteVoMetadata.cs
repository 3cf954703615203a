/*
 * Adds user-interface metadata to the CAN device parameters. It gives the CanDeviceParameters type
 * a property-grid group name, and gives each property a display name and a sort position. Each
 * entry is a private static field that no code here reads. Instead, the ItemDefinition and
 * Definition attributes mark it for discovery, which is why the unread-member warning is
 * suppressed. Every label passes through the gettext _ function, so it is looked up as a
 * translatable string.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;

using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Definitions.CanServerModel;

internal static class FenteVoMetadata
{
    /// <summary>
    /// This entry describes a type, so its Definition targets Type and not PropertyDefinitionBase,
    /// and it sets only the group name.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition canDeviceParameters = MetadataDefinition.Create(
        typeof(CanDeviceParameters),
        MetadataProperties.PropertyGridGroupName, _("CAN Device Parameters"));

    /// <summary>
    /// Order 10 is the lowest value used, so Device Type appears first in the group.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition DeviceTypePropertyMetadata = MetadataDefinition.Create(
        CanDeviceParameters.DeviceType,
        MetadataProperties.DisplayName, _("Device Type"),
        MetadataProperties.PropertyGridOrder, 10);

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition DeviceModePropertyMetadata = MetadataDefinition.Create(
        CanDeviceParameters.DeviceMode,
        MetadataProperties.DisplayName, _("Device Mode"),
        MetadataProperties.PropertyGridOrder, 11);

    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition DataLengthPropertyMetadata = MetadataDefinition.Create(
        CanDeviceParameters.DataLength,
        MetadataProperties.DisplayName, _("Data Length"),
        MetadataProperties.PropertyGridOrder, 12);

    /// <summary>
    /// The grid order values decide the display order, not the order the fields are declared in.
    /// Module type is declared after both addresses in CanDeviceParameters, but its order of 13
    /// shows it before Destination Address at 15 and Source Address at 20.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition ModulePropertyMetadata = MetadataDefinition.Create(
        CanDeviceParameters.FenteVo_Module,
        MetadataProperties.DisplayName, _("Module type"),
        MetadataProperties.PropertyGridOrder, 13);


    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition DestinationAddressPropertyMetadata = MetadataDefinition.Create(
        CanDeviceParameters.FenteVo_DestinationAddr,
        MetadataProperties.DisplayName, _("Destination Address"),
        MetadataProperties.PropertyGridOrder, 15);

    /// <summary>
    /// At 20, Source Address has the highest order here and appears last.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(PropertyDefinitionBase))]
    [SuppressMessage("Simplification", "IDE0052:Remove unread private members", Justification = "MEF")]
    private static readonly MetadataDefinition SourceAddressPropertyMetadata = MetadataDefinition.Create(
        CanDeviceParameters.FenteVo_SourceAddr,
        MetadataProperties.DisplayName, _("Source Address"),
        MetadataProperties.PropertyGridOrder, 20);
}
