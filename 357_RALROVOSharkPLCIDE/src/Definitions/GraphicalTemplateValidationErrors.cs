using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Validations errors for graphic templates validations stored in one place for translation.
    /// </summary>
    public static class GraphicalTemplateValidationErrors
    {
        /// <summary>
        /// Each property calls GT._ on every read, so the message follows the current translation
        /// language rather than the one active at startup.
        /// </summary>
        public static string ButtonPageId_SamePage => GT._("Value points to same page as the one on which the gadget is located.");

        public static string ButtonPageId_UnknownPage => GT._("Unknown or not visible page.");

        public static string UnsupportedTypeOfPage => GT._("Unsupported type of page.");
    }
}
