#region Usings

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using Gettext = RALROVO.Core.Gettext.GT;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// DP table template Item metadata definitions
    /// </summary>
    public static class DpTableTemplateSolutionItemMetadata
    {
        #region Solution Item Metadata

        /// <summary>
        /// Metadata related to Item which represents PCS, DP table template item
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static readonly MetadataDefinition m_DpTableTemplateMetadata =
            MetadataDefinition.Create(
                "dp_table_template",
                
                MetadataProperties.PropertyGridGroupName, Gettext._("Data Point Table Template Properties"),
                MetadataProperties.DocumentFileExtension, "dptable",
                MetadataProperties.Icon0, "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/File_16_enabled.png"
                );
        
        /// <summary>
        /// Metadata related to <see cref="DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_AssociatedTerminalMetadata = 
            MetadataDefinition.Create(
                DpTableTemplateSolutionItemProperties.AssociatedTerminalProperty, 
                MetadataProperties.DisplayName, Gettext._("Associated Terminal"),
                MetadataProperties.ReadOnlyInPropertyGrid, true,
                MetadataProperties.PropertyGridOrder, 50
                );

        /// <summary>
        /// Metadata related to <see cref="DpTableTemplateSolutionItemProperties.TypeProperty"/>
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_TypePropertyMetadata =  MetadataDefinition.Create(
            DpTableTemplateSolutionItemProperties.TypeProperty, 
                MetadataProperties.DisplayName, Gettext._("HMI template type"),
                MetadataProperties.PropertyGridOrder, 10,
                MetadataProperties.ReadOnlyInPropertyGrid, true
                );

        #endregion
    }
}
