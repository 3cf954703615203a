/*
 * Display metadata for the device properties: localized names and hints through GT._,
 * property-grid order and visibility. Each entry pairs a property definition with alternating
 * metadata keys and values.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    static class DevicePropertiesMetadata
    {
        /// <summary>
        /// IsGeneric is shown as "Is Custom Box" and sorts first in the grid.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_IsGenericMetadata = MetadataDefinition.Create(DeviceProperties.IsGeneric,
            MetadataProperties.DisplayName, GT._("Is Custom Box"),
            MetadataProperties.Hint, GT._("... some note ..."),
            MetadataProperties.PropertyGridOrder, 0);
        /// <summary>
        /// Link parameters remain editable even on prototyped devices and are marked as exportable.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeviceLinkParametersMetadata = MetadataDefinition.Create(DeviceProperties.DeviceLinkParameters,
            MetadataProperties.DisplayName, GT._("Device Link Parameters"),
            MetadataProperties.Hint, GT._("device link parameters"),
            MetadataProperties.PropertyGridOrder, 1,MetadataProperties.IsWritableWhenPrototyped,true,MetadataProperties.DontExportProperty,false);
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeviceExtensionMetadata = MetadataDefinition.Create(DeviceProperties.DeviceExtension,
            MetadataProperties.DisplayName, GT._("Device Extension"),
            MetadataProperties.Hint, GT._("device extension"),
            MetadataProperties.PropertyGridOrder, 2);
        /// <summary>
        /// The extension's device reference is hidden from the property grid entirely.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeviceReferenceMetadata = MetadataDefinition.Create(IDeviceExtension.DeviceReferenceProperty,
            MetadataProperties.HideInPropertyGrid, true);
        /// <summary>
        /// The role shares grid order 1 with the link parameters, but it is both read-only and
        /// hidden, so the shared order does not affect what is displayed.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DeviceRolePropertyMetadata = MetadataDefinition.Create(DeviceProperties.DeviceRoleProperty,
            MetadataProperties.DisplayName, GT._("Device Role Property"),
            MetadataProperties.Hint, GT._("Device Role Property"),
            MetadataProperties.PropertyGridOrder, 1,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.HideInPropertyGrid, true);
    }
}
