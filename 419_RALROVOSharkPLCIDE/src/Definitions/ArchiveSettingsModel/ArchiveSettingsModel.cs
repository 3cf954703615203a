/*
 * Declares five solution-level settings as static property definitions, each built once by
 * PropertyDefinitions.DefineSimple from a key prefixed "ArchiveSettingsModel." and a default
 * value. Every field carries [ItemDefinition] and [Definition("solution")], and
 * ArchiveSettingsModelMetadata points at these same fields to attach metadata to them.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ArchiveSettingsModel
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;

    /// <summary>
    /// Contains property definitions for the main model.
    /// </summary>
    public static class ArchiveSettingsModel
    {
        #region Solution

        /// <summary>
        /// Property of custom name for solution/model.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<string> SolutionCustomName =
            PropertyDefinitions.DefineSimple<string>("ArchiveSettingsModel.SolutionCustomName", string.Empty);

        /// <summary>
        /// Property of configuration.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<int> SequenceNumber =
            PropertyDefinitions.DefineSimple<int>("ArchiveSettingsModel.SequenceNumber", 0);

        /// <summary>
        /// Integer setting whose default is 2, while SequenceNumber above starts at 0.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<int> SequenceDigits =
            PropertyDefinitions.DefineSimple<int>("ArchiveSettingsModel.SequenceDigits", 2);

        /// <summary>
        /// String setting that starts empty, the same default SolutionCustomName uses.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<string> ArchiveMask =
            PropertyDefinitions.DefineSimple<string>("ArchiveSettingsModel.ArchiveMask", string.Empty);


        /// <summary>
        /// Like ArchiveMask, this setting defaults to an empty string.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        public static readonly SimplePropertyDefinition<string> ArchiveLocation =
            PropertyDefinitions.DefineSimple<string>("ArchiveSettingsModel.ArchiveLocation", string.Empty);

        #endregion Solution
    }
}
