#region Using directives

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.Core.Gettext;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    //  Metadata property definitions - attributes that contain data

    internal static class MetadataPropertiesMetadata
    {

    #pragma warning disable 169
        /// <summary>
        /// The argument after the key pairs the HideInPropertyGrid name with true. This entry sets
        /// no SkipInPropertyGrid flag, unlike the writable and related entries below.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetadataDeclMetadata
            = MetadataDefinition.Create(MetadataProperties.MetadataDecl,
                                        Definitions.MetadataProperties.HideInPropertyGrid, true);
    #pragma warning restore 169


    #pragma warning disable 169
        /// <summary>
        /// Passes two name/value pairs after the key: HideInPropertyGrid true and
        /// SkipInPropertyGrid true. A value must follow each name, or the pairs shift.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetadataWritableMetadata
            = MetadataDefinition.Create(MetadataProperties.MetadataWritable,
                                        Definitions.MetadataProperties.HideInPropertyGrid, true,
                                        Definitions.MetadataProperties.SkipInPropertyGrid, true);
    #pragma warning restore 169


    #pragma warning disable 169
        /// <summary>
        /// Has the same two flags as the writable entry, HideInPropertyGrid and SkipInPropertyGrid,
        /// both true.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetadataRelatedMetadata
            = MetadataDefinition.Create(MetadataProperties.MetadataRelated,
                                        Definitions.MetadataProperties.HideInPropertyGrid, true,
                                        Definitions.MetadataProperties.SkipInPropertyGrid, true);
    #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// Although the field is named for a document, the key defined here is
        /// MetadataProperties.Metadata. Like the declaration entry, it only sets HideInPropertyGrid
        /// to true.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_MetadataDocumentMetadata
            = MetadataDefinition.Create(MetadataProperties.Metadata,
                                        Definitions.MetadataProperties.HideInPropertyGrid, true);
        #pragma warning restore 169


        #pragma warning disable 169
        /// <summary>
        /// GT._ wraps both the display name and the hint for gettext lookup. The doubled backslash
        /// in the hint is a C# escape and shows as a single backslash. The order -30 is the highest
        /// of the negative values here.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_HelpPathMetadata 
            = MetadataDefinition.Create(MetadataProperties.HelpPath,
                                        Definitions.MetadataProperties.DisplayName, GT._("Help Path"),
                                        Definitions.MetadataProperties.Hint, GT._("Path to the help within .chm help file. Eg. caldelio_ide;variable_mapping for cs\\variable_mapping.htm @ caldelio_ide_cs.chm "),
                                        Definitions.MetadataProperties.PropertyGridOrder, -30);
        #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// Its order value, -31, is one below the help path entry's -30.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_HelpTextMetadata
            = MetadataDefinition.Create(MetadataProperties.HelpText,
                                        Definitions.MetadataProperties.DisplayName, GT._("Help Text"),
                                        Definitions.MetadataProperties.Hint, GT._("Short (general) help text, visible in tooltips"),
                                        Definitions.MetadataProperties.PropertyGridOrder, -31);
        #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// Continues the sequence at -32, one below the help text entry's -31.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_HideByDefaultMetadata
            = MetadataDefinition.Create(MetadataProperties.HideByDefault,
                                        Definitions.MetadataProperties.DisplayName, GT._("Hide By Default"),
                                        Definitions.MetadataProperties.Hint, GT._("Hide the parameters by default or not"),
                                        Definitions.MetadataProperties.PropertyGridOrder, -32);
        #pragma warning restore 169


        #pragma warning disable 169
        /// <summary>
        /// Jumps from -32 to -34, so no entry in this class uses -33.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ImagePathMetadata
            = MetadataDefinition.Create(MetadataProperties.ImagePath,
                                        Definitions.MetadataProperties.DisplayName, GT._("Image"),
                                        Definitions.MetadataProperties.Hint, GT._("The path to the file containing the image for this item "),
                                        Definitions.MetadataProperties.PropertyGridOrder, -34);
        #pragma warning restore 169


        #pragma warning disable 169
        /// <summary>
        /// Uses -35, which differs only in sign from the show-in-explorer entry's 35, so the two
        /// values stay distinct.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AbbreviationMetadata
            = MetadataDefinition.Create(MetadataProperties.Abbreviation,
                                        Definitions.MetadataProperties.DisplayName, GT._("Abbreviation"),
                                        Definitions.MetadataProperties.Hint, GT._("The short name of element which is used in a FBD diagram"),
                                        Definitions.MetadataProperties.PropertyGridOrder, -35);
        #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// Its order is 37. With the display name at 36, show in explorer at 35 and the status
        /// entries at 38 and 39, it belongs to the positive group of values.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_CategoryPathMetadata
            = MetadataDefinition.Create(MetadataProperties.CategoryPath,
                                        Definitions.MetadataProperties.DisplayName, GT._("Category Path"),
                                        Definitions.MetadataProperties.Hint, GT._("Backslash-separated categories which represent a path in the Explorer"),
                                        Definitions.MetadataProperties.PropertyGridOrder, 37);
        #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// The first argument is the key being defined. The DisplayName right after it names the
        /// label attribute, whose value is "Display Name".
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_DisplayNameMetadata
            = MetadataDefinition.Create(MetadataProperties.DisplayName,
                                        Definitions.MetadataProperties.DisplayName, GT._("Display Name"),
                                        Definitions.MetadataProperties.Hint, GT._("Name to show in the Explorer an as a default FB title"),
                                        Definitions.MetadataProperties.PropertyGridOrder, 36);
        #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// Uses order 35, the lowest of the positive values in this class.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ShowInExplorerMetadata
            = MetadataDefinition.Create(MetadataProperties.ShowInExplorer,
                                        Definitions.MetadataProperties.DisplayName, GT._("Show in Explorer"),
                                        Definitions.MetadataProperties.Hint, GT._("Whether to show this POU in the Function block explorer"),
                                        Definitions.MetadataProperties.PropertyGridOrder, 35);
        #pragma warning restore 169


        #pragma warning disable 169
        /// <summary>
        /// Order 38 puts it right after the category path entry's 37.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_StatusMetadata
            = MetadataDefinition.Create(MetadataProperties.Status,
                                        Definitions.MetadataProperties.DisplayName, GT._("Status"),
                                        Definitions.MetadataProperties.Hint, GT._("Indicates development status of current code unit"),
                                        Definitions.MetadataProperties.PropertyGridOrder, 38);
        #pragma warning restore 169

        #pragma warning disable 169
        /// <summary>
        /// The field is named for a status note, but the key is MetadataProperties.StatusInfo. Its
        /// order, 39, is the highest value in this class.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_StatusNoteMetadata
            = MetadataDefinition.Create(MetadataProperties.StatusInfo,
                                        Definitions.MetadataProperties.DisplayName, GT._("Status Info"),
                                        Definitions.MetadataProperties.Hint, GT._("Additional status information"),
                                        Definitions.MetadataProperties.PropertyGridOrder, 39);
        #pragma warning restore 169

    }

}
