using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using static RALROVO.ApplicationModel.Definitions.MetadataBaseProperties;
using RALROVO.HmiData.EmbeddedWizard.MK;
using static RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.EwMkGraphicEditorPageProperties;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    /// <summary>
    /// Defines common meta property instances, not related to the base document item.
    /// </summary>
    public static class EwMkGraphicEditorPagePropertiesMetadata
    {
        #region Pin definition
        /// <summary>
        /// Defines the PinType property metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PinTypePropertyMetadata =
            MetadataDefinition.Create(PinTypeProperty,
                                      MetadataProperties.DisplayName, RALROVO.Core.Gettext.GT.@_("PIN Type"),
                                      MetadataProperties.PropertyGridOrder, 90,
                                      MetadataProperties.EditableInPropertyGrid, true);


        /// <summary>
        /// Defines the Pin Type dictionary meta property.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_PinTypeMetadata =
            MetadataDefinition.Create(typeof(PinType),
                                      LocalizationDictionary, new Dictionary<object, string>
                                                              {
                                                                  { PinType.None,     RALROVO.Core.Gettext.GT.@_("None") },
                                                                  { PinType.Text,     RALROVO.Core.Gettext.GT.@_("Text") },
                                                                  { PinType.Variable, RALROVO.Core.Gettext.GT.@_("Variable") },
                                                              });

        /// <summary>
        /// Defines the PinText property metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PinTextPropertyMetadata =
                                MetadataDefinition.Create(PinTextProperty,
                                                          MetadataProperties.DisplayName, RALROVO.Core.Gettext.GT.@_("PIN Text"),
                                                          MetadataProperties.PropertyGridOrder, 91,
                                                          MetadataProperties.EditableInPropertyGrid, true);

        /// <summary>
        /// Defines the PinVariable property metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PinVariablePropertyMetadata =
                                MetadataDefinition.Create(PinVariableProperty,
                                                          MetadataProperties.DisplayName, RALROVO.Core.Gettext.GT.@_("PIN Variable"),
                                                          MetadataProperties.PropertyGridOrder, 92,
                                                          MetadataProperties.EditableInPropertyGrid, true);
        #endregion Pin definition

        #region PageType definition
        /// <summary>
        /// Defines the PageType property metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_PageTypePropertyMetadata =
            MetadataDefinition.Create(PageTypeProperty,
                                      MetadataProperties.DisplayName, RALROVO.Core.Gettext.GT.@_("Page Type"),
                                      MetadataProperties.PropertyGridOrder, 100,
                                      MetadataProperties.EditableInPropertyGrid, true);


        /// <summary>
        /// Defines the Page Type dictionary meta property.
        /// </summary>

        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_PageTypeMetadata =
            MetadataDefinition.Create(typeof(PageType),
                                      LocalizationDictionary, new Dictionary<object, string>
                                                              {
                                                                  { PageType.Page,        RALROVO.Core.Gettext.GT.@_("Page") },
                                                                  { PageType.ScreenSaver, RALROVO.Core.Gettext.GT.@_("Screen Saver") },
                                                              });

        #endregion PageType definition
    }
}
