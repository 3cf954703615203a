namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    using System;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
    using RALROVO.SharkPLC.IDE.Definitions;
    using GT = RALROVO.Core.Gettext.GT;
    using MetadataProperties = RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

    /// <summary>
    /// The HMI graphic template item properties support class. A static class that defines its properties and metadata.
    /// </summary>
    public static class EwMkGraphicTemplateItemProperties
    {
        /// <summary>
        /// HMI property: Xpert screen saver is enabled or disabled.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        public static readonly PropertyDefinitionBase<bool> ScreenSaverEnabledProperty = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicTemplateItemProperties.ScreenSaverEnabled",
            false,
            (object _) => false,
            PropertyFlags.PersistentProperty | PropertyFlags.Undoable | PropertyFlags.Notify);

        /// <summary>
        /// HMI property: Xpert screen saver page id.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        public static readonly PropertyDefinitionBase<Guid> ScreenSaverPageIdProperty = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicTemplateItemProperties.ScreenSaverPageId",
            Guid.Empty,
            null,
            PropertyFlags.PersistentProperty | PropertyFlags.Undoable | PropertyFlags.Notify);

        /// <summary>
        /// HMI property: Xpert screen saver brightness level.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        public static readonly PropertyDefinitionBase<uint> BrightnessProperty = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicTemplateItemProperties.Brightness",
            0U,
            (object _) => 100U,
            PropertyFlags.PersistentProperty | PropertyFlags.Undoable | PropertyFlags.Notify);

        /// <summary>
        /// HMI property: Xpert screen saver time interval property.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        public static readonly PropertyDefinitionBase<uint> TimeIntervalProperty = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicTemplateItemProperties.TimeInterval",
            0U,
            (object _) => 60U,
            PropertyFlags.PersistentProperty | PropertyFlags.Undoable | PropertyFlags.Notify);

        /// <summary>
        /// HMI property: Xpert display initial properties.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        public static readonly PropertyDefinitionBase<bool> DisplayInitialProperties = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicTemplateItemProperties.DisplayInitialProperties",
            false,
            (object _) => true,
            PropertyFlags.PersistentProperty | PropertyFlags.Undoable | PropertyFlags.Notify);

        /// <summary>
        /// HMI property: Xpert current page id variable.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_graphic_template")]
        public static readonly PropertyDefinitionBase<HmiLinkBase> CurrentPageIdVariableProperty = PropertyDefinitions.DefineSimple(
            "RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties.CurrentPageIdVariable",
            (HmiLinkBase)null,
            null,
            PropertyFlags.PersistentProperty | PropertyFlags.Undoable | PropertyFlags.Notify);

    }

    /// <summary>
    /// Metadata definitions for <see cref="EwMkGraphicTemplateItemProperties"/>.
    /// </summary>
    public static class EwMkGraphicTemplateItemPropertiesMetadata
    {
        /// <summary>
        /// The property grid group path of the screen saver properties.
        /// </summary>
        private static readonly PropertyPath m_ScreenSaverPropertyPath = new PropertyPath()
        {
            GT._("Screen Saver"),
        };

        /// <summary>
        /// Metadata definition for <see cref="EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty">ScreenSaverEnabled</see> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_IsScreenSaverPropertyMetadata = MetadataDefinition.Create(
            EwMkGraphicTemplateItemProperties.ScreenSaverEnabledProperty,
            MetadataProperties.DisplayName, GT._("Screen Saver Enabled"),
            MetadataProperties.PropertyGridOrder, 10,
            MetadataProperties.PropertyGridGroupPath, m_ScreenSaverPropertyPath);

        /// <summary>
        /// Metadata definition for <see cref="EwMkGraphicTemplateItemProperties.ScreenSaverPageIdProperty">ScreenSaverPageId</see> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ScreenSaverPagePropertyMetadata = MetadataDefinition.Create(
            EwMkGraphicTemplateItemProperties.ScreenSaverPageIdProperty,
            MetadataProperties.DisplayName, GT._("Page"),
            MetadataProperties.PropertyGridOrder, 12,
            MetadataProperties.PropertyGridGroupPath, m_ScreenSaverPropertyPath);

        /// <summary>
        /// Metadata definition for <see cref="EwMkGraphicTemplateItemProperties.TimeIntervalProperty">TimeInterval</see> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TimeIntervalPropertyMetadata = MetadataDefinition.Create(
            EwMkGraphicTemplateItemProperties.TimeIntervalProperty,
            MetadataProperties.DisplayName, GT._("Time Interval [s]"),
            MetadataProperties.PropertyGridOrder, 15,
            MetadataProperties.PropertyGridGroupPath, m_ScreenSaverPropertyPath);

        /// <summary>
        /// Metadata definition for <see cref="EwMkGraphicTemplateItemProperties.BrightnessProperty">Brightness</see> property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_BrightnessPropertyMetadata = MetadataDefinition.Create(
            EwMkGraphicTemplateItemProperties.BrightnessProperty,
            MetadataProperties.DisplayName, GT._("Brightness [%]"),
            MetadataProperties.PropertyGridOrder, 20,
            MetadataProperties.PropertyGridGroupPath, m_ScreenSaverPropertyPath);

        /// <summary>
        /// Metadata definition for <see cref="EwMkGraphicTemplateItemProperties.DisplayInitialProperties">DisplayInitialProperties</see> property
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DisplayInitialPropertiesPropertyMetadata =  MetadataDefinition.Create(
            EwMkGraphicTemplateItemProperties.DisplayInitialProperties,
            MetadataProperties.DisplayName, GT._("Display Initial Properties"),
            MetadataProperties.PropertyGridOrder, 80);

        /// <summary>
        /// Metadata definition for <see cref="EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty">CurrentPageIdVariable</see> property
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CurrentPageIdVariablePropertyMetadata = MetadataDefinition.Create(
            EwMkGraphicTemplateItemProperties.CurrentPageIdVariableProperty,
            MetadataProperties.DisplayName, GT._("Current Page Id Variable"),
            MetadataProperties.PropertyGridOrder, 25);
    }
}
