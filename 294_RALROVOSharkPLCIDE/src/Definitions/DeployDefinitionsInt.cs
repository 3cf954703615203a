using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class DeployDefinitionsInt
    {
        /// <summary>
        /// Version of the alvoTix link section written into the executable image; changing it
        /// affects image compatibility.
        /// </summary>
        public const byte ExecutableImageAlvoTixLinkSectionVersion = 1;
    }
}
