/*
 * Attaches property-grid metadata to the device prototype properties: two named groups with their
 * sort order, then for each property a display name, hint, order within its group, the group path
 * it sits in and whether it is hidden when prototyped. Each entry is a static readonly
 * MetadataDefinition built by MetadataDefinition.Create from a key followed by alternating
 * metadata-property and value pairs. The ItemDefinition and Definition attributes name the key
 * type: PropertyPath for the groups and PropertyDefinitionBase for the properties. The group paths
 * given to the properties repeat the exact translated labels of the two group entries.
 */
using System;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using Gettext = global::RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// None of the private fields is read inside the class, so their values matter only to whatever
    /// gathers them through their ItemDefinition and Definition attributes.
    /// </summary>
    static class DevicePrototypePropertiesMetadata
    {
        /// <summary>
        /// The group order of 100 here against 101 for "Device info" ranks the two groups against
        /// each other. The path is built with a single translated label added through Let.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyPath))]
        static readonly MetadataDefinition m_PrototypeDefinitionGroupMetadata =
            MetadataDefinition.Create(new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
                MetadataProperties.PropertyGridGroupOrder, 100);

        /// <summary>
        /// Uses the same label string as the "Device info" group path given to the display-name
        /// properties below.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyPath))]
        static readonly MetadataDefinition m_DeviceInfoGroupMetadata =
            MetadataDefinition.Create(new PropertyPath().Let(p => p.Add(Gettext.GT._("Device info"))), MetadataProperties.PropertyGridGroupOrder, 101);

        /// <summary>
        /// The four ID entries (manufacturer, lock flag, model, version) all use PropertyGridOrder
        /// 10, so these values do not fix their order among themselves. PrototypeVersionId at 11
        /// and Status at 12 follow them.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ManufacturerIdPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.ManufacturerIdProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Manufacturer ID"),
            MetadataProperties.Hint, Gettext.GT._("Unique ID of the device box manufacturer"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
            MetadataProperties.IsHiddenWhenPrototyped, true);

        /// <summary>
        /// Shares order 10 and the "Prototype definition" path with the ID properties, and is
        /// likewise flagged IsHiddenWhenPrototyped.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_LockForLinkProtocolPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.LockForLinkProtocolProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Lock for link protocol"),
            MetadataProperties.Hint, Gettext.GT._("Device box is locked for the selected link protocol"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
            MetadataProperties.IsHiddenWhenPrototyped, true);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ModelIdPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.ModelIdProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Model ID"),
            MetadataProperties.Hint, Gettext.GT._("Unique ID of the device box model"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
            MetadataProperties.IsHiddenWhenPrototyped, true);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_VersionIdPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.VersionIdProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Device Version ID"),
            MetadataProperties.Hint, Gettext.GT._("Unique ID of the device box version"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
            MetadataProperties.IsHiddenWhenPrototyped, true);

        /// <summary>
        /// Order 11 places the prototype version after the four order-10 entries in the "Prototype
        /// definition" group.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PrototypeVersionIdPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.PrototypeVersionIdProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Prototype Version"),
            MetadataProperties.Hint, Gettext.GT._("Device box prototype version unique"),
            MetadataProperties.PropertyGridOrder, 11,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
            MetadataProperties.IsHiddenWhenPrototyped, true);

        /// <summary>
        /// Status is the only entry in this group that sets IsHiddenWhenPrototyped to false; every
        /// other entry in the group sets it to true.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_StatusPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.StatusProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Status"),
            MetadataProperties.Hint, Gettext.GT._("Device box status"),
            MetadataProperties.PropertyGridOrder, 12,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Prototype definition"))),
            MetadataProperties.IsHiddenWhenPrototyped, false);

        /// <summary>
        /// The three display-name entries in "Device info" all use order 10 and omit the
        /// IsHiddenWhenPrototyped key entirely, instead of setting it to false.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ModelDisplayNamePropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.ModelDisplayNameProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Model"),
            MetadataProperties.Hint, Gettext.GT._("Device description"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Device info"))));

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ManufacturerDisplayNamePropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.ManufacturerDisplayNameProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Manufacturer"),
            MetadataProperties.Hint, Gettext.GT._("Device box manufacturer"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Device info"))));

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_VersionDisplayNamePropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.VersionDisplayNameProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Version"),
            MetadataProperties.Hint, Gettext.GT._("Version of this particular instance"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Device info"))));

        /// <summary>
        /// Order 11 places the category path after the three order-10 display names. Unlike them,
        /// it sets IsHiddenWhenPrototyped to true.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CategoryPathPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.CategoryPathProperty,
            MetadataProperties.DisplayName, Gettext.GT._("Category Path"),
            MetadataProperties.Hint, Gettext.GT._("Path where device prototype will be shown in the 'Add library device' menu"),
            MetadataProperties.PropertyGridOrder, 11,
            MetadataProperties.PropertyGridGroupPath, new PropertyPath().Let(p => p.Add(Gettext.GT._("Device info"))),
            MetadataProperties.IsHiddenWhenPrototyped, true);

        /// <summary>
        /// This entry and the two after it carry only HideInPropertyGrid, with no display name,
        /// hint or group path, so they give the grid nothing to show for these properties.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ProtocolIdPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.ProtocolIdProperty,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_PrototypeIdPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.PrototypeIdProperty,
            MetadataProperties.HideInPropertyGrid, true);

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_IsUserCustomPropertyMetadata =
            MetadataDefinition.Create(DevicePrototypeProperties.IsUserPrototypeProperty,
            MetadataProperties.HideInPropertyGrid, true);
    }
}
