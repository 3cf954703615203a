/*
 * Registers document-item metadata for the HMI editor. It defines which child item keys a
 * solution, an HMI project and an HMI directory accept, and the grid group, file extension and
 * icon of a text template item. It also assigns 16 and 32 pixel icons to three editor commands.
 * All entries are static MetadataDefinition fields marked with ItemDefinition attributes.
 */
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    public static class ItemMetadata
    {
        /// <summary>
        /// A solution item may hold hmi_project children.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Document.Item))]
        static readonly MetadataDefinition propertymetadata0 =
            MetadataDefinition.Create("solution",
            MetadataProperties.ValidChildKeys, new HashSet<string> { "hmi_project" });

        /// <summary>
        /// An HMI project may hold hmi_text_template children. It may not hold hmi_directory,
        /// because that key is absent from this set.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Document.Item))]
        static readonly MetadataDefinition propertymetadata11 =
            MetadataDefinition.Create("hmi_project",
            MetadataProperties.ValidChildKeys, new HashSet<string> { "hmi_text_template" });


        /// <summary>
        /// A directory accepts the same child key as an HMI project, namely only text templates.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Document.Item))]
        static readonly MetadataDefinition m_HmiDirectoryMetadata =
           MetadataDefinition.Create("hmi_directory",
           MetadataProperties.ValidChildKeys, new HashSet<string> { "hmi_text_template" });



        /// <summary>
        /// Text template items are grouped under a translated grid heading and saved with the "hmi"
        /// extension. Icon0 points at a 16 pixel image in the HmiEditor assembly's resources.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Document.Item))]
        static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create("hmi_text_template",

        MetadataProperties.PropertyGridGroupName, GT._("HMI Template Properties"),
        MetadataProperties.DocumentFileExtension, "hmi",
        MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/hmiLcdMenuTemplate_16_enabled.png");



        /// <summary>
        /// By the image names, Icon0 is the 16 pixel and Icon1 the 32 pixel variant. The same
        /// pattern is used for the move commands below.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HmiEditorCommands))]
        static readonly MetadataDefinition AddHmiTemplateEntryMetadata =
            MetadataDefinition.Create(HmiEditorCommands.AddHmiTemplateEntry,
                                MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/addTextTemplate_16_enabled.png",
                                MetadataProperties.Icon1, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/addTextTemplate_32_enabled.png");


        /// <summary>
        /// Icons for the command that moves an entry in.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HmiEditorCommands))]
        static readonly MetadataDefinition MoveInCommandMetadata =
            MetadataDefinition.Create(HmiEditorCommands.EntryMoveIn,
                                MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/moveIn_16_enabled.png",
                                MetadataProperties.Icon1, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/moveIn_32_enabled.png");

        /// <summary>
        /// Icons for the command that moves an entry out.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(HmiEditorCommands))]
        static readonly MetadataDefinition MoveOutCommandMetadata =
            MetadataDefinition.Create(HmiEditorCommands.EntryMoveOut,
                                MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/moveOut_16_enabled.png",
                                MetadataProperties.Icon1, "pack://application:,,,/RALROVO.SharkPLC.IDE.HmiEditor;component/Resources/Images/moveOut_32_enabled.png");



    }





}
