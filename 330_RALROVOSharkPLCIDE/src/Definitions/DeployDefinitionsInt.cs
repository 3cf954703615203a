namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitionsInt
    {
        /// <summary>
        /// Contains the version of the section
        /// of the executable image where history data is added.
        /// </summary>
        public const byte ExecutableImageHistorySectionVersion = 4;
    }
}
