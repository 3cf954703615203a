/*
 * Provides the shared error text and the matching validation result for template values that
 * contain white space.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Validation;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class HwToolsTemplateValidationErrors
    {
        /// <summary>
        /// The text goes through GT._ on every read, so it follows whatever translation is active
        /// at that moment.
        /// </summary>
        public static string ContainsWhiteSpacesError
        {
            get { return GT._("White spaces are forbidden."); }
        }

        public static ValidationResult CreateContainsWhiteSpaceError()
        {
            return ValidationResult.CreateError(HwToolsTemplateValidationErrors.ContainsWhiteSpacesError);
        }
    }
}
