using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// Holds the per-item-kind metadata (captions, icons, file extensions, help paths) as
    /// attributed static fields. Nothing in this class reads them; they are reached through the
    /// ItemDefinition and Definition attributes. Removing a field or its attributes drops that
    /// metadata for its kind of item. Captions go through GT._ so each string stays a translation
    /// key; changing the English text changes the key. Icon0 is the main icon and Icon1 the second
    /// one. Where both exist as enabled and disabled images (configuration), they are the two
    /// states of that item.
    /// </summary>
    static class ItemMetadata
    {
        /// <summary>
        /// Generic item property grid group name.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition propertymetadata = MetadataDefinition.Create(typeof(Item),
            MetadataProperties.PropertyGridGroupName, GT._("Item Properties"),
            MetadataProperties.EditableInPropertyGrid, true,
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/noIcon_16.png");

        /// <summary>
        /// Code unit property grid group name and file extension.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata1 = MetadataDefinition.Create("codeunit",
            MetadataProperties.PropertyGridGroupName, GT._("Code Unit Properties"),
            MetadataProperties.DocumentFileExtension, "scu",
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/file_16_enabled.png");

        /// <summary>
        /// Profile property grid group name, icons and file extension.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata2 = MetadataDefinition.Create("configuration",
            MetadataProperties.DisplayName, GT._("Profile"),
            MetadataProperties.PropertyGridGroupName, GT._("Profile Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/configuration_16_enabled.png",
            MetadataProperties.Icon1, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/configuration_16_disabled.png");

        /// <summary>
        /// Controller property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata3 = MetadataDefinition.Create("controller",
            MetadataProperties.PropertyGridGroupName, GT._("Controller Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/plc_16_enabled.png", MetadataProperties.HelpPath, "caldelio_ide;attach_plc");

        /// <summary>
        /// Datapoint property group name.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata4 = MetadataDefinition.Create("datapoint",
            MetadataProperties.PropertyGridGroupName, GT._("Data Point Properties"));

        /// <summary>
        /// Deploy property grid name,  property grid group name, icon and tree node name.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata5 = MetadataDefinition.Create("deploy",
            MetadataProperties.DisplayName, GT._("System"),
            MetadataProperties.PropertyGridGroupName, GT._("System Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/deploy_16_enabled.png");

        /// <summary>
        /// Representation of device property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata6 = MetadataDefinition.Create("device",
            MetadataProperties.PropertyGridGroupName, GT._("Device Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/device_16_enabled.png",
            MetadataProperties.Icon1, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/attributes_16_enabled.png");

        /// <summary>
        /// Representation of device property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadataHwSrvDevice = MetadataDefinition.Create("hw.server.device",
            MetadataProperties.PropertyGridGroupName, GT._("Device Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/serverdevice_16_enabled.png");

        /// <summary>
        /// Directory property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata7 = MetadataDefinition.Create("directory",
            MetadataProperties.PropertyGridGroupName, GT._("Directory Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/folder_16_enabled.png");

        /// <summary>
        /// Group property grid name.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata8 = MetadataDefinition.Create("group",
            MetadataProperties.PropertyGridGroupName, GT._("Group Properties"));

        /// <summary>
        /// Communication channel property grid group name, icon and help path.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata9 = MetadataDefinition.Create("channel",
            MetadataProperties.PropertyGridGroupName, GT._("Channel Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/channel_16_enabled.png", MetadataProperties.HelpPath, "caldelio_ide;com_ch_settings");

        /// <summary>
        /// Communication channel property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadataHwSrvChannel = MetadataDefinition.Create("hw.server.channel",
            MetadataProperties.PropertyGridGroupName, GT._("Channel Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/serverchannel_16_enabled.png");

        /// <summary>
        /// Representation of Terminal property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadataTerminal = MetadataDefinition.Create("terminal",
            MetadataProperties.PropertyGridGroupName, GT._("Terminal Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/terminal_16_enabled.png", MetadataProperties.HelpPath, "caldelio_ide");

        /// <summary>
        /// Terminal channel property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadataTerminalChannel = MetadataDefinition.Create("terminalChannel",
            MetadataProperties.PropertyGridGroupName, GT._("Terminal Channel Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/channel_16_enabled.png", MetadataProperties.HelpPath, "caldelio_ide");

        /// <summary>
        /// Representation of Terminal Assigned Device property grid group name and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadataTerminalAssignedDevice = MetadataDefinition.Create("terminalAssignedDevice",
            MetadataProperties.PropertyGridGroupName, GT._("Terminal Assigned Device Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/plc_16_enabled.png", MetadataProperties.HelpPath, "caldelio_ide");

        /// <summary>
        /// Representation DataSource property grid group name, icon and help path.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertyMetadataDataSource = MetadataDefinition.Create("dataSource",
            MetadataProperties.PropertyGridGroupName, GT._("Data Source Properties"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/plc_16_disabled.png", MetadataProperties.HelpPath, "caldelio_ide");

        /// <summary>
        /// Project property grid group name, file extension and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata11 = MetadataDefinition.Create("project",
            MetadataProperties.PropertyGridGroupName, GT._("Project Properties"),
            MetadataProperties.DocumentFileExtension, "spr",
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/project_16_enabled.png");

        /// <summary>
        /// Solution property grid group name, file extension and icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata12 = MetadataDefinition.Create("solution",
            MetadataProperties.PropertyGridGroupName, GT._("Solution Properties"),
            MetadataProperties.DocumentFileExtension, "ssn",
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/sharkSolution_16_enabled.png");

        /// <summary>
        /// Missing project library icon.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata13 = MetadataDefinition.Create("Missing",
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/projectLibrary_missing_16_enabled.png");

        /// <summary>
        /// Icon for saved variables group.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata14 = MetadataDefinition.Create("savedvarsgroup",
            MetadataProperties.DisplayName, GT._("Saved Variables"),
            MetadataProperties.PropertyGridGroupName, GT._("Saved Variables Group"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/savedVariables_16_enabled.png");

        /// <summary>
        /// Icon for saved variables collection.
        /// </summary>
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition propertymetadata15 = MetadataDefinition.Create("savedvarscollection",
            MetadataProperties.PropertyGridGroupName, GT._("Saved Variables Collection"),
            MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/variablesCollection_16_enabled.png");

        /// <summary>
        /// Property Author for Configuration.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition authorMetadata = MetadataDefinition.Create(ItemProperties.Author,
            MetadataProperties.DisplayName, GT._("Author Name"), MetadataProperties.Hint, GT._("Name of author of the configuration"));
    }
}
