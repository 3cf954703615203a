/*
 * Attaches HideInPropertyGrid set to true as metadata on the UsedInHistoryLog property, which is
 * flagged Visible.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions {
    public static class HistoryPropertiesMetadata {
        /// <summary>
        /// Reading HistoryProperties.UsedInHistoryLog here runs that class's static initializer
        /// first, so the property is never null at this point.
        /// </summary>
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        public static readonly MetadataDefinition m_UsedInHistoryLog_HistoryPropertiesMetadata = MetadataDefinition.Create(HistoryProperties.UsedInHistoryLog,
            MetadataBaseProperties.HideInPropertyGrid, true);
    }

}
