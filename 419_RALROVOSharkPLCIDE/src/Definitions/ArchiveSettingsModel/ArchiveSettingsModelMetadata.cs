/*
 * Attaches metadata to each of the five settings defined in ArchiveSettingsModel, marking every
 * one with HideInPropertyGrid set to true. Each private static field is built by
 * MetadataDefinition.Create from a property definition plus an object array holding a metadata key
 * followed by its value. The fields are reached only through their [ItemDefinition] and
 * [Definition(typeof(PropertyDefinitionBase))] attributes, since nothing in the class reads them.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ArchiveSettingsModel
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Contains metadata definitions for the main model.
    /// </summary>
    public static class ArchiveSettingsModelMetadata
    {
        #region Solution

        /// <summary>
        /// Hides the custom solution name by pairing the HideInPropertyGrid key with the value
        /// true.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SolutionCustomNamePropertyMetadata =
            MetadataDefinition.Create(ArchiveSettingsModel.SolutionCustomName,
                new object[] { MetadataProperties.HideInPropertyGrid, true }
                );

        /// <summary>
        /// Applies the same hiding to the sequence number setting.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SequenceNumberPropertyMetadata =
            MetadataDefinition.Create(ArchiveSettingsModel.SequenceNumber,
                new object[] { MetadataProperties.HideInPropertyGrid, true }
                );

        /// <summary>
        /// Applies the same hiding to the sequence digits setting.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SequenceDigitsPropertyMetadata =
            MetadataDefinition.Create(ArchiveSettingsModel.SequenceDigits,
                new object[] { MetadataProperties.HideInPropertyGrid, true }
                );

        /// <summary>
        /// Hides the archive location, declared here before ArchiveMask, the reverse of their order
        /// in the model.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ArchiveLocationPropertyMetadata =
            MetadataDefinition.Create(ArchiveSettingsModel.ArchiveLocation,
                new object[] { MetadataProperties.HideInPropertyGrid, true }
                );

        /// <summary>
        /// With this entry all five settings of the model carry the hidden flag.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_ArchiveMaskPropertyMetadata =
            MetadataDefinition.Create(ArchiveSettingsModel.ArchiveMask,
                new object[] { MetadataProperties.HideInPropertyGrid, true }
);
        #endregion Solution
    }
}
