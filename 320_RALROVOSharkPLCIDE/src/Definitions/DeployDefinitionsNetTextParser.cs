namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Version of the text parser net driver section written into the executable image.
    /// </summary>
    public static class DeployDefinitionsNetTextParser
    {
        /// <summary>
        ///     Current version of the text parser net driver section in the executable image.
        /// </summary>
        public const byte ExecutableImageNetDriverTextParserSectionVersion = 3;
    }
}
