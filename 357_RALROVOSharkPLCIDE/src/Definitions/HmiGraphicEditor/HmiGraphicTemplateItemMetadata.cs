/*
 * Registers item metadata for HMI graphic templates under the key "hmi_graphic_template", giving
 * them a property-grid group name, the "ghmi" document file extension and a 16-pixel icon. It also
 * declares that the "hmi_project" and "hmi_directory" item kinds accept that key as a child.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor {
    public static class HmiGraphicTemplateItemMetadata {

        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition hmiGraphicTemplateMetadata = MetadataDefinition.Create("hmi_graphic_template",
            MetadataProperties.PropertyGridGroupName, GT._("HMI Graphic Template Properties"),
            MetadataProperties.DocumentFileExtension, "ghmi",
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiGraphicEditor;component/Resources/Images/hmiGraphicTemplate2_16_enabled.png"
        );

        /// <summary>
        /// The child key must match the key created for the template metadata above exactly, so
        /// that both definitions refer to the same item kind.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition hmiProjectMetadata = MetadataDefinition.Create("hmi_project",
            MetadataProperties.ValidChildKeys, new HashSet<string>() { "hmi_graphic_template" }
        );

        /// <summary>
        /// This is the same child rule as for projects, applied to HMI directories.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        private static readonly MetadataDefinition m_HmiDirectoryMetadata = MetadataDefinition.Create("hmi_directory",
            MetadataProperties.ValidChildKeys, new HashSet<string>() { "hmi_graphic_template" }
        );
    }
}
