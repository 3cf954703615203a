namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Defines file extension constants for this module.
    /// </summary>
    public static class FileExtensionsHmiGraphic
    {
        /// <summary>
        /// Extension constant for an HMI graphic template file.
        /// </summary>
        public const string HmiGraphicTemplateExtension = "ghmi";

        /// <summary>
        /// Extension constant for an HMI gadget styles file.
        /// </summary>
        public const string HmiGraphicGadgetStylesExtension = "ghmis";

        /// <summary>
        /// Extension constant for an HMI user dataset file.
        /// </summary>
        public const string HmiGraphicUserDatasetExtension = "gset";
    }
}
