/*
 * Attaches property-grid metadata to the standard item properties. Each private static field pairs
 * one property key with settings such as a display name translated through gettext, visibility,
 * read-only state, ordering and whether the property can be edited when prototyped. Nothing in
 * this file reads the fields; because they are private, outside code can reach them only by
 * reflection, and every one carries the same ItemDefinition and Definition(PropertyDefinitionBase)
 * attributes. The values are built once by static field initialisation, so changing a setting
 * means editing its Create call here.
 */
using RALROVO.Core.Gettext;

using PropertyDefinitionBase = RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase;
using ItemDefinitionAttribute = RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinitionAttribute;
using DefinitionAttribute = RALROVO.ApplicationModel.Definitions.CompositionAttributes.DefinitionAttribute;
using MetadataDefinition = RALROVO.ApplicationModel.Infrastructure.Document.MetadataDefinition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Holds no methods. Each field's first Create argument names the property, and the remaining
    /// arguments alternate setting key and value, so any added setting needs both in sequence.
    /// </summary>
    internal static class ItemPropertiesMetadata
    {
        /// <summary>
        /// Name has the lowest PropertyGridOrder in this class (-10, against -5 for Enable, 0 for
        /// Tasks and 1000 for Note). Unlike Enable and Note, it is marked not writable when
        /// prototyped.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_NamePropertyMetadata = MetadataDefinition.Create(
            ItemProperties.NameProperty,
            MetadataProperties.DisplayName, GT._("Name"),
            MetadataProperties.Hint, "",
            MetadataProperties.PropertyGridOrder, -10,
            MetadataProperties.IsWritableWhenPrototyped, false
            );

        /// <summary>
        /// The visible label is "Enable" while the property key is EnabledProperty. GT._ uses the
        /// English literal as the gettext message, so changing the literal also changes the
        /// translation key.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_EnabledPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.EnabledProperty,
            MetadataProperties.DisplayName, GT._("Enable"),
            MetadataProperties.Hint, "",
            MetadataProperties.PropertyGridOrder, -5,
            MetadataProperties.IsWritableWhenPrototyped, true
            );

        /// <summary>
        /// The ID is both hidden and read-only in the grid, and unlike Name it has no hint, order
        /// or prototyping flag.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_IdPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.IdProperty,
            MetadataProperties.DisplayName, GT._("ID"),
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.ReadOnlyInPropertyGrid, true
            );

        /// <summary>
        /// The two active-configuration flags have identical settings and differ only in the
        /// property they describe; neither has a display name.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_IsActiveConfigurationPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.IsActiveConfigurationProperty,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.HideInPropertyGrid, true
            );

        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_IsActiveConfigurationRootPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.IsActiveConfigurationRootProperty,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.HideInPropertyGrid, true
            );

        /// <summary>
        /// This entry and the other definition-stream and nearest-definition entries below set only
        /// hidden and read-only.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_NearestDefinitionStreamDirectoryPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.NearestDefinitionStreamDirectoryProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.ReadOnlyInPropertyGrid, true
            );

        /// <summary>
        /// Document Path explicitly sets HideInPropertyGrid to false, so it shows in the grid but
        /// cannot be edited. Its PropertyGridGroupOrder of -3 is one below the -2 of Document File
        /// Name.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DocumentPathMetadata = MetadataDefinition.Create(
            ItemProperties.DocumentPathProperty,
            MetadataProperties.DisplayName, GT._("Document Path"),
            MetadataProperties.HideInPropertyGrid, false,
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.PropertyGridGroupOrder, -3
            );

        [ItemDefinition,
         Definition( typeof(PropertyDefinitionBase) )]
        static readonly MetadataDefinition m_DefinitionStreamDirectoryPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.DefinitionStreamDirectoryProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.ReadOnlyInPropertyGrid, true
            );

        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_NearestDefinitionPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.NearestDefinitionProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.ReadOnlyInPropertyGrid, true
            );

        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DefinitionStreamPathPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.DefinitionStreamPathProperty,
            MetadataProperties.HideInPropertyGrid, true,
            MetadataProperties.ReadOnlyInPropertyGrid, true
            );

        /// <summary>
        /// Unlike Document Path, this entry sets no HideInPropertyGrid key at all, and both use
        /// PropertyGridGroupOrder rather than PropertyGridOrder.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DocumentStreamPathPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.DocumentStreamPathProperty,
            MetadataProperties.DisplayName, GT._("Document File Name"),
            MetadataProperties.ReadOnlyInPropertyGrid, true,
            MetadataProperties.PropertyGridGroupOrder, -2
            );

        /// <summary>
        /// Note's PropertyGridOrder of 1000 is far above every other order in this class.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_NotePropertyMetadata = MetadataDefinition.Create(
            ItemProperties.NoteProperty,
            MetadataProperties.DisplayName, GT._("Note"),
            MetadataProperties.Hint, "",
            MetadataProperties.PropertyGridOrder, 1000,
            MetadataProperties.IsWritableWhenPrototyped, true
            );

        /// <summary>
        /// This is the only entry whose property key comes from SolutionModel.ControllerProperties
        /// instead of ItemProperties, and it sets no IsWritableWhenPrototyped key.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_TaskDefinitionPropertyMetadata = MetadataDefinition.Create(
            SolutionModel.ControllerProperties.TaskDefinition,
            MetadataProperties.DisplayName, GT._("Tasks"),
            MetadataProperties.Hint, "",
            MetadataProperties.PropertyGridOrder, 0
            );

        /// <summary>
        /// This entry and the two after it set only HideInPropertyGrid, with no read-only flag or
        /// display name.
        /// </summary>
        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_OverlayIconPropertyMetadata = MetadataDefinition.Create(
            ItemProperties.OverlayIconProperty,
            MetadataProperties.HideInPropertyGrid, true
            );

        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CopyPasteDocumentContentMetadata = MetadataDefinition.Create(
            ItemProperties.CopyPasteDocumentContentProperty,
            MetadataProperties.HideInPropertyGrid, true
            );

        [ItemDefinition,
         Definition(typeof (PropertyDefinitionBase))]
        static readonly MetadataDefinition m_SupportsAutoDocumentContentCopyMetadata = MetadataDefinition.Create(
            ItemProperties.SupportsAutoDocumentContentCopyProperty,
            MetadataProperties.HideInPropertyGrid, true
            );
    }
}
