using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    // Strings that cant be placed in the internal hmieditor resources because they have to be visible by other plugins
    public static class HmiTextTemplateExportErrors
    {
        /// <summary>
        /// The text is looked up on every access, so it follows the current UI language.
        /// </summary>
        public static string MissingGadget { get { return GT._("Missing Gadget Definition."); } }
        public static string CantExportGadget { get { return GT._("Unable to export Gadget."); } }
        public static string AssignedTemplateDoesntExist { get { return GT._("The assigned template doesn't exist."); } }
    }
}
