/*
 * Supplies the localized captions for the simple-mode dialogs as static properties. Each property
 * calls GT._ on every read, so the text follows the current translation instead of being fixed at
 * first use.
 */
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.SimpleMode.Resources
{
    public static class Strings
    {
        public static string OperationColon => GT._("Operation");
        public static string RetainColon => GT._("Retain");
        public static string ProjectColon => GT._("Project");
        public static string AutogenName => GT._("Autogen Name");
        public static string CoupleReference => GT._("Couple Reference");
        public static string IncludeAttributesColon => GT._("Include Attributes");
        public static string SetAutogenOperation => GT._("Set Autogen");
        public static string ResetAutogenOperation => GT._("Reset Autogen");

        /// <summary>
        /// The question and its two answers shown when choosing how a solution is opened.
        /// </summary>
        public static string SimpleModeQuestion => GT._("Do you want to open the solution in Simple Mode or in Full Mode?");
        public static string SimpleMode => GT._("Simple Mode");
        public static string FullMode => GT._("Full Mode");

    }
}
