/*
 * Defines the metadata for the "hmi_project" item kind: a translated property-grid group name, the
 * "hmiproj" document file extension, an icon resource and the set of child keys the item accepts.
 */
using RALROVO.SharkPLC.IDE.SimpleMode;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;



namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    public static class HmiProjectItemMetadata
    {
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static readonly MetadataDefinition propertymetadata11 = MetadataDefinition.Create("hmi_project",
                MetadataProperties.PropertyGridGroupName, RALROVO.Core.Gettext.GT._("HMI Project Properties"),
                MetadataProperties.DocumentFileExtension, "hmiproj",
                MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/hmiproject_16_enabled.png",
                MetadataProperties.ValidChildKeys, new System.Collections.Generic.HashSet<string>() {"hmi_directory"}
                );
    }
}
